#!/bin/bash
# ./site.sh start: installs what is missing, builds and starts the site on http://127.0.0.1:8088/
# ./site.sh test: installs what is missing, builds, serves copies of the site on 8088 and 8089 and runs the tests.
set -e
cd "$(dirname "$0")"
missing=$(for p in mono-devel mono-fastcgi-server4 nginx-light libmono-sqlite4.0-cil; do dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$missing" ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests/Tests.csproj
pkill -f fastcgi-mono-server4 || true
pkill -f "nginx -c /tmp/welririx" || true
sleep 1
# serve ROOT PORT: the web root ROOT on http://127.0.0.1:PORT/, its fastcgi-mono-server4 on PORT+1000
serve() {
	nohup fastcgi-mono-server4 /applications=/:"$1" /socket=tcp:127.0.0.1:$(($2 + 1000)) > /tmp/welririx-$2-fastcgi.log 2>&1 &
	sed "s|ROOT|$1|; s|8088|$2|; s|9088|$(($2 + 1000))|" nginx.conf > /tmp/welririx-$2.conf
	sleep 1
	nginx -c /tmp/welririx-$2.conf
	for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:$2/ && break; sleep 1; done
}
if [ "$1" = test ]; then
	# The tests run on copies of the site with a database of their own: one as it is, one whose user has no rights.
	rm -rf /tmp/welririx-test /tmp/welririx-norights
	cp -r src /tmp/welririx-test
	rm -rf /tmp/welririx-test/App_Data
	cp -r /tmp/welririx-test /tmp/welririx-norights
	sed -i 's/"8427,8428"/""/' /tmp/welririx-norights/Web.config
	serve /tmp/welririx-test 8088
	serve /tmp/welririx-norights 8089
	packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
	mono "$packages"xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Tests.dll
else
	serve "$PWD/src" 8088
	echo "Start page: http://127.0.0.1:8088/"
fi
