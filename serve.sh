#!/usr/bin/env bash
# Serves an ASP.NET folder (the web site 027 or the WCF services site) on 127.0.0.1 with Mono's
# fastcgi-mono-server4 behind nginx, both from Debian. (Debian's xsp4 does not start under its Mono 6.8:
# TypeLoadException for Mono.Security.Protocol.Tls.PrivateKeySelectionCallback.)
#   ./serve.sh start <folder> <port>     ./serve.sh stop <port>
set -euo pipefail
cmd=${1:?start or stop}
if [ "$cmd" = start ]; then site=$(cd "${2:?folder}" && pwd); port=${3:?port}; else port=${2:?port}; fi
run=${TMPDIR:-/tmp}/galvevo-web-$port
fcgi_port=$((port + 10000))
if [ "$cmd" = stop ]; then
  for p in "$run"/fastcgi.pid "$run"/nginx-master.pid; do kill "$(cat "$p" 2>/dev/null)" 2>/dev/null || true; done
  rm -f "$run"/*.pid
  exit 0
fi
if ! command -v nginx >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y nginx-light mono-fastcgi-server4
fi
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
  access_log off;
  client_max_body_size 64m;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi_port;
      fastcgi_read_timeout 300s;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
export MONO_IOMAP=all MONO_THREADS_PER_CPU=25
# Each site compiles its pages in its own temporary folder, so sites served side by side do not remove each other's.
TMPDIR="$run" nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi_port > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nohup nginx -c "$run/nginx.conf" > "$run/nginx.out" 2>&1 &
echo $! > "$run/nginx-master.pid"
# Mono's WCF opens a service's host on its first request, and its request threads add to the host's Queue<T> without
# the lock its dispatcher takes from it under: the first requests, which wait for the host and then come at once, can
# lose one, which never gets an answer. So one request to each .svc (repeated while nginx answers 502, before the
# FastCGI server listens) opens them all before serve.sh returns. Each open service keeps two pool threads waiting and
# each request holds one while WCF answers it: MONO_THREADS_PER_CPU (above) lets the pool grow that far at once (Mono
# otherwise adds a thread every half second at most: the second of two first callers waited up to 4 s, eight 12 s).
warm() {
  local pids=""
  for svc in "$site"/*.svc; do
    [ -e "$svc" ] || continue
    (for i in $(seq 1 60); do
      case $(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/${svc##*/}") in 000|502) sleep 1 ;; *) break ;; esac
    done) & pids="$pids $!"
  done
  [ -z "$pids" ] || wait $pids
}
for i in $(seq 1 30); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && { warm; echo "Serving $site on http://127.0.0.1:$port/ (logs in $run)"; exit 0; }
  sleep 1
done
echo "The site did not start; see $run" >&2; exit 1
