#!/usr/bin/env bash
# Runs the program against the SQL Server stand-in in a fresh folder.
cd "$(dirname "$0")/.." && dotnet build -o bin src/code/SchemaBuilder.SQLServer >/dev/null || exit 1
folder=$(mktemp -d)
(cd "$folder" && exec python3 "$OLDPWD/stubs/sqlserver.py" 2>/dev/null) &
trap "kill $!" EXIT
until (: <>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 0.2; done
passed=0 failed=0
check() { # pattern, options
  if { SSL_CERT_FILE=$folder/cert.pem dotnet bin/SchemaBuilder.SQLServer.dll -u sa -p secret "${@:2}"; echo $?; } 2>&1 | grep -qz "$1"
  then ((passed++)); else ((failed++)); echo "failed: $*"; fi
}
check 'Executing.*0001.*Success!.0'
check 'No new scripts.*Success!'
check 'SqlException[^!]*.255.$' -c 'bad]name' # no "Success!" after it
check 'UnknownOptionError.1' --bogus
echo "$passed passed, $failed failed"
[ $failed = 0 ]
