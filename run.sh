#!/usr/bin/env bash
# Sets up what the library needs on this machine (Debian's mono-complete, Azurite from npm), starts
# Azurite's blob service on 127.0.0.1:10000 with its data in a temporary folder, then
#   bash run.sh test                  builds and runs the tests
#   bash run.sh example HIGH [LOW]    builds and runs the example on that image pair
# and stops Azurite again. It fails when the build, a test or the example fails.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    sudo=$([ "$(id -u)" = 0 ] || echo sudo)
    $sudo apt-get update -q
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q mono-complete
fi
[ -x node_modules/.bin/azurite-blob ] || npm ci --no-audit --no-fund

data=$(mktemp -d)
node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$data" \
    --silent --disableTelemetry --skipApiVersionCheck &
azurite=$!
trap 'kill $azurite; wait $azurite || true; rm -rf "$data"' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null; do
    kill -0 $azurite
    sleep 0.2
done

case "${1:-}" in
    test)
        dotnet test tests ;;
    example)
        dotnet build example
        mono example/bin/Debug/net48/example.exe "${@:2}" ;;
    *)
        echo "usage: bash run.sh test | example HIGH [LOW]" >&2
        exit 2 ;;
esac
