#!/usr/bin/env bash
# Starts LansaLin here, under the current DISPLAY, against the capture server stand-in.
# Usage: ./start.sh [port] [server API key] [server's latest version]
# API_KEY, when set, is the key LansaLin sends instead of the server's (to see a refusal).
set -euo pipefail
cd "$(dirname "$0")"
port=${1:-8765}
server_key=${2:-local-key}
latest=${3:-1.0.0}

dotnet build LansaLin.sln -nologo -v q
# Windows always has the Run key; Mono's registry has it once its folder exists.
mkdir -p ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
settings=${XDG_CONFIG_HOME:-$HOME/.config}/LansaLin
mkdir -p "$settings"
printf '{"ServerUrl":"http://127.0.0.1:%s","ApiKey":"%s"}\n' "$port" "${API_KEY:-$server_key}" > "$settings/connectionSettings.json"

mono stubs/CaptureServer/bin/Debug/net48/CaptureServer.exe "$port" "$server_key" "$latest" "${TMPDIR:-/tmp}/LansaLin.CaptureServer" &
server=$!
trap 'kill $server 2> /dev/null' EXIT
mono src/bin/Debug/net48/LansaLin.exe
