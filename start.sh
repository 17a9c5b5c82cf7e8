#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:8080/ : MariaDB (schema loaded when the databases are
# missing), the build, the game server stand-in on ws://127.0.0.1:8095/, fastcgi-mono-server4 and
# nginx. Run again to restart with a new build.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)

if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi
mysql -e 'use houtai_config' 2>/dev/null || mysql < "$root/sql/schema.sql"

dotnet build "$root/src/houtai.csproj" -nologo -v q
dotnet build "$root/stubs/AsyncPages/AsyncPages.csproj" -nologo -v q -o "$root/stubs/bin"
dotnet build "$root/stubs/GameServer/GameServer.csproj" -nologo -v q -o "$root/stubs/bin"
cp "$root/stubs/bin/AsyncPages.dll" "$root/src/bin/"

for pid in /tmp/houtai-gameserver.pid /tmp/houtai-fastcgi.pid; do
  [ -f $pid ] && kill "$(cat $pid)" 2>/dev/null || true
done
[ -f /tmp/houtai-nginx.pid ] && nginx -c /tmp/houtai-nginx.conf -s stop 2>/dev/null || true
sleep 1

nohup mono "$root/stubs/bin/GameServer.exe" ws://127.0.0.1:8095 >/tmp/houtai-gameserver.log 2>&1 &
echo $! >/tmp/houtai-gameserver.pid
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >/tmp/houtai-fastcgi.log 2>&1 &
echo $! >/tmp/houtai-fastcgi.pid

cat >/tmp/houtai-nginx.conf <<NGINX
pid /tmp/houtai-nginx.pid;
error_log /tmp/houtai-nginx-error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
NGINX
nginx -c /tmp/houtai-nginx.conf

for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Suggest.aspx || true)
  [ "$code" != 000 ] && [ "$code" != 502 ] && break
  sleep 1
done
echo "site on http://127.0.0.1:8080/"
