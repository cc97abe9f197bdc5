#!/usr/bin/env bash
# Builds the 003 console and runs it as its users do: in 003_ConsoleApplication3, the folder that holds OutData.xml,
# with the SQL Server stand-in running (started here when nothing listens on 127.0.0.1:1433; stop it with
# scripts/stop-sqlserver.sh). It logs in, fills the voucher from OutData.xml and ends at the OpenAPI licence check.
set -u
cd "$(dirname "$0")/.."
out="$(dotnet build 003_ConsoleApplication3/ConsoleApplication3.csproj -nologo -v q 2>&1)" || { echo "$out"; exit 1; }
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
    out="$(dotnet build stubs/SqlServer/SqlServerStandIn.csproj -nologo -v q 2>&1)" || { echo "$out"; exit 1; }
    bash scripts/start-sqlserver.sh || exit 1
fi
cd 003_ConsoleApplication3
exec dotnet bin/Debug/net10.0/ConsoleApplication3.dll
