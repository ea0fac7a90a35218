#!/usr/bin/env bash
# Stand-in for a serial cable: makes a pseudo-terminal pair whose ends are the links $1 (the port
# the program opens, with LD_PRELOAD=stubs/serial/libptyshim.so) and $2 (the device's side, read
# and written by a test or a try). Runs until killed.
rm -f "$1" "$2"
exec socat pty,raw,echo=0,link="$1" pty,raw,echo=0,link="$2"
