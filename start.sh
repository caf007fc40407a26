#!/usr/bin/env bash
# Start (or `./start.sh stop`) the ASP.NET app: fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT.
set -euo pipefail
REPO="$(cd "$(dirname "$0")" && pwd)"
PORT="${PORT:-8080}"; FCGI_PORT="${FCGI_PORT:-9000}"; RUN="$REPO/run"

stop() {
  for p in nginx fastcgi; do
    pid="$(cat "$RUN/$p.pid" 2>/dev/null || true)"
    if [ -n "$pid" ] && kill "$pid" 2>/dev/null; then
      for _ in $(seq 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
      echo "stopped $p ($pid)"
    fi
    rm -f "$RUN/$p.pid"
  done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi

APPROOT="$(cd "${APPROOT:-$REPO/src}" && pwd)"
stop >/dev/null 2>&1 || true
mkdir -p "$RUN/tmp"
MONO_IOMAP=all nohup setsid fastcgi-mono-server4 /applications=/:"$APPROOT" \
  /socket=tcp:127.0.0.1:"$FCGI_PORT" /printlog=True /loglevels=Standard \
  </dev/null >"$RUN/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"

sed -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" -e "s|@ROOT@|$APPROOT|g" \
    -e "s|@RUN@|$RUN|g" "$REPO/nginx.conf" >"$RUN/nginx.conf"
nginx -e "$RUN/nginx-error.log" -p "$RUN" -c "$RUN/nginx.conf"   # writes $RUN/nginx.pid itself

for _ in $(seq 60); do
  code=$(curl -s -o /dev/null -m 5 -w '%{http_code}' "http://127.0.0.1:$PORT/" || true)
  case "$code" in 000|502|503|504) sleep 1 ;; *) echo "up: http://127.0.0.1:$PORT/ ($code)"; exit 0 ;; esac
done
echo "timed out waiting for http://127.0.0.1:$PORT/ (see $RUN/*.log)" >&2; exit 1
