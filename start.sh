#!/usr/bin/env bash
# Starts the replacement server in the background (its console goes to server.log, the OTPs
# it "sends" included), then the app on the stand-in phone in this terminal. Arguments are
# handed to the server, e.g. ./start.sh --latest-version 3.0
set -euo pipefail
cd "$(dirname "$0")"
source stubs/Server/cert.sh
dotnet build dorsario.slnx -nologo -v q
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --users stubs/Server/users.csv "$@" > server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/8543) 2>/dev/null && break
  sleep 0.2
done
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
