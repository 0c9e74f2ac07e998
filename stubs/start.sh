#!/usr/bin/env bash
# Stand-in start command: builds the launcher into an install folder with the SelfPatcher stand-in beside it,
# starts the stand-in host, and runs the launcher against it on $DISPLAY (or on an Xvfb display it starts),
# through its self-update restart; stops the host (and Xvfb) once no launcher from the install folder runs.
#   stubs/start.sh          env: INSTALL_DIR (default ./install), STUB_HOST_PORT (default 8765), XVFB_DISPLAY (:99)
set -euo pipefail
REPO="$(cd "$(dirname "$0")/.." && pwd -P)"
INSTALL="${INSTALL_DIR:-$REPO/install}"
PORT="${STUB_HOST_PORT:-8765}"

dotnet publish "$REPO/GameLauncher/GameLauncher.csproj" -c Release -o "$INSTALL" --nologo -v quiet
INSTALL="$(cd "$INSTALL" && pwd -P)"
install -m 755 "$REPO/stubs/SelfPatcher" "$INSTALL/SelfPatcher"
VERSION_FILE="$INSTALL/LauncherData/Versions/Launcher_version.data"
if [ ! -f "$VERSION_FILE" ]; then  # first start only: the installed launcher is 1.0.0, the host offers 1.0.1
    mkdir -p "$(dirname "$VERSION_FILE")"
    printf '1.0.0' > "$VERSION_FILE"
fi

HOST_PID="" XVFB_PID=""
cleanup() {
    [ -n "$HOST_PID" ] && kill "$HOST_PID" 2>/dev/null || true
    [ -n "$XVFB_PID" ] && kill "$XVFB_PID" 2>/dev/null || true
}
trap cleanup EXIT
trap 'exit 130' INT TERM

python3 "$REPO/stubs/host/host.py" serve --port "$PORT" --root "$REPO/host" > "$INSTALL/host_log.txt" 2>&1 &
HOST_PID=$!
until (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do
    kill -0 "$HOST_PID" 2>/dev/null || { cat "$INSTALL/host_log.txt"; exit 1; }
    sleep 0.2
done
echo "Host: http://127.0.0.1:$PORT/ (folder $REPO/host, log $INSTALL/host_log.txt)"

if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY="${XVFB_DISPLAY:-:99}"
    Xvfb "$DISPLAY" -screen 0 1600x900x24 -nolisten tcp > "$INSTALL/xvfb_log.txt" 2>&1 &
    XVFB_PID=$!
    until [ -e "/tmp/.X11-unix/X${DISPLAY#:}" ]; do
        kill -0 "$XVFB_PID" 2>/dev/null || { cat "$INSTALL/xvfb_log.txt"; exit 1; }
        sleep 0.2
    done
    echo "Xvfb on $DISPLAY (screenshot: DISPLAY=$DISPLAY import -window root shot.png)"
fi

export GAMELAUNCHER_HOST_URL="http://127.0.0.1:$PORT/"
cd "$INSTALL"
"$INSTALL/GameLauncher" &
echo "Launcher started from $INSTALL; waiting for it (and its self-update restart) to end"
# The SelfPatcher starts a new launcher process with a new pid: wait until neither runs from the install folder.
while pgrep -f "(^| )$INSTALL/(GameLauncher|SelfPatcher)( |\$)" > /dev/null; do
    sleep 1
done
echo "Launcher ended; stopping the host"
