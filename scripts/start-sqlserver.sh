#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer, built by `dotnet build All.slnx`) in the background: it listens on
# 127.0.0.1 at the port of stubs/SqlServer/sqlserver.settings (1433) with a fresh in-memory database loaded from
# db/schema.sql. Arguments go to the program (--port N, --schema path). Returns once the port accepts connections;
# does nothing when it is already running. Log: .run/sqlserver.log; stop with scripts/stop-sqlserver.sh.
set -u
cd "$(dirname "$0")/.."
dll=stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll
pidfile=.run/sqlserver.pid
mkdir -p .run
if [ ! -f "$dll" ]; then
    echo "$dll is missing: run dotnet build All.slnx" >&2
    exit 1
fi
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    echo "SQL Server stand-in already running (pid $(cat "$pidfile"))"
    exit 0
fi
port="$(sed -n 's/^port=//p' "$(dirname "$dll")/sqlserver.settings")"
args=("$@")
for ((i = 0; i + 1 < ${#args[@]}; i++)); do
    [ "${args[$i]}" = "--port" ] && port="${args[$((i + 1))]}"
done
nohup dotnet "$dll" "$@" > .run/sqlserver.log 2>&1 &
pid=$!
echo "$pid" > "$pidfile"
for i in $(seq 1 300); do
    if (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "SQL Server stand-in listening on 127.0.0.1:$port (pid $pid)"
        exit 0
    fi
    if ! kill -0 "$pid" 2>/dev/null; then
        break
    fi
    sleep 0.2
done
echo "SQL Server stand-in did not start:" >&2
cat .run/sqlserver.log >&2
kill "$pid" 2>/dev/null
rm -f "$pidfile"
exit 1
