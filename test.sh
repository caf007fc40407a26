#!/usr/bin/env bash
# Builds the tests and runs them under Mono; the last line says "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/SelraNia.Server.Tests.csproj -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
mono "$runner" tests/bin/Debug/net48/SelraNia.Server.Tests.dll -noshadow "$@" | tee "$out"
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" |
  awk '{ p += $1 - $2 - $3 - $4; f += $2 + $3 } END { printf "%d passed, %d failed\n", p, f }'
rm -f "$out"
exit $rc
