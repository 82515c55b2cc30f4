-- The stored procedures Mono's SqlMembershipProvider (base of AciMembershipProvider, part 007) calls by name, with
-- the parameters, result columns and return codes it expects; they keep users in the adm.aspnet_* tables.
-- Return codes: 0 the feature's schema version is installed, 1 it is not.
CREATE PROCEDURE dbo.aspnet_CheckSchemaVersion
    @Feature nvarchar(128),
    @CompatibleSchemaVersion nvarchar(128)
AS
BEGIN
    IF EXISTS (SELECT * FROM adm.aspnet_SchemaVersions
               WHERE Feature = LOWER(@Feature) AND CompatibleSchemaVersion = @CompatibleSchemaVersion)
        RETURN 0
    RETURN 1
END
GO
CREATE PROCEDURE dbo.aspnet_Applications_CreateApplication
    @ApplicationName nvarchar(256),
    @ApplicationId uniqueidentifier OUTPUT
AS
BEGIN
    SELECT @ApplicationId = ApplicationId FROM adm.aspnet_Applications WHERE LoweredApplicationName = LOWER(@ApplicationName)
    IF @ApplicationId IS NULL
    BEGIN
        SET @ApplicationId = NEWID()
        INSERT INTO adm.aspnet_Applications (ApplicationId, ApplicationName, LoweredApplicationName)
        VALUES (@ApplicationId, @ApplicationName, LOWER(@ApplicationName))
    END
    RETURN 0
END
GO
-- Return codes: 0 created, 6 duplicate user name, 7 duplicate e-mail, 10 duplicate user id.
CREATE PROCEDURE dbo.aspnet_Membership_CreateUser
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @Password nvarchar(128),
    @PasswordSalt nvarchar(128),
    @Email nvarchar(256) = NULL,
    @PasswordQuestion nvarchar(256) = NULL,
    @PasswordAnswer nvarchar(128) = NULL,
    @IsApproved bit,
    @CurrentTimeUtc datetime,
    @CreateDate datetime = NULL,
    @UniqueEmail int = 0,
    @PasswordFormat int = 0,
    @UserId uniqueidentifier OUTPUT
AS
BEGIN
    DECLARE @ApplicationId uniqueidentifier
    DECLARE @ExistingId uniqueidentifier
    DECLARE @Epoch datetime = '17540101'

    IF @CreateDate IS NULL
        SET @CreateDate = @CurrentTimeUtc

    BEGIN TRANSACTION
    EXEC dbo.aspnet_Applications_CreateApplication @ApplicationName, @ApplicationId OUTPUT

    SELECT @ExistingId = UserId FROM adm.aspnet_Users
    WHERE ApplicationId = @ApplicationId AND LoweredUserName = LOWER(@UserName)

    IF @ExistingId IS NOT NULL
    BEGIN
        IF EXISTS (SELECT * FROM adm.aspnet_Membership WHERE UserId = @ExistingId)
        BEGIN
            ROLLBACK TRANSACTION
            RETURN 6
        END
        IF @UserId IS NOT NULL AND @UserId <> @ExistingId
        BEGIN
            ROLLBACK TRANSACTION
            RETURN 10
        END
        SET @UserId = @ExistingId
    END
    ELSE
    BEGIN
        IF @UserId IS NULL
            SET @UserId = NEWID()
        ELSE IF EXISTS (SELECT * FROM adm.aspnet_Users WHERE UserId = @UserId)
        BEGIN
            ROLLBACK TRANSACTION
            RETURN 10
        END
        INSERT INTO adm.aspnet_Users (UserId, ApplicationId, UserName, LoweredUserName, IsAnonymous, LastActivityDate)
        VALUES (@UserId, @ApplicationId, @UserName, LOWER(@UserName), 0, @CreateDate)
    END

    IF @UniqueEmail = 1 AND EXISTS (SELECT * FROM adm.aspnet_Membership WHERE ApplicationId = @ApplicationId AND LoweredEmail = LOWER(@Email))
    BEGIN
        ROLLBACK TRANSACTION
        RETURN 7
    END

    INSERT INTO adm.aspnet_Membership (ApplicationId, UserId, Password, PasswordSalt, Email, LoweredEmail, PasswordQuestion,
        PasswordAnswer, PasswordFormat, IsApproved, IsLockedOut, CreateDate, LastLoginDate, LastPasswordChangedDate,
        LastLockoutDate, FailedPasswordAttemptCount, FailedPasswordAttemptWindowStart, FailedPasswordAnswerAttemptCount,
        FailedPasswordAnswerAttemptWindowStart)
    VALUES (@ApplicationId, @UserId, @Password, @PasswordSalt, @Email, LOWER(@Email), @PasswordQuestion,
        @PasswordAnswer, @PasswordFormat, @IsApproved, 0, @CreateDate, @CreateDate, @CreateDate,
        @Epoch, 0, @Epoch, 0, @Epoch)

    COMMIT TRANSACTION
    RETURN 0
