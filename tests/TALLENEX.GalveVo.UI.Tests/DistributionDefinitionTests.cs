/*
 * Tests the file distribution tab and the distribution schedule tab in two ways: through Browser
 * callbacks and postbacks, whose answers carry the fields the next request posts, and through
 * Chromium, which runs scripts in a real page and waits on its callbacks. Each test names its rows
 * with a short random suffix, so runs do not collide and its finally block can delete them by
 * name. The Chromium tests call Start first and then SaveAndOpenAgain once their storage fields
 * are filled. FormatAndTag pairs with DeleteDistribution, and AddTaskToNewPlan or a seeded plan
 * pairs with DeletePlan.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The distribution tab (a file distribution of a composition) and the distribution schedule tab, in the served site.</summary>
    [Collection("UI site")]
    public class DistributionDefinitionTests
    {
        /// <summary>
        /// The distribution tab, used both as the page fetched and as the page each callback or
        /// postback goes to.
        /// </summary>
        private const string Distribution = "pagACInvest.aspx?tabid=400";
        /// <summary>
        /// The distribution schedule tab, where plans are listed and their tasks are added, edited
        /// and reordered.
        /// </summary>
        private const string Schedule = "pagACInvest.aspx?tabid=901";
        /// <summary>
        /// The site fixture that xUnit shares across the "UI site" collection; it signs browsers in
        /// and names the user.
        /// </summary>
        private readonly UiSiteFixture _site;

        public DistributionDefinitionTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A user starts a distribution, picks a tag type (its tags list), adds a folder in the folder grid's edit form (the list
        /// shows it), saves the distribution with its composition, format, tag and folder, and on choosing it again in the
        /// list the form shows them, the folder ticked.
        /// </summary>
        [Fact]
        public void AFileDistributionIsSavedWithItsFormatTagCompositionAndFolderAndComesBack()
        {
            // "uidist" plus the first eight hex digits of a new Guid, for example
            // "uidist3f9a0c1b". It names the composition, format, tag type, folder and definition,
            // so cleanup can find each by name.
            var name = "uidist" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var chosenFolder = Path.Combine(Path.GetTempPath(), name);
            // The folder is posted without a separator, but the test expects the stored location
            // name and the grid text to end in a backslash. Later lookups and checks therefore use
            // this form.
            var folder = chosenFolder + "\\";
            var browser = _site.SignIn();
            var compositionPage = browser.Get("pagACInvest.aspx?tabid=700");
            // Makes a new composition on the composition tab. The callback's result is used as the
            // composition id in the saved definition and in the check that finds it.
            var composition = RulesCompositionTests.Result(browser.Callback("pagACInvest.aspx?tabid=700", compositionPage, "cbkNewComposition", "new~1",
                new Dictionary<string, string> { { "txtNewName", name } }));
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Inserts the format, the tag type and its single tag, all named after name, and
                // gives the tag type's id as a string.
                var tagType = FormatAndTag(connection, name);
                // The new tag type has only the one tag made by FormatAndTag, so the scalar is
                // that tag's id.
                var tag = UiSiteFixture.Scalar(connection, "SELECT tag_lookup_id FROM adm.tag_lookup WHERE tag_type_id = @type", "@type", tagType).ToString();
                try
                {
                    var page = browser.Get(Distribution);
                    // Starts a new definition. Its answer holds the form's controls, whose full
                    // names and values later callbacks post.
                    var started = browser.Callback(Distribution, page, "cbpDistribution", "newfdd~1");
                    // Posts the tag type id to refresh the tag list. The new tag must appear in
                    // the answer before the save can choose it.
                    var tags = browser.Callback(Distribution, page, "cbpRefreshTags", "Id~" + tagType, started, new Dictionary<string, string>());
                    Assert.Contains(name + " tag", tags.Body);

                    // The file system storage shows the folder grid; the user adds the folder chosen in its edit form's tree.
                    var storage = browser.Callback(Distribution, page, Browser.FieldName(started, "cbxStorageType").Replace("cbxStorageType", "cbpFileLocation"), "loadStorage~1", started,
                        new Dictionary<string, string> { { "cbxStorageType", "0" } });
                    // The grid is rendered inside the storage panel, so its full field name comes
                    // from that answer. ADDNEW opens its edit form.
                    var editing = browser.PostBack(Distribution, page, Browser.FieldName(storage, "grdFileLocs"), "ADDNEW", new Dictionary<string, string>());
                    // UPDATE is posted against the edit form's answer, carrying the chosen folder,
                    // which adds a file location and lists it.
                    var added = browser.PostBack(Distribution, editing, "grdFileLocs", "UPDATE", new Dictionary<string, string> { { "txtSelectedFolder", chosenFolder } });
                    Assert.Null(added.Failure);
                    Assert.Contains(">" + folder + "<", added.Body);
                    // Looks the new location up by its stored name, with the backslash appended.
                    var location = UiSiteFixture.Scalar(connection, "SELECT location_id FROM adm.File_location WHERE location_name = @name", "@name", folder).ToString();

                    // The save posts each combo as its option index, the tag combo also with its
                    // $VI value and $TI text, and each grid's selection as JSON with one selected
                    // key and focus -1.
                    var saved = browser.Callback(Distribution, added, "cbpDistribution", "save~1", new Dictionary<string, string>
                    {
                        { "txtDefinitionName", name }, { "cbxStorageType", "0" },
                        { "cboDFDFileFormats", AcquisitionTests.OptionIndex(added, "cboDFDFileFormats", name) },
                        { "cboTagTypes", AcquisitionTests.OptionIndex(added, "cboTagTypes", name) },
                        { "cboTags", AcquisitionTests.OptionIndex(tags, "cboTags", name + " tag") }, { "cboTags$VI", tag }, { "cboTags$TI", name + " tag" },
                        { "grdCompositions", "{\"s\":[\"" + composition + "\"],\"f\":-1}" }, { "grdFileLocs", "{\"s\":[\"" + location + "\"],\"f\":-1}" },
                    });
                    Assert.Contains("File distribution definition saved successfully.", saved.Body);
                    // All five columns must match, so a null result means one of the name,
                    // composition, folder, tag type or tag was not saved.
                    var definition = UiSiteFixture.Scalar(connection, "SELECT file_distribution_id FROM adm.File_distribution_definition WHERE file_distribution_name = @name "
                        + "AND composition_id = @composition AND file_location_id = @location AND tag_type_id = @type AND definition_tag_id = @tag",
                        "@name", name, "@composition", composition, "@location", location, "@type", tagType, "@tag", tag);
                    Assert.NotNull(definition);

                    // Fetches the tab again so the selection callback starts from a fresh page,
                    // not from the form that was just saved.
                    page = browser.Get(Distribution);
                    var opened = browser.Callback(Distribution, page, "cbpDistributionTab", "fddselected~1",
                        new Dictionary<string, string> { { "grdDistributions", "{\"s\":[\"" + definition + "\"],\"f\":-1}" } });
                    Assert.Contains("value=\"" + name + "\"", opened.Body);
                    Assert.Contains("value=\"" + folder + "\"", opened.Body);
                    // The tag's option must be the selected one, whatever its value.
                    Assert.Matches(new Regex("<option value=\"\\d+\" selected=\"selected\">\\s*" + name + " tag\\s*<"), opened.Body);
                    // The folder's checkbox must be checked, and its onclick must hold the
                    // location id, quoted as &#39; in the HTML.
                    Assert.Matches(new Regex("<input type=\"checkbox\" checked=\"checked\" onclick=\"[^\"]*var k=&#39;" + location + "&#39;"), opened.Body);
                }
                finally
                {
                    // The location goes first, by its backslash-ended name, then the definition,
                    // format, tag and tag type.
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.File_location WHERE location_name = @folder", "@folder", folder);
                    DeleteDistribution(connection, name, tagType);
                }
            }
        }

        /// <summary>Expanding a folder in the folder tree (its callback) gives the client the paths of the folders it now shows.</summary>
        [Fact]
        public void TheFolderTreeGivesThePathsOfTheFoldersItExpands()
        {
            var browser = _site.SignIn();
            var page = browser.Get(Distribution);
            // Finds, in the tree's cpNodeDrive map, a 36-character node key whose path is "/".
            // That key is the root node to expand.
            var root = Regex.Match(page.Body, "\"cpNodeDrive\":\\{[^}]*?\"([0-9a-f-]{36})\":\"/\"");
            // Without the root's key the expand callback below has nothing to post, so the test
            // stops here with a message.
            Assert.True(root.Success, "the tree gives no path of its root folder");

            // The tree's callback argument is EXPAND followed by the node key.
            var expanded = browser.Callback(Distribution, page, "treeList", "EXPAND|" + root.Groups[1].Value);

            Assert.Null(expanded.Failure);
            // The C# escapes leave a regex that matches "/tmp" followed by two backslash
            // characters, which is one backslash escaped inside the JSON.
            Assert.Matches(new Regex("\"cpNodeDrive\":\\{[^}]*\"/tmp\\\\\\\\\""), expanded.Body);
        }

        /// <summary>
        /// A user adds an immediate task (Immediate ticked, so no times and no days) to a new distribution schedule plan:
        /// the task is stored as immediate, with no start times.
        /// </summary>
        [Fact]
        public void AnImmediateDistributionScheduleTaskIsStoredWithoutTimesOrDays()
        {
            // The plan's name; file names the distribution definition the task will use.
            var name = "uidplan" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var file = name + " file";
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // A bare definition with every id 0, made only so that the task form's
                // distribution combo lists it by name.
                UiSiteFixture.Scalar(connection, "INSERT INTO adm.File_distribution_definition (file_distribution_name, composition_id, file_format_id, subscription_id, post_processing_rule_id, scope_rule_id) "
                    + "VALUES (@name, 0, 0, 0, 0, 0)", "@name", file);
                try
                {
                    // "on" is what a ticked checkbox posts, so the task is sent as immediate and
                    // with no times or days.
                    var plan = AddTaskToNewPlan(_site.SignIn(), connection, name, file, new Dictionary<string, string> { { "chkImmediate", "on" } });

                    // Finds the task only if it belongs to this plan, uses this definition and is
                    // flagged immediate.
                    var task = UiSiteFixture.Scalar(connection, "SELECT t.plan_task_id FROM adm.Plan_Tasks t INNER JOIN adm.File_distribution_definition d ON d.file_distribution_id = t.file_distribution_id "
                        + "WHERE t.schedule_plan_id = @plan AND d.file_distribution_name = @name AND t.immediate = 1", "@plan", plan, "@name", file);
                    Assert.NotNull(task);
                    // No task_schedule rows means no start times were stored.
                    Assert.Equal(0, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.task_schedule WHERE plan_task_id = @task", "@task", task)));
                }
                finally
                {
                    // Deletes the plan's days, schedules and tasks, the plan itself and the bare
                    // definition.
                    DeletePlan(connection, name, file);
                }
            }
        }

        /// <summary>
        /// A user adds a task to a new distribution schedule plan (its distribution, composition and distribution times and
        /// days): the task, its two start times and its days are stored, and choosing the plan lists the task.
        /// </summary>
        [Fact]
        public void ADistributionScheduleTaskIsStoredWithItsTimesAndDaysAndListedWithItsPlan()
        {
            var name = "uidplan" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var file = name + " file";
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                UiSiteFixture.Scalar(connection, "INSERT INTO adm.File_distribution_definition (file_distribution_name, composition_id, file_format_id, subscription_id, post_processing_rule_id, scope_rule_id) "
                    + "VALUES (@name, 0, 0, 0, 0, 0)", "@name", file);
                try
                {
                    var browser = _site.SignIn();
                    // Two start times, plus the days list posted as item 4 with the drop-down text
                    // "Friday". The test then expects day_id 5 to be stored.
                    var plan = AddTaskToNewPlan(browser, connection, name, file, new Dictionary<string, string>
                    {
                        { "timeEditStartComp", "10:00" }, { "timeEditStartDist", "11:30" }, { "lstDaysofWeek", "4" }, { "ddeDaysofWeek", "Friday" }
                    });

                    var task = UiSiteFixture.Scalar(connection, "SELECT t.plan_task_id FROM adm.Plan_Tasks t INNER JOIN adm.File_distribution_definition d ON d.file_distribution_id = t.file_distribution_id "
                        + "WHERE t.schedule_plan_id = @plan AND d.file_distribution_name = @name", "@plan", plan, "@name", file);
                    Assert.NotNull(task);
                    // LIKE on the HH:mm prefix lets the stored start_time carry more after the
                    // minutes. Both the composition time and the distribution time must be there.
                    Assert.Equal(2, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.task_schedule WHERE plan_task_id = @task AND (start_time LIKE '10:00%' OR start_time LIKE '11:30%')", "@task", task)));
                    // Only one day was posted, so the scalar reads that single row's day_id.
                    Assert.Equal(5L, Convert.ToInt64(UiSiteFixture.Scalar(connection, "SELECT day_id FROM adm.task_days WHERE plan_task_id = @task", "@task", task)));

                    // Choosing the plan through its grid selection re-renders the plan details.
                    // The task list there must show the definition's name.
                    var listed = browser.Callback(Schedule, browser.Get(Schedule), "cbpPlanDetails", "selectedplan~1",
                        new Dictionary<string, string> { { "grdPlanList", "{\"s\":[\"" + plan + "\"],\"f\":-1}" } });
                    Assert.Contains(">" + file + "<", listed.Body);
                }
                finally
                {
                    DeletePlan(connection, name, file);
                }
            }
        }

        /// <summary>
        /// In the browser a click on a plan lists its task; the task's Edit opens it with its days, and Update stores its
        /// composition start time and days as changed in the edit form.
        /// </summary>
        [Fact]
        public void EditOfAListedScheduleTaskOpensItAndUpdateStoresItsChange()
        {
            var name = "uieplan" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var file = name + " file";
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var chromium = new Chromium(_site))
            {
                // Seeds, in one batch, the definition, a plan, its task at sequence 1, two
                // schedules (type 0 at 10:00, type 1 at 11:30) and day 5. SELECT @task returns the
                // task's id.
                var task = UiSiteFixture.Scalar(connection, "DECLARE @plan bigint, @task bigint "
                    + "INSERT INTO adm.File_distribution_definition (file_distribution_name, composition_id, file_format_id, subscription_id, post_processing_rule_id, scope_rule_id) VALUES (@file, 0, 0, 0, 0, 0) "
                    + "INSERT INTO adm.Schedule_Plan (schedule_plan_desc, schedule_plan_type) VALUES (@name, 'distribution') SET @plan = SCOPE_IDENTITY() "
                    + "INSERT INTO adm.Plan_Tasks (schedule_plan_id, sequence, file_distribution_id) SELECT @plan, 1, file_distribution_id FROM adm.File_distribution_definition WHERE file_distribution_name = @file "
                    + "SET @task = SCOPE_IDENTITY() "
                    + "INSERT INTO adm.Task_Schedule (plan_task_id, start_time, timezone, task_schedule_type) VALUES (@task, '10:00', 'GMT Standard Time', 0), (@task, '11:30', 'GMT Standard Time', 1) "
                    + "INSERT INTO adm.Task_Days (plan_task_id, day_id) VALUES (@task, 5) SELECT @task", "@name", name, "@file", file);
                try
                {
                    chromium.SignIn();
                    chromium.Go(Schedule);
                    chromium.Run(MappingAdminBrowserTests.Row + "row('[id$=_grdPlanList]',arguments[0]).click();", name);
                    chromium.WaitFor(() => (bool)chromium.Run(MappingAdminBrowserTests.Row + "return !!row('[id$=_grdTasks]',arguments[0]);", file));
                    chromium.Run(MappingAdminBrowserTests.Row + "Array.prototype.filter.call(row('[id$=_grdTasks]',arguments[0]).querySelectorAll('a'),function(a){return a.textContent=='Edit';})[0].click();", file);
                    // The edit form has opened once the composition start time input exists.
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('input[id*=_timeEditStartComp][id$=_I]');"));
                    // The seeded day 5 is shown as Friday in the days drop-down.
                    Assert.Equal("Friday", chromium.Run("return document.querySelector('input[id*=_ddeDaysofWeek][id$=_I]').value;"));

                    // Types the new time, opens the days drop-down and selects the first and fifth
                    // options. It dispatches change so the control takes up the selection, then
                    // clicks Update.
                    chromium.Run("document.querySelector('input[id*=_timeEditStartComp][id$=_I]').value='09:45';document.querySelector('[id*=_ddeDaysofWeek][id$=_B]').click();"
                        + "var l=document.querySelector('select[id*=_lstDaysofWeek]');l.options[0].selected=true;l.options[4].selected=true;l.dispatchEvent(new Event('change'));"
                        + "Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='Update';})[0].click();");
                    // Update's effect is waited for in the database: two day rows for the task
                    // instead of the seeded one.
                    chromium.WaitFor(() => Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.task_days WHERE plan_task_id = @task", "@task", task)) == 2);
                    // Only the first five characters are compared, since the stored time may carry
                    // seconds or more after HH:mm.
                    Assert.Equal("09:45", ((string)UiSiteFixture.Scalar(connection, "SELECT start_time FROM adm.task_schedule WHERE plan_task_id = @task AND task_schedule_type = 0", "@task", task)).Substring(0, 5));
                }
                finally
                {
                    DeletePlan(connection, name, file);
                }
            }
        }

        /// <summary>
        /// A plan's second task, selected in the task grid and moved up (its custom callback), takes sequence 1 and the first 2.
        /// </summary>
        [Fact]
        public void AScheduleTaskMovedUpTakesTheSequenceAboveIt()
        {
            var name = "uimplan" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var file = name + " file";
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // One task insert, with {0} as its sequence; both tasks use the same definition.
                const string Task = "INSERT INTO adm.Plan_Tasks (schedule_plan_id, sequence, file_distribution_id) SELECT @plan, {0}, file_distribution_id FROM adm.File_distribution_definition WHERE file_distribution_name = @file ";
                // Seeds the definition, the plan and tasks at sequences 1 and 2 in one batch, and
                // returns the plan's id.
                var plan = UiSiteFixture.Scalar(connection, "DECLARE @plan bigint "
                    + "INSERT INTO adm.File_distribution_definition (file_distribution_name, composition_id, file_format_id, subscription_id, post_processing_rule_id, scope_rule_id) VALUES (@file, 0, 0, 0, 0, 0) "
                    + "INSERT INTO adm.Schedule_Plan (schedule_plan_desc, schedule_plan_type) VALUES (@name, 'distribution') SET @plan = SCOPE_IDENTITY() "
                    + string.Format(Task, 1) + string.Format(Task, 2) + "SELECT @plan", "@name", name, "@file", file);
                try
                {
                    // The task at sequence 2, which is the one to move up.
                    var second = UiSiteFixture.Scalar(connection, "SELECT plan_task_id FROM adm.Plan_Tasks WHERE schedule_plan_id = @plan AND sequence = 2", "@plan", plan);
                    var browser = _site.SignIn();
                    // The grid state selects the second task. Its "p" member is a JSON string
                    // nested inside the JSON, holding the plan id the custom "up" callback works
                    // on.
                    var moved = browser.Callback(Schedule, browser.Get(Schedule), "grdTasks", "CUSTOM|up~1", new Dictionary<string, string>
                    {
                        { "grdPlanList", "{\"s\":[\"" + plan + "\"],\"f\":-1}" },
                        { "grdTasks", "{\"s\":[\"" + second + "\"],\"f\":-1,\"p\":\"{\\\"SchedulePlanId\\\":\\\"" + plan + "\\\"}\"}" }
                    });

                    Assert.Null(moved.Failure);
                    // After the move the second task holds sequence 1.
                    Assert.Equal(1, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT sequence FROM adm.Plan_Tasks WHERE plan_task_id = @task", "@task", second)));
                    // The plan's other task, the first one, now holds sequence 2.
                    Assert.Equal(2, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT sequence FROM adm.Plan_Tasks WHERE schedule_plan_id = @plan AND plan_task_id <> @task", "@plan", plan, "@task", second)));
                }
                finally
                {
                    DeletePlan(connection, name, file);
                }
            }
        }

        /// <summary>
        /// In the browser a tag chosen before the folder grid's New (a postback) is still chosen after it; an FTP location
        /// chosen by a click on its row is saved with the distribution, which shows it, with the tag, when chosen again.
        /// </summary>
        [Fact]
        public void ATagStaysChosenOverAPostbackAndAnFtpStorageIsSavedAndComesBack()
        {
            var name = "uiftp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var chromium = new Chromium(_site))
            {
                var tagType = FormatAndTag(connection, name);
                // An FTP location named after name; its id is kept as a string to compare with the
                // saved definition and to delete it.
                var ftp = UiSiteFixture.Scalar(connection, "INSERT INTO adm.Ftp_location (name, host_name, ftp_folder_name) VALUES (@name, 'ftp.example', '/out') SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@name", name).ToString();
                try
                {
                    // Returns the text of the tag chosen in the tag combo, or an empty string when
                    // none is chosen.
                    const string Tag = "var s=document.querySelector('select[id$=_cboTags_I]');return s.selectedIndex<0?'':s.options[s.selectedIndex].text.trim();";
                    Start(chromium, name, "File system");
                    // Choosing the tag type reloads the tag list, so the tag can only be chosen
                    // once the wait below sees it.
                    chromium.Run(MappingAdminBrowserTests.Choose + "choose(document.querySelector('select[id$=_cboDFDFileFormats_I]'),arguments[0]);"
                        + "choose(document.querySelector('select[id$=_cboTagTypes_I]'),arguments[0]);", name);
                    chromium.WaitFor(() => (bool)chromium.Run("return document.querySelector('select[id$=_cboTags_I]').innerText.indexOf(arguments[0])>=0;", name + " tag"));
                    chromium.Run(MappingAdminBrowserTests.Choose + "choose(document.querySelector('select[id$=_cboTags_I]'),arguments[0]);", name + " tag");
                    // The folder grid's New is a full postback; the wait below holds until the
                    // file system storage detail is back.
                    chromium.Run("Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFileLocs] a'),function(a){return a.textContent=='New';})[0].click();");
                    chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('[id*=_storageFileSysDetail_]');"));
                    // The tag chosen before the postback must still be chosen after it.
                    Assert.Equal(name + " tag", chromium.Run(Tag));

                    chromium.Run(MappingAdminBrowserTests.Choose + "choose(document.querySelector('select[id$=_cbxStorageType_I]'),'FTP');");
                    // Keeps looking until the FTP grid shows the location's row, then clicks it.
                    // It returns false while the row is missing, so the wait retries.
                    chromium.WaitFor(() => (bool)chromium.Run(MappingAdminBrowserTests.Row + "var r=row('[id$=_grdFtpLocs]',arguments[0]);if(r)r.click();return !!r;", name));
                    // The click is done once the current FTP location box shows the location's
                    // name.
                    chromium.WaitFor(() => name.Equals(chromium.Run("return document.querySelector('input[id$=_txtCurrentFTPLocation_I]').value;")));
                    SaveAndOpenAgain(chromium, name);
                    // The saved definition must point at the seeded FTP location.
                    Assert.Equal(ftp, UiSiteFixture.Scalar(connection, "SELECT ftp_location_id FROM adm.File_distribution_definition WHERE file_distribution_name = @name", "@name", name).ToString());
                    Assert.Equal(name + " tag", chromium.Run(Tag));
                    Assert.Equal(name, chromium.Run("return document.querySelector('input[id$=_txtCurrentFTPLocation_I]').value;"));
                }
                finally
                {
                    // The FTP location is deleted by id, then the definition, format, tag and tag
                    // type.
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.Ftp_location WHERE location_id = @ftp", "@ftp", ftp);
                    DeleteDistribution(connection, name, tagType);
                }
            }
        }

        /// <summary>
        /// In the browser the FTP grid's New adds a location from its edit form (name, host, port, user, folder, mode, enabled),
        /// which the grid then lists, and its Edit changes the location's folder.
        /// </summary>
        [Fact]
        public void AnFtpLocationAddedInTheFtpGridIsListedAndItsEditChangesItsFolder()
        {
            var name = "uiftploc" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Defines field(caption). It finds the row of the FTP edit form with exactly two cells
            // whose first cell reads the caption and a colon, and returns that row's input or
            // select.
            const string Field = "var field=function(c){var r=Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFtpLocs] tr'),function(r){return r.cells.length==2&&r.cells[0].innerText.trim()==c+':';})[0];return r&&r.querySelector('input,select');};";
            // Clicks the FTP grid's Update link, which stores the edit form.
            const string Update = "Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFtpLocs] a'),function(a){return a.textContent=='Update';})[0].click();";
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    Start(chromium, name, "FTP");
                    chromium.Run("Array.prototype.filter.call(document.querySelectorAll('[id$=_grdFtpLocs] a'),function(a){return a.textContent=='New';})[0].click();");
                    // The edit form has opened once its Folder field exists.
                    chromium.WaitFor(() => (bool)chromium.Run(Field + "return !!field('Folder');"));
                    // Fills each field by its caption, chooses the Passive mode and clicks the
                    // Enabled checkbox before Update.
                    chromium.Run(Field + MappingAdminBrowserTests.Choose + "field('Name').value=arguments[0];field('Host').value='127.0.0.1';field('Port').value='21';field('User').value='feed';"
                        + "field('Folder').value='/out';choose(field('Mode'),'Passive');field('Enabled').click();" + Update, name);
                    // Waits for the grid to list the location's row with its folder.
                    chromium.WaitFor(() => (bool)chromium.Run(MappingAdminBrowserTests.Row + "var r=row('[id$=_grdFtpLocs]',arguments[0]);return !!r&&r.innerText.indexOf('/out')>=0;", name));
                    // Every posted value must be stored; the port is compared as the text '21'.
                    Assert.NotNull(UiSiteFixture.Scalar(connection, "SELECT location_id FROM adm.Ftp_location WHERE name = @name AND host_name = '127.0.0.1' AND port = '21' AND user_name = 'feed' AND ftp_folder_name = '/out'", "@name", name));

                    chromium.Run(MappingAdminBrowserTests.Row + "Array.prototype.filter.call(row('[id$=_grdFtpLocs]',arguments[0]).querySelectorAll('a'),function(a){return a.textContent=='Edit';})[0].click();", name);
                    // The Edit form is open on this location once its Folder field shows the
                    // stored "/out".
                    chromium.WaitFor(() => "/out".Equals(chromium.Run(Field + "var f=field('Folder');return f&&f.value;")));
                    chromium.Run(Field + "field('Folder').value='/out2';" + Update);
                    chromium.WaitFor(() => (bool)chromium.Run(MappingAdminBrowserTests.Row + "var r=row('[id$=_grdFtpLocs]',arguments[0]);return !!r&&r.innerText.indexOf('/out2')>=0;", name));
                    // The changed folder must be the one stored for the location.
                    Assert.Equal("/out2", UiSiteFixture.Scalar(connection, "SELECT ftp_folder_name FROM adm.Ftp_location WHERE name = @name", "@name", name));
                }
                finally
                {
                    // The location is found by name, since its id was never read.
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.Ftp_location WHERE name = @name", "@name", name);
                }
            }
        }

        /// <summary>
        /// In the browser the database storage's Integrated security box hides the login and password (StorageDetail's
        /// cbpDBview); the distribution is saved with the database's server type, server, database and table, which it
        /// shows when chosen again.
        /// </summary>
        [Fact]
        public void ADatabaseStorageIsSavedAndComesBack()
        {
            var name = "uidb" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Reads the four database fields, taking the chosen text for the server type select
            // and the value for the inputs, and joins them with commas.
            const string Fields = "return ['cbxDatabaseServerType','txtDatabaseServer','txtDatabaseName','txtTableName'].map(function(n){var f=document.querySelector('[id$=_'+n+'_I]');"
                                + "return f.tagName=='SELECT'?f.options[f.selectedIndex].text.trim():f.value;}).join(',');";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    Start(chromium, name, "Database");
                    // Fills the database storage and ticks Integrated security, which re-renders
                    // the login fields.
                    chromium.Run(MappingAdminBrowserTests.Choose + "choose(document.querySelector('select[id$=_cbxDatabaseServerType_I]'),'Sql Server 2008');"
                        + "document.querySelector('input[id$=_txtDatabaseServer_I]').value='dbhost';document.querySelector('input[id$=_txtDatabaseName_I]').value='warehouse';"
                        + "document.querySelector('input[id$=_txtTableName_I]').value=arguments[0];document.querySelector('input[type=checkbox][id*=_chkUseIntegrated]').click();", name);
                    // The re-render is done once the user name input is gone while the table name
                    // input is still there.
                    chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('input[id$=_txtDatabaseUserName_I]')&&!!document.querySelector('input[id$=_txtTableName_I]');"));
                    SaveAndOpenAgain(chromium, name);
                    // The definition chosen again must show the same server type, server, database
                    // and table.
                    Assert.Equal("Sql Server 2008,dbhost,warehouse," + name, chromium.Run(Fields));
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // Only a definition was made here, so only it is deleted.
                        UiSiteFixture.Scalar(connection, "DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @name", "@name", name);
                    }
                }
            }
        }

        /// <summary>A database storage saved with a login and its password shows that password again when the distribution is chosen again.</summary>
        [Fact]
        public void ADatabaseStoragesPasswordComesBack()
        {
            var name = "uidbpw" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    Start(chromium, name, "Database");
                    chromium.Run(MappingAdminBrowserTests.Choose + "choose(document.querySelector('select[id$=_cbxDatabaseServerType_I]'),'Sql Server 2008');"
                        + "document.querySelector('input[id$=_txtDatabaseServer_I]').value='dbhost';document.querySelector('input[id$=_txtDatabaseName_I]').value='warehouse';"
                        + "document.querySelector('input[id$=_txtTableName_I]').value=arguments[0];document.querySelector('input[id$=_txtDatabaseUserName_I]').value='loader';"
                        + "document.querySelector('input[id$=_txtDatabasePassword_I]').value='secret';", name);
                    SaveAndOpenAgain(chromium, name);
                    // The password typed before the save must be shown again when the definition
                    // is chosen again.
                    Assert.Equal("secret", chromium.Run("return document.querySelector('input[id$=_txtDatabasePassword_I]').value;"));
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        UiSiteFixture.Scalar(connection, "DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @name", "@name", name);
                    }
                }
            }
        }

        /// <summary>Signs in, starts a distribution named name on the distribution tab and chooses its storage.</summary>
        private static void Start(Chromium chromium, string name, string storage)
        {
            // Signs in and opens the distribution tab; the first New link on the page starts a
            // definition.
            chromium.SignIn();
            chromium.Go(Distribution);
            chromium.Run("Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='New';})[0].click();");
            // The name and storage can only be set once the New callback has rendered the form.
            chromium.WaitFor(() => (bool)chromium.Run("return !cbpDistribution.InCallback();"));
            // Sets the name, opens the storage tab and chooses the storage type by its text, which
            // starts the storage panel's callback.
            chromium.Run(MappingAdminBrowserTests.Choose + "document.querySelector('input[id$=_txtDefinitionName_I]').value=arguments[0];"
                + "Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='Tab3';})[0].click();"
                + "choose(document.querySelector('select[id$=_cbxStorageType_I]'),arguments[1]);", name, storage);
            // Callers fill storage fields only after this wait, once the storage panel has
            // rendered.
            chromium.WaitFor(() => (bool)chromium.Run("return !cbpFileLocation.InCallback();"));
        }

        /// <summary>Saves the distribution (its message shows) and chooses it again in the list of the tab opened again.</summary>
        private static void SaveAndOpenAgain(Chromium chromium, string name)
        {
            // Clicks the first Save link, then waits for the success message in the error popup.
            chromium.Run("Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='Save';})[0].click();");
            chromium.WaitFor(() => ((string)chromium.Run("return document.getElementById(errpopup.id).innerText;")).Contains("File distribution definition saved successfully."));
            // Opens the tab again so the form is empty before the definition is chosen from the
            // list.
            chromium.Go(Distribution);
            chromium.Run(MappingAdminBrowserTests.Row + "row('[id$=_grdDistributions]',arguments[0]).click();", name);
            // The definition's data has loaded once its name box shows the name.
            chromium.WaitFor(() => name.Equals(chromium.Run("return document.querySelector('input[id$=_txtDefinitionName_I]').value;")));
        }

        /// <summary>A delimited file format, a tag type and its tag "name tag", named after name; gives the tag type's id.</summary>
        private static string FormatAndTag(SqlConnection connection, string name)
        {
            // A comma-delimited format described by name, with the same type and visibility values
            // as the other format inserts.
            UiSiteFixture.Scalar(connection, "INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility, body_delimiter) VALUES (@name, 5, 2, ',')", "@name", name);
            // SCOPE_IDENTITY cast to bigint gives the new tag type's id, returned as a string.
            var tagType = UiSiteFixture.Scalar(connection, "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@name", name).ToString();
            // The tag type's only tag, named name plus " tag", which the tests look for in the tag
            // combo.
            UiSiteFixture.Scalar(connection, "INSERT INTO adm.tag_lookup (tag_type_id, tag_lookup_value) VALUES (@type, @name)", "@type", tagType, "@name", name + " tag");
            return tagType;
        }

        private static void DeleteDistribution(SqlConnection connection, string name, string tagType)
        {
            // Deletes by name and tag type what FormatAndTag and the save made; a missing row just
            // deletes nothing. The tag rows go before their tag type.
            UiSiteFixture.Scalar(connection, "DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @name DELETE FROM adm.File_format WHERE description = @name "
                + "DELETE FROM adm.tag_lookup WHERE tag_type_id = @type DELETE FROM adm.tag_type WHERE tag_type_id = @type", "@name", name, "@type", tagType);
        }

        // The user makes a plan named name and adds to it, with the task grid's New and Update, a task of the distribution
        // file with the given fields: the plan's id.
        private static string AddTaskToNewPlan(Browser browser, SqlConnection connection, string name, string file, Dictionary<string, string> fields)
        {
            // The plan is created by the new-plan callback, and its id is read back by its
            // description.
            var page = browser.Get(Schedule);
            browser.Callback(Schedule, page, "cbkNewSchedulePlan", "new~1", new Dictionary<string, string> { { "txtNewPlanName", name } });
            var plan = UiSiteFixture.Scalar(connection, "SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name", "@name", name).ToString();

            // The page is fetched again so the new plan exists on it before its task grid is
            // posted with the plan chosen.
            page = browser.Get(Schedule);
            var chosen = new Dictionary<string, string> { { "grdPlanList", "{\"s\":[\"" + plan + "\"],\"f\":-1}" } };
            var editing = browser.PostBack(Schedule, page, "grdTasks", "ADDNEW", chosen);
            // The distribution combo's option index is found by the definition's name in the edit
            // form ADDNEW opened.
            chosen["cboDistFID"] = AcquisitionTests.OptionIndex(editing, "cboDistFID", file);
            foreach (var field in fields)
            {
                // The caller's fields are added last and replace any field of the same name.
                chosen[field.Key] = field.Value;
            }
            // UPDATE is posted against the edit form with the plan, the distribution and the
            // caller's fields.
            var added = browser.PostBack(Schedule, editing, "grdTasks", "UPDATE", chosen);
            Assert.Null(added.Failure);
            return plan;
        }

        private static void DeletePlan(SqlConnection connection, string name, string file)
        {
            // Finds everything by the plan's description, so it also cleans up after a failure
            // before the plan id was read. Days and schedules go before tasks, tasks before the
            // plan, and the definition last.
            UiSiteFixture.Scalar(connection, "DELETE FROM adm.task_days WHERE plan_task_id IN (SELECT plan_task_id FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name)) "
                + "DELETE FROM adm.task_schedule WHERE plan_task_id IN (SELECT plan_task_id FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name)) "
                + "DELETE FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name) "
                + "DELETE FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @file", "@name", name, "@file", file);
        }
    }
}
