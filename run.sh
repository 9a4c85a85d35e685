#!/usr/bin/env bash
# Builds and starts VioLet Composer with its stand-ins: the JACK dummy sound card and the phone-home
# server on 127.0.0.1 (the phone-home setting is pointed at it); under Xvfb when there is no display.
set -e
args=(); for a in "$@"; do args+=("$(realpath -m -- "$a")"); done
cd "$(dirname "$0")"
dotnet build WaveletTracker/WaveletTracker.csproj -nologo -v q
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
if ! pgrep -x jackd >/dev/null; then
	JACK_NO_AUDIO_RESERVATION=1 jackd -d dummy -r 44100 >/tmp/violet-jackd.log 2>&1 & pids+=($!)
	sleep 1
fi
python3 stubs/phonehome/phonehome.py 13666 /tmp/violet-phonehome.log & pids+=($!)
config="${XDG_CONFIG_HOME:-$HOME/.config}/VioLet Composer/config"
mkdir -p "$config"
grep -qs "^Server=" "$config/PhoneHome.cfg" || echo "Server=127.0.0.1" >> "$config/PhoneHome.cfg"
if [ -z "$DISPLAY" ]; then
	Xvfb :7 -screen 0 1280x900x24 >/dev/null 2>&1 & pids+=($!)
	export DISPLAY=:7
	sleep 1
fi
cd build && mono WaveletTracker.exe "${args[@]}"
