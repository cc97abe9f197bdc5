#!/usr/bin/env bash
# Builds everything (All.slnx) and runs every test: the net10.0 tests with dotnet test, the net48 tests
# under Mono with xunit.console (inside Xvfb when there is no display). Tests start the stand-ins they need.
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build All.slnx -nologo -v q || exit 1
rc=0
dotnet test tests/Net10.Tests --no-build -nologo || rc=1
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
if [ -z "${DISPLAY:-}" ]; then wrap="xvfb-run -a"; else wrap=""; fi
$wrap mono "$runner" tests/Net48.Tests/bin/Debug/net48/Net48.Tests.dll -parallel none || rc=1
exit $rc
