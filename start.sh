#!/usr/bin/env bash
# Starts the service on http://127.0.0.1:${PORT:-8080}/garlalinCashLightCtrl.asmx with its stand-ins,
# in the foreground; Ctrl-C (or TERM) stops everything it started.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
port=${PORT:-8080}
fcgi_port=${FCGI_PORT:-9000}
run="$root/run"
export MONO_IOMAP=all

dotnet build src/zalbeVo.csproj -v q -nologo
dotnet build stubs/Servers/Servers.csproj -v q -nologo

# The two databases, made from the shipped schema when they are missing.
for db in dbCassa dbCassaStorico; do
  [ -f "src/App_Data/$db.sqlite" ] || sqlite3 "src/App_Data/$db.sqlite" < src/App_Data/dbCassa.sql
done
mkdir -p src/print/extra src/print/comande src/print/scontrini src/print/storico src/log "$run/mail" "$run/central" "$run/nginx"
[ -f "$run/ciaomanager.json" ] || cp stubs/Servers/data/ciaomanager.json "$run/"
cp -rn stubs/Servers/data/central/. "$run/central/"

pids=()
cleanup() {
  trap - EXIT INT TERM
  [ -f "$run/nginx/nginx.pid" ] && kill "$(cat "$run/nginx/nginx.pid")" 2>/dev/null || true
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
  exit 0
}
trap cleanup EXIT INT TERM

standins="stubs/Servers/bin/Debug/net48/standins.exe"
mono "$standins" smtp 24 "$run/mail" & pids+=($!)
mono "$standins" ciaomanager 8091 "$run/ciaomanager.json" & pids+=($!)
mono "$standins" vies 8092 stubs/Servers/data/vies.txt & pids+=($!)
mono "$standins" central 8093 "$run/central" & pids+=($!)

(cd src && exec fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$fcgi_port) & pids+=($!)

cat > "$run/nginx/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  server {
    listen 127.0.0.1:$port;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi_port;
    }
  }
}
CONF
nginx -p "$run/nginx" -c "$run/nginx/nginx.conf" -g 'daemon off;' & pids+=($!)

for i in $(seq 1 120); do
  if curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/garlalinCashLightCtrl.asmx" | grep -q 200; then break; fi
  sleep 1
done
echo "Serving http://127.0.0.1:$port/garlalinCashLightCtrl.asmx"
wait
