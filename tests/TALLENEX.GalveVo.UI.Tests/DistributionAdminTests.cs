/*
 * Drives the administration and distribution screens through the served site's HTTP callbacks as a
 * signed-in user, and checks both the returned markup and the database rows the callbacks write.
 * Each test seeds what it needs with direct SQL, names it with a GUID fragment so runs never
 * clash, acts through the Browser that SignIn returns, and removes its rows in a finally block.
 * The tests share the site fixture through the "UI site" collection, so xUnit never runs them in
 * parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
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
            // The user exists before the page loads, so the users tree lists it; the finally
            // deletes it by name even when an assertion fails.
            var userId = UiSiteFixture.CreateUser(userName, UiSiteFixture.Password);
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=950");
                Assert.Null(page.Failure);
                // The page must name the new user before its id is used in the tree callback.
                Assert.Contains(userName, page.Body);

                // Callback arguments take the form action~value; here the value is the id that
                // CreateUser returned.
                var details = browser.Callback("pagACInvest.aspx?tabid=950", page, "CbpUserMgmtContent", "loadUserDetails~" + userId);
                Assert.Null(details.Failure);
                Assert.Contains("User Details - " + userName, details.Body);

                // The reset acts on the user loaded by the previous callback, so the two callbacks
                // must run in this order against the same page.
                var reset = browser.Callback("pagACInvest.aspx?tabid=950", page, "CbpUserMgmtContent", "resetPassword~1");
                Assert.Null(reset.Failure);
                Assert.Contains("Password reset succeeded", reset.Body);

                using (var connection = UiSiteFixture.OpenDatabase())
                using (var password = new SqlCommand("SELECT Password FROM adm.aspnet_Membership WHERE UserId = @UserId", connection))
                {
                    password.Parameters.AddWithValue("@UserId", userId);
                    // The stored password no longer equals the one the user was created with,
                    // which shows the reset reached the membership table.
                    Assert.NotEqual(UiSiteFixture.Password, (string)password.ExecuteScalar());
                }
            }
            finally
            {
                UiSiteFixture.DeleteUser(userName);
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
                // The role table takes explicit ids, so the test role gets the largest plus one:
                // with roles up to 7 it gets 8, and an empty table gives 1.
                roleId = Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COALESCE(MAX(roleid), 0) + 1 FROM adm.ui_role"));
                UiSiteFixture.Scalar(connection, "INSERT INTO adm.ui_role (roleid, rolesdesc, roleorder) VALUES (@roleid, 'UI test role', 99)", "@roleid", roleId);
                // The signed-in user is given role 1 here; the finally removes that user's role
                // rows.
                UiSiteFixture.Scalar(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @username)", "@username", _site.UserName);
            }
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=953");
                Assert.Null(page.Failure);
                Assert.Contains("UI test role", page.Body);
                Assert.Contains("Create New User From Administration", page.Body);

                // The argument joins with bars the change kind, process 25, the role id and the
                // new checked state; the count below looks for exactly that process and role.
                var answer = browser.Callback("pagACInvest.aspx?tabid=953", page, "CbPnl", "ChkChg|25|" + roleId + "|true");
                Assert.Null(answer.Failure);

                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // Exactly one permission row for the pair shows the tick was stored once.
                    Assert.Equal(1, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.ui_permission WHERE roleId = @roleid AND processId = 25", "@roleid", roleId)));
                }
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // The permission refers to the role, so it is removed before the role itself.
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.ui_permission WHERE roleId = @roleid", "@roleid", roleId);
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.ui_role WHERE roleid = @roleid", "@roleid", roleId);
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.ui_user_role WHERE username = @username", "@username", _site.UserName);
                }
            }
        }

        /// <summary>
        /// A user picks an activity event in the tree, which lists its tasks, and moves the first task down: the two
        /// tasks swap their order in adm.activity_event_task.
        /// </summary>
        [Fact]
        public void ActivityEventTasksMovesATaskDownInItsEvent()
        {
            int eventId, first, second, order;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Takes the event of activity 6 with event type 2; the same 6 appears in the tree
                // key the callback sends below.
                eventId = Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT activity_event_id FROM adm.activity_event WHERE activity_id = 6 AND event_type_id = 2"));
                // The highest task order already in the event, or 0 if it has none, so the two new
                // tasks go after every existing one.
                order = Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COALESCE(MAX(task_order), 0) FROM adm.activity_event_task WHERE activity_event_id = @event", "@event", eventId));
                // The batch inserts a task and returns its new identity as an int in the same
                // round trip.
                const string task = "INSERT INTO adm.task (task_name, task_type_id, asynchronous, command, repository_id) VALUES (@name, 1, 0, 'SELECT 1', 1); "
                                  + "SELECT CAST(SCOPE_IDENTITY() AS int)";
                const string link = "INSERT INTO adm.activity_event_task (activity_event_id, task_id, task_order) VALUES (@event, @task, @order)";
                first = Convert.ToInt32(UiSiteFixture.Scalar(connection, task, "@name", "UI test first task"));
                second = Convert.ToInt32(UiSiteFixture.Scalar(connection, task, "@name", "UI test second task"));
                // The tasks take adjacent orders at the end: with existing orders up to 3, first
                // gets 4 and second gets 5.
                UiSiteFixture.Scalar(connection, link, "@event", eventId, "@task", first, "@order", order + 1);
                UiSiteFixture.Scalar(connection, link, "@event", eventId, "@task", second, "@order", order + 2);
            }
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=9000");
                Assert.Null(page.Failure);

                // The tree key joins with underscores a 0, the activity id and the event id; the
                // response must list both seeded tasks.
                var tasks = browser.Callback("pagACInvest.aspx?tabid=9000", page, "cbpTasks", "activitychanged~0_6_" + eventId);
                Assert.Null(tasks.Failure);
                Assert.Contains("UI test first task", tasks.Body);
                Assert.Contains("UI test second task", tasks.Body);

                // Moving first down swaps it with its neighbour, so in the example above first
                // ends at 5 and second at 4.
                var moved = browser.Callback("pagACInvest.aspx?tabid=9000", page, "cbpTasks", "down~" + first);
                Assert.Null(moved.Failure);

                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    const string taskOrder = "SELECT task_order FROM adm.activity_event_task WHERE task_id = @task";
                    Assert.Equal(order + 2, Convert.ToInt32(UiSiteFixture.Scalar(connection, taskOrder, "@task", first)));
                    Assert.Equal(order + 1, Convert.ToInt32(UiSiteFixture.Scalar(connection, taskOrder, "@task", second)));
                }
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // The event links refer to the tasks, so they are removed before the tasks.
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.activity_event_task WHERE task_id IN (@first, @second)", "@first", first, "@second", second);
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.task WHERE task_id IN (@first, @second)", "@first", first, "@second", second);
                }
            }
        }

        /// <summary>
        /// A user names a new distribution schedule plan in the new-plan popup: its callback adds the plan, which the
        /// plans grid then lists.
        /// </summary>
        [Fact]
        public void DistributionSchedulerAddsANamedPlan()
        {
            var planName = "UI test plan " + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=901");
                Assert.Null(page.Failure);

                // The plan name goes in the popup's text field, posted with the callback whose
                // argument is new.
                var added = browser.Callback("pagACInvest.aspx?tabid=901", page, "cbkNewSchedulePlan", "new",
                    new Dictionary<string, string> { { "txtNewPlanName", planName } });
                Assert.Null(added.Failure);

                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // The plan must be stored with the distribution type, and a page loaded afresh
                    // afterwards must list it.
                    Assert.Equal("distribution", UiSiteFixture.Scalar(connection, "SELECT schedule_plan_type FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name", "@name", planName));
                }
                Assert.Contains(planName, browser.Get("pagACInvest.aspx?tabid=901").Body);
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // The plan is removed by its unique name even when the add failed and no row
                    // exists.
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name", "@name", planName);
                }
            }
        }

        /// <summary>
        /// A user starts a new distribution file definition, names it, picks the file system as its location and saves:
        /// the definition is stored and the save is confirmed.
        /// </summary>
        [Fact]
        public void DistributionSavesANewFileDefinition()
        {
            var name = "UI test distribution " + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=400");
                Assert.Null(page.Failure);

                // The new definition is started first; the save callback then posts the name and
                // storage type 0 against the same page.
                var started = browser.Callback("pagACInvest.aspx?tabid=400", page, "cbpDistribution", "newfdd~1");
                Assert.Null(started.Failure);

                var saved = browser.Callback("pagACInvest.aspx?tabid=400", page, "cbpDistribution", "save~1",
                    new Dictionary<string, string> { { "txtDefinitionName", name }, { "cbxStorageType", "0" } });
                Assert.Null(saved.Failure);
                Assert.Contains("File distribution definition saved successfully.", saved.Body);

                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    // Exactly one stored definition carries the name, so the save wrote a single
                    // row.
                    Assert.Equal(1, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.File_distribution_definition WHERE file_distribution_name = @name", "@name", name)));
                }
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @name", "@name", name);
                }
            }
        }

        /// <summary>
        /// ctlUsersGroups (hosted by a tab row the test adds) lists the users' groups; choosing a user in its user box
        /// narrows the list to that user's groups.
        /// </summary>
        [Fact]
        public void UsersGroupsListsTheGroupsOfTheChosenUser()
        {
            // The tab row this test inserts makes the page host ctlUsersGroups under this tab id;
            // the finally deletes it.
            const int tabId = 98950;
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            string first = "uiug1" + suffix, second = "uiug2" + suffix;
            int firstGroup;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                UiSiteFixture.Scalar(connection, "INSERT INTO adm.ui_tab_control (tabid, control, tab_pos, control_order) VALUES (@tab, '~/UserControls/ctlUsersGroups.ascx', 'Main', 0)", "@tab", tabId);
                // Groups take explicit ids, so the two test groups follow the current maximum:
                // with groups up to 12 they get 13 and 14.
                firstGroup = Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COALESCE(MAX(GroupID), 0) + 1 FROM Groups"));
                UiSiteFixture.Scalar(connection, "INSERT INTO Groups (GroupID, ParentGroupID, [Group]) VALUES (@id, NULL, @name)", "@id", firstGroup, "@name", "Group of " + first);
                UiSiteFixture.Scalar(connection, "INSERT INTO Groups (GroupID, ParentGroupID, [Group]) VALUES (@id, NULL, @name)", "@id", firstGroup + 1, "@name", "Group of " + second);
                foreach (var user in new[] { first, second })
                {
                    UiSiteFixture.Scalar(connection, "INSERT INTO Users (userId, fullName) VALUES (@user, @user)", "@user", user);
                    // Each user goes in its own group: first in firstGroup and second in the one
                    // after.
                    UiSiteFixture.Scalar(connection, "INSERT INTO UserGroup (userId, GroupId, inGroup) VALUES (@user, @group, 1)", "@user", user, "@group", user == first ? firstGroup : firstGroup + 1);
                }
            }
            try
            {
                var browser = _site.SignIn();
                var page = browser.Get("pagACInvest.aspx?tabid=" + tabId);
                Assert.Null(page.Failure);
                // Before any user is chosen the list shows the groups of every user, so the second
                // user's group appears.
                Assert.Contains("Group of " + second, page.Body);

                // The user box's option for first gives the value the callback must post; the
                // pattern allows whitespace around the option text.
                var option = Regex.Match(page.Body, "<option value=\"(\\d+)\">\\s*" + first + "\\s*</option>");
                Assert.True(option.Success, "The user box does not offer " + first);
                // The CUSTOM callback posts the chosen user's value in comUserId111; the answer
                // must hold first's group and no longer second's.
                var chosen = browser.Callback("pagACInvest.aspx?tabid=" + tabId, page, "grdUserGroup", "CUSTOM|",
                    new Dictionary<string, string> { { "comUserId111", option.Groups[1].Value } });
                Assert.Null(chosen.Failure);
                Assert.Contains("Group of " + first, chosen.Body);
                Assert.DoesNotContain("Group of " + second, chosen.Body);
            }
            finally
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.ui_tab_control WHERE tabid = @tab", "@tab", tabId);
                    // Memberships are removed before users and groups, since they refer to both.
                    UiSiteFixture.Scalar(connection, "DELETE FROM UserGroup WHERE userId IN (@first, @second)", "@first", first, "@second", second);
                    UiSiteFixture.Scalar(connection, "DELETE FROM Users WHERE userId IN (@first, @second)", "@first", first, "@second", second);
                    UiSiteFixture.Scalar(connection, "DELETE FROM Groups WHERE GroupID IN (@id, @next)", "@id", firstGroup, "@next", firstGroup + 1);
                }
            }
        }
    }
}
