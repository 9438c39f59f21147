#!/usr/bin/env bash
# Starts the stub server on this machine, then the app (examples/AndroidHost) pointed at it; Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
port=47443
dotnet build ZalroDex.sln -nologo -v q -clp:NoSummary -p:WarningLevel=0
dotnet stubs/Server/bin/Debug/net10.0/ZalroDex.Server.dll --urls "https://localhost:$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
export ZALRODEX_API_URL="https://localhost:$port"
export ZALRODEX_CLIENT_CREDENTIALS="emFscm9kZXgtYXBwOnphbHJvZGV4LXNlY3JldA=="
export SSL_CERT_FILE="$PWD/stubs/Server/localhost.crt"
until curl -so /dev/null --cacert "$SSL_CERT_FILE" "$ZALRODEX_API_URL/"; do kill -0 $server; sleep 0.3; done
dotnet examples/AndroidHost/bin/Debug/net10.0/AndroidHost.dll
