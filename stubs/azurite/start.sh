#!/bin/bash
# Starts Azurite, the Azure blob storage emulator (npm package azurite, pinned in package.json),
# on 127.0.0.1 (blob port 10000, as "UseDevelopmentStorage=true" expects). It installs it into
# this folder first when needed. Telemetry is off.
# Usage: stubs/azurite/start.sh [data folder (default /tmp/azurite)] [blob port (default 10000)]
set -e
cd "$(dirname "$0")"
[ -x node_modules/.bin/azurite-blob ] || npm install --no-audit --no-fund
mkdir -p "${1:-/tmp/azurite}"
exec node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort "${2:-10000}" --location "${1:-/tmp/azurite}" --skipApiVersionCheck --disableTelemetry
