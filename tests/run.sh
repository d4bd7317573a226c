#!/usr/bin/env bash
# The README's build-and-test command: builds the solution and the tests, starts what the tests talk
# to (Azurite, the SpeechLive stand-in, the web app behind nginx and fastcgi-mono-server4), runs the
# xunit tests under Mono and prints "N passed, N failed". The machine's stored database
# configuration is kept aside while the tests run and put back afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."
repo=$(pwd)
export MONO_IOMAP=all
dotnet build SpeechService.slnx -nologo -v q
dotnet build tests/SpeechService.Tests/SpeechService.Tests.csproj -nologo -v q
out=tests/SpeechService.Tests/bin/Debug/net48
runner=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)

export SPEECHSERVICE_TEST_WORK=$(mktemp -d /tmp/speechservice-tests.XXXXXX)
export SPEECHSERVICE_REPO=$repo
work=$SPEECHSERVICE_TEST_WORK
cfg="/usr/share/Zentevik Speech/Enterprise/SpeechLive Service/SpeechLiveServiceConfig.enc"
[ ! -f "$cfg" ] || mv "$cfg" "$work/saved-config.enc"
pids=()
cleanup() {
    for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
    wait 2>/dev/null || true
    rm -f "$cfg"
    [ ! -f "$work/saved-config.enc" ] || mv "$work/saved-config.enc" "$cfg"
}
trap cleanup EXIT

stubs/azurite/start.sh "$work/azurite" 10000 > "$work/azurite.log" 2>&1 & pids+=($!)
for i in $(seq 180); do (echo > /dev/tcp/127.0.0.1/10000) 2>/dev/null && break; sleep 1; done
cp stubs/SpeechLive/speechlive.json "$work/"
mono stubs/SpeechLive/bin/Debug/net48/SpeechLive.exe "$work/speechlive.json" > "$work/speechlive.log" 2>&1 & pids+=($!)
stubs/web/start.sh > "$work/web.log" 2>&1 & pids+=($!)
for i in $(seq 120); do curl -sf -X POST -d '' http://127.0.0.1:8471/health >/dev/null && break; sleep 1; done
for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/8731) 2>/dev/null && break; sleep 1; done

rc=0
mono "$runner" "$out/SpeechService.Tests.dll" -parallel none -noshadow -xml "$work/results.xml" "$@" || rc=$?
python3 - "$work/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
total, failed, skipped = int(a.get('total')), int(a.get('failed')) + int(a.get('errors', 0)), int(a.get('skipped'))
print(f"{total - failed - skipped} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
PY
exit $rc
