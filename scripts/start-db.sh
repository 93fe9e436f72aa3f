#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1:3306 with the user of example/App.config; harmless when run again.
set -eu
data=/var/tmp/purchases-mariadb
sock="$data/mysqld.sock"
command -v mariadbd >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server; }
[ -d "$data/mysql" ] || mariadb-install-db --user=root --datadir="$data" >/dev/null
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
    # MySql.Data 6.9 fails on connect without NO_NULL_COLLATION_IDS.
    nohup mariadbd --user=root --datadir="$data" --socket="$sock" --bind-address=127.0.0.1 --port=3306 \
        --old-mode=NO_NULL_COLLATION_IDS >"$data/server.log" 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb --socket="$sock" -e "CREATE USER IF NOT EXISTS 'purchases'@'localhost' IDENTIFIED BY 'purchases';
    GRANT ALL PRIVILEGES ON \`purchases%\`.* TO 'purchases'@'localhost';"
