#!/usr/bin/env bash
# Builds, starts the stand-in Travco service on 127.0.0.1:8085, runs the example against it, and stops the stand-in.
set -e
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -v q -nologo
dotnet build stubs/TravcoServer/TravcoServer.csproj -v q -nologo
dotnet run --no-build --project stubs/TravcoServer -- 8085 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/8085) 2>/dev/null && break; sleep 0.2; done
dotnet run --no-build --project example
