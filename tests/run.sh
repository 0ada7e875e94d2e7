#!/usr/bin/env bash
# Builds the solution and runs every test under Xvfb with Mono, in a network namespace of its own
# whose only interface is loopback (so this machine's address is 127.0.0.1), with the serial-line
# stand-in (stubs/native/ptymodem.c) preloaded so Mono can open the pseudo-terminal serial ports.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build RTLS.sln -nologo -v q
out=$PWD/tests/RTLS.Tests/bin/Debug/net48
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
unshare -n sh -c "ip link set lo up && xvfb-run -a -s '-screen 0 1300x850x24' env LD_PRELOAD=$out/libptymodem.so timeout 1200 mono $runner $out/RTLS.Tests.dll -parallel none -noshadow" 2>&1 | tee /tmp/rtls-tests.log
status=${PIPESTATUS[0]}
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/rtls-tests.log | tail -1 \
  | awk -F'[:,] *' '{ printf "%d passed, %d failed, %d skipped\n", $2 - $4 - $6 - $8, $4 + $6, $8 }'
exit $status