END
GO
-- Return codes: 0 found, 1 no such user, 99 locked out.
CREATE PROCEDURE dbo.aspnet_Membership_GetPasswordWithFormat
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @UpdateLastLoginActivityDate bit,
    @CurrentTimeUtc datetime
AS
BEGIN
    DECLARE @UserId uniqueidentifier
    DECLARE @IsLockedOut bit
    DECLARE @IsApproved bit

    SELECT @UserId = u.UserId, @IsLockedOut = m.IsLockedOut, @IsApproved = m.IsApproved
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 1
    IF @IsLockedOut = 1
        RETURN 99

    SELECT m.Password, m.PasswordFormat, m.PasswordSalt, m.FailedPasswordAttemptCount, m.FailedPasswordAnswerAttemptCount,
        m.IsApproved, m.LastLoginDate, u.LastActivityDate
    FROM adm.aspnet_Membership m
    INNER JOIN adm.aspnet_Users u ON u.UserId = m.UserId
    WHERE m.UserId = @UserId

    IF @UpdateLastLoginActivityDate = 1 AND @IsApproved = 1
    BEGIN
        UPDATE adm.aspnet_Membership SET LastLoginDate = @CurrentTimeUtc WHERE UserId = @UserId
        UPDATE adm.aspnet_Users SET LastActivityDate = @CurrentTimeUtc WHERE UserId = @UserId
    END
    RETURN 0
END
GO
-- Counts a failed password check (locking the user out after @MaxInvalidPasswordAttempts within
-- @PasswordAttemptWindow minutes) or clears the count after a right one. Return codes: 0, 1 no such user, 2 locked out.
CREATE PROCEDURE dbo.aspnet_Membership_UpdateUserInfo
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @IsPasswordCorrect bit,
    @UpdateLastLoginActivityDate bit,
    @MaxInvalidPasswordAttempts int,
    @PasswordAttemptWindow int,
    @CurrentTimeUtc datetime,
    @LastLoginDate datetime,
    @LastActivityDate datetime
AS
BEGIN
    DECLARE @UserId uniqueidentifier
    DECLARE @IsLockedOut bit
    DECLARE @FailedCount int
    DECLARE @WindowStart datetime

    SELECT @UserId = u.UserId, @IsLockedOut = m.IsLockedOut, @FailedCount = m.FailedPasswordAttemptCount,
        @WindowStart = m.FailedPasswordAttemptWindowStart
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 1
    IF @IsLockedOut = 1
        RETURN 2

    IF @IsPasswordCorrect = 0
    BEGIN
        IF @CurrentTimeUtc > DATEADD(minute, @PasswordAttemptWindow, @WindowStart)
        BEGIN
            SET @WindowStart = @CurrentTimeUtc
            SET @FailedCount = 1
        END
        ELSE
            SET @FailedCount = @FailedCount + 1

        IF @FailedCount >= @MaxInvalidPasswordAttempts
            UPDATE adm.aspnet_Membership
            SET IsLockedOut = 1, LastLockoutDate = @CurrentTimeUtc, FailedPasswordAttemptCount = @FailedCount,
                FailedPasswordAttemptWindowStart = @WindowStart
            WHERE UserId = @UserId
        ELSE
            UPDATE adm.aspnet_Membership
            SET FailedPasswordAttemptCount = @FailedCount, FailedPasswordAttemptWindowStart = @WindowStart
            WHERE UserId = @UserId
    END
    ELSE
    BEGIN
        UPDATE adm.aspnet_Membership
        SET FailedPasswordAttemptCount = 0, FailedPasswordAttemptWindowStart = '17540101',
            FailedPasswordAnswerAttemptCount = 0, FailedPasswordAnswerAttemptWindowStart = '17540101'
        WHERE UserId = @UserId
        IF @UpdateLastLoginActivityDate = 1
        BEGIN
            UPDATE adm.aspnet_Membership SET LastLoginDate = @LastLoginDate WHERE UserId = @UserId
            UPDATE adm.aspnet_Users SET LastActivityDate = @LastActivityDate WHERE UserId = @UserId
        END
    END
    RETURN 0
