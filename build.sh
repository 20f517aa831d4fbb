#!/usr/bin/env bash
# Builds both parts, then runs all tests.
set -e
cd "$(dirname "$0")"
dotnet build tests/Fenvivia.Tests.csproj
MONO_IOMAP=all dotnet test tests/Fenvivia.Tests.csproj --no-build
