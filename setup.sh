# Shared by run.sh and test.sh (sourced): installs the Debian packages they need when missing,
# brings up the network lab (stubs/lab.sh) and starts Xvfb when DISPLAY is unset; on exit the
# lab goes down and Xvfb ends.
packages="mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb iproute2"
if ! dpkg -s $packages >/dev/null 2>&1; then
	apt-get update -q
	DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
build="-nologo -v q -nodeReuse:false -p:UseSharedCompilation=false"
lab=$PWD/stubs/lab.sh
xvfb=
trap '"$lab" down; [ -z "$xvfb" ] || kill $xvfb' EXIT
"$lab" up
if [ -z "$DISPLAY" ]; then
	display=91
	while [ -e /tmp/.X$display-lock ]; do display=$((display + 1)); done
	Xvfb :$display -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
	xvfb=$!
	export DISPLAY=:$display
	sleep 1
fi
