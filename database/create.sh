#!/bin/bash
# Creates the GalveVo database from the T-SQL scripts in database/schema, through SQL Server on 127.0.0.1:1433
# (here the stand-in: run stubs/SqlServer/start.sh first). An existing database is left alone unless --recreate.
#   database/create.sh [--recreate]        DATABASE=GalveVo by default
set -e
here=$(cd "$(dirname "$0")" && pwd)
db=${DATABASE:-GalveVo}
dotnet build "$here/SchemaLoader/SchemaLoader.csproj" -nologo -v q >/dev/null
loader="mono $here/SchemaLoader/bin/Debug/SchemaLoader.exe"
if [ "$1" = "--recreate" ]; then
    $loader --database master --sql "IF DB_ID(N'$db') IS NOT NULL DROP DATABASE [$db]"
fi
if [ -n "$($loader --database master --scalar "SELECT DB_ID(N'$db')")" ]; then
    echo "Database $db exists; left as it is (database/create.sh --recreate makes it anew)."
    exit 0
fi
$loader --database master --sql "CREATE DATABASE [$db]"
$loader --database "$db" "$here"/schema/*.sql
echo "Database $db created."
