#!/usr/bin/env bash
# Builds everything and runs the tests against the stand-ins of stubs/ (stubs/up.sh), inside Xvfb
# when there is no display.
set -e
cd "$(dirname "$0")"
if [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1280x800x24" bash "$0" "$@"; fi
source stubs/up.sh
trap stubs_down EXIT
dotnet test RemoteSignClient.sln "$@"
