#!/usr/bin/env bash
# Stops what scripts/start-web.sh started.
set -u
cd "$(dirname "$0")/.."
root="$PWD"
run="$root/.run/web"
[ -f "$run/nginx.pid" ] && nginx -c "$root/scripts/nginx.conf" -p "$run" -s quit
for name in fastcgi ebs; do
    [ -f "$run/$name.pid" ] && kill "$(cat "$run/$name.pid")" 2>/dev/null
    rm -f "$run/$name.pid"
done
[ -f scripts/stop-import.sh ] && bash scripts/stop-import.sh
bash scripts/stop-sqlserver.sh
exit 0
