#!/usr/bin/env bash
# Builds the program, then runs its tests (./run.sh test) or starts it (./run.sh start) under Mono,
# inside the network namespace "solnelio" whose only interface is loopback, with the discovery
# multicast group routed to lo. Run as root. A second start joins the same namespace, so that the
# two instances find each other. Without a DISPLAY, Xvfb gives one.
set -euo pipefail
cd "$(dirname "$0")"
ns=solnelio
if ! ip netns list | grep -qw $ns; then
	ip netns add $ns
	ip netns exec $ns ip link set lo up
	ip netns exec $ns ip link set lo multicast on
	ip netns exec $ns ip route add 224.0.0.0/4 dev lo
fi
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a -s "-screen 0 1024x768x24")
export MONO_IOMAP=all
case "${1:-}" in
test)
	dotnet build tests/SolneLioDesktopSharing.Tests -v q -nologo
	out=tests/SolneLioDesktopSharing.Tests/bin/Debug/net48
	LD_LIBRARY_PATH=$PWD/bin/Debug/net48 ip netns exec $ns "${display[@]}" \
		mono $out/xunit.console.exe $out/SolneLioDesktopSharing.Tests.dll -noappdomain -parallel none
	;;
start)
	dotnet build -v q -nologo
	exec ip netns exec $ns "${display[@]}" mono bin/Debug/net48/SolneLioDesktopSharing.exe
	;;
*)
	echo "usage: $0 test|start" >&2
	exit 2
	;;
esac
