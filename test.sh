#!/usr/bin/env bash
# Builds the solution and runs the NUnit tests under Mono (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Picolino.slnx -nologo -v q
# DradeRia's forms need a display: Xvfb gives one. The last line repeats the summary plainly.
log=$(mktemp)
status=0
xvfb-run -a dotnet test tests/Picolino.Tests.csproj --no-build -nologo \
    --filter "FullyQualifiedName!~YouTube.Dynamic.Tests.DefaultTestSuite" | tee "$log" || status=$?
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\),.*/Tests: \2 passed, \1 failed, \3 skipped/p' "$log" | tail -1
rm -f "$log"
exit $status
