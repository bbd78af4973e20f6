#!/usr/bin/env bash
# Stands in for the back end's DNS and certificates: points the host names the app talks to at
# this machine (/etc/hosts) and makes a local CA and one server certificate for all of them, with
# the CA added to the system's trusted certificates. The stand-in server (stubs/Server) reads the
# certificate from /var/lib/ixnovik-stub-server. Run as root; running it again changes nothing.
set -euo pipefail

names=(api.example tech.sync-host.example tech.vendor.example maps.googleapis.com broker.example)
dir=/var/lib/ixnovik-stub-server
trusted=/usr/local/share/ca-certificates/ixnovik-stub-ca.crt

if [[ $(id -u) -ne 0 ]]; then
  echo "setup.sh: run as root" >&2
  exit 1
fi

for name in "${names[@]}"; do
  if ! grep -Eq "^127\.0\.0\.1([[:space:]]+[^#[:space:]]+)*[[:space:]]+${name//./\\.}([[:space:]]|$)" /etc/hosts; then
    echo "127.0.0.1 $name" >> /etc/hosts
  fi
done

mkdir -p "$dir"
chmod 755 "$dir"
cd "$dir"

if [[ ! -s ca.key || ! -s ca.crt ]] || ! openssl x509 -in ca.crt -noout -checkend 86400 > /dev/null; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
    -subj "/CN=Ixnovik back-end stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2> /dev/null
  rm -f server.crt
fi
chmod 600 ca.key

# The server certificate is made again when it is missing, not signed by this CA, about to
# expire or short of one of the names.
valid=yes
if [[ -s server.key && -s server.crt ]] && openssl verify -CAfile ca.crt server.crt > /dev/null 2>&1 \
   && openssl x509 -in server.crt -noout -checkend 86400 > /dev/null; then
  for name in "${names[@]}"; do
    openssl x509 -in server.crt -noout -checkhost "$name" | grep -q "does match" || valid=no
  done
else
  valid=no
fi
if [[ $valid == no ]]; then
  san=$(printf 'DNS:%s,' "${names[@]}")
  openssl req -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=${names[0]}" 2> /dev/null
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -sha256 -days 825 -out server.crt \
    -extfile <(printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' "${san%,}") 2> /dev/null
  rm -f server.csr
fi
# The server key only serves these made-up names; test runs that are not root read it too.
chmod 644 server.key server.crt ca.crt

if ! cmp -s ca.crt "$trusted"; then
  mkdir -p "$(dirname "$trusted")"
  cp ca.crt "$trusted"
  update-ca-certificates > /dev/null
fi

echo "setup.sh: ${names[*]} -> 127.0.0.1; certificate in $dir"
