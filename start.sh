#!/usr/bin/env bash
# Starts the server stand-in and the app on the console screen, with the run's settings (README, "Running the app").
set -euo pipefail
cd "$(dirname "$0")"
art=${ARTIFACTS:-artifacts}
dotnet build stubs/server --artifacts-path "$art" -nologo -v q -clp:NoSummary >&2
dotnet build example --artifacts-path "$art" -nologo -v q -clp:NoSummary >&2
mkdir -p "$art"/run
phone=$(realpath -m "${PHONE_HOME:-$art/phone}")
rm -f "$art"/run/server.log   # the wait below must not read the last run's ports
dotnet "$art"/bin/server/debug/server.dll 0 0 "$art"/run/s3 > "$art"/run/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
until grep -qs '^proxy ' "$art"/run/server.log; do
    kill -0 $server 2>/dev/null || { cat "$art"/run/server.log >&2; exit 1; }
    sleep 0.2
done
read -r _ proxy _ s3 _ < "$art"/run/server.log
HOME=$phone HTTP_PROXY=$proxy HTTPS_PROXY=$proxy NO_PROXY=127.0.0.1,localhost AWS_ENDPOINT_URL_S3=$s3 PHONE_GEOCODER=$proxy/geocoder \
    dotnet "$art"/bin/ixreNia.Example/debug/ixreNia.Example.dll
