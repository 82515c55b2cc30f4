using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The distribution and administration screens, driven in the served site as a user would.</summary>
    [Collection("UI site")]
    public class DistributionAdminTests
    {
        private readonly UiSiteFixture _site;

        public DistributionAdminTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// An administrator opens user administration, picks a user in the users tree and resets its password: the
        /// new password is shown and the stored one changes.
        /// </summary>
        [Fact]
        public void UserAdminResetsThePasswordOfTheChosenUser()
        {
            var userName = "uireset" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Guid userId;
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var create = new SqlCommand("dbo.aspnet_Membership_CreateUser", connection) { CommandType = CommandType.StoredProcedure })
            {
                create.Parameters.AddWithValue("@ApplicationName", "/");
                create.Parameters.AddWithValue("@UserName", userName);
                create.Parameters.AddWithValue("@Password", UiSiteFixture.Password);
                create.Parameters.AddWithValue("@PasswordSalt", string.Empty);
                create.Parameters.AddWithValue("@IsApproved", true);
                create.Parameters.AddWithValue("@CurrentTimeUtc", DateTime.UtcNow);
                create.Parameters.AddWithValue("@PasswordFormat", 0);
                create.Parameters.Add("@UserId", SqlDbType.UniqueIdentifier).Direction = ParameterDirection.Output;
                create.ExecuteNonQuery();
                userId = (Guid)create.Parameters["@UserId"].Value;
            }
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=950");
                Assert.Null(page.Failure);
                Assert.Contains(userName, page.Body);

                var details = browser.Callback("pagACInvest.aspx?tabid=950", page, "CbpUserMgmtContent", "loadUserDetails~" + userId);
                Assert.Null(details.Failure);
                Assert.Contains("User Details - " + userName, details.Body);

                var reset = browser.Callback("pagACInvest.aspx?tabid=950", page, "CbpUserMgmtContent", "resetPassword~1");
                Assert.Null(reset.Failure);
                Assert.Contains("Password reset succeeded", reset.Body);

                using (var connection = UiSiteFixture.OpenDatabase())
                using (var password = new SqlCommand("SELECT Password FROM adm.aspnet_Membership WHERE UserId = @UserId", connection))
                {
                    password.Parameters.AddWithValue("@UserId", userId);
                    Assert.NotEqual(UiSiteFixture.Password, (string)password.ExecuteScalar());
                }
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                using (var delete = new SqlCommand("dbo.aspnet_Users_DeleteUser", connection) { CommandType = CommandType.StoredProcedure })
                {
                    delete.Parameters.AddWithValue("@ApplicationName", "/");
                    delete.Parameters.AddWithValue("@UserName", userName);
                    delete.Parameters.AddWithValue("@TablesToDeleteFrom", 15);
                    delete.Parameters.Add("@NumTablesDeletedFrom", SqlDbType.Int).Direction = ParameterDirection.Output;
                    delete.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// An administrator ticks a role's box of a process in the process tree: the callback grants the process to
        /// the role in adm.ui_permission. The test user is made an administrator (role 1) and a role is added for it.
        /// </summary>
        [Fact]
        public void ProcessAdminGrantsAProcessToARole()
        {
            int roleId;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                roleId = Convert.ToInt32(Scalar(connection, "SELECT COALESCE(MAX(roleid), 0) + 1 FROM adm.ui_role", null));
                Scalar(connection, "INSERT INTO adm.ui_role (roleid, rolesdesc, roleorder) VALUES (@roleid, 'UI test role', 99)", roleId);
                Scalar(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @username)", null, _site.UserName);
            }
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=953");
                Assert.Null(page.Failure);
                Assert.Contains("UI test role", page.Body);
                Assert.Contains("Create New User From Administration", page.Body);

                var answer = browser.Callback("pagACInvest.aspx?tabid=953", page, "CbPnl", "ChkChg|25|" + roleId + "|true");
                Assert.Null(answer.Failure);

                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    Assert.Equal(1, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM adm.ui_permission WHERE roleId = @roleid AND processId = 25", roleId)));
                }
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    Scalar(connection, "DELETE FROM adm.ui_permission WHERE roleId = @roleid", roleId);
                    Scalar(connection, "DELETE FROM adm.ui_role WHERE roleid = @roleid", roleId);
                    Scalar(connection, "DELETE FROM adm.ui_user_role WHERE username = @username", null, _site.UserName);
                }
            }
        }

        private static object Scalar(SqlConnection connection, string sql, int? roleId, string userName = null)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                if (roleId.HasValue)
                {
                    command.Parameters.AddWithValue("@roleid", roleId.Value);
                }
                if (userName != null)
                {
                    command.Parameters.AddWithValue("@username", userName);
                }
                return command.ExecuteScalar();
            }
        }
    }
}
