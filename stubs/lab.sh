#!/usr/bin/env bash
# The network lab, a stand-in for the device's network: the program runs in the namespace hm-app,
# the device stand-ins (stubs/device.py) in hm-lab, joined by a veth pair in 10.77.0.0/24.
#   lab.sh up           make both namespaces
#   lab.sh devices      start two devices in hm-lab; received files go to /tmp/hm-lab/device1 and device2
#   lab.sh reset N      press the reset button of device N
#   lab.sh down         stop the devices and remove the namespaces
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=/run/hm-lab
case "$1" in
up)
	"$0" down
	ip netns add hm-app
	ip netns add hm-lab
	ip link add hm-app0 type veth peer name hm-lab0
	ip link set hm-app0 netns hm-app
	ip link set hm-lab0 netns hm-lab
	ip -n hm-app addr add 10.77.0.1/24 dev hm-app0
	ip -n hm-lab addr add 10.77.0.11/24 dev hm-lab0
	ip -n hm-lab addr add 10.77.0.12/24 dev hm-lab0
	for ns in hm-app hm-lab; do
		ip -n $ns link set lo up
		ip -n $ns link set ${ns}0 up
	done
	ip -n hm-app route add 224.0.0.0/4 dev hm-app0
	mkdir -p /etc/netns/hm-app $run
	printf '127.0.0.1 localhost\n224.0.0.1 all-systems.mcast.net\n10.77.0.11 device1.lab\n10.77.0.12 device2.lab\n' >/etc/netns/hm-app/hosts
	: >/etc/netns/hm-app/resolv.conf
	;;
devices)
	# Device 1's firmware sorts below the version in config.xml, device 2's is at it.
	for n in 1 2; do
		firmware=1.1.0; [ $n = 2 ] && firmware=1.2.0
		rm -rf /tmp/hm-lab/device$n
		ip netns exec hm-lab python3 "$here/device.py" --ip 10.77.0.1$n --serial SN0000000$n --firmware $firmware --dir /tmp/hm-lab/device$n &
		echo $! >$run/device$n.pid
	done
	;;
reset)
	kill -USR1 "$(cat $run/device$2.pid)"
	;;
down)
	pkill -f "$here/device.py" || true
	ip netns del hm-app 2>/dev/null || true
	ip netns del hm-lab 2>/dev/null || true
	rm -rf /etc/netns/hm-app $run
	;;
*)
	echo "usage: $0 up|devices|reset N|down" >&2
	exit 2
	;;
esac
