#!/usr/bin/env bash
# Builds and tests the library under Mono, installing Mono first where it is missing, with the
# DynamoDB stand-in running for the tests and stopped after them.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
gcc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c
npm ci --prefix stubs/dynamodb
LD_LIBRARY_PATH="$PWD/stubs/user32" PING_ADDRESS=127.0.0.1 \
    stubs/dynamodb/run.sh dotnet test tests/AscentFunctions.Tests.csproj
