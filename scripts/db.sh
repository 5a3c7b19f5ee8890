#!/usr/bin/env bash
# Installs PostgreSQL when it is missing, starts it, creates the role ixdetec and a fresh database okul_servis
# (schema dbo first on its search path), then loads the T-SQL stand-in, the schema and any .sql files given.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
surum=$(ls /usr/lib/postgresql | sort -V | tail -1)
pg_lsclusters -h | grep -q "^$surum main" || pg_createcluster "$surum" main
pg_lsclusters -h | grep -q "^$surum main .* online" || pg_ctlcluster "$surum" main start

yonetici() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
yonetici -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'ixdetec') THEN CREATE ROLE ixdetec LOGIN PASSWORD 'ixdetec'; END IF; END \$\$"
yonetici -c "DROP DATABASE IF EXISTS okul_servis WITH (FORCE)"
yonetici -c "CREATE DATABASE okul_servis OWNER ixdetec"
yonetici -d okul_servis -c "CREATE SCHEMA dbo AUTHORIZATION ixdetec" -c "ALTER DATABASE okul_servis SET search_path = dbo, public"

for dosya in stubs/SqlServer.sql src/Database/OkulServisi.sql "$@"; do
    PGPASSWORD=ixdetec psql -q -v ON_ERROR_STOP=1 -h localhost -U ixdetec -d okul_servis -f "$dosya"
done
