#!/usr/bin/env bash
# Builds everything, starts the app with ./start.sh on an empty database, runs the tests, stops the app.
cd "$(dirname "$0")"
dotnet build tests -v q -nologo || exit 1
rm -f src/App_Data/DB.db
./start.sh & app=$!
for i in $(seq 300); do
  curl -sf -o /dev/null http://127.0.0.1:8080/Activity/Index && break
  kill -0 $app 2>/dev/null || exit 1
  sleep 1
done
http_proxy=http://127.0.0.1:8080 mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Tests.dll
rc=$?
kill $app; wait $app
exit $rc
