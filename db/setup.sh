#!/bin/sh
# Starts PostgreSQL 15, creates the welririx role and database when missing and loads the
# schema and seed (both idempotent).
set -e
cd "$(dirname "$0")"
pg_ctlcluster 15 main start 2>/dev/null || true
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else sudo -u postgres "$@"; fi; }
as_postgres psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname='welririx'" | grep -q 1 ||
	as_postgres psql -qc "CREATE ROLE welririx LOGIN PASSWORD 'welririx'"
as_postgres psql -qtAc "SELECT 1 FROM pg_database WHERE datname='welririx'" | grep -q 1 ||
	as_postgres psql -qc "CREATE DATABASE welririx OWNER welririx"
PGPASSWORD=welririx psql -q -h 127.0.0.1 -U welririx -d welririx -v ON_ERROR_STOP=1 -f schema.sql -f seed.sql
