#!/usr/bin/env bash
# Builds the solution and runs every test. On aarch64 the tests run as linux-x64 under qemu,
# since Rhino3dm's native library does not load on this Debian's Arm64 (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SpaceFill.sln
if [ "$(uname -m)" = "x86_64" ]; then
    dotnet test SpaceFill.sln --no-build
    exit 0
fi
if ! command -v qemu-x86_64-static >/dev/null || [ ! -e /lib64/ld-linux-x86-64.so.2 ]; then
    dpkg --add-architecture amd64
    apt-get update
    apt-get install -y qemu-user-static libc6:amd64 libstdc++6:amd64 libicu72:amd64 libssl3:amd64 zlib1g:amd64
fi
out="$(mktemp -d)"
dotnet publish tests/SpaceFill.Tests -r linux-x64 --self-contained -o "$out"
DOTNET_EnableWriteXorExecute=0 qemu-x86_64-static "$out/SpaceFill.Tests"
