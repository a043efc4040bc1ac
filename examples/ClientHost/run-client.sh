#!/usr/bin/env bash
# Starts the CDN stand-in (stubs/Cdn, https://127.0.0.1:14480/ serving cdn/) and the game-server
# stand-in (stubs/GameServer, 127.0.0.1:14445 sending gameserver.script), then the client host.
# server.json's cluster_url points at the CDN; the cluster JSON it serves points at the game
# server. The CDN's self-signed certificate is trusted through SSL_CERT_FILE. user:// is a fresh
# folder each run. Argument: frames to run (default 300, about 5 s); 0 runs until Ctrl+C.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$here/../.."
frames="${1:-300}"
[ "$frames" = 0 ] && frames=-1
work="$(mktemp -d)"
pids=()
cleanup() { for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done; rm -rf "$work"; }
trap cleanup EXIT

for p in stubs/Cdn stubs/GameServer examples/ClientHost; do
    dotnet build "$root/$p" -v q -nologo > "$work/build.log" || { cat "$work/build.log"; exit 1; }
done

bin=bin/Debug/net10.0
dotnet "$root/stubs/Cdn/$bin/Cdn.dll" 14480 "$here/cdn" "$work/cdn.pem" > >(sed -u 's/^/[cdn] /') 2>&1 &
pids+=($!)
dotnet "$root/stubs/GameServer/$bin/GameServer.dll" 14445 "$here/gameserver.script" > >(sed -u 's/^/[game-server] /') 2>&1 &
pids+=($!)
for _ in $(seq 100); do [ -s "$work/cdn.pem" ] && break; sleep 0.1; done

cd "$here/$bin"
SSL_CERT_FILE="$work/cdn.pem" GODOT_USER_DIR="$work/user" dotnet ClientHost.dll "$frames"
