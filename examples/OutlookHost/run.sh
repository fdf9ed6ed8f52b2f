#!/usr/bin/env bash
# Starts the workspace stand-in on port 8080, then the host example for a profile:
#   bash examples/OutlookHost/run.sh <profile> [seconds]
# The stand-in stops when the host ends.
set -eu
cd "$(dirname "$0")/../.."
dotnet build WmOutlookAddin.sln -nologo -v q
exec 3> >(mono stubs/WorkspaceServer/bin/Debug/net48/WorkspaceServer.exe 8080)
sleep 3
MONO_IOMAP=all mono examples/OutlookHost/bin/Debug/net48/OutlookHost.exe "$@"
exec 3>&-
