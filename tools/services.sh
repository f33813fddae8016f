#!/bin/bash
# Starts (or stops) what the examples and tests need, on loopback only:
# - MariaDB on 127.0.0.1:3307 with a data folder of its own, the database geoenviron made anew
#   from 003_WsGESubstitute/schema.sql, and the user geo (password geo);
# - an SMTP server (python3-aiosmtpd) on 127.0.0.1:25 that prints each mail to /tmp/smtp.log.
# Usage: tools/services.sh start | stop
set -e
run=/tmp/geo-services
schema=$(cd "$(dirname "$0")/.." && pwd)/003_WsGESubstitute/schema.sql
case "$1" in
start)
    mkdir -p "$run"
    if [ ! -d "$run/db/mysql" ]; then
        mariadb-install-db --user=root --datadir="$run/db" > "$run/install.log" 2>&1
    fi
    setsid mariadbd --user=root --datadir="$run/db" --socket="$run/db.sock" --pid-file="$run/db.pid" \
        --bind-address=127.0.0.1 --port=3307 > "$run/db.log" 2>&1 &
    for i in $(seq 60); do
        mariadb --socket="$run/db.sock" -e "SELECT 1" > /dev/null 2>&1 && break
        sleep 1
    done
    mariadb --socket="$run/db.sock" <<SQL
DROP DATABASE IF EXISTS geoenviron;
CREATE DATABASE geoenviron;
CREATE USER IF NOT EXISTS 'geo'@'localhost' IDENTIFIED BY 'geo';
GRANT ALL ON geoenviron.* TO 'geo'@'localhost';
SQL
    mariadb --socket="$run/db.sock" geoenviron < "$schema"
    : > /tmp/smtp.log
    setsid /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Debugging >> /tmp/smtp.log 2>&1 &
    echo $! > "$run/smtp.pid"
    sleep 1
    echo "MariaDB on 127.0.0.1:3307, SMTP on 127.0.0.1:25 (mails in /tmp/smtp.log)"
    ;;
stop)
    kill "$(cat "$run/smtp.pid" 2>/dev/null)" 2>/dev/null || true
    kill "$(cat "$run/db.pid" 2>/dev/null)" 2>/dev/null || true
    ;;
*)
    echo "usage: $0 start | stop" >&2
    exit 2
    ;;
esac
