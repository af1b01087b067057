#!/usr/bin/env bash
# Builds the whole solution and runs the tests under Mono.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Installer.sln
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/Installer.Tests/bin/Debug/net48/Installer.Tests.dll -parallel none