END
GO
-- Return codes: 0 found, -1 no such user.
CREATE PROCEDURE dbo.aspnet_Membership_GetUserByName
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @CurrentTimeUtc datetime,
    @UpdateLastActivity bit = 0
AS
BEGIN
    DECLARE @UserId uniqueidentifier

    SELECT @UserId = u.UserId
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN -1
    IF @UpdateLastActivity = 1
        UPDATE adm.aspnet_Users SET LastActivityDate = @CurrentTimeUtc WHERE UserId = @UserId

    SELECT m.Email, m.PasswordQuestion, m.Comment, m.IsApproved, m.CreateDate, m.LastLoginDate, u.LastActivityDate,
        m.LastPasswordChangedDate, u.UserId, m.IsLockedOut, m.LastLockoutDate
    FROM adm.aspnet_Users u
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE u.UserId = @UserId
    RETURN 0
END
GO
CREATE PROCEDURE dbo.aspnet_Membership_GetUserByUserId
    @UserId uniqueidentifier,
    @CurrentTimeUtc datetime,
    @UpdateLastActivity bit = 0
AS
BEGIN
    IF NOT EXISTS (SELECT * FROM adm.aspnet_Membership WHERE UserId = @UserId)
        RETURN -1
    IF @UpdateLastActivity = 1
        UPDATE adm.aspnet_Users SET LastActivityDate = @CurrentTimeUtc WHERE UserId = @UserId

    SELECT m.Email, m.PasswordQuestion, m.Comment, m.IsApproved, m.CreateDate, m.LastLoginDate, u.LastActivityDate,
        m.LastPasswordChangedDate, u.UserName, m.IsLockedOut, m.LastLockoutDate
    FROM adm.aspnet_Users u
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE u.UserId = @UserId
    RETURN 0
END
GO
-- Returns one page of users (ordered by name); the return value is the number of users in all.
CREATE PROCEDURE dbo.aspnet_Membership_GetAllUsers
    @ApplicationName nvarchar(256),
    @PageIndex int,
    @PageSize int
AS
BEGIN
    DECLARE @Total int

    SELECT @Total = COUNT(*)
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Membership m ON m.ApplicationId = a.ApplicationId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName)

    SELECT p.UserName, p.Email, p.PasswordQuestion, p.Comment, p.IsApproved, p.CreateDate, p.LastLoginDate,
        p.LastActivityDate, p.LastPasswordChangedDate, p.UserId, p.IsLockedOut, p.LastLockoutDate
    FROM (SELECT u.UserName, m.Email, m.PasswordQuestion, m.Comment, m.IsApproved, m.CreateDate, m.LastLoginDate,
            u.LastActivityDate, m.LastPasswordChangedDate, u.UserId, m.IsLockedOut, m.LastLockoutDate,
            ROW_NUMBER() OVER (ORDER BY u.UserName) AS RowNumber
        FROM adm.aspnet_Applications a
        INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
        INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
        WHERE a.LoweredApplicationName = LOWER(@ApplicationName)) p
    WHERE p.RowNumber > @PageIndex * @PageSize AND p.RowNumber <= (@PageIndex + 1) * @PageSize
    ORDER BY p.RowNumber

    RETURN @Total
