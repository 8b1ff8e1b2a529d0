#!/usr/bin/env bash
# Starts the launcher on this machine with the stand-ins of stubs/: builds everything, puts
# stubs/launcher-settings.json beside WelviNo.Launcher.exe, runs the WelviNo exchange stand-in on
# 127.0.0.1:5080 while the launcher runs, and starts the launcher under Mono with the link it is given.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/WelviNo.Launcher.slnx" -nologo -v q
cp "$root/stubs/launcher-settings.json" "$root/src/bin/Debug/net48/"

mono "$root/stubs/ExchangeServer/bin/Debug/net48/ExchangeServer.exe" &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
    sleep 0.1
done

mono "$root/src/bin/Debug/net48/WelviNo.Launcher.exe" "$@"
