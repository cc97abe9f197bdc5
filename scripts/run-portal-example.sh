#!/usr/bin/env bash
# Runs the portal example (002_CommonUF/examples/PortalExample) on the display ($DISPLAY, else Xvfb through
# xvfb-run) with the SQL Server stand-in (started here unless it already runs). ModelBase reads its settings from
# "C:\SYTEFEN": the example runs in .run/portal, where C:/SYTEFEN links to config/.
# Arguments: user (default admin), the menu's command line (default FrmTest).
set -u
cd "$(dirname "$0")/.."
root="$PWD"
exe="$root/002_CommonUF/examples/PortalExample/bin/Debug/net48/PortalExample.exe"
[ -f "$exe" ] || dotnet build 002_CommonUF/examples/PortalExample -nologo -v q || exit 1
run="$root/.run/portal"
mkdir -p "$run/C:"
ln -sfn "$root/config" "$run/C:/SYTEFEN"
if ! (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null; then
    trap 'bash "$root/scripts/stop-sqlserver.sh"' EXIT
    bash scripts/start-sqlserver.sh || exit 1
fi
if [ -z "${DISPLAY:-}" ]; then wrap="xvfb-run -a"; else wrap=""; fi
cd "$run" && MONO_IOMAP=all $wrap mono "$exe" "$@"
