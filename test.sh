#!/usr/bin/env bash
# Runs the xunit tests under Mono on a virtual display and closes with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$PWD/bin/registry"   # the device registry that build.sh copies from data/
xvfb-run -a mono "$runner" bin/Tests.dll -noshadow -parallel none -nonamespace Tests.Start -xml bin/test-results.xml "$@"
# Each test class of tests/Start runs the program's start in a process of its own: its model lives on (the program
# ends by power-off), so the process is ended once xunit has written its results.
classes=$(sed -n 's/^ *public class \([A-Za-z]*\) : InstrumentTest.*/\1/p' tests/Start/*.cs)
# A class whose virtual display could not be opened (a busy machine) runs once more; a class gets up to 400 s
# (the NMT start class alone takes about 200 s).
for c in $classes; do for try in 1 2; do
    rm -f bin/$c-results.xml
    setsid xvfb-run -a mono "$runner" bin/Tests.dll -noshadow -parallel none -class Tests.Start.$c -xml bin/$c-results.xml "$@" &
    pid=$!
    for i in $(seq 400); do [ -s bin/$c-results.xml ] && break; sleep 1; done
    sleep 1; kill -KILL -- -$pid 2>/dev/null
    grep -q "Could not open display" bin/$c-results.xml 2>/dev/null || break
done; done
python3 - $classes <<'PY'
import os, sys, xml.etree.ElementTree as ET
xmls = ["bin/test-results.xml"] + [f"bin/{c}-results.xml" for c in sys.argv[1:]]
runs = [ET.parse(x).getroot() for x in xmls if os.path.exists(x)]
p = sum(int(a.get("passed", 0)) for t in runs for a in t.iter("assembly")); f = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for t in runs for a in t.iter("assembly"))
f += len(xmls) - len(runs)
print(f"{p} passed, {f} failed")
sys.exit(1 if f or not p else 0)
PY
