-- Distribution and administration screens (027 ctlDistribution, ctlDistributionScheduler, ctlActivityEventTasks,
-- ctlUserAdmin, ctlProcessAdmin).

-- Per-user settings of 010's SettingsModelContainer (Profile: grid layouts and filters, the user's theme): each setting
-- is Custom (one user's) or Shared (read by every user), named by adm.ui_setting_type.
CREATE TABLE adm.ui_setting_type (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(50) NOT NULL,
    Label nvarchar(50) NOT NULL
)
GO
CREATE TABLE adm.ui_setting (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(512) NOT NULL,
    StringValue nvarchar(max) NULL,
    BinaryValue varbinary(max) NULL,
    UserName nvarchar(256) NOT NULL,
    SettingTypeId int NOT NULL REFERENCES adm.ui_setting_type (Id),
    LastUpdatedDate datetime NOT NULL,
    RowVersion varbinary(max) NOT NULL
)
GO

-- The membership provider's password reset (027 ctlUserAdmin "resetPassword"): stores the new password of the user.
-- Return codes: 0 reset, 1 no such user, 3 wrong password answer, 99 locked out.
CREATE PROCEDURE dbo.aspnet_Membership_ResetPassword
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @NewPassword nvarchar(128),
    @MaxInvalidPasswordAttempts int,
    @PasswordAttemptWindow int,
    @PasswordSalt nvarchar(128),
    @CurrentTimeUtc datetime,
    @PasswordFormat int = 0,
    @PasswordAnswer nvarchar(128) = NULL
AS
BEGIN
    DECLARE @UserId uniqueidentifier
    DECLARE @IsLockedOut bit
    DECLARE @StoredAnswer nvarchar(128)

    SELECT @UserId = u.UserId, @IsLockedOut = m.IsLockedOut, @StoredAnswer = m.PasswordAnswer
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 1
    IF @IsLockedOut = 1
        RETURN 99
    IF @PasswordAnswer IS NOT NULL AND @StoredAnswer IS NOT NULL AND @PasswordAnswer <> @StoredAnswer
        RETURN 3

    UPDATE adm.aspnet_Membership
    SET Password = @NewPassword, PasswordFormat = @PasswordFormat, PasswordSalt = @PasswordSalt,
        LastPasswordChangedDate = @CurrentTimeUtc
    WHERE UserId = @UserId
    RETURN 0
END
GO

-- Each activity has its three events (begin, complete, error), to which ctlActivityEventTasks attaches the tasks the
-- workflow runs.
INSERT INTO adm.activity_event (activity_id, event_type_id)
SELECT a.activity_id, t.event_type_id
FROM adm.activities a CROSS JOIN adm.event_type t
WHERE NOT EXISTS (SELECT * FROM adm.activity_event e WHERE e.activity_id = a.activity_id AND e.event_type_id = t.event_type_id)
GO

-- Users and groups of 027 ctlUsersGroups, which reads and writes them with its own SQL: users, a tree of groups
-- (ParentGroupID NULL at the top; the screen numbers a new group one above the highest GroupID) and the users' groups.
CREATE TABLE dbo.Users (
    userId nvarchar(256) NOT NULL PRIMARY KEY,
    fullName nvarchar(256) NULL
)
GO
CREATE TABLE dbo.Groups (
    GroupID int NOT NULL PRIMARY KEY,
    ParentGroupID int NULL,
    [Group] nvarchar(256) NOT NULL
)
GO
CREATE TABLE dbo.UserGroup (
    UserGroupId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    userId nvarchar(256) NOT NULL,
    GroupId int NOT NULL,
    inGroup bit NOT NULL DEFAULT (1)
)
GO
