#!/usr/bin/env bash
# Builds the program, then runs it under Mono from another folder against a fresh registry folder per case.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q || exit 1
passed=0 failed=0
uninstall=LocalMachine/software/microsoft/windows/currentversion/uninstall
key="$uninstall/{ad8a2fa1-06e7-4b0d-927d-6e54b3d31028}"

tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
fresh() { reg=$(mktemp -d -p "$tmp"); }
entry() { # writes the key, with DisplayVersion $1 when given
  mkdir -p "$reg/$key"
  { echo '<values>'
    [ -n "$1" ] && printf '<value name="DisplayVersion"\ntype="string">%s</value>\n' "$1"
    echo '</values>'; } > "$reg/$key/values.xml"
}
exe=$PWD/bin/Debug/net48/Program.exe
run() { out=$(cd "$tmp" && PROCESSOR_ARCHITECTURE=$1 MONO_REGISTRY_PATH=$reg mono "$exe" 2>&1); }
check() { # name, a line that must be printed, a pattern that must not be
  if grep -qxF -- "$2" <<<"$out" && ! grep -q -- "$3" <<<"$out"; then
    passed=$((passed + 1))
  else
    failed=$((failed + 1)); echo "FAIL: $1"; echo "$out"
  fi
}

fresh; run x86
check "not 64-bit" " -- Arch is not 64 bit. Nothing to do here." "Installing"
fresh; entry 8.0.61000; run AMD64
check "already installed" " -- VC Redist x64 is already installed" "Installing"
check "installed version is printed" " -- Microsoft Visual C++ 2005 Redistributable (x64) version: 8.0.61000" "Installing"
fresh; run AMD64
check "missing key installs" " -- Done" "Exception"
fresh; entry 8.0.50727.42; run AMD64
check "other version installs" " -- Done" "already installed"
fresh; mkdir -p "$reg/$(dirname "$uninstall")"; touch "$reg/$uninstall"; run AMD64
check "installer fails" " -- Failed to install. Got exitcode: 1" "Done"
fresh; entry; run AMD64
check "no DisplayVersion installs" " -- Done" "Exception"

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
