#!/bin/bash
# Installs what is missing, starts the SFTP server, builds everything and runs all tests under
# Mono; fails when a test fails.
set -e
cd "$(dirname "$0")"
./setup.sh
dotnet build ZReportExport.slnx
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
