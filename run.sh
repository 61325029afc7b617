#!/usr/bin/env bash
# Starts the program: builds it, brings up the network lab with two device stand-ins and runs it
# from its output folder inside the namespace hm-app.
# Usage: ./run.sh [--showmode] [--verbose] [--ignorestate]
set -e
cd "$(dirname "$0")"
. ./setup.sh
dotnet build src $build
"$lab" devices
cd src/bin/Debug/net48
ip netns exec hm-app mono hm_sec_cen_search_tool.exe "$@"
