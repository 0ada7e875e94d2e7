#!/usr/bin/env bash
# Starts the analyzer on this desktop ($DISPLAY) as a user would: builds it, puts the receivers
# stand-in on /dev/ttyUSB0 (layout: $1, default stubs/Receivers/layout.txt) and the WLG-CFG
# stand-in on /dev/ttyUSB1 (tags 1A05 type 2, 1B07 type 1), then runs RTLS.exe with Mono from the
# root folder in the network namespace "rtls", whose only interface is loopback, so the Modbus
# TCP slave binds 127.0.0.1:502 (a client reaches it with: ip netns exec rtls CLIENT).
# Stops the stand-ins when the window closes. Needs root (serial links in /dev, the namespace).
set -euo pipefail
cd "$(dirname "$0")"
layout=$(realpath "${1:-stubs/Receivers/layout.txt}")
dotnet build RTLS.sln -nologo -v q
app=$PWD/RTLS/bin/Debug/net48
stubs=$PWD/stubs
mkdir -p "$app/Log"
socat pty,raw,echo=0,link=/dev/ttyUSB0 "EXEC:\"mono $stubs/Receivers/bin/Debug/net48/Receivers.exe $layout\"" 2>>"$app/Log/receivers.txt" &
receivers=$!
socat pty,raw,echo=0,link=/dev/ttyUSB1 "EXEC:\"mono $stubs/WlgCfg/bin/Debug/net48/WlgCfg.exe 1A05:2 1B07:1\"" 2>>"$app/Log/wlgcfg.txt" &
wlgcfg=$!
trap 'kill $receivers $wlgcfg 2>/dev/null' EXIT
sleep 1
ip netns add rtls 2>/dev/null || true
ip netns exec rtls ip link set lo up
cd /
ip netns exec rtls env LD_PRELOAD="$app/libptymodem.so" mono "$app/RTLS.exe"
