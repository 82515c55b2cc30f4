using System;
using System.IO;
using System.Web.Security;
using Xunit;

namespace TALLENEX.GalveVo.Framework.Membership.Tests
{
    public class SecurityHelperTests
    {
        static SecurityHelperTests()
        {
            // Outside a web host Mono's System.Web reads system.web (the membership provider) from
            // "<entry assembly>.config"; the test host has no entry assembly, so Mono falls back to
            // "System.Web.dll.config" in the base directory.
            var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            File.Copy(configFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Web.dll.config"), true);
        }

        private class PasswordChangedUser : MembershipUser
        {
            private readonly DateTime _lastPasswordChangedDate;

            public PasswordChangedUser(DateTime lastPasswordChangedDate)
            {
                _lastPasswordChangedDate = lastPasswordChangedDate;
            }

            public override DateTime LastPasswordChangedDate
            {
                get { return _lastPasswordChangedDate; }
            }
        }

        // App.config sets PasswordExpiryInDays to 45; the age is rounded to whole days and must exceed it.
        [Theory]
        [InlineData(45.4, false)]
        [InlineData(45.6, true)]
        public void PasswordExpiresAfterConfiguredDays(double ageInDays, bool expired)
        {
            var changed = DateTime.Now.AddDays(-ageInDays);
            var user = new PasswordChangedUser(changed);

            Assert.Equal(expired, SecurityHelper.IsPasswordExpired(user));
            Assert.Equal(changed.AddDays(45), SecurityHelper.GetExpiryDate(user));
        }

        // App.config: at least 8 characters, 1 non-alphanumeric, and a digit (strength expression).
        [Theory]
        [InlineData("Abcdef!1", null)]
        [InlineData("Abc!1", "Password is too short.")]
        [InlineData("Abcdefg1", "Password does not contain the minimum non alphanumeric characters.")]
        [InlineData("Abcdefg!", "Password doesn't fulfill password strength policy.")]
        [InlineData("Ab", "Password doesn't fulfill password strength policy.")]
        public void PasswordRulesReportTheLastFailedRule(string password, string messageStart)
        {
            string errorMessage;
            var valid = SecurityHelper.CheckPasswordRequirements(password, out errorMessage);

            Assert.Equal(messageStart == null, valid);
            if (messageStart == null)
            {
                Assert.Null(errorMessage);
            }
            else
            {
                Assert.StartsWith(messageStart, errorMessage);
            }
        }
    }
}
