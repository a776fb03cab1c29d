#!/bin/bash
# Stand-in bench (stub, not part of the program): lays the serial cable as a socat
# pseudo-terminal pair, powers the board stand-in on its far end and starts the program,
# which lists PROGRAM_PORT in its port selector. Arguments go to the program ([type]).
# Settings: PROGRAM_PORT (/dev/ttyUSB90), BOARD_PORT (/dev/ttyUSB91), BOARD_VERSIONS ("1.02 E_200967_A").
cd "$(dirname "$0")/.." || exit 1
PROGRAM_PORT=${PROGRAM_PORT:-/dev/ttyUSB90}
BOARD_PORT=${BOARD_PORT:-/dev/ttyUSB91}
make -s -C stubs || exit 1
dotnet build -v q src/App_MajS160Distrib >/dev/null && dotnet build -v q stubs/BoardStub >/dev/null || exit 1
export LD_PRELOAD=$PWD/stubs/bin/libmodemlines.so

socat pty,raw,echo=0,link="$PROGRAM_PORT" pty,raw,echo=0,link="$BOARD_PORT" &
SOCAT=$!
trap 'kill $BOARD $SOCAT 2>/dev/null' EXIT
while [ ! -e "$PROGRAM_PORT" ] || [ ! -e "$BOARD_PORT" ]; do sleep 0.1; done
mono stubs/BoardStub/bin/Debug/net48/BoardStub.exe "$BOARD_PORT" ${BOARD_VERSIONS:-1.02 E_200967_A} &
BOARD=$!
sleep 1
mono src/App_MajS160Distrib/bin/Debug/net48/App_MajS160Distrib.exe "$@"
