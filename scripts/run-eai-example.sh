#!/usr/bin/env bash
# Runs the EAI example (002_CommonUF/examples/EaiExample) against the 001 host at http://127.0.0.1:8080 with its
# stand-ins (SQL Server, ERP import endpoint behind /import.asp), started here by scripts/start-web.sh and stopped
# at the end.
set -u
cd "$(dirname "$0")/.."
exe=002_CommonUF/examples/EaiExample/bin/Debug/net48/EaiExample.exe
[ -f "$exe" ] || dotnet build 002_CommonUF/examples/EaiExample -nologo -v q || exit 1
trap 'bash scripts/stop-web.sh' EXIT
bash scripts/start-web.sh || exit 1
MONO_IOMAP=all mono "$exe" http://127.0.0.1:8080 config
