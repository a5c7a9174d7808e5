#!/usr/bin/env bash
# Starts what DbInterface needs on this machine: MariaDB holding db/schema.sql, and the stand-in for
# SQL Server (stubs/SqlServer) on 127.0.0.1. Installs mariadb-server with apt-get when it is missing.
# Safe to run twice: the database is made anew from db/schema.sql and the stand-in restarted.
# Settings: BACKEND_DB (database, default backend), SQLSERVER_STANDIN_PORT (default 1433).
set -euo pipefail
cd "$(dirname "$0")/.."
db_name="${BACKEND_DB:-backend}"
port="${SQLSERVER_STANDIN_PORT:-1433}"
out=stubs/SqlServer/bin/standin

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mariadbd-safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
    for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb <<SQL
DROP DATABASE IF EXISTS \`$db_name\`;
CREATE DATABASE \`$db_name\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
CREATE USER IF NOT EXISTS 'backend'@'127.0.0.1' IDENTIFIED BY 'backend';
GRANT ALL ON \`$db_name\`.* TO 'backend'@'localhost', 'backend'@'127.0.0.1';
SQL
mariadb "$db_name" < db/schema.sql

dotnet build stubs/SqlServer -c Release -o "$out" --nologo -v q
if [ -f "$out.pid" ]; then
    kill "$(cat "$out.pid")" 2>/dev/null || true
    sleep 1
fi
nohup dotnet "$out/SqlServer.dll" --port "$port" >"$out.log" 2>&1 &
echo $! >"$out.pid"
for _ in $(seq 60); do
    kill -0 "$(cat "$out.pid")" 2>/dev/null || break
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "SQL Server stand-in answering on 127.0.0.1,$port (database $db_name)"
        exit 0
    fi
    sleep 0.5
done
echo "the stand-in did not answer; see $out.log" >&2
exit 1
