#!/usr/bin/env bash
# Starts the 001 web services at http://127.0.0.1:8080/UFWeb/1.asmx and /UFWeb/Service.asmx: the SQL Server
# stand-in (1433), the EBS stand-in (8001), fastcgi-mono-server4 (9000) and nginx (8080), and the ERP import
# stand-in (8002, behind /import.asp) when scripts/start-import.sh is there. Returns once the services answer.
# Stop with scripts/stop-web.sh.
set -u
cd "$(dirname "$0")/.."
root="$PWD"
run="$root/.run/web"
mkdir -p "$run/tmp"
ln -sfn "$root/001_part" "$run/UFWeb"

wait_port()
{
    for i in $(seq 1 300); do
        (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing listens on 127.0.0.1:$1" >&2
    return 1
}

# Builds what is not built yet (dotnet build All.slnx builds all of it).
[ -f 001_part/bin/001_part.dll ] || dotnet build 001_part -nologo -v q || exit 1
[ -f stubs/Ebs/bin/Debug/net10.0/Ebs.dll ] || dotnet build stubs/Ebs -nologo -v q || exit 1
[ -f stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll ] || dotnet build stubs/SqlServer -nologo -v q || exit 1

# What an earlier start left running (its pid files) is stopped first.
bash scripts/stop-web.sh
bash scripts/start-sqlserver.sh || exit 1
if [ -f scripts/start-import.sh ]; then
    bash scripts/start-import.sh || exit 1
fi

nohup dotnet stubs/Ebs/bin/Debug/net10.0/Ebs.dll 8001 > "$run/ebs.log" 2>&1 &
echo $! > "$run/ebs.pid"

MONO_IOMAP=all nohup fastcgi-mono-server4 --applications=/UFWeb:"$root/001_part" --socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

wait_port 8001 && wait_port 9000 || exit 1
nginx -c "$root/scripts/nginx.conf" -p "$run" || exit 1
wait_port 8080 || exit 1

# The first request of each service compiles it; answer both before returning.
for asmx in 1.asmx Service.asmx; do
    curl -sf -o /dev/null --max-time 120 "http://127.0.0.1:8080/UFWeb/$asmx?wsdl" || { echo "UFWeb/$asmx does not answer" >&2; exit 1; }
done
echo "web services at http://127.0.0.1:8080/UFWeb/1.asmx and http://127.0.0.1:8080/UFWeb/Service.asmx"
