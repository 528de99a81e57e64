#!/usr/bin/env bash
# Builds the solution and runs every test; the test log is kept in test-results.log.
# Two moto servers stand in for S3 during the run: plain http for AwsS3Operations, https (with a
# certificate for 127.0.0.1 made here) for IDriveS3Operations. Both are stopped at the end.
set -u
cd "$(dirname "$0")"
free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
work=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$work"' EXIT

openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$work/cert.pem" > "$work/bundle.pem"

http_port=$(free_port)
https_port=$(free_port)
python3 -m moto.server -H 127.0.0.1 -p "$http_port" > "$work/moto-http.log" 2>&1 & pids+=($!)
python3 -m moto.server -H 127.0.0.1 -p "$https_port" -c "$work/cert.pem" -k "$work/key.pem" > "$work/moto-https.log" 2>&1 & pids+=($!)
for _ in $(seq 60); do
    curl -sf "http://127.0.0.1:$http_port/" >/dev/null && curl -sf --cacert "$work/cert.pem" "https://127.0.0.1:$https_port/" >/dev/null && break
    sleep 0.5
done
# AwsS3Operations never creates its bucket: it exists on the real account, so it is made here.
curl -sf -X PUT "http://127.0.0.1:$http_port/cyrevan" \
    -d '<CreateBucketConfiguration><LocationConstraint>eu-south-1</LocationConstraint></CreateBucketConfiguration>' >/dev/null

export AWS_ENDPOINT_URL_S3="http://127.0.0.1:$http_port"
export IDRIVE_S3_ADDRESS="127.0.0.1:$https_port"
export SSL_CERT_FILE="$work/bundle.pem"
dotnet test VELTEVIK.slnx 2>&1 | tee test-results.log
exit "${PIPESTATUS[0]}"
