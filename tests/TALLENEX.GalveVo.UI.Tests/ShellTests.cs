/*
 * Exercises the site shell and the monitoring tabs over HTTP as a browser would; each test signs
 * in through the shared fixture or a fresh Browser. Tests that need their own rows insert them
 * with unique names directly into the database through Execute and Scalar, which open a connection
 * per statement. They delete those rows in finally blocks, so a failed assert leaves none behind.
 * Users with a known password are created for the password tests and always removed, and
 * InAdministratorRole wraps role changes so the fixture's user returns to its usual role
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The shell (sign-in, menu, tabs, own password, sign-out) and the monitoring tabs, driven like the browser.</summary>
    [Collection("UI site")]
    public class ShellTests
    {
        /// <summary>
        /// Gives signed-in browsers and the fixture user's name.
        /// </summary>
        private readonly UiSiteFixture _site;

        public ShellTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void SignInOpensTheShellOnTheDefaultDashboardTab()
        {
            // Without a tabid the shell opens on the dashboard, recognised here by its chart
            // title.
            var shell = _site.SignIn().Get("pagACInvest.aspx");

            Assert.Null(shell.Failure);
            Assert.Equal(HttpStatusCode.OK, shell.Status);
            Assert.Contains("Pending Exceptions by Process/Status", shell.Body);
        }

        [Fact]
        public void SignInWithAnExpiredPasswordChangesItAndSignsIn()
        {
            // A fresh user is used because this test ages the password, which would otherwise
            // affect the fixture user.
            var user = CreateUser("Expired-pass-1");
            try
            {
                // Setting the last change 100 days back, in UTC, makes the sign-in report expiry;
                // the message asserted below quotes that day count.
                Execute("UPDATE m SET LastPasswordChangedDate = @date FROM adm.aspnet_Membership m INNER JOIN adm.aspnet_Users u ON u.UserId = m.UserId WHERE u.UserName = @user",
                    "@date", DateTime.UtcNow.AddDays(-100), "@user", user);
                // A new Browser is used instead of SignIn, because this user must sign in through
                // the form itself.
                var browser = new Browser(_site);
                var expired = browser.Submit("Default.aspx", browser.Get("Default.aspx"), "btnLogin",
                    new Dictionary<string, string> { { "tbLogin", user }, { "tbPassword", "Expired-pass-1" } });
                Assert.Contains("It has been 100 days since", expired.Body);

                // The change form is submitted from the expiry answer, so its fields come from
                // that page.
                var changed = browser.Submit("Default.aspx", expired, "btnApplyChangePwd", new Dictionary<string, string>
                {
                    { "txtAciCurrentPassword", "Expired-pass-1" }, { "txtAciNewPassword", "Renewed-pass-2" }, { "txtAciConfirmNewPassword", "Renewed-pass-2" }
                });

                // Location is the redirect target, so a successful change goes straight to the
                // shell; the following Get confirms the session is signed in.
                Assert.Equal("/pagACInvest.aspx", changed.Location);
                Assert.Equal(HttpStatusCode.OK, browser.Get("pagACInvest.aspx").Status);
            }
            finally
            {
                // Runs even when an assert fails, so no test user is left behind.
                UiSiteFixture.DeleteUser(user);
            }
        }

        [Fact]
        public void ChangePasswordCallbackChangesTheSignedInUsersPassword()
        {
            var user = CreateUser("Own-pass-1");
            try
            {
                var browser = new Browser(_site);
                Assert.Equal("/pagACInvest.aspx", browser.Submit("Default.aspx", browser.Get("Default.aspx"), "btnLogin",
                    new Dictionary<string, string> { { "tbLogin", user }, { "tbPassword", "Own-pass-1" } }).Location);
                // The shell loaded on this tab must offer the change-password item before its
                // callback is posted.
                var shell = browser.Get("pagACInvest.aspx?tabid=960");
                Assert.Contains("changePasswordItem", shell.Body);

                // cbkMain runs the change on the signed-in session, with fields for the current,
                // new and confirmed password.
                var answer = Callback(browser, "pagACInvest.aspx?tabid=960", shell, "cbkMain", "changePassword", new Dictionary<string, string>
                {
                    { "txtAciCurrentPassword", "Own-pass-1" }, { "txtAciNewPassword", "Own-pass-2" }, { "txtAciConfirmNewPassword", "Own-pass-2" }
                });

                Assert.Contains("Your password has been changed", answer.Body);
                // Signing in again from a new Browser with the new password shows the change was
                // stored, not only held in the session.
                var again = new Browser(_site);
                Assert.Equal("/pagACInvest.aspx", again.Submit("Default.aspx", again.Get("Default.aspx"), "btnLogin",
                    new Dictionary<string, string> { { "tbLogin", user }, { "tbPassword", "Own-pass-2" } }).Location);
            }
            finally
            {
                UiSiteFixture.DeleteUser(user);
            }
        }

        [Fact]
        public void SignOutItemEndsTheSession()
        {
            var browser = _site.SignIn();
            var shell = browser.Get("pagACInvest.aspx?tabid=960");
            // HtmlDecode lets the match ignore encoded quotes in the markup that wires the
            // sign-out item to this callback.
            Assert.Contains("cbkMain.PerformCallback('logout')", WebUtility.HtmlDecode(shell.Body));

            var answer = Callback(browser, "pagACInvest.aspx?tabid=960", shell, "cbkMain", "logout", new Dictionary<string, string>());

            // The callback's result sends the browser to the sign-in page, which the shell now sends it to as well.
            Assert.StartsWith("0|redirect:/default.aspx", answer.Body);
            // Location holds the shell's redirect; it is compared without case, since the
            // callback's own path is lower case.
            Assert.Contains("default.aspx", browser.Get("pagACInvest.aspx").Location, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void MenuShowsTheItemsOfTheUsersRoleOnly()
        {
            // The fixture user's usual role does not see the process log item.
            Assert.DoesNotContain(">Process log<", _site.SignIn().Get("pagACInvest.aspx").Body);

            // The same page, signed in again with role 1 added, does show it.
            InAdministratorRole(() => Assert.Contains(">Process log<", _site.SignIn().Get("pagACInvest.aspx").Body));
        }

        [Fact]
        public void MenuItemOpensItsTabThroughTheSelectedTabOfThePage()
        {
            InAdministratorRole(() =>
            {
                var browser = _site.SignIn();
                var shell = browser.Get("pagACInvest.aspx");
                // The menu's client handler stores the clicked item's name under selTab in
                // hidPage; this checks the page still does so before the post imitates it.
                Assert.Contains("hidPage.Set('selTab', e.item.name)", WebUtility.HtmlDecode(shell.Body));

                // What the item's click does: the chosen tab goes into hidPage and the menu posts back.
                var tab = browser.Submit("pagACInvest.aspx", shell, "__EVENTARGUMENT",
                    new Dictionary<string, string> { { "__EVENTTARGET", "menu1" }, { "hidPage", "{\"selTab\":\"970\"}" } });

                Assert.Null(tab.Failure);
                // The log view panel's id, prefixed with 970, shows that the post loaded that tab.
                Assert.Contains("_970_rplHeader_viewLogsSplitter_cbpViewLogs", tab.Body);
            });
        }

        [Fact]
        public void MainCallbackWithAControlAndParameterLoadsThatTab()
        {
            var browser = _site.SignIn();
            browser.Get("pagACInvest.aspx");
            var about = browser.Get("pagACInvest.aspx?tabid=960");

            // The argument joins a control id and a parameter with a bar; 205 is the dashboard tab
            // id used below, whose severity chart title is asserted.
            var answer = Callback(browser, "pagACInvest.aspx?tabid=960", about, "cbkMain", "ctlID~205|param~1", new Dictionary<string, string>());

            Assert.Null(answer.Failure);
            Assert.Contains("Pending Exceptions by Process/Severity", answer.Body);
        }

        [Fact]
        public void AboutTabShowsVersionAndDatabase()
        {
            var about = _site.SignIn().Get("pagACInvest.aspx?tabid=960");

            // Version must be three dot-separated numbers, for example Version = 1.2.3.
            Assert.Matches("Version = \\d+\\.\\d+\\.\\d+", about.Body);
            Assert.Contains("Database = GalveVo", about.Body);
        }

        [Fact]
        public void ErrorTabShowsItsMessage()
        {
            var browser = _site.SignIn();
            browser.Get("pagACInvest.aspx?tabid=960");

            // Tab 1000 answers with the generic error message.
            Assert.Contains("An error occurred", browser.Get("pagACInvest.aspx?tabid=1000").Body);
        }

        [Fact]
        public void DashboardChartsPendingExceptionsByStateAndListsTheLastRuns()
        {
            var source = "dash" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Each row is tagged with the unique source name, so the asserts and clean-up find
            // only this test's rows.
            Execute("INSERT INTO adm.process_log (process_name, data_source_name, status, exception_count, start_time, end_time) VALUES ('Composition', @source, 'Completed', 1, GETDATE(), GETDATE())", "@source", source);
            // A pending composition exception (activity 5) whose work item (context 1) is in state 1, Active.
            var exception = Convert.ToInt64(Scalar("INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, exception_message, date_raised) VALUES (5, 1, 3, @source, GETDATE()); SELECT SCOPE_IDENTITY()", "@source", source));
            // The work item points at the exception through object_id, which is also how clean-up
            // finds it again.
            Execute("INSERT INTO adm.workitem (context_id, object_id, current_state_id, activity_id, date_created, last_updated_date) VALUES (1, @exception, 1, 5, GETDATE(), GETDATE())", "@exception", exception);
            try
            {
                var dashboard = _site.SignIn().Get("pagACInvest.aspx?tabid=205");

                Assert.Null(dashboard.Failure);
                // Singleline lets .*? cross lines, and the lazy match stops at the first </table>,
                // so only the by-status chart's table is checked.
                var byStatus = Regex.Match(dashboard.Body, "Pending Exceptions by Process/Status\\s*</div><table class=\"dxchartTable\">.*?</table>", RegexOptions.Singleline);
                Assert.Contains("<th>Composition</th>", byStatus.Value);
                Assert.Contains("<th>Active</th>", byStatus.Value);
                // The last-runs list shows process and source joined by " - ".
                Assert.Contains("Composition - " + source, dashboard.Body);
            }
            finally
            {
                // Clean-up deletes in reverse order of the inserts: work item, then exception,
                // then log row.
                Execute("DELETE FROM adm.workitem WHERE context_id = 1 AND object_id = @exception", "@exception", exception);
                Execute("DELETE FROM adm.exception_entry WHERE exception_entry_id = @exception", "@exception", exception);
                Execute("DELETE FROM adm.process_log WHERE data_source_name = @source", "@source", source);
            }
        }

        [Fact]
        public void ProcessLogSearchFiltersTheLogByProcess()
        {
            var process = "log" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Execute("INSERT INTO adm.process_log (process_name, status, start_time, end_time, alert_severity) VALUES (@process, 'Completed', GETDATE(), GETDATE(), 1)", "@process", process);
            try
            {
                var browser = _site.SignIn();
                var log = browser.Get("pagACInvest.aspx?tabid=970");
                // With no filter, the log shows the new row.
                Assert.Contains(process, log.Body);

                // cboProcess takes process names joined by ";": Composition alone must hide the
                // row, and adding the new name must show it; both searches start from the same log
                // answer.
                var other = Callback(browser, "pagACInvest.aspx?tabid=970", log, "cbpViewLogs", "cmd~select", new Dictionary<string, string> { { "cboProcess", "Composition" } });
                var same = Callback(browser, "pagACInvest.aspx?tabid=970", log, "cbpViewLogs", "cmd~select", new Dictionary<string, string> { { "cboProcess", "Composition;" + process } });

                Assert.DoesNotContain(process, other.Body);
                Assert.Contains(process, same.Body);
            }
            finally
            {
                Execute("DELETE FROM adm.process_log WHERE process_name = @process", "@process", process);
            }
        }

        [Fact]
        public void AuditLogSearchFiltersTheLogBySeverityAndDate()
        {
            var process = "audit" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Fixed start and end times make the date filter predictable: the row starts at 10:00,
            // and the critical search below starts from 09:00 on the same day.
            Execute("INSERT INTO adm.process_log (process_name, status, start_time, end_time, alert_severity) VALUES (@process, 'Completed', '2026-01-10 10:00', '2026-01-10 11:00', 4)", "@process", process);
            try
            {
                var browser = _site.SignIn();
                var audit = browser.Get("pagACInvest.aspx?tabid=971");

                // A severity 2 search must not return the row saved with severity 4, while a
                // severity 4 search from before the row's start time must return it.
                var warnings = Callback(browser, "pagACInvest.aspx?tabid=971", audit, "cbpViewLogs", "cmd~select", new Dictionary<string, string> { { "cboSeverity", "2" } });
                var critical = Callback(browser, "pagACInvest.aspx?tabid=971", audit, "cbpViewLogs", "cmd~select",
                    new Dictionary<string, string> { { "cboSeverity", "4" }, { "cboFromDate", "2026-01-10" }, { "cboFromTime", "09:00" } });

                Assert.DoesNotContain(process, warnings.Body);
                Assert.Contains(process, critical.Body);
            }
            finally
            {
                Execute("DELETE FROM adm.process_log WHERE process_name = @process", "@process", process);
            }
        }

        [Fact]
        public void ProcessLogGridExportsItsRowsAsCsv()
        {
            var process = "csv" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Execute("INSERT INTO adm.process_log (process_name, status, start_time, end_time) VALUES (@process, 'Completed', GETDATE(), GETDATE())", "@process", process);
            try
            {
                var browser = _site.SignIn();
                var log = browser.Get("pagACInvest.aspx?tabid=970");

                // The grid's ExportCSV custom callback answers with CSV text rather than markup: a
                // header row starting with "Log id,Process", with the process name followed by a
                // comma in its row.
                var csv = Callback(browser, "pagACInvest.aspx?tabid=970", log, "grd", "CUSTOM|ExportCSV~1", new Dictionary<string, string>());

                Assert.StartsWith("Log id,Process", csv.Body);
                Assert.Contains(process + ",", csv.Body);
            }
            finally
            {
                Execute("DELETE FROM adm.process_log WHERE process_name = @process", "@process", process);
            }
        }

        /// <summary>
        /// Forwards to Browser.Callback unchanged.
        /// </summary>
        private static Answer Callback(Browser browser, string path, Answer page, string id, string argument, IDictionary<string, string> fields)
        {
            return browser.Callback(path, page, id, argument, fields);
        }

        /// <summary>Runs the action while the fixture's user has role 1 (Administrator), which may open every menu item.</summary>
        private void InAdministratorRole(Action action)
        {
            // Grants role 1 to the fixture user for the duration of the action.
            Execute("INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
            try
            {
                action();
            }
            finally
            {
                // Deletes every ui_user_role row with the fixture user's name.
                Execute("DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
            }
        }

        private static string CreateUser(string password)
        {
            // The shell prefix plus 8 hex digits of a Guid keeps repeated runs from colliding on
            // the user name.
            var user = "shell" + Guid.NewGuid().ToString("N").Substring(0, 8);
            UiSiteFixture.CreateUser(user, password);
            return user;
        }

        /// <summary>
        /// Runs the statement through Scalar and drops its result.
        /// </summary>
        private static void Execute(string sql, params object[] parameters)
        {
            Scalar(sql, parameters);
        }

        private static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = UiSiteFixture.Command(connection, sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
