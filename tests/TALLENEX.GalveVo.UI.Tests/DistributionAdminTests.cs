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

        [Fact]
        public void UserAdminShowsTheUsersOfTheMembershipModel()
        {
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=950");
            Assert.Null(page.Failure);
            Assert.Contains(_site.UserName, page.Body);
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
