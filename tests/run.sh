#!/usr/bin/env bash
# Builds the tests and runs them with xunit's console runner under Mono (needs a display: xvfb-run).
set -e
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
cd tests/bin/Debug/net48
MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Tests.dll -noshadow -parallel none "$@"
