/*
 * Checks SecurityService.IsAllowed against the real database: a new user is denied process 1, is
 * allowed once a row grants that user role 1, and the row is then removed. Execute opens a new
 * connection for each statement and binds the user name as @user.
 */
using System;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.Security;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Service.Security.Tests
{
    // Needs stubs/SqlServer/start.sh and database/create.sh (README, "The database"); App.config holds
    // DefaultConnectionString. Process 1 (Acquisition.View) is granted to role 1, Administrator, alone.
    public class SecurityServiceTests
    {
        private static void Execute(string sql, string userName)
        {
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@user", userName);
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void ProcessIsAllowedOnlyToAUserHoldingOneOfItsRoles()
        {
            // "t" plus 12 hex digits from a new Guid gives a 13-character name that no earlier run
            // or existing user holds.
            string user = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var request = new IsAllowedSecurityRequest { UserId = user, ProcessId = 1 };

            // The denial is checked first, so the later success can only come from the inserted
            // role row.
            Assert.False(new SecurityService().IsAllowed(request).Allowed);
            Execute("INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", user);
            try
            {
                Assert.True(new SecurityService().IsAllowed(request).Allowed);
            }
            finally
            {
                // The grant is removed in finally, so a failed assertion leaves no role row
                // behind.
                Execute("DELETE FROM adm.ui_user_role WHERE username = @user", user);
            }
        }
    }
}
