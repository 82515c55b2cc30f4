/*
 * Runs database/create.sh with --admin and a random user name, and writes the password to the
 * script's standard input. It then signs in with those credentials through Default.aspx and checks
 * both the redirect and the Process log menu. The finally block removes the user's role rows and
 * the user, whether creation or sign-in failed or not, so no account is left behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The first administrator of a database, made with the README's command, signing in to the site.</summary>
    [Collection("UI site")]
    public class FirstAdministratorTests
    {
        private readonly UiSiteFixture _site;

        public FirstAdministratorTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>database/create.sh --admin NAME (password on standard input) makes a user who signs in as an Administrator.</summary>
        [Fact]
        public void AdministratorMadeByCreateShSignsInAndSeesTheAdministratorsMenu()
        {
            // Eight hex characters of a fresh GUID keep the name unique on every run, for example
            // "admin3f9a0c1b".
            var name = "admin" + Guid.NewGuid().ToString("N").Substring(0, 8);
            const string Password = "First-admin-1";
            var start = new ProcessStartInfo("bash", "database/create.sh --admin " + name)
            {
                WorkingDirectory = _site.Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            // Keeps MSBuild processes started under the script from staying alive as reusable
            // nodes once it ends.
            start.EnvironmentVariables["MSBUILDDISABLENODEREUSE"] = "1";
            try
            {
                using (var process = Process.Start(start))
                {
                    process.StandardInput.WriteLine(Password);
                    // Closing standard input after the one line lets the script's read reach end
                    // of input instead of waiting for more.
                    process.StandardInput.Close();
                    // The output is read to its end before WaitForExit, so a full output pipe
                    // cannot block the script; it is also the assertion message.
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(process.ExitCode == 0, output);
                }

                var browser = new Browser(_site);
                var signedIn = browser.Submit("Default.aspx", browser.Get("Default.aspx"), "btnLogin",
                    new Dictionary<string, string> { { "tbLogin", name }, { "tbPassword", Password } });

                // Location may be relative or absolute, so it is resolved against a dummy base and
                // only the path is compared; a missing Location resolves to "/" and fails.
                Assert.Equal("/pagACInvest.aspx", new Uri(new Uri("http://x/"), signedIn.Location ?? string.Empty).AbsolutePath);
                Assert.Contains(">Process log<", browser.Get("pagACInvest.aspx").Body);
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // The user's role rows are deleted first, then the user itself.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", name);
                }
                UiSiteFixture.DeleteUser(name);
            }
        }
    }
}
