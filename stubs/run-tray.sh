#!/usr/bin/env bash
# Starts the tray with the stand-ins it needs: the update feed (stubs/feed, zipped and served on
# localhost:8000 by Debian's python3), a mail sink on localhost:8025 (Debian's python3-aiosmtpd,
# printing each message) and the updated application's folder (stubs/app, as ./app). It runs in the
# build output, which holds AdminSettings.xml and SetupSettings.xml; arguments go to WeltaVan.exe.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$here/../src/bin/Debug/net48
feed=$(mktemp -d)
cp "$here"/feed/*.txt "$here"/feed/*.html "$feed"
for v in 101 102; do (cd "$here/feed/$v" && /usr/bin/python3 -m zipfile -c "$feed/$v.zip" *); done
/usr/bin/python3 -m http.server 8000 --bind 127.0.0.1 --directory "$feed" >/dev/null 2>&1 &
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:8025 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
for port in 8000 8025; do
  until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
done
mkdir -p "$out/app"
cp "$here/app/update.sh" "$out/app/"
chmod +x "$out/app/update.sh"
cd "$out"
mono WeltaVan.exe "$@"
