#!/usr/bin/env bash
# Starts the server stand-in and the app on the console screen, with the run's settings (README, "Running the app").
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/server -nologo -v q -clp:NoSummary >&2
dotnet build example -nologo -v q -clp:NoSummary >&2
mkdir -p artifacts/run
phone=$(realpath -m "${PHONE_HOME:-artifacts/phone}")
dotnet artifacts/bin/server/debug/server.dll 0 0 artifacts/run/s3 > artifacts/run/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
until grep -q '^proxy ' artifacts/run/server.log; do
    kill -0 $server 2>/dev/null || { cat artifacts/run/server.log >&2; exit 1; }
    sleep 0.2
done
read -r _ proxy _ s3 _ < artifacts/run/server.log
HOME=$phone HTTP_PROXY=$proxy HTTPS_PROXY=$proxy NO_PROXY=127.0.0.1,localhost AWS_ENDPOINT_URL_S3=$s3 \
    dotnet artifacts/bin/ixreNia.Example/debug/ixreNia.Example.dll
