#!/usr/bin/env bash
# Starts the program as its users do: the starter launches the client, here under Mono,
# inside Xvfb when there is no display, with the stand-ins of stubs/ up (stubs/up.sh) until the
# client's window is closed.
set -e
cd "$(dirname "$0")"
if [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1280x800x24" bash "$0" "$@"; fi
dotnet build RemoteSignClient.sln -v q -nologo >/dev/null
STUBS_CARD=1 source stubs/up.sh
trap stubs_down EXIT
client=out/RemoteSignClient_1.0.0.0
# The Akis check looks for System32/akisp11.dll under the working folder (Mono has no Windows folder).
mkdir -p "$client/System32" && ln -sf "$STUBS_RUN/lib/C:\\Windows\\System32\\akisp11.dll" "$client/System32/akisp11.dll"
sed -i 's|https://depo.kamusm.gov.tr/depo/SertifikaDeposu.svt|http://localhost:1988/SertifikaDeposu.svt|' "$client/RemoteSignClient.exe.config"
mono out/RemoteSignClient_Start.exe
while pgrep -f RemoteSignClient.exe >/dev/null; do sleep 1; done
