#!/usr/bin/env bash
# The README's build-and-test command: builds the four parts, the stand-ins and the tests, then runs
# the xunit tests under Mono and prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build tests/SpeechService.Tests/SpeechService.Tests.csproj -nologo -v q
out=tests/SpeechService.Tests/bin/Debug/net48
runner=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)
rc=0
mono "$runner" "$out/SpeechService.Tests.dll" -parallel none -noshadow -xml "$out/results.xml" "$@" || rc=$?
python3 - "$out/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
total, failed, skipped = int(a.get('total')), int(a.get('failed')) + int(a.get('errors', 0)), int(a.get('skipped'))
print(f"{total - failed - skipped} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
PY
exit $rc
