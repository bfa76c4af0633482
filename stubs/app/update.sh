#!/bin/sh
# Stand-in for the updated application's post-update batch file (BatchFileName): it logs the
# version that the install copied into the application folder, in the post-update working folder.
echo "$(date '+%F %T') installed version $(cat "$(dirname "$0")/version.txt")" >> update.log
