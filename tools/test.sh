#!/bin/bash
# Builds every project, starts MariaDB, the SMTP server and both sites on loopback, runs all
# tests, and stops what it started.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build tests
trap 'tools/site.sh stop 8080; tools/site.sh stop 8082; tools/services.sh stop' EXIT
tools/services.sh start
tools/site.sh start 001_GeoSAMLLogin/src 8080
tools/site.sh start 002_TextFromToFile/example 8082
dotnet test tests --no-build
