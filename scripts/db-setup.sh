#!/usr/bin/env bash
# Starts a private PostgreSQL 15 cluster for CashOut and (re)creates its two databases:
#   cashout     <- CashOut.Data/sql/cashout.sql     (tables, PA_* functions, seed rows)
#   compliance  <- CashOut.Data/sql/compliance.sql  (VW_SEL_GetResumenPersonas, empty)
# both owned by role cashout/cashout, reachable on 127.0.0.1:${CASHOUT_PGPORT:-55432} with password
# auth. Re-running keeps the cluster and drops/recreates the databases, so the seed is fresh.
# Run as root (initdb/postgres run as the postgres OS user) or as postgres itself.
set -euo pipefail

PGBIN=${CASHOUT_PGBIN:-/usr/lib/postgresql/15/bin}
PGDATA=${CASHOUT_PGDATA:-/tmp/cashout-pg}
PGPORT=${CASHOUT_PGPORT:-55432}
SQLDIR="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)/CashOut.Data/sql"

as_pg() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

[ -x "$PGBIN/initdb" ] || { echo "db-setup: $PGBIN/initdb not found" >&2; exit 1; }
for f in cashout.sql compliance.sql; do
    [ -f "$SQLDIR/$f" ] || { echo "db-setup: missing $SQLDIR/$f" >&2; exit 1; }
done

# 1. Cluster: create once (local socket trust for the postgres superuser, scram over TCP).
if [ ! -f "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA"
    [ "$(id -u)" = 0 ] && chown postgres:postgres "$PGDATA"
    chmod 700 "$PGDATA"
    as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres -E UTF8 --locale=C.UTF-8 \
        --auth-local=trust --auth-host=scram-sha-256 >/dev/null
    cat >>"$PGDATA/postgresql.conf" <<EOF
# cashout db-setup
listen_addresses = '127.0.0.1'
port = $PGPORT
unix_socket_directories = '$PGDATA'
password_encryption = 'scram-sha-256'
EOF
fi

# 2. Server: start unless already running.
if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
    as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w -t 60 start >/dev/null \
        || { echo "db-setup: server did not start; see $PGDATA/server.log" >&2; tail -20 "$PGDATA/server.log" >&2; exit 1; }
fi

# 3. Role and databases (as superuser over the private socket).
as_pg "$PGBIN/psql" -h "$PGDATA" -p "$PGPORT" -U postgres -d postgres -v ON_ERROR_STOP=1 -q <<'EOF'
SET client_min_messages = warning;
DO $$ BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'cashout') THEN
        CREATE ROLE cashout LOGIN PASSWORD 'cashout';
    ELSE
        ALTER ROLE cashout LOGIN PASSWORD 'cashout';
    END IF;
END $$;
DROP DATABASE IF EXISTS cashout WITH (FORCE);
DROP DATABASE IF EXISTS compliance WITH (FORCE);
CREATE DATABASE cashout OWNER cashout;
CREATE DATABASE compliance OWNER cashout;
EOF

# 4. Schemas and seed, as the cashout role over TCP.
export PGPASSWORD=cashout
"$PGBIN/psql" -h 127.0.0.1 -p "$PGPORT" -U cashout -d cashout -v ON_ERROR_STOP=1 -q -f "$SQLDIR/cashout.sql" >/dev/null
"$PGBIN/psql" -h 127.0.0.1 -p "$PGPORT" -U cashout -d compliance -v ON_ERROR_STOP=1 -q -f "$SQLDIR/compliance.sql" >/dev/null

echo "db-setup: PostgreSQL on 127.0.0.1:$PGPORT (data $PGDATA); databases cashout, compliance; user cashout/cashout"
