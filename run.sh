#!/usr/bin/env bash
# Starts the stand-in server (stubs/Server) on http://127.0.0.1:5080, which the `local` build's
# configuration points at, and the program; under Xvfb (display :99) when there is no display.
# Build first: dotnet build Zalvimex.sln. Arguments are passed to the program (e.g. --autostart).
set -uo pipefail
cd "$(dirname "$0")"
root=$(pwd)
export PATH="$root/stubs/bin:$PATH"
export ZALVIMEX_SIMULATED_PORTS="${ZALVIMEX_SIMULATED_PORTS:-/tmp/zalvimex-ports}"
data="${ZALVIMEX_SERVER_DATA:-/tmp/zalvimex-server}"
mkdir -p "$ZALVIMEX_SIMULATED_PORTS" "$data"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT

if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
  pids+=($!)
  export DISPLAY=:99
  echo "Xvfb on DISPLAY=:99 (screenshot: import -display :99 -window root shot.png)"
fi

dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:5080 \
  --user "${ZALVIMEX_USER:-alice}" --data "$data" &
pids+=($!)
for _ in $(seq 100); do curl -sf http://127.0.0.1:5080/health >/dev/null && break; sleep 0.2; done

dotnet src/Zalvimex/bin/Debug/net10.0/Zalvimex.dll "$@"
