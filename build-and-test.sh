#!/usr/bin/env bash
# Builds every project of the solution and runs the tests (net48, under Mono on Linux).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build TorritixCommandUpdate.slnx -c Release
dotnet test tests/Tests.csproj -c Release --no-build
