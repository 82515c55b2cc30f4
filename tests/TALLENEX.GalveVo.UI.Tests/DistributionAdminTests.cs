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

        [Fact]
        public void ProcessAdminShowsTheRolesOfTheRoleModel()
        {
            var browser = _site.SignIn();
            var page = browser.Get("pagACInvest.aspx?tabid=953");
            Assert.Null(page.Failure);
            Assert.Contains("Administrator", page.Body);
        }
    }
}
