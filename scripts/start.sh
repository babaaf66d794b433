#!/usr/bin/env bash
# Builds and runs GetAttFromMail against the local mail server and the SQL Server stand-in.
set -e
source "$(dirname "$0")/servers.sh"
cd "$root"
dotnet build src/GarraRex.csproj -v q -nologo
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo
start_servers
MONO_IOMAP=all mono src/bin/Debug/net48/GarraRex.exe
