#!/bin/sh
# Stands in for Windows Defender's command-line scanner (MpCmdRun.exe -Scan -ScanType 3 -File "path"
# -DisableRemediation), which can't be had here: it scans the file for the EICAR anti-virus test signature.
# Exit codes as the scanner's: 0 no threat, 2 threat found, 1 the file is missing.
while [ $# -gt 0 ]; do [ "$1" = "-File" ] && file="$2"; shift; done
[ -f "$file" ] || exit 1
grep -q 'EICAR-STANDARD-ANTIVIRUS-TEST-FILE' "$file" && exit 2
exit 0
