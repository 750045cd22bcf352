#!/usr/bin/env bash
# Builds RalleTra and its tests, runs them under Mono with the net48 xunit console runner
# (through xvfb-run where there is no display: the code uses Windows Forms), and ends with
# the line "N passed, N failed". Exits non-zero when a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/RalleTra.Tests/RalleTra.Tests.csproj -nologo -v q -c Debug
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=tests/RalleTra.Tests/bin/Debug/net48
wrap=()
[ -n "${DISPLAY:-}" ] || wrap=(xvfb-run -a -s "-screen 0 1600x1200x24")
set +e
# a fresh home: the program keeps its settings and data folders under the user's documents
HOME=$(mktemp -d) "${wrap[@]}" mono "$runner" "$out/RalleTra.Tests.dll" -noshadow -noappdomain "$@" | tee /tmp/ralletra-tests.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" /tmp/ralletra-tests.log | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ -n "$summary" ] && [ "$rc" = 0 ] && [ "$failed" = 0 ] && [ "$errors" = 0 ]
