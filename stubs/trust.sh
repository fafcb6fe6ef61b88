#!/usr/bin/env bash
# Stand-in setup: one certificate for the host names the app calls, trusted through SSL_CERT_DIR
# (stubs/.certs/trust: the system roots and this CA), and those names mapped to loopback in /etc/hosts.
# The Azure stand-in serves 127.0.0.1, the app builder service 127.0.0.2.
set -e
dir=$(cd "$(dirname "$0")" && pwd)/.certs
azure="app6-hub.azure-devices.net global.azure-devices-provisioning.net devicemodels.azure.com app6-central.azureiotcentral.com app6storage.blob.core.windows.net"
builder="platform.example"
if [ ! -f "$dir/trust/app6-standin-ca.pem" ]; then
  mkdir -p "$dir/trust"
  san="DNS:localhost,IP:127.0.0.1,IP:127.0.0.2"
  for n in $azure $builder; do san="$san,DNS:$n"; done
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=App6 stand-in CA" \
    -keyout "$dir/ca.key" -out "$dir/ca.pem" -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
  printf "subjectAltName=%s\nextendedKeyUsage=serverAuth\n" "$san" > "$dir/server.ext"
  openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.pem" -CAkey "$dir/ca.key" -CAcreateserial -days 3650 \
    -extfile "$dir/server.ext" -out "$dir/server.pem" 2>/dev/null
  openssl pkcs12 -export -in "$dir/server.pem" -inkey "$dir/server.key" -out "$dir/server.pfx" -passout pass:
  cp -L /etc/ssl/certs/*.pem "$dir/trust/" 2>/dev/null || true
  cp "$dir/ca.pem" "$dir/trust/app6-standin-ca.pem"
  openssl rehash "$dir/trust"
fi
for n in $azure; do grep -q " $n\$" /etc/hosts || echo "127.0.0.1 $n" >> /etc/hosts; done
for n in $builder; do grep -q " $n\$" /etc/hosts || echo "127.0.0.2 $n" >> /etc/hosts; done
echo "SSL_CERT_DIR=$dir/trust"
