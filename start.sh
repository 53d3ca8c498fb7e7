#!/usr/bin/env bash
# Starts XRPC360 (built with `dotnet build`) under Mono, with the Discord client and dbox API
# stand-ins from stubs/. The console stand-in is started apart: see README.md.
cd "$(dirname "$0")"
export XDG_RUNTIME_DIR=${XDG_RUNTIME_DIR:-/tmp} DBOX_API=${DBOX_API:-http://127.0.0.1:7301/api/}
# Every Windows has the Run key; a new Mono registry does not.
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono bin/Discord.exe &
mono bin/Dbox.exe &
mono bin/XRPC360.exe
