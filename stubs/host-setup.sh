#!/usr/bin/env bash
# Sets up the host stand-ins that the installer (003) expects of Windows, after the build:
# - regasm.exe in the runtime's folder (RuntimeEnvironment.GetRuntimeDirectory(), Mono's lib/mono/4.5):
#   the Redistributable stand-in, which prints what it was asked;
# - the App Paths key that Windows has and Mono's registry lacks (HKLM\Software\Microsoft\Windows\
#   CurrentVersion\App Paths), as the folder that Mono keeps it in.
set -euo pipefail
cd "$(dirname "$0")"
cp Redistributable/bin/${CONFIGURATION:-Debug}/net48/Redistributable.exe /usr/lib/mono/4.5/regasm.exe
mkdir -p "/etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/app paths"
