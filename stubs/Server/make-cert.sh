#!/bin/sh
# Stand-in of the company server: makes its TLS certificate (a local CA and a server certificate for 127.0.0.1/localhost)
# in stubs/Server/cert/ and trusts the CA on this Debian machine (.NET on Linux trusts the system store).
# Usage: make-cert.sh [--no-trust]   (trusting needs root; the CA is kept and reused on later runs)
set -eu
dir="$(cd "$(dirname "$0")" && pwd)/cert"
mkdir -p "$dir"
cd "$dir"
if [ ! -f ca.key ] || [ ! -f ca.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=SoldeTor stub server CA" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
        -keyout ca.key -out ca.crt 2>/dev/null
fi
# A server certificate that this CA signed and that is valid for another 30 days is kept.
if [ ! -f server.key ] || ! openssl verify -CAfile ca.crt server.crt >/dev/null 2>&1 || ! openssl x509 -checkend 2592000 -noout -in server.crt >/dev/null; then
    printf '%s\n' "basicConstraints=critical,CA:FALSE" "keyUsage=critical,digitalSignature,keyEncipherment" \
        "extendedKeyUsage=serverAuth" "subjectAltName=IP:127.0.0.1,DNS:localhost" > server.ext
    openssl req -newkey rsa:2048 -nodes -sha256 -subj "/CN=127.0.0.1" -keyout server.key -out server.csr 2>/dev/null
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -sha256 -extfile server.ext -out server.crt 2>/dev/null
    rm -f server.csr server.ext
fi
chmod 600 ca.key server.key
echo "certificate: $dir/server.crt"
if [ "${1:-}" != "--no-trust" ]; then
    # Named after the CA's fingerprint, so the CAs of other checkouts on this machine stay trusted.
    trusted="/usr/local/share/ca-certificates/soldetor-stub-server-ca-$(openssl x509 -noout -fingerprint -sha256 -in ca.crt | cut -d= -f2 | tr -d : | cut -c1-16).crt"
    cp ca.crt "$trusted"
    update-ca-certificates >/dev/null
    echo "trusted: $trusted"
fi
