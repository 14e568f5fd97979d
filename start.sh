#!/usr/bin/env bash
# Builds the app and serves it at http://127.0.0.1:8080/ (fastcgi-mono-server4 behind nginx), with the
# school stand-in on 127.0.0.1:8081; runs in the foreground, Ctrl-C or SIGTERM stops all it started.
set -e
cd "$(dirname "$0")"
hash fastcgi-mono-server4 nginx sqlite3 2>/dev/null ||
  { apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -yq mono-complete mono-fastcgi-server4 nginx-light sqlite3; }
dotnet build src -v q -nologo
mkdir -p src/App_Data
[ -f src/App_Data/DB.db ] || sqlite3 src/App_Data/DB.db < src/Models/schema.sql
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
python3 stubs/school/server.py 8081 &
http_proxy=http://127.0.0.1:8080 fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/src/" -c "$PWD/nginx.conf" &
wait
