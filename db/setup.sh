#!/bin/bash
# Starts the local PostgreSQL 15 cluster, recreates the database "business" and loads db/schema.sql.
# The filer's files are named by the ids of the database dropped here, so they go with it.
set -euo pipefail
cd "$(dirname "$0")"
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1 -c \"alter user postgres password 'postgres'\" -c 'drop database if exists business' -c 'create database business'"
PGPASSWORD=postgres psql -h 127.0.0.1 -U postgres -d business -q -v ON_ERROR_STOP=1 -f schema.sql
rm -rf /tmp/business-filer
