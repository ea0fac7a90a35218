#!/usr/bin/env bash
# Builds Suite.sln and runs every test project; ends with one line "N passed, N failed".
cd "$(dirname "$0")"
export MONO_IOMAP=all
gcc -shared -fPIC -O2 -o stubs/serial/libptyshim.so stubs/serial/ptyshim.c -ldl || exit 1
dotnet build Suite.sln -nologo -v:q || exit 1
log=$(mktemp)
LD_PRELOAD=$PWD/stubs/serial/libptyshim.so xvfb-run -a dotnet test Suite.sln --no-build -nologo -m:1 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
grep -E '^(Passed|Failed)!' "$log" | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 \1/' |
  awk '{p += $1; f += $2} END {printf "%d passed, %d failed\n", p, f}'
[ "$rc" = 0 ]
