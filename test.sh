#!/usr/bin/env bash
# Runs the xunit tests under Mono on a virtual display and closes with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$PWD/bin/registry"   # the device registry that build.sh copies from data/
xvfb-run -a mono "$runner" bin/Tests.dll -noshadow -parallel none -xml bin/test-results.xml "$@"
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
t = ET.parse("bin/test-results.xml").getroot()
p = sum(int(a.get("passed", 0)) for a in t.iter("assembly")); f = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in t.iter("assembly"))
print(f"{p} passed, {f} failed")
sys.exit(1 if f or not p else 0)
PY
