#!/usr/bin/env bash
# Starts Back end (BackupRestoreDatabase.exe) with Mono and the stand-ins of stubs/: the SQL Server
# stand-in on its sample data (127.0.0.1,14330, login sa, password Sa2026pwd; data in run/data) and
# the installed product (registry key and configuration file). The arguments go to the program:
# none opens the login window, -S.. -U.. -P.. -B.. runs an unattended backup, -? shows the help.
set -e
cd "$(dirname "$0")"
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -v q -nologo > /dev/null
dotnet build src/BackupRestoreDatabase.csproj -c Release -v q -nologo > /dev/null
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/stubs/Product/registry"
mkdir -p run
if ! (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then
  mono stubs/SqlServer/bin/Release/SqlServerStandIn.exe 14330 Sa2026pwd run/data stubs/SqlServer/seed.sql > run/sqlserver.log 2>&1 &
  server=$!
  trap 'kill $server 2>/dev/null' EXIT
  for i in $(seq 50); do grep -q ready run/sqlserver.log 2>/dev/null && break; sleep 0.2; done
fi
# Windows Forms needs a display even unattended: without one, a virtual one (Xvfb) is used.
if [ -z "$DISPLAY" ]; then
  xvfb-run -a mono src/bin/Release/BackupRestoreDatabase.exe "$@"
else
  mono src/bin/Release/BackupRestoreDatabase.exe "$@"
fi
