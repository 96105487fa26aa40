#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests with xunit's console runner
# under Mono (windows need a display: run it under xvfb-run where there is none).
set -e
cd "$(dirname "$0")/.."
dotnet build tests/BackupRestoreDatabase.Tests/BackupRestoreDatabase.Tests.csproj -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/BackupRestoreDatabase.Tests/bin/Release/BackupRestoreDatabase.Tests.dll -parallel none
