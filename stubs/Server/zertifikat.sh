#!/usr/bin/env bash
# Makes the certificate of the stand-in for the company's web service (stubs/Server): a self-signed certificate for
# localhost that is its own trust anchor. Writes cert.pem and key.pem into the folder given and hashes the folder
# (openssl rehash), so a process started with SSL_CERT_DIR=/etc/ssl/certs:<folder> trusts it; the machine's trust
# store is not touched. Use a folder outside the checkout (e.g. mktemp -d); the files are not to be committed.
set -euo pipefail
ordner="${1:?Aufruf: zertifikat.sh <Ordner>}"
mkdir -p "$ordner"
konfig="$(mktemp)"
trap 'rm -f "$konfig"' EXIT
# CN=localhost alone would share its subject hash with other localhost certificates in /etc/ssl/certs (Debian's
# ssl-cert-snakeoil.pem), and OpenSSL's lookup by hash would stop at that one: O and a random OU keep the name unique.
cat > "$konfig" <<KONFIG
[req]
distinguished_name = dn
x509_extensions = ext
prompt = no
[dn]
O = CaltaRo Ersatz-Webdienst
OU = $(openssl rand -hex 8)
CN = localhost
[ext]
basicConstraints = critical, CA:TRUE
keyUsage = critical, digitalSignature, keyEncipherment, keyCertSign
extendedKeyUsage = serverAuth
subjectAltName = DNS:localhost, IP:127.0.0.1, IP:::1
subjectKeyIdentifier = hash
KONFIG
if ! ausgabe=$(openssl req -x509 -newkey rsa:2048 -nodes -days 365 -sha256 -config "$konfig" \
    -keyout "$ordner/key.pem" -out "$ordner/cert.pem" 2>&1); then
  echo "$ausgabe" >&2; exit 1
fi
chmod 600 "$ordner/key.pem"
# The hash link (<hash>.0 -> cert.pem) is what SSL_CERT_DIR looks up; rehash also reports key.pem as no certificate.
openssl rehash "$ordner" 2>/dev/null || true
ls "$ordner"/*.0 >/dev/null 2>&1 || c_rehash "$ordner" >/dev/null 2>&1 || true
ls "$ordner"/*.0 >/dev/null 2>&1 || { echo "Kein Hash-Link in $ordner (openssl rehash)" >&2; exit 1; }
echo "Zertifikat für localhost in $ordner (SSL_CERT_DIR=/etc/ssl/certs:$ordner)"
