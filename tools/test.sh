#!/usr/bin/env bash
# Builds the solution and runs every test under Mono.
set -eo pipefail
. "$(dirname "$0")/env.sh"
cd "$root"
dotnet test FileInspection.sln "$@"
