#!/usr/bin/env bash
# Builds the app, its stand-ins and the tests, then runs the tests (each test starts the
# replacement server in-process and drives the app on the stand-in phone).
set -euo pipefail
cd "$(dirname "$0")"
source stubs/Server/cert.sh
dotnet build dorsario.slnx -nologo -v q
if [ -d tests ]; then
  dotnet test tests --no-build -nologo
fi
