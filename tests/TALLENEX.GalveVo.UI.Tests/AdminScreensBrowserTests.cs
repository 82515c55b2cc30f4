/*
 * Drives the administration screens in headless Chromium by running script against the page and
 * polling with WaitFor until a callback has drawn the expected state, then checks the stored rows.
 * Many steps mark an element with data-old before a click and wait for an element without the mark
 * to take its place, which tells a redrawn control from the stale one. Each test builds its names
 * from a random suffix, and a finally block deletes rows by those names even when a wait or
 * assertion fails. The Row and Choose script helpers are taken from MappingAdminBrowserTests.
 */
using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The administration screens (activity event tasks, user and process administration, import schedule) in headless Chromium.</summary>
    [Collection("UI site")]
    public class AdminScreensBrowserTests
    {
        // Marks an element, so a wait can tell when a callback has drawn it again.
        private const string Mark = "document.querySelector(arguments[0]).setAttribute('data-old','1');";
        /// <summary>
        /// Takes the selector as arguments[0]. It is true only once the selector finds an element
        /// without data-old, and false while the marked one stays or none exists yet.
        /// </summary>
        private const string Redrawn = "var e=document.querySelector(arguments[0]);return !!e&&!e.hasAttribute('data-old');";
        /// <summary>
        /// Prefixed to scripts to define choose, which is called with a select element and the text
        /// of the option to pick.
        /// </summary>
        private const string Choose = MappingAdminBrowserTests.Choose;

        private readonly UiSiteFixture _site;

        public AdminScreensBrowserTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Activity event tasks: a click on the Matching activity's OnError event lists its tasks, the toolbar's New names a task
        /// (its popup's OK) that the form then shows, and the parameter grid's New adds a parameter through its popup's OK.
        /// </summary>
        [Fact]
        public void ActivityEventTaskAndParameterAddedFromTheScreen()
        {
            // The random suffix keeps this task's name apart from others, and the cleanup matches
            // it exactly.
            var name = "UI task " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=9000");
                    // Walks the event tree's rows in order: a row ending in Matching sets m, and
                    // the first OnError after it is clicked, so an OnError of an activity listed
                    // earlier is never picked. The tasks list, passed as arguments[0], is marked
                    // first.
                    chromium.Run(Mark + "var rows=document.querySelectorAll('[id$=_tlActivityEvents] tr'),m=false;for(var i=0;i<rows.length;i++){var t=rows[i].innerText.trim();"
                                 + "if(/Matching$/.test(t))m=true;else if(m&&t=='OnError'){rows[i].click();break;}}", "[id$=_lbTasks]");
                    chromium.WaitFor(() => (bool)chromium.Run(Redrawn, "[id$=_lbTasks]"));

                    // New, the popup's name and its OK run in one script. The wait then requires
                    // the task form's name box to hold the same name, which shows the new task is
                    // the one opened.
                    chromium.Run("Array.prototype.filter.call(document.querySelectorAll('[id$=_mnuToolbar] a'),function(a){return a.innerText.trim()=='New';})[0].click();"
                                 + "document.querySelector('input[id$=_txtNewName_I]').value=arguments[0];document.querySelector('input[id$=_btnNewTaskOk]').click();", name);
                    chromium.WaitFor(() => (string)chromium.Run("return document.querySelector('input[id$=_txtTaskName_I]').value;") == name);

                    // The parameter name input is marked before the grid's add button, so the wait
                    // below sees the popup's input drawn afresh.
                    chromium.Run(Mark + "document.querySelector('input[id$=_btnAddRow]').click();", "input[id$=_txtTaskParamName_I]");
                    chromium.WaitFor(() => (bool)chromium.Run(Redrawn, "input[id$=_txtTaskParamName_I]"));
                    // Name rows, type Literal, data type Number and the value 5, typed into the
                    // box whose id ends in _btnEditValue_I, are set before OK is clicked.
                    chromium.Run(Choose + "document.querySelector('input[id$=_txtTaskParamName_I]').value='rows';choose(document.querySelector('select[id$=_cboTaskParamType_I]'),'Literal');"
                                 + "choose(document.querySelector('select[id$=_cboTaskParamDataType_I]'),'Number');document.querySelector('input[id$=_btnEditValue_I]').value='5';"
                                 + "document.querySelector('input[id$=_btnTaskParamOk]').click();");
                    chromium.WaitFor(() => ((string)chromium.Run("return document.querySelector('[id$=_grdParameters]').innerText;")).Contains("rows"));

                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // The joins follow the parameter to its task, the task's link to an event
                        // and the event to the Matching activity. A row is found only if the task
                        // was attached under Matching and the parameter stored data type id 3.
                        const string parameter = "SELECT p.parameter_value FROM adm.task_parameter p JOIN adm.task t ON t.task_id = p.task_id JOIN adm.activity_event_task l ON l.task_id = t.task_id "
                                               + "JOIN adm.activity_event e ON e.activity_event_id = l.activity_event_id JOIN adm.activities a ON a.activity_id = e.activity_id "
                                               + "WHERE t.task_name = @name AND a.activity_name = 'Matching' AND p.task_parameter_name = 'rows' AND p.parameter_data_type_id = 3";
                        // The value is read back as the text 5.
                        Assert.Equal("5", UiSiteFixture.Scalar(connection, parameter, "@name", name));
                    }
                }
                finally
                {
                    // The connection of the try is scoped to the assertion, so cleanup opens its
                    // own.
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // Parameters and event links are deleted first, since both find their task
                        // ids through adm.task rows that the last statement removes.
                        UiSiteFixture.Execute(connection, "DELETE FROM adm.task_parameter WHERE task_id IN (SELECT task_id FROM adm.task WHERE task_name = @name); "
                            + "DELETE FROM adm.activity_event_task WHERE task_id IN (SELECT task_id FROM adm.task WHERE task_name = @name); DELETE FROM adm.task WHERE task_name = @name", "@name", name);
                    }
                }
            }
        }

        /// <summary>
        /// User administration's login audit tab: a click on a user in its tree (after one on All Users, as the first user is
        /// focused when the tab opens) lists that user's sign-ins alone.
        /// </summary>
        [Fact]
        public void LoginAuditListsTheSignInsOfTheUserClicked()
        {
            var user = "uiaudit" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // One successful sign-in from host audithost, dated now. The host name is the text
                // the wait below looks for.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.LoginAudit (UserName, IpAddress, Url, LoginDate, Status, HostName) VALUES (@user, '10.1.2.3', '/Default.aspx', @date, 'Success', 'audithost')",
                    "@user", user, "@date", DateTime.Now);
            }
            // row(t) returns the first innermost row of the login audit tree whose text ends with
            // t. Rows containing a nested row are skipped, so an outer row ending in the same text
            // is not chosen.
            const string Row = "var row=function(t){return Array.prototype.filter.call(document.querySelectorAll('[id$=_treeLoginAuditMgmt] tr'),function(r){return !r.querySelector('tr')&&r.innerText.trim().endsWith(t);})[0];};";
            const string Audit = "return document.querySelector('[id$=_CbpLoginAuditContent]').innerText;";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=950");
                    // The login audit tab is found by its caption Tab3 among the clickable
                    // elements.
                    chromium.Run("Array.prototype.filter.call(document.querySelectorAll('[onclick]'),function(x){return x.innerText.trim()=='Tab3';})[0].click();");
                    // The tree has loaded once the seeded user's row is present.
                    chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row(arguments[0]);", user));
                    // The content panel is marked before All Users is clicked, and its redraw
                    // confirms that click was handled before the user's.
                    chromium.Run(Row + Mark + "row('All Users').click();", "[id$=_CbpLoginAuditContent]");
                    chromium.WaitFor(() => (bool)chromium.Run(Redrawn, "[id$=_CbpLoginAuditContent]"));
                    chromium.Run(Row + "row(arguments[0]).click();", user);
                    // Waits for the seeded sign-in to show.
                    chromium.WaitFor(() => ((string)chromium.Run(Audit)).Contains("audithost"));
                    // The signed-in test user's own sign-ins must be absent, so the panel lists
                    // the clicked user alone.
                    Assert.DoesNotContain(_site.UserName, (string)chromium.Run(Audit));
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        UiSiteFixture.Execute(connection, "DELETE FROM adm.LoginAudit WHERE UserName = @user", "@user", user);
                    }
                }
            }
        }

        /// <summary>
        /// Users and groups: New adds a group (its name, Update), the group's New one under it, and the tab opened again lists
        /// both, the second under the first.
        /// </summary>
        [Fact]
        public void GroupAndOneUnderItAddedWithNewAreListedWhenTheTabOpensAgain()
        {
            // One suffix for both names pairs the group with its child and lets the cleanup remove
            // both.
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            string desk = "desk " + suffix, child = "fx desk " + suffix;
            const string Tree = "[id$=_treeGroups]";
            // Types arguments[1] into the first text input inside the element found by
            // arguments[0], then clicks its Update link; used for both the group and the child.
            const string Name = "var t=document.querySelector(arguments[0]);t.querySelector('input[type=text]').value=arguments[1];"
                              + "Array.prototype.filter.call(t.querySelectorAll('a'),function(a){return a.innerText.trim()=='Update';})[0].click();";
            const string Listed = "return document.querySelector(arguments[0]).innerText;";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=955");
                    // The tree is marked before New Group, so the wait sees it redrawn with the
                    // new node's editor.
                    chromium.Run(Mark + "document.querySelector('input[id$=_btnNewGroup]').click();", Tree);
                    chromium.WaitFor(() => (bool)chromium.Run(Redrawn, Tree));
                    chromium.Run(Name, Tree, desk);
                    chromium.WaitFor(() => ((string)chromium.Run(Listed, Tree)).Contains(desk));

                    // The desk's row is found by Row, and its own link that starts editing a new
                    // node is clicked, so the new node is made under desk rather than at the top.
                    chromium.Run(MappingAdminBrowserTests.Row + Mark + "row(arguments[0],arguments[1]).querySelector('a[onclick*=StartEditNewNode]').click();", Tree, desk);
                    chromium.WaitFor(() => (bool)chromium.Run(Redrawn, Tree));
                    chromium.Run(Name, Tree, child);
                    chromium.WaitFor(() => ((string)chromium.Run(Listed, Tree)).Contains(child));

                    // Opening the tab again draws the tree from the server, not from state left by
                    // the callbacks.
                    chromium.Go("pagACInvest.aspx?tabid=955");
                    var listed = (string)chromium.Run(Listed, Tree);
                    Assert.Contains(desk, listed);
                    Assert.Contains(child, listed);
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // Exactly one child named child must have desk as its parent, and desk
                        // must have no parent itself.
                        Assert.Equal(1L, Convert.ToInt64(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM Groups c JOIN Groups p ON p.GroupID = c.ParentGroupID WHERE c.[Group] = @child AND p.[Group] = @desk AND p.ParentGroupID IS NULL",
                            "@child", child, "@desk", desk)));
                    }
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        UiSiteFixture.Execute(connection, "DELETE FROM Groups WHERE [Group] IN (@desk, @child)", "@desk", desk, "@child", child);
                    }
                }
            }
        }

        /// <summary>
        /// Process permissions: a role added in the roles grid (New, its name and order, Update) gets its column in the process
        /// tree, which the grid's answer has refresh.
        /// </summary>
        [Fact]
        public void RoleAddedInTheGridGetsItsColumnInTheProcessTree()
        {
            var role = "UI role " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // link(t) returns the first link in the roles grid whose text is t.
            const string Link = "var link=function(t){return Array.prototype.filter.call(document.querySelectorAll('[id$=_RoleGv] a'),function(a){return a.innerText.trim()==t;})[0];};";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=953");
                    chromium.Run(Link + "link('New').click();");
                    // The editor input exists only once New has opened the grid's edit row.
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('input[id$=_RoleGv_DXEditor1_I]');"));
                    // The first editor takes the role's name and the third its order, 98, before
                    // Update.
                    chromium.Run(Link + "document.querySelector('input[id$=_RoleGv_DXEditor1_I]').value=arguments[0];document.querySelector('input[id$=_RoleGv_DXEditor3_I]').value='98';link('Update').click();", role);
                    // Only the first row of the process tree is read, and it must name the new
                    // role.
                    chromium.WaitFor(() => ((string)chromium.Run("return document.querySelector('[id$=_Tl] tr').innerText;")).Contains(role));
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_role WHERE rolesdesc = @role", "@role", role);
                    }
                }
            }
        }

        /// <summary>
        /// Import schedule: a new task of a plan, given an absence file's import definition, shows its schedule; the start time,
        /// interval and retries typed there give the end time (start + interval x retries).
        /// </summary>
        [Fact]
        public void ImportScheduleTaskShowsTheEndTimeOfItsRetries()
        {
            var name = "UI absence " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Seeds a file format, an import definition on it and an import plan, all named by
                // the suffix. MAX picks a single format id even if several formats share the
                // description.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.File_format (description, file_type_Id) VALUES (@name, 13) "
                    + "INSERT INTO adm.File_Import_Definition (file_import_definition, file_name_filter, file_format_id) SELECT @name, '*.csv', MAX(file_format_id) FROM adm.File_format WHERE description = @name "
                    + "INSERT INTO adm.Schedule_Plan (schedule_plan_desc, schedule_plan_type) VALUES (@name, 'import')", "@name", name);
            }
            // type sets a value and dispatches change, because a value set from script raises no
            // change event for the page's handlers.
            const string Type = "var type=function(s,v){var i=document.querySelector(s);i.value=v;i.dispatchEvent(new Event('change'));};";
            const string End = "return document.querySelector('[id$=_timeEditEnd]').innerText.trim();";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=900");
                    // Ticks the checkbox of the plan row containing the name, after marking the
                    // tasks grid passed as arguments[0].
                    chromium.Run(Mark + "var n=arguments[1];Array.prototype.filter.call(document.querySelectorAll('[id$=_grdPlanList] tr'),function(r){return !r.querySelector('tr')&&r.innerText.indexOf(n)>=0;})[0]"
                                 + ".querySelector('input[type=checkbox]').click();", "[id$=_grdTasks]", name);
                    chromium.WaitFor(() => (bool)chromium.Run(Redrawn, "[id$=_grdTasks]"));
                    chromium.Run("Array.prototype.filter.call(document.querySelectorAll('[id$=_grdTasks] a'),function(a){return a.innerText.trim()=='New';})[0].click();");
                    // The import definition select exists only once New has opened the task form.
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('select[id$=_cboImportFID_I]');"));
                    chromium.Run(Choose + "choose(document.querySelector('select[id$=_cboImportFID_I]'),arguments[0]);", name);
                    // An empty start time means the schedule has not been drawn yet.
                    chromium.WaitFor(() => (string)chromium.Run("return document.querySelector('input[id$=_timeEditStart_I]').value;") != string.Empty);
                    // Each entry finishes a type call by closing the selector and adding the
                    // value, so the first runs type('input[id$=_txtInterval_I]','15'). The two are
                    // sent one at a time, each waiting for the end-time panel to redraw.
                    foreach (var box in new[] { "_txtInterval_I]','15", "_txtRetry_I]','4" })
                    {
                        chromium.Run(Mark + Type + "type('input[id$=" + box + "');", "[id$=_cbpRefreshEndTime]");
                        chromium.WaitFor(() => (bool)chromium.Run(Redrawn, "[id$=_cbpRefreshEndTime]"));
                    }
                    // The start is typed last and unmarked. The wait polls until the end reads
                    // 10:30, since 09:30 plus 15 × 4 = 60 minutes gives 10:30.
                    chromium.Run(Type + "type('input[id$=_timeEditStart_I]','09:30');");
                    chromium.WaitFor(() => (string)chromium.Run(End) == "10:30");
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // Plan, definition and format are all matched by the same generated name.
                        UiSiteFixture.Execute(connection, "DELETE FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name DELETE FROM adm.File_Import_Definition WHERE file_import_definition = @name "
                            + "DELETE FROM adm.File_format WHERE description = @name", "@name", name);
                    }
                }
            }
        }
    }
}
