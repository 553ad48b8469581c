#!/usr/bin/env bash
# Starts the anti-virus program as a user starts it, on the device stand-in: the built files in the install
# folder that the program's own AppPaths names (under the device folder), the update server stand-in on
# 127.0.0.1, and Xvfb when there is no display. Arguments go to the program (e.g. /showminimized 1).
# DEVICE_DIR (default: device/ here) and UPDATE_SERVER_PORT (default 8931) may be set beforehand.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
out="$root/out"
export DEVICE_DIR="${DEVICE_DIR:-$root/device}" MONO_IOMAP=all UPDATE_SERVER_PORT="${UPDATE_SERVER_PORT:-8931}"
[ -f "$out/Anti-Virus.exe" ] || dotnet build "$root/Security.slnx" >&2
install=$(cd "$out" && csharp -r:Anti-Virus.exe -e 'print(JalviBex.Mobile.AntiVirus.AppPaths.GetInstallPath());' | tr '\\' /)
mkdir -p "$install"
cp -ru "$out"/. "$install"/
# The key file: 28 characters of contract (none here: the server refuses every licence), then the server's address.
[ -f "$install/fsavkey.bin" ] || printf '%028d%s' 0 "http://127.0.0.1:$UPDATE_SERVER_PORT/" > "$install/fsavkey.bin"
mono "$out/UpdateServer.exe" "$UPDATE_SERVER_PORT" "$out/updateserver" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
cd "$install"
if [ -n "${DISPLAY:-}" ]; then mono Anti-Virus.exe "$@"; else xvfb-run -a mono Anti-Virus.exe "$@"; fi
