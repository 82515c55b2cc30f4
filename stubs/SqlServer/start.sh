#!/bin/bash
# Stands in for SQL Server: installs PostgreSQL (and Mono) when missing, starts PostgreSQL, then builds and starts the
# SQL Server stand-in on 127.0.0.1:1433 in the background.
#   stubs/SqlServer/start.sh          start (does nothing when the stand-in already answers on 1433)
#   stubs/SqlServer/start.sh stop     stop the stand-in (PostgreSQL keeps running)
# The stand-in logs to ${TMPDIR:-/tmp}/sqlserver-standin.log.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run_dir=${TMPDIR:-/tmp}
pid_file="$run_dir/sqlserver-standin.pid"
log_file="$run_dir/sqlserver-standin.log"
pg_user=sqlserver
pg_password=sqlserver

listening() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

if [ "$1" = "stop" ]; then
    if [ -f "$pid_file" ]; then
        kill "$(cat "$pid_file")" 2>/dev/null || true
        rm -f "$pid_file"
    fi
    # Wait until the port is free, so a start right after this one finds it closed.
    for i in $(seq 1 20); do
        listening 1433 || break
        sleep 0.5
    done
    exit 0
fi

if listening 1433; then
    echo "SQL Server stand-in already answers on 127.0.0.1:1433."
    exit 0
fi

if ! ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1 || ! command -v mono >/dev/null; then
    apt-get update
    ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1 || apt-get install -y postgresql
    command -v mono >/dev/null || apt-get install -y mono-complete
fi

version=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | grep -q "^$version main "; then
    pg_createcluster "$version" main
fi
if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
    pg_ctlcluster "$version" main start
fi
for i in $(seq 1 30); do
    listening 5432 && break
    sleep 1
done

# The stand-in's own PostgreSQL login (a superuser: it creates databases, and lets 0/1 stand for false/true).
if [ "$(runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$pg_user'")" != "1" ]; then
    runuser -u postgres -- psql -q -c "CREATE ROLE $pg_user LOGIN SUPERUSER PASSWORD '$pg_password'"
fi

dotnet build "$here/SqlServer.csproj" -nologo -v q >/dev/null
export SQLSERVER_STANDIN_PG="Host=127.0.0.1;Port=5432;Username=$pg_user;Password=$pg_password"
nohup mono "$here/bin/Debug/SqlServerStandIn.exe" >"$log_file" 2>&1 &
echo $! >"$pid_file"
for i in $(seq 1 60); do
    if listening 1433; then
        echo "SQL Server stand-in answers on 127.0.0.1:1433 (log: $log_file)."
        exit 0
    fi
    if ! kill -0 "$(cat "$pid_file")" 2>/dev/null; then
        break
    fi
    sleep 1
done
echo "The SQL Server stand-in did not start:" >&2
cat "$log_file" >&2
exit 1
