# Sourced by start.sh and test.sh: starts the local mail server and the SQL Server stand-in, and stops only what it started.
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
started_mail=; started_sql=

start_servers() {
    if ! (exec 3<>/dev/tcp/127.0.0.1/10993) 2>/dev/null; then
        bash "$root/mailserver/start.sh" "$@" && started_mail=1
    fi
    if ! (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then
        mkdir -p "$root/run/sqldata"
        mono "$root/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" 14330 "$root/src/Database/MacList.sql" "$root/run/sqldata" \
            > "$root/run/sqlserver.log" 2>&1 &
        started_sql=$!
        for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
    fi
}

stop_servers() {
    [ -n "$started_sql" ] && kill "$started_sql" 2>/dev/null
    [ -n "$started_mail" ] && bash "$root/mailserver/stop.sh"
    return 0
}
trap stop_servers EXIT
