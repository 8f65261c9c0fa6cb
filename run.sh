#!/usr/bin/env bash
# Starts the program under Mono with what it needs from stubs/: the registry key it reads, the
# last.fm stand-in (reached through http_proxy), and MONO_IOMAP for the code's backslash paths.
# Arguments go on to the program: ./run.sh debug, ./run.sh /u=<product code>
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/iTunesUtilities/bin/Debug/net48/iTunesUtilities.exe"
[ -f "$exe" ] || dotnet build "$here/iTunesUtilities.slnx" -v q -nologo || exit 1

export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$here/stubs/registry"
port="${LASTFM_PORT:-8642}"
python3 "$here/stubs/lastfm/lastfm.py" "$port" >> "${LASTFM_LOG:-/tmp/lastfm-standin.log}" 2>&1 &
lastfm=$!
trap 'kill $lastfm 2>/dev/null' EXIT
export http_proxy="http://127.0.0.1:$port"
mono "$exe" "$@"
