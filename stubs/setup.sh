#!/bin/bash
# Stand-in hosts: a local Firebird 3.0 server holding P21's database (p21.sql) and VisualLog's
# interface database (vlog.sql), both created afresh, SYSDBA's password set to masterkey.
set -e
cd "$(dirname "$0")"
DATA=/var/lib/firebird/3.0/data
if ! command -v isql-fb >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y firebird3.0-server
fi
if ! pgrep -x fbguard >/dev/null; then
    mkdir -p /run/firebird3.0 && chown firebird:firebird /run/firebird3.0
    su firebird -s /bin/sh -c "/usr/sbin/fbguard -daemon -forever"
fi
until (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; do sleep 1; done
. /etc/firebird/3.0/SYSDBA.password
rm -f $DATA/p21.fdb $DATA/vlog.fdb
for DB in p21 vlog; do
    { echo "SET NAMES UTF8; CREATE DATABASE 'localhost:$DATA/$DB.fdb' USER 'SYSDBA' PASSWORD '$ISC_PASSWORD' DEFAULT CHARACTER SET WIN1252;"
      cat $DB.sql; echo "ALTER USER SYSDBA PASSWORD 'masterkey'; COMMIT;"; } | isql-fb -q -b
    ISC_PASSWORD=masterkey
done
sed -i 's/^ISC_PASSWORD=.*/ISC_PASSWORD="masterkey"/' /etc/firebird/3.0/SYSDBA.password
