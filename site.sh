#!/bin/bash
# ./site.sh start: installs what is missing, builds and starts the site on http://127.0.0.1:8088/
# ./site.sh test: the same, then runs the tests.
set -e
cd "$(dirname "$0")"
missing=$(for p in mono-devel mono-fastcgi-server4 nginx-light libmono-sqlite4.0-cil; do dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$missing" ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests/Tests.csproj
pkill -f fastcgi-mono-server4 || true
[ -f /tmp/welririx-nginx.pid ] && kill "$(cat /tmp/welririx-nginx.pid)" 2>/dev/null || true
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > /tmp/welririx-fastcgi.log 2>&1 &
sed "s|ROOT|$PWD/src|" nginx.conf > /tmp/welririx-nginx.conf
sleep 1
nginx -c /tmp/welririx-nginx.conf
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8088/ && break; sleep 1; done
echo "Start page: http://127.0.0.1:8088/"
if [ "$1" = test ]; then
	mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Tests.dll
fi
