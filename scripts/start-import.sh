#!/usr/bin/env bash
# Starts the ERP import stand-in (stubs/Import) on 127.0.0.1:8002, serving /import.asp; returns once it listens.
# Does nothing when it already runs. Stop with scripts/stop-import.sh.
set -u
cd "$(dirname "$0")/.."
run="$PWD/.run/import"
mkdir -p "$run"
if [ -f "$run/import.pid" ] && kill -0 "$(cat "$run/import.pid")" 2>/dev/null; then
    echo "import stand-in already running (pid $(cat "$run/import.pid"))"
    exit 0
fi
[ -f stubs/Import/bin/Debug/net10.0/Import.dll ] || dotnet build stubs/Import -nologo -v q || exit 1
nohup dotnet stubs/Import/bin/Debug/net10.0/Import.dll 8002 > "$run/import.log" 2>&1 &
echo $! > "$run/import.pid"
for i in $(seq 1 150); do
    (echo > /dev/tcp/127.0.0.1/8002) 2>/dev/null && exit 0
    sleep 0.2
done
echo "nothing listens on 127.0.0.1:8002" >&2
exit 1
