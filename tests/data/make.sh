#!/bin/sh
# Remakes the test data from the Java sources beside it: the .class files and demo.jar (with an
# archive comment). The tests read only these binaries.
set -e
cd "$(dirname "$0")"
javac --release 8 demo/*.java
javac --release 8 flags/*.java
rm -f demo.jar
jar cf demo.jar demo/*.class demo/readme.txt
echo "demo archive" | zip -z demo.jar
