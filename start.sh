#!/usr/bin/env bash
# Starts peltanix on this machine: Azurite (blob storage) and the backend replacement in the
# background on 127.0.0.1, then the Android host (stubs/AndroidHost) in the foreground.
# Ctrl+C ends all three. Settings already set in the environment win over the defaults below.
set -e
cd "$(dirname "$0")"
[ -x stubs/node_modules/.bin/azurite-blob ] || npm ci --prefix stubs --no-audit --no-fund
dotnet build stubs/Server -v q -nologo >/dev/null
dotnet build stubs/AndroidHost -v q -nologo >/dev/null

blobs=$(mktemp -d)
stubs/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --skipApiVersionCheck --silent --location "$blobs" &
azurite=$!
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5080 >/dev/null &
server=$!
trap 'kill $azurite $server 2>/dev/null' EXIT
trap 'exit 130' INT TERM
until curl -s -o /dev/null http://127.0.0.1:5080/; do sleep 0.5; done

export PELTANIX_BACKEND_URL=${PELTANIX_BACKEND_URL:-http://127.0.0.1:5080}
export PELTANIX_WEATHER_HOST=${PELTANIX_WEATHER_HOST:-http://127.0.0.1:5080}
export PELTANIX_MAPS_HOST=${PELTANIX_MAPS_HOST:-http://127.0.0.1:5080}
export PELTANIX_USER_OID=${PELTANIX_USER_OID:-11111111-1111-1111-1111-111111111111}
export PELTANIX_POSITION=${PELTANIX_POSITION:-47.0707,15.4395}
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll
