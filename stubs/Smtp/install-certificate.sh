#!/usr/bin/env bash
# Makes the SMTP stand-in's certificate (for localhost and 127.0.0.1, issued by a small CA of its own) and
# has the machine trust that CA, so SmtpClient's STARTTLS checks pass with no check turned off. Run as root.
set -euo pipefail
dir=/usr/local/share/smtp-standin
[ -f "$dir/server.crt" ] && [ -f /usr/local/share/ca-certificates/smtp-standin-ca.crt ] && exit 0
mkdir -p "$dir"
cd "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SMTP stand-in CA" \
  -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
  -keyout ca.key -out ca.crt 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout server.key -out server.csr 2>/dev/null
printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile server.ext -out server.crt 2>/dev/null
chmod 644 server.key
cp ca.crt /usr/local/share/ca-certificates/smtp-standin-ca.crt
update-ca-certificates >/dev/null
