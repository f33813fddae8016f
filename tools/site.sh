#!/bin/bash
# Serves an ASP.NET folder on http://127.0.0.1:PORT/: nginx in front of fastcgi-mono-server4,
# which runs with the folder as its working folder and MONO_IOMAP=all (the code joins paths
# with backslashes).
# Usage: tools/site.sh start FOLDER PORT | tools/site.sh stop PORT
set -e
run=/tmp/site-${3:-$2}
case "$1" in
start)
    dir=$(cd "$2" && pwd)
    mkdir -p "$run"
    cat > "$run/nginx.conf" <<CONF
user root;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    server {
        listen 127.0.0.1:$3;
        root $dir;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass unix:$run/fastcgi.sock;
        }
    }
}
CONF
    rm -f "$run/fastcgi.sock"
    (cd "$dir" && MONO_IOMAP=all setsid sh -c "echo \$\$ > $run/fastcgi.pid; exec fastcgi-mono-server4 /applications=/:. /socket=unix:$run/fastcgi.sock" \
        > "$run/fastcgi.log" 2>&1 &)
    nginx -c "$run/nginx.conf"
    for i in $(seq 60); do
        [ -S "$run/fastcgi.sock" ] && break
        sleep 1
    done
    curl -s -o /dev/null --max-time 120 "http://127.0.0.1:$3/" || true
    echo "serving $dir on http://127.0.0.1:$3/"
    ;;
stop)
    nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
    kill -- -"$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    ;;
*)
    echo "usage: $0 start FOLDER PORT | $0 stop PORT" >&2
    exit 2
    ;;
esac
