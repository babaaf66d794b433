#!/usr/bin/env bash
# Builds everything, starts the local servers the tests need, and runs the tests under Mono.
set -e
source "$(dirname "$0")/servers.sh"
cd "$root"
dotnet build GarraRex.slnx
start_servers --wipe
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/GarraRex.Tests --no-build "$@"
