#!/bin/bash
# Builds the program and its tests, then runs every test under Mono on a virtual display.
set -o pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -v q -nologo || exit 1
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll -parallel none -noshadow | tee /tmp/vector-tests.log
rc=$?
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' /tmp/vector-tests.log | tail -1 | awk -F'[:,] *' '{ print $2 - $4 - $6 " passed, " $4 + $6 " failed" }'
exit $rc
