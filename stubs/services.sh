#!/bin/bash
# Starts what JalnoVan's jobs and the tests use, each only when it is not running yet:
#   CUPS with Debian's PDF printer as the default printer (PDFs land in ~/PDF),
#   the ActiveMQ broker (STOMP on 127.0.0.1:61613, stubs/activemq),
#   the stand-in speech and web server on 127.0.0.1:18080 (stubs/Server, data in $JALNOVAN_DATA).
# Run it after the build.
cd "$(dirname "$0")/.."
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
(exec 3<>/dev/tcp/127.0.0.1/61613) 2>/dev/null || bash stubs/activemq/broker.sh start || exit 1
if ! (exec 3<>/dev/tcp/127.0.0.1/18080) 2>/dev/null; then
    JALNOVAN_DATA=${JALNOVAN_DATA:-/tmp/jalnovan-data}
    setsid mono stubs/Server/bin/Debug/StubServer.exe 18080 "$JALNOVAN_DATA" >/tmp/jalnovan-server.log 2>&1 &
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/18080) 2>/dev/null && break; sleep 0.2; done
fi
