#!/usr/bin/env bash
# Ends the stand-ins that stubs/start.sh started (by the process ids it wrote).
cd "$(dirname "$0")"
for f in .run/*.pid; do
    [ -e "$f" ] || continue
    kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
done
