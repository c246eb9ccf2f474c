#!/usr/bin/env bash
# BelvaTia SmartService: ./run.sh start | stop | test | db | ask <client id> <request>
# The service runs from BELVATIA_RUN (default: its build folder) and takes everything from the startup.sys there:
# line 2 the database, line 3 the SQL Server stand-in's 127.0.0.1,port, lines 4-5 its user and password,
# line 6 the hub's URL.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
build=$root/src/bin/Debug/net48
run=${BELVATIA_RUN:-$build}
sqlstub=$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll
hubstub=$root/stubs/NotificationHub/bin/Debug/net10.0/NotificationHub.dll

install() {
    local miss=()
    command -v mono-service >/dev/null || miss+=(mono-complete)
    ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || miss+=(postgresql)
    if [ ${#miss[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${miss[@]}"
    fi
}

build() {
    dotnet build -v q -nologo "$root/src/BelvaTia.csproj"
    dotnet build -v q -nologo "$root/stubs/SqlServer/SqlServer.csproj"
    dotnet build -v q -nologo "$root/stubs/NotificationHub/NotificationHub.csproj"
    mkdir -p "$run/Doc"
    if [ "$run" != "$build" ]; then
        for f in "$build"/*.dll "$build"/*.exe "$build"/*.config "$build"/startup.sys; do
            [ "${f##*/}" = startup.sys ] && [ -e "$run/startup.sys" ] && continue
            cp "$f" "$run/"
        done
    fi
}

config() {
    mapfile -t sys < <(tr -d '\r' < "$run/startup.sys")
    database=${sys[1]} sqlport=${sys[2]##*,} uid=${sys[3]} pass=${sys[4]} hub=${sys[5]}
}

db() {
    install
    [ -e "$run/startup.sys" ] || build
    config
    local cluster
    cluster=$(pg_lsclusters -h | head -n 1)
    [ -n "$cluster" ] || { pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -n 1)" main; cluster=$(pg_lsclusters -h | head -n 1); }
    set -- $cluster
    [ "$4" = online ] || pg_ctlcluster "$1" "$2" start
    local sql="runuser -u postgres -- psql -p $3 -v ON_ERROR_STOP=1 -qtA"
    [ -n "$($sql -c "select 1 from pg_roles where rolname='$uid'")" ] || $sql -c "create role \"$uid\" login password '$pass'"
    if [ -z "$($sql -c "select 1 from pg_database where datname='$database'")" ]; then
        $sql -c "create database \"$database\" owner \"$uid\""
        PGPASSWORD=$pass psql -h 127.0.0.1 -p "$3" -U "$uid" -d "$database" -v ON_ERROR_STOP=1 -q -f "$root/stubs/SqlServer/schema.sql"
    fi
}

start() {
    build
    db
    stop
    local hubport=${hub#*://*:}; hubport=${hubport%%/*}
    setsid dotnet "$sqlstub" "$sqlport" >"$run/Doc/sqlserver.log" 2>&1 < /dev/null & echo $! > "$run/sqlserver.pid"
    setsid dotnet "$hubstub" --urls "http://127.0.0.1:$hubport" >"$run/Doc/hub.log" 2>&1 < /dev/null & echo $! > "$run/hub.pid"
    rm -f "$run/service.lock"
    LANG=en_GB.UTF-8 mono-service -l:"$run/service.lock" -d:"$run" "$run/BelvaTiaWinService.exe"
    echo "started: log in $run/Doc/BelvaTia$(date +%d%m%Y).txt"
}

stop() {
    local f
    for f in "$run/service.lock" "$run/sqlserver.pid" "$run/hub.pid"; do
        if [ -s "$f" ]; then
            local pid; pid=$(cat "$f")
            kill "$pid" 2>/dev/null || true
            for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
        fi
        rm -f "$f"
    done
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    db) db ;;
    ask) shift; [ -e "$run/startup.sys" ] && config; dotnet "$hubstub" ask "$@" --hub "${hub:-http://127.0.0.1:5000/notificationhub}" ;;
    test) install; build; dotnet test "$root/tests/BelvaTia.Tests.csproj" ;;
    *) echo "usage: $0 start|stop|test|db|ask <client id> <request>" >&2; exit 2 ;;
esac
