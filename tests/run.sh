#!/usr/bin/env bash
# Builds both programs and runs the tests under Mono and Xvfb; prints "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export ALSA_CONFIG_PATH="$PWD/stubs/asound.conf"
# fewer collections, so fewer fonts freed on Mono's finalizer thread while the UI thread draws (libgdiplus is not safe there)
export MONO_GC_PARAMS=nursery-size=64m
dotnet build Dravinia.slnx -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# the tests get a home (Mono's HKCU and key store), a machine registry and a temp folder of their own, removed afterwards
sandbox=$(mktemp -d)
trap 'rm -rf "$sandbox"' EXIT
export HOME="$sandbox" MONO_REGISTRY_PATH="$sandbox/registry" TMPDIR="$sandbox"
status=0
passed=0
failed=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
    rm -f "$dll.xml"
    for try in 1 2; do
        xvfb-run -a mono "$runner" "$dll" -noappdomain -xml "$dll.xml"
        code=$?
        # a signal is Mono's native libraries crashing, not a test failing: run the assembly once more
        [ $code -ge 128 ] && [ $try -eq 1 ] && echo "mono ended with signal $((code - 128)) in $dll; running it again" && continue
        [ $code -ne 0 ] && status=1
        break
    done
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
