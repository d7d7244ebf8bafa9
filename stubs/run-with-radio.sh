#!/usr/bin/env bash
# Starts stand-ins: socat links /dev/ttyUSB0 to a pseudo-terminal where the radio stand-in
# (stubs/Radio) acts as the radio's bootloader, then starts the program in a mount namespace whose
# /sys/class/tty shows ttyUSB0, so that the refresh button lists /dev/ttyUSB0.
# Run as root from the project root, under an X display: stubs/run-with-radio.sh [--handshake N]
set -eu
work=$(mktemp -d)
mkdir "$work/received"
dotnet build -v q -o "$work/radio-bin" stubs/Radio >/dev/null
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$work/radio" &
socat_pid=$!
trap 'kill ${radio_pid:-} $socat_pid 2>/dev/null; rm -f /dev/ttyUSB0' EXIT
while [ ! -e "$work/radio" ]; do sleep 0.1; done
dotnet "$work/radio-bin/Radio.dll" "$work/radio" "$work/received" "$@" &
radio_pid=$!
echo "The radio stand-in writes what it receives into $work/received"
unshare -m sh -c 'mount -t tmpfs tmpfs /sys/class/tty && mkdir -p /sys/class/tty/ttyUSB0/device/tty && exec dotnet run --project src'
