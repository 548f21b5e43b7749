#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with xunit's console runner, then prints
# the totals as "N passed, N failed". Extra arguments go to the runner (e.g. -class NAME).
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Converter.slnx -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
mono "$runner" tests/Welletec.Pilot.Converter.Tests/bin/Debug/net48/Welletec.Pilot.Converter.Tests.dll "$@" | tee "$out"
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" |
  awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
rm -f "$out"
exit "$rc"
