#!/usr/bin/env bash
# Builds both parts, GallaRia's example and the persistent-memory stand-in, then runs all tests.
set -e
cd "$(dirname "$0")"
dotnet build tests/Fenvivia.Tests.csproj
dotnet build src/applications/RegWrapper/GallaRiaExample/GallaRiaExample.csproj
# The stand-in library and its dllmap go beside every RpswDataCollector.exe the build made.
stub=stubs/FenviviaTerminalPersistentMemory
for exe in $(find . -path '*/bin/*' -name RpswDataCollector.exe); do
    gcc -shared -fPIC -o "$(dirname "$exe")/libFenviviaTerminalPersistentMemory.so" $stub/FenviviaTerminalPersistentMemory.c
    cp $stub/RpswDataCollector.exe.config "$(dirname "$exe")/"
done
MONO_IOMAP=all dotnet test tests/Fenvivia.Tests.csproj --no-build
