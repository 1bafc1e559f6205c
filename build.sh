#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono. Windows Forms tests need a display (DISPLAY set, e.g. Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/kernel32/libkernel32.so stubs/kernel32/kernel32.c
dotnet build Janus.sln -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/bin/Debug/net48
mono "$runner" Tests.dll -parallel none -noshadow | tee ../../../../tests.log
awk -F'[:,]' '/Tests  Total/ { printf "%d passed, %d failed, %d skipped\n", $2-$4-$6-$8, $4+$6, $8 }' ../../../../tests.log
