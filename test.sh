#!/usr/bin/env bash
# Builds the solution and runs the NUnit tests under Mono (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Picolino.slnx -nologo -v q
# DradeRia's forms need a display: Xvfb gives one.
xvfb-run -a dotnet test tests/Picolino.Tests.csproj --no-build -nologo \
    --filter "FullyQualifiedName!~YouTube.Dynamic.Tests.DefaultTestSuite"
