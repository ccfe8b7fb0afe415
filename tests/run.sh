#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under mono (xunit.runner.console's net48 runner).
set -e
cd "$(dirname "$0")/.."
dotnet build Backend.sln -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
mono "${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/Tests.dll -noshadow -parallel none "$@"
