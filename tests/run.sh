#!/usr/bin/env bash
# Builds the solution and runs every test under Mono inside Xvfb; installs what is missing first.
set -eu
cd "$(dirname "$0")/.."
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
[ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/x86_64-linux-gnu/libgdiplus.so.0 ] || need="$need libgdiplus"
command -v radicale >/dev/null || need="$need radicale"
if [ -n "$need" ]; then
  SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
  $SUDO apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq $need
fi
dotnet build WmOutlookAddin.sln -nologo -v q
export MONO_IOMAP=all
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
xvfb-run -a mono "$runner" tests/bin/Debug/net48/WmTests.dll -parallel none "$@"
