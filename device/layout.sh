#!/usr/bin/env bash
# Lays out the device folders that DorleTra Clock and DorleTra Weather use, with a copy of the blank
# placeholder icon (blank.png beside this script) under every name the code reads. Art is not shipped.
set -eu
icon="$(cd "$(dirname "$0")" && pwd)/blank.png"
root="/My Documents/DorleTra"
put() { mkdir -p "$1"; for name in "${@:2}"; do cp "$icon" "$1/$name.png"; done; }
for dir in Hour Minute_0 Minute_1; do rm -f "$root/Clock Icons/$dir/current.png"; done
put "$root/Clock Icons/Hour" $(seq 0 23)
put "$root/Clock Icons/Minute_0" $(seq 0 5)
put "$root/Clock Icons/Minute_1" $(seq 0 9)
put "$root/Weather Icons" $(seq -w 0 44)
put "$root/Weather Icons/Temperature Icons" $(seq 0 9) blank_number degree blank_degree
mkdir -p "$root/Weather Icons/Current" "/Program Files/DorleTra Weather"
