#!/usr/bin/env bash
# Starts the stand-in server and the app in the stand-in host together: ./run.sh [DATA_FOLDER]
# The data folder (default: data) keeps the Preferences file and the server's state across starts.
# Commands are read from standard input, one a line (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
data="${1:-data}"
port="${LANVODOR_PORT:-5080}"
mkdir -p "$data"
dotnet build lanvodor.slnx -nologo -v q -clp:NoSummary >&2
dotnet stubs/server/bin/Debug/net10.0/server.dll --urls "http://127.0.0.1:$port" --state "$data/state.json" --Logging:LogLevel:Microsoft.AspNetCore=Warning >"$data/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do
  curl -s -o /dev/null "http://127.0.0.1:$port/auth.aspx" && break
  sleep 0.2
done
dotnet stubs/host/bin/Debug/net10.0/host.dll --backend "http://127.0.0.1:$port/" --data "$data"
