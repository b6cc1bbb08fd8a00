#!/usr/bin/env bash
# Builds the solution and runs the tests under mono.
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build MobileTrans.sln -nologo -v q
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/MobileTrans.Tests/bin/Debug/net48/MobileTrans.Tests.dll -parallel none "$@"
