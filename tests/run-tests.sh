#!/usr/bin/env bash
# Builds the library, the hub stand-in and the tests, then runs every test with the environment
# the USB tests need: Mono's emulated registry in a fresh folder, and the pty shim preloaded.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/MePOSConnect.Tests
export MONO_REGISTRY_PATH="$(mktemp -d)"
export LD_PRELOAD="$PWD/stubs/MePOSHub/bin/Debug/net48/libptyshim.so"
dotnet test tests/MePOSConnect.Tests --no-build "$@"
