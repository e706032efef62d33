#!/usr/bin/env bash
# Starts DrasaNia under Mono with the stand-ins from stubs/: builds, starts the lobby and update
# server stand-in (log in lobby.log), gives Mono's registry the HKCU Run key that every Windows
# has, puts GeoIP.dat beside the program and runs `mono DrasaNia.exe` in its folder, with the
# receive-all stand-in preloaded. Without a desktop it starts Xvfb and trayer for the tray icon.
# Environment, all optional:
#   OUT            run from this folder, filled from the build output (files already there stay)
#   SERVE_DIR      folder the stand-in serves version.txt and DrasaNia.upd from
#   LOBBY_ADDRESS  address the stand-in listens on (default 127.0.0.1; * for every local one)
#   LOBBY_LOG      the stand-in's log file
# The program's exit code is this script's.
set -u
here=$(cd "$(dirname "$0")" && pwd)
bin=$here/src/bin/Debug/net48
out=${OUT:-$bin}
dotnet build "$here/src/DrasaNia.csproj" -nologo -v q >&2 || exit 1
dotnet build "$here/stubs/LobbyServer/LobbyServer.csproj" -nologo -v q >&2 || exit 1
if [ "$out" != "$bin" ]; then mkdir -p "$out" && cp -rn "$bin"/. "$out"/; fi
[ -f /usr/share/GeoIP/GeoIP.dat ] && cp -n /usr/share/GeoIP/GeoIP.dat "$out"/
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
trap 'exit 143' INT TERM
log=${LOBBY_LOG:-$here/lobby.log}
mono "$here/stubs/LobbyServer/bin/Debug/net48/LobbyServer.exe" "${SERVE_DIR:-$here/stubs/LobbyServer/www}" "${LOBBY_ADDRESS:-127.0.0.1}" 8088 > "$log" 2>&1 &
pids+=($!)
for _ in $(seq 50); do grep -q listening "$log" && break; sleep 0.2; done
if [ -z "${DISPLAY:-}" ]; then
  exec 3<> <(:)
  Xvfb -displayfd 3 -screen 0 1024x768x24 > /dev/null 2>&1 &
  pids+=($!)
  read -r display <&3
  export DISPLAY=:$display
  echo "display $DISPLAY"
  # trayer at times cannot open a display that Xvfb has just announced: it is started again until its panel shows
  for _ in $(seq 50); do
    xwininfo -name panel > /dev/null 2>&1 && break
    if [ -z "${tray:-}" ] || ! kill -0 "$tray" 2>/dev/null; then
      trayer --edge bottom --align right --widthtype request > /dev/null 2>&1 &
      tray=$!
      pids+=($tray)
    fi
    sleep 0.2
  done
  sleep 1
fi
cd "$out" || exit 1
LD_PRELOAD="$out/rcvall.so" MONO_IOMAP=all mono DrasaNia.exe &
pids+=($!)
wait $!
