#!/bin/bash
# Starts the web application as IIS would host it: fastcgi-mono-server4 (127.0.0.1:9471) serving
# SpeechService.Web behind nginx (http://127.0.0.1:8471/, stubs/nginx/nginx.conf).
# Logs and pid files go to run/web/. Ctrl-C (or SIGTERM) stops both.
set -e
REPO="$(cd "$(dirname "$0")/../.." && pwd)"
RUN_DIR="$REPO/run/web"
mkdir -p "$RUN_DIR"
export MONO_IOMAP=all

fastcgi-mono-server4 /applications=/:"$REPO/SpeechService.Web" /socket=tcp:127.0.0.1:9471 \
    /logfile="$RUN_DIR/fastcgi.log" /loglevels=Standard > "$RUN_DIR/fastcgi.out" 2>&1 &
FASTCGI_PID=$!
nginx -p "$REPO/" -c stubs/nginx/nginx.conf -e run/web/nginx-error.log &
NGINX_PID=$!

stop() {
    kill "$NGINX_PID" "$FASTCGI_PID" 2>/dev/null || true
    wait "$NGINX_PID" "$FASTCGI_PID" 2>/dev/null || true
}
trap 'stop; exit 0' INT TERM
echo "web app on http://127.0.0.1:8471/ (fastcgi pid $FASTCGI_PID, nginx pid $NGINX_PID); Ctrl-C stops"
wait -n "$NGINX_PID" "$FASTCGI_PID" || true
stop
