#!/bin/bash
# Creates the GalveVo database from the T-SQL scripts in database/schema, through SQL Server on 127.0.0.1:1433
# (here the stand-in: run stubs/SqlServer/start.sh first). An existing database is left alone unless --recreate.
# --admin NAME makes the membership user NAME an Administrator (role 1), with the password it asks for (or reads as
# one line from standard input), so that a new database has a user who can sign in to the site.
#   database/create.sh [--recreate] [--admin NAME]        DATABASE=GalveVo by default
set -e
here=$(cd "$(dirname "$0")" && pwd)
db=${DATABASE:-GalveVo}
while [ $# -gt 0 ]; do
    case "$1" in
        --recreate) recreate=1 ;;
        --admin) admin=${2:?--admin needs a user name}; shift ;;
    esac
    shift
done
dotnet build "$here/SchemaLoader/SchemaLoader.csproj" -nologo -v q >/dev/null
loader="mono $here/SchemaLoader/bin/Debug/SchemaLoader.exe"
if [ -n "$recreate" ]; then
    $loader --database master --sql "IF DB_ID(N'$db') IS NOT NULL DROP DATABASE [$db]"
fi
if [ -n "$($loader --database master --scalar "SELECT DB_ID(N'$db')")" ]; then
    echo "Database $db exists; left as it is (database/create.sh --recreate makes it anew)."
else
    $loader --database master --sql "CREATE DATABASE [$db]"
    $loader --database "$db" "$here"/schema/*.sql
    echo "Database $db created."
fi
if [ -n "$admin" ]; then
    if [ -t 0 ]; then read -rsp "Password for $admin: " password; echo; else read -r password; fi
    # The membership procedure the site's provider calls; the password is kept as given (format 0), which the provider
    # honours per user when it checks a sign-in.
    printf '%s\n' "$password" | $loader --database "$db" --param @UserName "$admin" --param @Password - --sql "
        DECLARE @UserId uniqueidentifier, @Now datetime, @Status int
        SET @Now = GETUTCDATE()
        EXEC @Status = dbo.aspnet_Membership_CreateUser @ApplicationName = N'/', @UserName = @UserName, @Password = @Password,
            @PasswordSalt = N'', @IsApproved = 1, @CurrentTimeUtc = @Now, @PasswordFormat = 0, @UserId = @UserId OUTPUT
        IF @Status <> 0
            RAISERROR('The user %s was not made (status %d): is the name taken?', 16, 1, @UserName, @Status)
        ELSE
            INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @UserName)"
    echo "Administrator $admin made."
fi
