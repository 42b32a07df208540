#!/usr/bin/env bash
# Sets up the host stand-ins that the installer (003) expects of Windows, after the build:
# - regasm.exe in the runtime's folder (RuntimeEnvironment.GetRuntimeDirectory(), Mono's lib/mono/4.5):
#   the Redistributable stand-in, which prints what it was asked;
# - the App Paths key that Windows has and Mono's registry lacks (HKLM\Software\Microsoft\Windows\
#   CurrentVersion\App Paths), as the folder that Mono keeps it in;
# - for the upload server stand-in (001's crash reports go over HTTPS): a certificate for its host,
#   crashreports.example, with its key where the stand-in reads it, trusted by the host's (and Mono's)
#   certificate store.
set -euo pipefail
cd "$(dirname "$0")"
cp Redistributable/bin/${CONFIGURATION:-Debug}/net48/Redistributable.exe /usr/lib/mono/4.5/regasm.exe
mkdir -p "/etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/app paths"
if [ ! -f /etc/ssl/private/crashreports.example.pfx ] || [ ! -f /usr/local/share/ca-certificates/crashreports.example.crt ]; then
    key=$(mktemp)
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=crashreports.example \
        -addext subjectAltName=DNS:crashreports.example -keyout "$key" \
        -out /usr/local/share/ca-certificates/crashreports.example.crt 2>/dev/null
    # Mono reads only the older PKCS#12 ciphers
    openssl pkcs12 -export -inkey "$key" -in /usr/local/share/ca-certificates/crashreports.example.crt \
        -out /etc/ssl/private/crashreports.example.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
    rm -f "$key"
    update-ca-certificates >/dev/null
fi
