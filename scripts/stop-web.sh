#!/usr/bin/env bash
# Stops what scripts/start-web.sh started.
set -u
cd "$(dirname "$0")/.."
root="$PWD"
run="$root/.run/web"
[ -f "$run/nginx.pid" ] && nginx -c "$root/scripts/nginx.conf" -p "$run" -s stop 2>/dev/null
for name in fastcgi ebs; do
    if [ -f "$run/$name.pid" ]; then
        pid="$(cat "$run/$name.pid")"
        kill "$pid" 2>/dev/null
        for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        rm -f "$run/$name.pid"
    fi
done
for i in $(seq 1 50); do [ -f "$run/nginx.pid" ] || break; sleep 0.1; done
[ -f scripts/stop-import.sh ] && bash scripts/stop-import.sh
[ -f scripts/stop-sqlserver.sh ] && bash scripts/stop-sqlserver.sh
exit 0
