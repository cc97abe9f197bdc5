#!/usr/bin/env bash
# Stops what scripts/start-import.sh started.
set -u
cd "$(dirname "$0")/.."
pid="$PWD/.run/import/import.pid"
[ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null
rm -f "$pid"
exit 0
