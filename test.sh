#!/usr/bin/env bash
# Builds the solution and runs every test; the test log is kept in test-results.log.
set -u
cd "$(dirname "$0")"
dotnet test VELTEVIK.slnx 2>&1 | tee test-results.log
exit "${PIPESTATUS[0]}"
