#!/bin/bash
# Starts the local IMAP server (dovecot.conf) if it is not running; state goes to run/mailserver/.
# --wipe empties the test user's mailbox first.
set -e
DIR=$(cd "$(dirname "$0")" && pwd)
RUN=$(dirname "$DIR")/run/mailserver
command -v dovecot >/dev/null || apt-get install -y dovecot-imapd || { apt-get update && apt-get install -y dovecot-imapd; }
mkdir -p "$RUN/mail"
[ "$1" = --wipe ] && rm -rf "$RUN/mail/macuser"
if [ -f "$RUN/base/master.pid" ] && kill -0 "$(cat "$RUN/base/master.pid")" 2>/dev/null; then
  echo "mail server already running"; exit 0
fi
[ -f "$RUN/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 \
  -addext subjectAltName=IP:127.0.0.1 -keyout "$RUN/key.pem" -out "$RUN/cert.pem" 2>/dev/null
echo 'macuser:{PLAIN}macpass' > "$RUN/passwd"
chown nobody: "$RUN/mail"
sed "s|@RUN@|$RUN|g" "$DIR/dovecot.conf" > "$RUN/dovecot.conf"
dovecot -c "$RUN/dovecot.conf"
for i in $(seq 50); do
  if (exec 3<>/dev/tcp/127.0.0.1/10993) 2>/dev/null; then echo "mail server on 127.0.0.1:10993"; exit 0; fi
  sleep 0.2
done
tail "$RUN/dovecot.log"; exit 1
