#!/usr/bin/env bash
# Stops the SQL Server stand-in that scripts/start-sqlserver.sh started (its pid is in .run/sqlserver.pid).
set -u
cd "$(dirname "$0")/.."
pidfile=.run/sqlserver.pid
if [ -f "$pidfile" ]; then
    pid="$(cat "$pidfile")"
    kill "$pid" 2>/dev/null
    for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$pidfile"
fi
exit 0
