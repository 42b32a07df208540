#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds the solution and runs all tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel xvfb xauth
fi
export MONO_IOMAP=all
dotnet build Security.sln
bash stubs/host-setup.sh
xvfb-run -a dotnet test Security.sln --no-build -m:1
