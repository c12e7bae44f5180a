#!/bin/sh
# Starts the program: PostgreSQL with the schema and seed, the build, and the site on
# http://127.0.0.1:8080/ (fastcgi-mono-server4 behind nginx). `./start.sh stop` stops the site.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
mkdir -p "$RUN/nginx"
stop() {
	[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
	[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
	rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"
}
stop
[ "$1" = stop ] && exit 0
"$ROOT/db/setup.sh"
dotnet build "$ROOT/src/Welririx.csproj" -nologo -v q
dotnet build "$ROOT/stubs/FolderEDMSProvider.csproj" -nologo -v q
mkdir -p "$ROOT/src/App_Data/EDMS/Upload"
sed -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" "$ROOT/nginx.conf" > "$RUN/nginx.conf"
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9001 \
	>"$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" -p "$RUN/nginx"
echo "Site on http://127.0.0.1:8080/"
