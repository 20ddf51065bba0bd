#!/usr/bin/env bash
# Makes stand-in update packages: a copy of the update package stand-in (UpdatePackage.exe, built
# from this folder) with its identity block appended (format in Program.cs).
#
# Usage: make-package.sh [--standin UpdatePackage.exe] OUTPUT.exe Key=Value...
#   Keys: ReleaseID, Name, Version, ExitCode (default 0), Type, Class, Namespace, Match, Property
#   e.g. make-package.sh repo/FOLDER/NET01_A00.exe ReleaseID=NET01 Name="Network Driver" \
#          Version=10.0.1.5 Class=Win32_PnPSignedDriver 'Match=HardWareID=PCI\VEN_8086&DEV_15F3' \
#          Property=DriverVersion
# Prints "OUTPUT size=BYTES md5=HEX", the values a catalog entry for the package needs.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
standin=""
if [ "${1:-}" = "--standin" ]; then standin="$2"; shift 2; fi
if [ -z "$standin" ]; then
  for c in "$here"/bin/Release/net48/UpdatePackage.exe "$here"/bin/Debug/net48/UpdatePackage.exe; do
    if [ -f "$c" ]; then standin="$c"; break; fi
  done
fi
if [ $# -lt 1 ] || [ -z "$standin" ] || [ ! -f "$standin" ]; then
  echo "usage: $0 [--standin UpdatePackage.exe] OUTPUT.exe Key=Value..." >&2
  echo "(build the stand-in first: dotnet build $here)" >&2
  exit 2
fi
out="$1"; shift
block="$(mktemp)"
trap 'rm -f "$block"' EXIT
printf '#TORRITIX-UPDATE-PACKAGE\n' > "$block"
for kv in "$@"; do
  case "$kv" in
    *=*) printf '%s\n' "$kv" >> "$block" ;;
    *) echo "not Key=Value: $kv" >&2; exit 2 ;;
  esac
done
mkdir -p "$(dirname "$out")"
cp "$standin" "$out"
cat "$block" >> "$out"
printf '#END%010d\n' "$(wc -c < "$block")" >> "$out"
chmod +x "$out"
echo "$out size=$(wc -c < "$out") md5=$(md5sum "$out" | cut -d' ' -f1)"
