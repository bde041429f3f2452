#!/usr/bin/env bash
# Builds everything and runs all tests under Mono inside a virtual display.
# Prints the totals as "N passed, N failed" and exits non-zero when a test fails.
set -u
cd "$(dirname "$0")"
dotnet build ZaltaNix.slnx -v q -nologo || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=$(mktemp)
# The tests run with a new home folder: Mono keeps the registry there, so no stored setting counts.
home=$(mktemp -d)
HOME="$home" MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none 2>&1 | tee "$out"
summary=$(grep -E "Total: [0-9]+" "$out" | tail -1)
rm -rf "$out" "$home"
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
