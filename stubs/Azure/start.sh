#!/usr/bin/env bash
# Starts the Azure stand-in (IoT Hub, DPS, file upload, IoT Central, model repository) with a sample device, DPS scope and IoT Central app.
set -e
dir=$(cd "$(dirname "$0")" && pwd)
bash "$dir/../trust.sh"
exec dotnet run --project "$dir/Azure.csproj" -- \
  --device phone1=cGhvbmUxLWtleS1mb3ItdGhlLWF6dXJlLXN0YW5kLWlu \
  --scope 0ne00A6DE51 \
  --enrollment phone2=cGhvbmUyLWVucm9sbG1lbnQta2V5LWZvci10aGUtc3RhbmQtaW4= \
  --group Z3JvdXAtZW5yb2xsbWVudC1rZXktZm9yLXRoZS1zdGFuZC1pbg== \
  --central app6-central=YXBwNi1jZW50cmFsLWFwaS1rZXktZm9yLXRoZS1zdGFuZC1pbg== \
  "$@"
