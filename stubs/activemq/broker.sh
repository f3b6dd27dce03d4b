#!/bin/bash
# Starts Debian's ActiveMQ broker with this folder's activemq.xml and waits until STOMP answers
# on 127.0.0.1:61613 ("broker.sh start"), or stops the broker it started ("broker.sh stop").
# The broker runs as the calling user in its own process group, its files under ACTIVEMQ_DIR
# (default /tmp/jalnovan-activemq).
DIR=${ACTIVEMQ_DIR:-/tmp/jalnovan-activemq}
if [ "$1" = stop ]; then
    [ -f "$DIR/pid" ] && kill -- -"$(cat "$DIR/pid")" 2>/dev/null
    rm -f "$DIR/pid"
    exit 0
fi
mkdir -p "$DIR/data" "$DIR/tmp"
cp "$(dirname "$0")/activemq.xml" "$DIR/"
ACTIVEMQ_USER=$(id -un) ACTIVEMQ_CONF=$DIR ACTIVEMQ_DATA=$DIR/data ACTIVEMQ_TMP=$DIR/tmp \
    setsid activemq console "xbean:file:$DIR/activemq.xml" >"$DIR/console.log" 2>&1 &
echo $! >"$DIR/pid"
for i in $(seq 120); do
    (exec 3<>/dev/tcp/127.0.0.1/61613) 2>/dev/null && exit 0
    sleep 0.5
done
echo "broker did not open 127.0.0.1:61613; see $DIR/console.log" >&2
exit 1