END
GO
-- Return codes: 0 saved, 1 no such user, 7 duplicate e-mail.
CREATE PROCEDURE dbo.aspnet_Membership_UpdateUser
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @Email nvarchar(256) = NULL,
    @Comment ntext = NULL,
    @IsApproved bit,
    @LastLoginDate datetime,
    @LastActivityDate datetime,
    @UniqueEmail int,
    @CurrentTimeUtc datetime
AS
BEGIN
    DECLARE @UserId uniqueidentifier
    DECLARE @ApplicationId uniqueidentifier

    SELECT @UserId = u.UserId, @ApplicationId = a.ApplicationId
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 1
    IF @UniqueEmail = 1 AND EXISTS (SELECT * FROM adm.aspnet_Membership
                                    WHERE ApplicationId = @ApplicationId AND UserId <> @UserId AND LoweredEmail = LOWER(@Email))
        RETURN 7

    UPDATE adm.aspnet_Users SET LastActivityDate = @LastActivityDate WHERE UserId = @UserId
    UPDATE adm.aspnet_Membership
    SET Email = @Email, LoweredEmail = LOWER(@Email), Comment = @Comment, IsApproved = @IsApproved, LastLoginDate = @LastLoginDate
    WHERE UserId = @UserId
    RETURN 0
END
GO
-- Return codes: 0 changed, 1 no such user.
CREATE PROCEDURE dbo.aspnet_Membership_SetPassword
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @NewPassword nvarchar(128),
    @PasswordSalt nvarchar(128),
    @CurrentTimeUtc datetime,
    @PasswordFormat int = 0
AS
BEGIN
    DECLARE @UserId uniqueidentifier

    SELECT @UserId = u.UserId
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 1

    UPDATE adm.aspnet_Membership
    SET Password = @NewPassword, PasswordFormat = @PasswordFormat, PasswordSalt = @PasswordSalt,
        LastPasswordChangedDate = @CurrentTimeUtc
    WHERE UserId = @UserId
    RETURN 0
END
GO
-- Return codes: 0 unlocked, 1 no such user.
CREATE PROCEDURE dbo.aspnet_Membership_UnlockUser
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256)
AS
BEGIN
    DECLARE @UserId uniqueidentifier

    SELECT @UserId = u.UserId
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    INNER JOIN adm.aspnet_Membership m ON m.UserId = u.UserId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 1

    UPDATE adm.aspnet_Membership
    SET IsLockedOut = 0, FailedPasswordAttemptCount = 0, FailedPasswordAttemptWindowStart = '17540101',
        FailedPasswordAnswerAttemptCount = 0, FailedPasswordAnswerAttemptWindowStart = '17540101', LastLockoutDate = '17540101'
    WHERE UserId = @UserId
    RETURN 0
END
GO
-- Deletes the user's membership row (@TablesToDeleteFrom bit 1) and, when asked for all tables (15), the user row.
CREATE PROCEDURE dbo.aspnet_Users_DeleteUser
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @TablesToDeleteFrom int,
    @NumTablesDeletedFrom int OUTPUT
AS
BEGIN
    DECLARE @UserId uniqueidentifier
    SET @NumTablesDeletedFrom = 0

    SELECT @UserId = u.UserId
    FROM adm.aspnet_Applications a
    INNER JOIN adm.aspnet_Users u ON u.ApplicationId = a.ApplicationId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)

    IF @UserId IS NULL
        RETURN 0

    BEGIN TRANSACTION
    IF (@TablesToDeleteFrom & 1) <> 0
    BEGIN
        DELETE FROM adm.aspnet_Membership WHERE UserId = @UserId
        IF @@ROWCOUNT <> 0
            SET @NumTablesDeletedFrom = @NumTablesDeletedFrom + 1
    END
    IF (@TablesToDeleteFrom & 15) = 15 OR NOT EXISTS (SELECT * FROM adm.aspnet_Membership WHERE UserId = @UserId)
    BEGIN
        DELETE FROM adm.aspnet_Users WHERE UserId = @UserId
        IF @@ROWCOUNT <> 0
            SET @NumTablesDeletedFrom = @NumTablesDeletedFrom + 1
    END
    COMMIT TRANSACTION
    RETURN 0
END
GO
