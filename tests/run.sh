#!/usr/bin/env bash
# Builds both programs and runs the tests under Mono and Xvfb; prints "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export ALSA_CONFIG_PATH="$PWD/stubs/asound.conf"
dotnet build Dravinia.slnx -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
passed=0
failed=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
    xvfb-run -a mono "$runner" "$dll" -noappdomain -xml "$dll.xml" || status=1
    if [ -f "$dll.xml" ]; then
        read -r t f < <(python3 -c 'import sys,xml.etree.ElementTree as E;a=E.parse(sys.argv[1]).getroot().find("assembly");print(a.get("total"),int(a.get("failed"))+int(a.get("errors")))' "$dll.xml")
        passed=$((passed + t - f))
        failed=$((failed + f))
    else
        status=1
    fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && exit $status || exit 1
