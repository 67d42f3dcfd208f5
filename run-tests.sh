#!/bin/bash
# Builds everything and runs the tests on a fresh database.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash db/setup.sh
dotnet build Business.slnx
dotnet test Business.slnx --no-build
