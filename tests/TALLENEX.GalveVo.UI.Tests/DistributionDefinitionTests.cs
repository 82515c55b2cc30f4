using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The distribution tab (a file distribution of a composition) and the distribution schedule tab, in the served site.</summary>
    [Collection("UI site")]
    public class DistributionDefinitionTests
    {
        private const string Distribution = "pagACInvest.aspx?tabid=400";
        private const string Schedule = "pagACInvest.aspx?tabid=901";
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
            var name = "uidist" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var chosenFolder = Path.Combine(Path.GetTempPath(), name);
            var folder = chosenFolder + "\\";
            var browser = _site.SignIn();
            var compositionPage = browser.Get("pagACInvest.aspx?tabid=700");
            var composition = RulesCompositionTests.Result(browser.Callback("pagACInvest.aspx?tabid=700", compositionPage, "cbkNewComposition", "new~1",
                new Dictionary<string, string> { { "txtNewName", name } }));
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                UiSiteFixture.Scalar(connection, "INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility, body_delimiter) VALUES (@name, 5, 2, ',')", "@name", name);
                var tagType = UiSiteFixture.Scalar(connection, "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@name", name).ToString();
                var tag = UiSiteFixture.Scalar(connection, "INSERT INTO adm.tag_lookup (tag_type_id, tag_lookup_value) VALUES (@type, @name) SELECT CAST(SCOPE_IDENTITY() AS bigint)", "@type", tagType, "@name", name + " tag").ToString();
                try
                {
                    var page = browser.Get(Distribution);
                    var started = browser.Callback(Distribution, page, "cbpDistribution", "newfdd~1");
                    var tags = browser.Callback(Distribution, page, "cbpRefreshTags", "Id~" + tagType, started, new Dictionary<string, string>());
                    Assert.Contains(name + " tag", tags.Body);

                    // The file system storage shows the folder grid; the user adds the folder chosen in its edit form's tree.
                    var storage = browser.Callback(Distribution, page, Browser.FieldName(started, "cbxStorageType").Replace("cbxStorageType", "cbpFileLocation"), "loadStorage~1", started,
                        new Dictionary<string, string> { { "cbxStorageType", "0" } });
                    var editing = browser.PostBack(Distribution, page, Browser.FieldName(storage, "grdFileLocs"), "ADDNEW", new Dictionary<string, string>());
                    var added = browser.PostBack(Distribution, editing, "grdFileLocs", "UPDATE", new Dictionary<string, string> { { "txtSelectedFolder", chosenFolder } });
                    Assert.Null(added.Failure);
                    Assert.Contains(">" + folder + "<", added.Body);
                    var location = UiSiteFixture.Scalar(connection, "SELECT location_id FROM adm.File_location WHERE location_name = @name", "@name", folder).ToString();

                    var saved = browser.Callback(Distribution, added, "cbpDistribution", "save~1", new Dictionary<string, string>
                    {
                        { "txtDefinitionName", name }, { "cbxStorageType", "0" },
                        { "cboDFDFileFormats", AcquisitionTests.OptionIndex(added, "cboDFDFileFormats", name) },
                        { "cboTagTypes", AcquisitionTests.OptionIndex(added, "cboTagTypes", name) },
                        { "cboTags", AcquisitionTests.OptionIndex(tags, "cboTags", name + " tag") }, { "cboTags$VI", tag }, { "cboTags$TI", name + " tag" },
                        { "grdCompositions", "{\"s\":[\"" + composition + "\"],\"f\":-1}" }, { "grdFileLocs", "{\"s\":[\"" + location + "\"],\"f\":-1}" },
                    });
                    Assert.Contains("File distribution definition saved successfully.", saved.Body);
                    var definition = UiSiteFixture.Scalar(connection, "SELECT file_distribution_id FROM adm.File_distribution_definition WHERE file_distribution_name = @name "
                        + "AND composition_id = @composition AND file_location_id = @location AND tag_type_id = @type AND definition_tag_id = @tag",
                        "@name", name, "@composition", composition, "@location", location, "@type", tagType, "@tag", tag);
                    Assert.NotNull(definition);

                    page = browser.Get(Distribution);
                    var opened = browser.Callback(Distribution, page, "cbpDistributionTab", "fddselected~1",
                        new Dictionary<string, string> { { "grdDistributions", "{\"s\":[\"" + definition + "\"],\"f\":-1}" } });
                    Assert.Contains("value=\"" + name + "\"", opened.Body);
                    Assert.Contains("value=\"" + folder + "\"", opened.Body);
                    Assert.Matches(new Regex("<option value=\"\\d+\" selected=\"selected\">\\s*" + name + " tag\\s*<"), opened.Body);
                    Assert.Matches(new Regex("<input type=\"checkbox\" checked=\"checked\" onclick=\"[^\"]*var k=&#39;" + location + "&#39;"), opened.Body);
                }
                finally
                {
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @name DELETE FROM adm.File_location WHERE location_name = @folder "
                        + "DELETE FROM adm.File_format WHERE description = @name DELETE FROM adm.tag_lookup WHERE tag_type_id = @type DELETE FROM adm.tag_type WHERE tag_type_id = @type",
                        "@name", name, "@folder", folder, "@type", tagType);
                }
            }
        }

        /// <summary>Expanding a folder in the folder tree (its callback) gives the client the paths of the folders it now shows.</summary>
        [Fact]
        public void TheFolderTreeGivesThePathsOfTheFoldersItExpands()
        {
            var browser = _site.SignIn();
            var page = browser.Get(Distribution);
            var root = Regex.Match(page.Body, "\"cpNodeDrive\":\\{[^}]*?\"([0-9a-f-]{36})\":\"/\"");
            Assert.True(root.Success, "the tree gives no path of its root folder");

            var expanded = browser.Callback(Distribution, page, "treeList", "EXPAND|" + root.Groups[1].Value);

            Assert.Null(expanded.Failure);
            Assert.Matches(new Regex("\"cpNodeDrive\":\\{[^}]*\"/tmp\\\\\\\\\""), expanded.Body);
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
                    var page = browser.Get(Schedule);
                    browser.Callback(Schedule, page, "cbkNewSchedulePlan", "new~1", new Dictionary<string, string> { { "txtNewPlanName", name } });
                    var plan = UiSiteFixture.Scalar(connection, "SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name", "@name", name).ToString();

                    page = browser.Get(Schedule);
                    var chosen = new Dictionary<string, string> { { "grdPlanList", "{\"s\":[\"" + plan + "\"],\"f\":-1}" } };
                    var editing = browser.PostBack(Schedule, page, "grdTasks", "ADDNEW", chosen);
                    chosen["cboDistFID"] = AcquisitionTests.OptionIndex(editing, "cboDistFID", file);
                    chosen["timeEditStartComp"] = "10:00";
                    chosen["timeEditStartDist"] = "11:30";
                    chosen["lstDaysofWeek"] = "4";
                    chosen["ddeDaysofWeek"] = "Friday";
                    var added = browser.PostBack(Schedule, editing, "grdTasks", "UPDATE", chosen);
                    Assert.Null(added.Failure);

                    var task = UiSiteFixture.Scalar(connection, "SELECT t.plan_task_id FROM adm.Plan_Tasks t INNER JOIN adm.File_distribution_definition d ON d.file_distribution_id = t.file_distribution_id "
                        + "WHERE t.schedule_plan_id = @plan AND d.file_distribution_name = @name", "@plan", plan, "@name", file);
                    Assert.NotNull(task);
                    Assert.Equal(2, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.task_schedule WHERE plan_task_id = @task AND (start_time LIKE '10:00%' OR start_time LIKE '11:30%')", "@task", task)));
                    Assert.Equal(5L, Convert.ToInt64(UiSiteFixture.Scalar(connection, "SELECT day_id FROM adm.task_days WHERE plan_task_id = @task", "@task", task)));

                    var listed = browser.Callback(Schedule, browser.Get(Schedule), "cbpPlanDetails", "selectedplan~1",
                        new Dictionary<string, string> { { "grdPlanList", "{\"s\":[\"" + plan + "\"],\"f\":-1}" } });
                    Assert.Contains(">" + file + "<", listed.Body);
                }
                finally
                {
                    UiSiteFixture.Scalar(connection, "DELETE FROM adm.task_days WHERE plan_task_id IN (SELECT plan_task_id FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name)) "
                        + "DELETE FROM adm.task_schedule WHERE plan_task_id IN (SELECT plan_task_id FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name)) "
                        + "DELETE FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name) "
                        + "DELETE FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name DELETE FROM adm.File_distribution_definition WHERE file_distribution_name = @file", "@name", name, "@file", file);
                }
            }
        }
    }
}
