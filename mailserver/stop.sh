#!/bin/bash
# Stops the mail server that start.sh started (by its pid file).
PIDF=$(dirname "$(cd "$(dirname "$0")" && pwd)")/run/mailserver/base/master.pid
[ -f "$PIDF" ] && kill "$(cat "$PIDF")" 2>/dev/null || { echo "mail server not running"; exit 0; }
for i in $(seq 50); do [ -f "$PIDF" ] || break; sleep 0.1; done
echo "mail server stopped"
