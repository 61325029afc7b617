#!/usr/bin/env bash
# Builds the program and its tests, brings up the network lab and runs the tests inside the
# namespace hm-app; the tests start the device stand-ins they need in hm-lab.
set -e
cd "$(dirname "$0")"
. ./setup.sh
dotnet build tests $build
ip netns exec hm-app dotnet test tests/bin/Debug/net48/hm_sec_cen_search_tool.Tests.dll
