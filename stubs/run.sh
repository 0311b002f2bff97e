#!/usr/bin/env bash
# Starts the two stand-ins (stubs/sqlserver on 127.0.0.1:1433, stubs/discord on 127.0.0.1:5080),
# then Silkroad Discord Manager from src/ with src/settings.ini, which points at them.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/sqlserver -v q -nologo && dotnet build stubs/discord -v q -nologo && dotnet build src -v q -nologo
dotnet run --no-build --project stubs/sqlserver -- stubs/sqlserver/data &
SQL=$!
dotnet run --no-build --project stubs/discord &
DISCORD=$!
trap 'kill $SQL $DISCORD 2>/dev/null' EXIT
for port in 1433 5080; do
  until (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.5; done
done
cd src && dotnet run --no-build
