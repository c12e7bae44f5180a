#!/bin/sh
# Builds the site and the tests and runs every test under Mono (PostgreSQL must be up: db/setup.sh).
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$ROOT/stubs/FolderEDMSProvider.csproj" -nologo -v q
dotnet build "$ROOT/tests/Welririx.Tests.csproj" -nologo -v q
cd "$ROOT/tests/bin/Debug/net48"
MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Welririx.Tests.dll
