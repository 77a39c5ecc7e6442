# Sourced by test.sh, start.sh and .ci/run. Makes the replacement server's self-signed
# certificate for IP 127.0.0.1 once (.cert/, not tracked), and exports SSL_CERT_FILE: the
# system's roots plus that certificate, so the app's HttpClient trusts the server.
cert_root=$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)/.cert
mkdir -p "$cert_root"
if [ ! -f "$cert_root/server.crt" ] || [ ! -f "$cert_root/server.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$cert_root/server.key" -out "$cert_root/server.crt" 2>/dev/null
fi
cat /etc/ssl/certs/ca-certificates.crt "$cert_root/server.crt" > "$cert_root/bundle.pem"
export SSL_CERT_FILE="$cert_root/bundle.pem"
export SERVER_CERT="$cert_root/server.crt" SERVER_KEY="$cert_root/server.key"
