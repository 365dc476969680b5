#!/usr/bin/env bash
# Starts the plug-in on the stand-in host: builds the example and the device stand-in, starts the
# device on the port of the plug-in's settings, plays the input file and stops the device.
#   bash example/run.sh [input.json] [device options, e.g. --gsc 2210 or --no-attention]
# The device starts with the settings' PIN, the tax labels A=20, B=10, G=0 and status code 1500
# (PIN required) unless other device options are given. Its own log goes to $TMPDIR/esdc.log.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
input=$(realpath "${1:-$root/example/sample.json}")
shift || true
# The plug-in's own DI host logs to the console; the POS shows no console, so only its warnings.
export Logging__LogLevel__Default=${Logging__LogLevel__Default:-Warning}

dotnet build "$root/example/DrabeDex.Example.csproj" -nologo -v q > /dev/null
dotnet build "$root/stubs/Esdc/Esdc.csproj" -nologo -v q > /dev/null

exe=$root/example/bin/Debug/net48/DrabeDex.Example.exe
setting() { grep -A1 "name=\"$1\"" "$exe.config" | sed -n 's:.*<value>\(.*\)</value>.*:\1:p'; }
port=$(setting Port)
device_options=("$@")
[ ${#device_options[@]} -gt 0 ] || device_options=(--gsc 1500)

log=${TMPDIR:-/tmp}/esdc.log
mono "$root/stubs/Esdc/bin/Debug/net48/Esdc.exe" --port "$port" --pin "$(setting PinCode)" \
  --tax A=20 --tax B=10 --tax G=0 "${device_options[@]}" > "$log" 2>&1 &
device=$!
trap 'kill $device 2>/dev/null || true' EXIT
for _ in $(seq 100); do
  (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.1
done

cd "$(dirname "$exe")"
mono "$exe" "$input"
echo "(the device stand-in's log: $log)"
