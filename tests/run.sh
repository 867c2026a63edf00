#!/usr/bin/env bash
# Builds every part and runs all tests under mono; windows need an X display, so Xvfb.
# Ends with one line "N passed, N failed"; exits 1 when a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
# The tests run in the runner's own domain: unloading a test domain runs the finalizers of the
# Graphics still alive, and libgdiplus crashed in one now and then. The runner is copied so that
# it reads the tests' App.config as its own.
rm -rf tests/bin/runner tests/bin/results.xml
cp -r "$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')xunit.runner.console/2.9.3/tools/net472" tests/bin/runner
cp tests/bin/Debug/Tests.dll.config tests/bin/runner/xunit.console.exe.config
export MONO_IOMAP=all
timeout 1200 xvfb-run -a mono tests/bin/runner/xunit.console.exe tests/bin/Debug/Tests.dll -noappdomain -parallel none -xml tests/bin/results.xml || true
total=$(grep -o '<assembly [^>]*' tests/bin/results.xml | grep -o ' total="[0-9]*"' | grep -o '[0-9]*')
failed=$(grep -o '<assembly [^>]*' tests/bin/results.xml | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
echo "$((total - failed)) passed, $failed failed"
[ "$failed" = 0 ]
