#!/bin/sh
# Remakes the test data from the Java sources beside it: the .class files and demo.jar (with an
# archive comment). The tests read only these binaries.
set -e
cd "$(dirname "$0")"
javac --release 8 demo/*.java
javac --release 8 flags/*.java
# code/Big.java is made here and removed again: a table of 5000 ints, whose static initializer
# has more than 32 KB of code.
{
    printf 'package code;\n\npublic class Big {\n    static final int[] VALUES = {\n'
    seq 1000 5999 | xargs -n 20 | sed 's/ /, /g; s/^/        /; s/$/,/'
    printf '    };\n}\n'
} > code/Big.java
javac --release 8 code/*.java
rm code/Big.java
rm -f demo.jar
jar cf demo.jar demo/*.class demo/readme.txt
echo "demo archive" | zip -z demo.jar
