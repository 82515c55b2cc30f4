-- Users, roles and what they may open: the ASP.NET membership tables (AciMembershipProvider, part 007; the EF
-- MembershipModel maps aspnet_Users, aspnet_Membership and LoginAudit in adm), the roles and tabs of the EF RoleModel
-- (ui_role, ui_tab, ui_user_role), process permissions (ui_permission, parts 024/027), and the shell's menu and tab
-- controls read by adm.spUI_Menu_GetWithPermissions and adm.spUI_getTabControls (part 027 pagACInvest).
CREATE TABLE adm.aspnet_Applications (
    ApplicationId uniqueidentifier NOT NULL DEFAULT (newid()) PRIMARY KEY,
    ApplicationName nvarchar(256) NOT NULL,
    LoweredApplicationName nvarchar(256) NOT NULL,
    Description nvarchar(256) NULL
)
GO
CREATE TABLE adm.aspnet_Users (
    UserId uniqueidentifier NOT NULL DEFAULT (newid()) PRIMARY KEY,
    ApplicationId uniqueidentifier NOT NULL,
    UserName nvarchar(256) NOT NULL,
    LoweredUserName nvarchar(256) NOT NULL,
    MobileAlias nvarchar(16) NULL,
    IsAnonymous bit NOT NULL DEFAULT (0),
    LastActivityDate datetime NOT NULL
)
GO
CREATE TABLE adm.aspnet_Membership (
    UserId uniqueidentifier NOT NULL PRIMARY KEY,
    ApplicationId uniqueidentifier NOT NULL,
    Password nvarchar(128) NOT NULL,
    PasswordFormat int NOT NULL DEFAULT (0),
    PasswordSalt nvarchar(128) NOT NULL,
    MobilePIN nvarchar(16) NULL,
    Email nvarchar(256) NULL,
    LoweredEmail nvarchar(256) NULL,
    PasswordQuestion nvarchar(256) NULL,
    PasswordAnswer nvarchar(128) NULL,
    IsApproved bit NOT NULL,
    IsLockedOut bit NOT NULL,
    CreateDate datetime NOT NULL,
    LastLoginDate datetime NOT NULL,
    LastPasswordChangedDate datetime NOT NULL,
    LastLockoutDate datetime NOT NULL,
    FailedPasswordAttemptCount int NOT NULL,
    FailedPasswordAttemptWindowStart datetime NOT NULL,
    FailedPasswordAnswerAttemptCount int NOT NULL,
    FailedPasswordAnswerAttemptWindowStart datetime NOT NULL,
    Comment ntext NULL,
    firstname nvarchar(256) NULL,
    lastname nvarchar(256) NULL
)
GO
CREATE TABLE adm.aspnet_SchemaVersions (
    Feature nvarchar(128) NOT NULL,
    CompatibleSchemaVersion nvarchar(128) NOT NULL,
    IsCurrentVersion bit NOT NULL,
    PRIMARY KEY (Feature, CompatibleSchemaVersion)
)
GO
INSERT INTO adm.aspnet_SchemaVersions (Feature, CompatibleSchemaVersion, IsCurrentVersion) VALUES ('common', '1', 1)
INSERT INTO adm.aspnet_SchemaVersions (Feature, CompatibleSchemaVersion, IsCurrentVersion) VALUES ('membership', '1', 1)
GO
CREATE TABLE adm.LoginAudit (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName nvarchar(256) NULL,
    IpAddress nvarchar(50) NULL,
    Url nvarchar(max) NULL,
    LoginDate datetime NOT NULL,
    Status nvarchar(50) NULL,
    HostName nvarchar(256) NULL
)
GO
CREATE TABLE adm.ui_tab (
    tabid int NOT NULL PRIMARY KEY,
    tabdesc nvarchar(255) NULL,
    tabdetail nvarchar(max) NULL
)
GO
CREATE TABLE adm.ui_role (
    roleid int NOT NULL PRIMARY KEY,
    rolesdesc nvarchar(255) NULL,
    defaulttab int NULL,
    roleorder int NULL
)
GO
CREATE TABLE adm.ui_user_role (
    userroleid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    roleid int NOT NULL,
    username nvarchar(256) NULL
)
GO
CREATE TABLE adm.ui_permission (
    permission_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    roleId int NOT NULL,
    processId int NOT NULL
)
GO
-- The controls a tab shows: control is the user control's path, tab_pos the panel it goes in (Top, Left, Main,
-- Right or Bottom: the shell's panels are pnl<tab_pos>).
CREATE TABLE adm.ui_tab_control (
    tab_control_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tabid int NOT NULL,
    control nvarchar(256) NOT NULL,
    tab_pos nvarchar(50) NOT NULL,
    control_order int NOT NULL DEFAULT (0)
)
GO
-- The shell's menu: parentmenuid 0 for a top item; navtab names the item (the tab it opens); a url opens in a new
-- window. A user sees an item as allowed when one of the user's roles is linked to it in ui_menu_role.
CREATE TABLE adm.ui_menu (
    menuid int NOT NULL PRIMARY KEY,
    parentmenuid int NOT NULL DEFAULT (0),
    menuname nvarchar(256) NOT NULL,
    navtab nvarchar(50) NULL,
    url nvarchar(512) NULL,
    menuicon nvarchar(512) NULL,
    menuorder int NOT NULL DEFAULT (0)
)
GO
CREATE TABLE adm.ui_menu_role (
    menuid int NOT NULL,
    roleid int NOT NULL,
    PRIMARY KEY (menuid, roleid)
)
GO
CREATE PROCEDURE adm.spUI_Menu_GetWithPermissions
    @UserID nvarchar(256)
AS
BEGIN
    SET NOCOUNT ON
    SELECT m.menuid AS MenuID,
        m.parentmenuid AS ParentMenuID,
        m.menuname AS MenuName,
        m.navtab AS NavTab,
        m.url AS url,
        m.menuicon AS MenuIcon,
        CAST(CASE WHEN EXISTS (SELECT * FROM adm.ui_menu_role mr
                               INNER JOIN adm.ui_user_role ur ON ur.roleid = mr.roleid
                               WHERE mr.menuid = m.menuid AND ur.username = @UserID)
                  THEN 1 ELSE 0 END AS bit) AS IsAllowed
    FROM adm.ui_menu m
    ORDER BY m.menuorder, m.menuid
END
GO
CREATE PROCEDURE adm.spUI_getTabControls
    @tabid int
AS
BEGIN
    SET NOCOUNT ON
    SELECT tc.tabid, tc.control, tc.tab_pos
    FROM adm.ui_tab_control tc
    WHERE tc.tabid = @tabid
    ORDER BY tc.control_order, tc.tab_control_id
END
GO
