#!/bin/sh
# Stand-in for the SQL Server database creation (DbConnectionTester.CreateDatabase): makes a SQLite
# database file from the project's schema script SpeechService_initial.sql (GO lines dropped) and
# stores the schema version 6.0 in VERSION.
# Usage: create-database.sh <database file>
set -e
[ $# -eq 1 ] || { echo "usage: $0 <database file>" >&2; exit 2; }
[ ! -e "$1" ] || { echo "$1 exists already" >&2; exit 1; }
script="$(dirname "$0")/../../SpeechService.Common.Service/Properties/SpeechService_initial.sql"
{
    echo "BEGIN;"
    grep -v -x -E '[[:space:]]*GO[[:space:]]*' "$script" | tr -d '\r'
    echo "INSERT INTO [VERSION] ([DbVersion]) VALUES ('6.0');"
    echo "COMMIT;"
} | sqlite3 -bail "$1"
