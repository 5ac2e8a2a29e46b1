#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a fresh data folder (port 14330, as the
# tests' App.config names), runs the tests and stops the stand-in.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build RelojChecador.slnx -v q -nologo || exit 1
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll --port 14330 --data "$data" > "$data.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$data" "$data.log"' EXIT
for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
kill -0 $server 2>/dev/null || { cat "$data.log"; echo "the SQL Server stand-in did not start"; exit 1; }
# The tray program's tests need a display: Xvfb when there is none.
display=()
[ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null && display=(xvfb-run -a)
"${display[@]}" dotnet test RelojChecador.slnx --no-build "$@"
