#!/usr/bin/env bash
# Stand-in for the Kafka broker, not a real Kafka server: librdkafka's mock cluster, which lives
# inside a kcat consuming the topic, forwarded to a fixed port.
# Usage: stubs/kafka-broker.sh <port> <topic>; prints each record of <topic> on stdout.
set -e
log=$(mktemp)
trap 'kill $(jobs -p) 2>/dev/null' EXIT
kcat -b "localhost:$1" -X test.mock.num.brokers=1 -d mock -C -t "$2" -u 2> "$log" &
# kcat logs the mock broker's own address: "... replaced with 127.0.0.1:<port>"
until address=$(grep -o -m 1 'replaced with [0-9.:]*' "$log") ; do sleep 0.1; done
rm "$log"
socat "TCP-LISTEN:$1,fork,reuseaddr" "TCP:${address#replaced with }" &
wait
