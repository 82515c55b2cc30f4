/*
 * Checks that RolesHelper.HasIntersection compares roles by RoleId alone: a shared id counts
 * whatever the labels, a shared label with another id does not, and an empty guarding list never
 * meets.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Security;
using Xunit;

namespace TALLENEX.GalveVo.Service.Security.Tests
{
    // The state machine allows a transition when the user's roles meet the roles guarding it (RolesHelper).
    public class RolesHelperTests
    {
        [Fact]
        public void RolesMeetByIdWhateverTheirLabels()
        {
            var userRoles = new List<Role> { new Role { RoleId = 1, RoleLabel = "Analyst" }, new Role { RoleId = 3, RoleLabel = "Approver" } };

            Assert.True(RolesHelper.HasIntersection(userRoles, new List<Role> { new Role { RoleId = 3, RoleLabel = "approver (renamed)" } }));
            Assert.False(RolesHelper.HasIntersection(userRoles, new List<Role> { new Role { RoleId = 2, RoleLabel = "Analyst" } }));
            // An empty list of guarding roles yields false even for a user who holds roles.
            Assert.False(RolesHelper.HasIntersection(userRoles, new List<Role>()));
        }
    }
}
