#!/usr/bin/env bash
# Builds everything into bin/: the native stand-ins of stubs/native (one lib<folder>.so per folder,
# linked under every spelling of the DLL name that the code imports) and the solution.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
for dir in stubs/native/*/; do
  name=$(basename "$dir")
  gcc -shared -fPIC -O1 -o "bin/lib$name.so" "$dir"*.c -lpthread
  # Mono looks for lib<Name>.so with the case of the DllImport string: link each spelling used.
  { grep -rhoiE "\"$name(\\.dll)?\"" --include=*.cs . 2>/dev/null || true; } | tr -d '"' | sort -u |
    while read -r spelling; do
      for link in "$spelling" "${spelling%.[dD][lL][lL]}"; do
        [ "$link" = "$name" ] || ln -sf "lib$name.so" "bin/lib$link.so"
      done
    done
done
# The program's data goes beside it: DSP recordings of the front-end simulator, the apps folder with
# the factory-default data, the device registry; at the first build the data folder is installed from
# the factory defaults, as the update tool does.
cp -r data/. bin/
[ -d bin/2270Data ] || cp -r "data/BKAPPS/BasicEnv/DefaultData/Flash Disk/2270Data" bin/
dotnet build BasicEnv.slnx -nologo -v q -clp:ErrorsOnly
