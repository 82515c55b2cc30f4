/*
 * Drives the Acquisition, scheduler and data input screens through the fixture's signed-in Browser
 * and checks the rows they write with SQL. Each test builds a unique name, seeds any rows it
 * needs, posts callbacks or postbacks based on the state of a page it fetched first, and deletes
 * everything carrying that name in finally. OptionIndex and RowIndex read option values and row
 * positions from the returned markup, so each posted value is one the page really offers. Scalar
 * and Execute run SQL on the test's open connection with the name bound as @name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The Acquisition screens: import definitions (tab 800) with their formats and locations.</summary>
    [Collection("UI site")]
    public class AcquisitionTests
    {
        private const string Acquisition = "pagACInvest.aspx?tabid=800";

        /// <summary>
        /// Shared through the "UI site" collection; it signs users in and serves the site.
        /// </summary>
        private readonly UiSiteFixture _site;

        public AcquisitionTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void SavingANewImportDefinitionStoresItWithItsDataSourceFormatAndFolder()
        {
            // The prefix plus 8 hex digits makes every description, table and folder name unique
            // to this run, so the finally block can delete by name alone.
            var name = "uiacq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // The data source, format and folder are created first so the page lists them;
                // their ids are what the stored definition must reference.
                var schemaId = Scalar(connection, DataSourceSql, name);
                var formatId = Scalar(connection, "INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility) VALUES (@name, 5, 1) SELECT CAST(SCOPE_IDENTITY() AS bigint)", name);
                // The @name parameter carries the folder path here, so location_name is
                // "/data/<name>/".
                var folderId = Scalar(connection, "INSERT INTO adm.File_location (location_name, enabled) VALUES (@name, 1) SELECT CAST(SCOPE_IDENTITY() AS bigint)", "/data/" + name + "/");
                try
                {
                    var browser = _site.SignIn();
                    // Every later callback posts this page's state, so the page must be fetched
                    // before them.
                    var page = browser.Get(Acquisition);
                    Assert.Null(page.Failure);
                    // The user picks the file system as storage: the folder grid comes with the location view.
                    var storage = browser.Callback(Acquisition, page, "cbpFileLocation", "loadStorage~1", new Dictionary<string, string> { { "cbxStorageType", "0" } });
                    // The grid exists only in the storage callback's markup, so its posted field
                    // name is read from that answer and not from the first page.
                    var folders = Browser.FieldName(storage, "grdFileLocs");

                    // The folder is chosen by its position in the grid that the storage callback
                    // returned, as found by RowIndex.
                    var saved = browser.Callback(Acquisition, page, "cbkSave", "save", new Dictionary<string, string>
                    {
                        { "cboSchema", OptionIndex(page, "cboSchema", name) },
                        { "txtFIDName", name },
                        { "cboFIDFileFormats", OptionIndex(page, "cboFIDFileFormats", name) },
                        { "txtFIDFileFilter", "*.csv" },
                        { "cboFIDImportType", "0" },
                        { "txtFIDStageTableName", name + "_stage" },
                        { "txtFIDSourceTableName", name + "_source" },
                        { "cbxStorageType", "0" },
                        { folders, "{\"s\":[],\"f\":" + RowIndex(storage, "grdFileLocs", "/data/" + name + "/") + "}" },
                    });

                    Assert.Null(saved.Failure);
                    // The save answer contains "fid~" followed by the new definition's id; an
                    // empty match means the save gave no id, and the body is shown in the failure.
                    var id = Regex.Match(saved.Body, "fid~(\\d+)").Groups[1].Value;
                    Assert.True(id.Length > 0, saved.Body);
                    using (var command = new SqlCommand("SELECT schema_id, file_format_id, file_location_id, import_type, staging_table_name, source_table_name, file_name_filter FROM adm.File_Import_Definition WHERE file_import_definition_id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", long.Parse(id));
                        using (var row = command.ExecuteReader())
                        {
                            Assert.True(row.Read());
                            // Import type "0" must be stored as "Append"; the stored text is
                            // trimmed before the comparison so padding cannot make it differ.
                            Assert.Equal(new object[] { schemaId, formatId, folderId, "Append", name + "_stage", name + "_source", "*.csv" },
                                new object[] { row.GetInt64(0), row.GetInt64(1), row.GetInt64(2), row.GetString(3).Trim(), row.GetString(4), row.GetString(5), row.GetString(6) });
                        }
                    }
                }
                finally
                {
                    // The definition is deleted before the format, folder and data source whose
                    // ids it holds.
                    Execute(connection, "DELETE FROM adm.File_Import_Definition WHERE file_import_definition = @name", name);
                    Execute(connection, "DELETE FROM adm.File_format WHERE description = @name", name);
                    Execute(connection, "DELETE FROM adm.File_location WHERE location_name = @name", "/data/" + name + "/");
                    RemoveDataSource(connection, schemaId);
                }
            }
        }

        [Fact]
        public void ANewFileFormatIsStoredWithItsTypeAndDelimiter()
        {
            var name = "uifmt" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(Acquisition);
                    var created = browser.Callback(Acquisition, page, "cbkCreateNewFileFormat", "new", new Dictionary<string, string>
                    {
                        { "txtNewFileFormatName", name },
                        { "cboFileType", OptionIndex(page, "cboFileType", "CSV") },
                        { "cboBodyDelimiters", OptionIndex(page, "cboBodyDelimiters", ";") },
                        { "txtDataRow", "2" },
                    });

                    Assert.Null(created.Failure);
                    // The answer has the form "<number>|<number>"; the second number is the new
                    // format's id.
                    var id = Regex.Match(created.Body, "^\\d+\\|(\\d+)$").Groups[1].Value;
                    Assert.True(id.Length > 0, created.Body);
                    using (var command = new SqlCommand("SELECT description, file_type_Id, body_delimiter, data_row, file_format_visibility FROM adm.File_format WHERE file_format_id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", long.Parse(id));
                        using (var row = command.ExecuteReader())
                        {
                            Assert.True(row.Read());
                            // Choosing "CSV" must store file type 5, and the data row 2 and
                            // visibility 1 are checked with it.
                            Assert.Equal(new object[] { name, 5L, ";", 2, 1 }, new object[] { row.GetString(0), row.GetInt64(1), row.GetString(2), row.GetInt32(3), row.GetInt32(4) });
                        }
                    }
                }
                finally
                {
                    Execute(connection, "DELETE FROM adm.File_format WHERE description = @name", name);
                }
            }
        }

        [Fact]
        public void SaveOfTheFormatPanelWithNoFormatSelectedStoresTheChosenType()
        {
            var name = "uifmt" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(Acquisition);
                    // "update~1" with no format selected must create a format from the typed name
                    // instead of failing.
                    var saved = browser.Callback(Acquisition, page, "cbpFileFormat", "update~1", new Dictionary<string, string>
                    {
                        { "txtFileFormatName", name },
                        { "cboFileType", OptionIndex(page, "cboFileType", "CSV") },
                    });

                    Assert.Null(saved.Failure);
                    // Scalar finds the format by its unique description; the CSV type is again 5.
                    Assert.Equal(5L, Scalar(connection, "SELECT file_type_Id FROM adm.File_format WHERE description = @name", name));
                }
                finally
                {
                    Execute(connection, "DELETE FROM adm.File_format WHERE description = @name", name);
                }
            }
        }

        [Fact]
        public void ADefinitionReadFromADatabaseTableKeepsItsConnectionAndTheDatabaseFormat()
        {
            var name = "uidb" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var schemaId = Scalar(connection, DataSourceSql, name);
                Scalar(connection, "INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility) VALUES (@name, 5, 1) SELECT CAST(SCOPE_IDENTITY() AS bigint)", name);
                // Counts the database-type (13) formats that exist before the test, so the cleanup
                // can tell whether the save had to create one.
                var databaseFormats = Scalar(connection, "SELECT COUNT(*) FROM adm.File_format WHERE file_type_Id = 13 AND description <> @name", name);
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(Acquisition);
                    // The user picks a database as storage and fills in its connection.
                    var storage = browser.Callback(Acquisition, page, "cbpFileLocation", "loadStorage~1", new Dictionary<string, string> { { "cbxStorageType", "2" } });
                    var saved = browser.Callback(Acquisition, page, "cbkSave", "save", new Dictionary<string, string>
                    {
                        { "cboSchema", OptionIndex(page, "cboSchema", name) },
                        { "txtFIDName", name },
                        { "cboFIDFileFormats", OptionIndex(page, "cboFIDFileFormats", name) },
                        { "txtFIDFileFilter", "*" },
                        { "cboFIDImportType", "0" },
                        { "txtFIDStageTableName", name },
                        { "txtFIDSourceTableName", name },
                        { "cbxStorageType", "2" },
                        { Browser.FieldName(storage, "cbxDatabaseServerType"), OptionIndex(storage, "cbxDatabaseServerType", "Sql Server 2008") },
                        { Browser.FieldName(storage, "txtDatabaseServer"), "127.0.0.1" },
                        { Browser.FieldName(storage, "txtDatabaseName"), "Feeds" },
                        { Browser.FieldName(storage, "txtTableName"), "prices" },
                        { Browser.FieldName(storage, "txtDatabaseUserName"), "feed" },
                        { Browser.FieldName(storage, "txtDatabasePassword"), "secret" },
                    });
                    var id = Regex.Match(saved.Body, "fid~(\\d+)").Groups[1].Value;
                    Assert.True(id.Length > 0, saved.Body);
                    // The definition must use a format of type 13 and carry a database connection,
                    // although the chosen format has type 5.
                    Assert.Equal(13L, Scalar(connection, "SELECT f.file_type_Id FROM adm.File_Import_Definition d INNER JOIN adm.File_format f ON f.file_format_id = d.file_format_id WHERE d.file_import_definition = @name AND d.database_connection IS NOT NULL", name));

                    // Chosen again from the list, the definition shows its stored connection.
                    var chosen = browser.Callback(Acquisition, page, "cbpImportTabs", "fidselected~1",
                        new Dictionary<string, string> { { "grdFileImportDefs", "{\"s\":[\"" + id + "\"],\"f\":-1}" } });
                    Assert.Matches("txtDatabaseServer\"[^>]*value=\"127.0.0.1\"", chosen.Body);
                    Assert.Matches("txtTableName\"[^>]*value=\"prices\"", chosen.Body);
                }
                finally
                {
                    Execute(connection, "DELETE FROM adm.File_Import_Definition WHERE file_import_definition = @name", name);
                    Execute(connection, "DELETE FROM adm.File_format WHERE description = @name", name);
                    // Type-13 formats are deleted only if none existed before, so the ones this
                    // test's save created go, and rows that were already there stay.
                    if (databaseFormats == 0)
                    {
                        Execute(connection, "DELETE FROM adm.File_format WHERE file_type_Id = 13 AND description <> @name", name);
                    }
                    // The data source is removed last, after the definition that references it.
                    RemoveDataSource(connection, schemaId);
                }
            }
        }

        [Fact]
        public void SavingANewFtpConnectionStoresIt()
        {
            var name = "uiconn" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    var browser = _site.SignIn();
                    // The connection editor is a page of its own, so its callbacks post to that
                    // page and not to the Acquisition tab.
                    var page = browser.Get("popMaintainConnections.aspx");
                    Assert.Null(page.Failure);
                    var saved = browser.Callback("popMaintainConnections.aspx", page, "cbkSave", "save", new Dictionary<string, string>
                    {
                        { "txtPopConnName", name },
                        { "txtPopAccount", "feed" },
                        { "txtPopPwd", "secret" },
                        { "txtPopHost", "ftp.example.org" },
                        { "txtPopHostPort", "21" },
                        { "txtPopDir", "/outgoing" },
                        { "cboMode", OptionIndex(page, "cboMode", "Active") },
                    });

                    Assert.Null(saved.Failure);
                    var id = Regex.Match(saved.Body, "^\\d+\\|(\\d+)$").Groups[1].Value;
                    Assert.True(id.Length > 0, saved.Body);
                    // The returned id must be the row that holds every value typed, with the port
                    // stored as the text '21'.
                    Assert.Equal(long.Parse(id), Scalar(connection, "SELECT location_id FROM adm.Ftp_location WHERE name = @name"
                        + " AND host_name = 'ftp.example.org' AND user_name = 'feed' AND port = '21' AND ftp_folder_name = '/outgoing' AND mode = 'Active'", name));
                }
                finally
                {
                    Execute(connection, "DELETE FROM adm.Ftp_location WHERE name = @name", name);
                }
            }
        }

        [Fact]
        public void ANewImportSchedulePlanIsStoredWithATaskForADefinition()
        {
            const string Scheduler = "pagACInvest.aspx?tabid=900";
            var name = "uiplan" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                Scalar(connection, "INSERT INTO adm.File_format (description, file_type_Id, file_format_visibility) VALUES (@name, 5, 1) SELECT CAST(SCOPE_IDENTITY() AS bigint)", name);
                // The definition is inserted with the id of the format just created, found through
                // its unique description.
                var definitionId = Scalar(connection, "INSERT INTO adm.File_Import_Definition (file_import_definition, file_name_filter, import_type, enabled, file_format_id) "
                    + "SELECT @name, '*', 'Append', 1, file_format_id FROM adm.File_format WHERE description = @name SELECT CAST(SCOPE_IDENTITY() AS bigint)", name);
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(Scheduler);
                    Assert.Null(page.Failure);
                    var created = browser.Callback(Scheduler, page, "cbkNewSchedulePlan", "new~1", new Dictionary<string, string> { { "txtNewPlanName", name } });
                    // Scalar reads the plan's id by its name and the 'import' type; the callback
                    // answer must report the same id as cpNewPlanId.
                    var planId = Scalar(connection, "SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name AND schedule_plan_type = 'import'", name);
                    Assert.Contains("\"cpNewPlanId\":" + planId, created.Body);

                    // The user picks the plan in the refreshed list and adds a task running the definition.
                    page = browser.Get(Scheduler);
                    // The plan is selected by putting its id in the grid's "s" list, and this
                    // dictionary is posted with both postbacks so the selection is kept.
                    var plan = new Dictionary<string, string> { { "grdPlanList", "{\"s\":[\"" + planId + "\"],\"f\":-1}" } };
                    // ADDNEW returns the task edit form, which is the only page that lists
                    // cboImportFID.
                    var editing = browser.PostBack(Scheduler, page, "grdTasks", "ADDNEW", plan);
                    // The definition's option is read from the edit form, and UPDATE then posts
                    // that form's state.
                    plan["cboImportFID"] = OptionIndex(editing, "cboImportFID", name);
                    var added = browser.PostBack(Scheduler, editing, "grdTasks", "UPDATE", plan);

                    Assert.Null(added.Failure);
                    // The task stored under the plan must point at the seeded definition's id.
                    Assert.Equal(definitionId, Scalar(connection, "SELECT t.file_definition_id FROM adm.Plan_Tasks t INNER JOIN adm.Schedule_Plan p ON p.schedule_plan_id = t.schedule_plan_id WHERE p.schedule_plan_desc = @name", name));
                }
                finally
                {
                    // Tasks are deleted before their plan, while the subquery can still find the
                    // plan by name, and the definition and format after that.
                    Execute(connection, "DELETE FROM adm.Plan_Tasks WHERE schedule_plan_id IN (SELECT schedule_plan_id FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name)", name);
                    Execute(connection, "DELETE FROM adm.Schedule_Plan WHERE schedule_plan_desc = @name", name);
                    Execute(connection, "DELETE FROM adm.File_Import_Definition WHERE file_import_definition = @name", name);
                    Execute(connection, "DELETE FROM adm.File_format WHERE description = @name", name);
                }
            }
        }

        [Fact]
        public void ANewImportMatchRuleIsStoredWithTheMatchKeysAddedToIt()
        {
            var name = "uimatch" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(Acquisition);
                    var created = browser.Callback(Acquisition, page, "cbkNewRule", "new", new Dictionary<string, string> { { "txtRuleName", name } });
                    // The answer has the form "<number>|<id>"; an id of -1 means no rule was
                    // created.
                    var ruleId = Regex.Match(created.Body, "^\\d+\\|(\\d+)$").Groups[1].Value;
                    Assert.True(ruleId.Length > 0 && ruleId != "-1", created.Body);
                    // Loads the new rule into the detail panel; the name box must show it before
                    // steps are added.
                    var loaded = browser.Callback(Acquisition, page, "cbpRuleDetail", "selectnewrule~" + ruleId);
                    Assert.Matches("txtMatchingName\"[^>]*value=\"" + name + "\"", loaded.Body);

                    // The user adds a step to the rule and types its match keys in the step's edit form.
                    var rule = new Dictionary<string, string> { { "txtRuleId", ruleId }, { "txtMatchingName", name } };
                    var editing = browser.PostBack(Acquisition, page, "grdMatchRules", "ADDNEW", rule);
                    // The match keys are posted as one semicolon-separated value in the edit form.
                    rule["btnDisplayAttributes"] = "isin;currency";
                    var added = browser.PostBack(Acquisition, editing, "grdMatchRules", "UPDATE", rule);

                    Assert.Null(added.Failure);
                    Assert.Contains(">isin;currency<", added.Body);
                    // Adding the step must create exactly one ImportMatching rule named "<name>
                    // MatchRuleChild 0".
                    Assert.Equal(1L, Scalar(connection, "SELECT COUNT(*) FROM adm.rules WHERE rule_name = @name AND process = 'ImportMatching'", name + " MatchRuleChild 0"));
                }
                finally
                {
                    DeleteImportMatchRules(connection, name);
                }
            }
        }

        /// <summary>Deletes the import match rules named name and their match keys.</summary>
        internal static void DeleteImportMatchRules(SqlConnection connection, string name)
        {
            // LIKE with name + "%" matches both the parent rule and its children named "<name>
            // MatchRuleChild n".
            const string Rules = "SELECT rule_id FROM adm.rules WHERE rule_name LIKE @name AND process = 'ImportMatching'";
            // Child links and keywords are deleted first, while the rules they point to still
            // exist for the subquery to find.
            Execute(connection, "DELETE FROM adm.child_rules WHERE parent_rule_id IN (" + Rules + ")", name + "%");
            Execute(connection, "DELETE FROM adm.rule_keywords WHERE rule_id IN (" + Rules + ")", name + "%");
            // Master rules are found through adm.rules, so they must be deleted before those rules
            // are.
            Execute(connection, "DELETE FROM adm.master_rules WHERE master_rule_id IN (SELECT master_rule_id FROM adm.rules WHERE rule_name LIKE @name AND process = 'ImportMatching')", name + "%");
            Execute(connection, "DELETE FROM adm.rules WHERE rule_name LIKE @name AND process = 'ImportMatching'", name + "%");
        }

        [Fact]
        public void ADataInputFormAddedForAnEntityIsSavedAndListedUnderIt()
        {
            var name = "uiform" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get("pagACInvest.aspx?tabid=8000");
                    Assert.Null(page.Failure);
                    // Adds a form named name for the entity "<name>_entity" in one callback; the
                    // save callback that follows stores it.
                    var added = browser.Callback("pagACInvest.aspx?tabid=8000", page, "lhsCBP", "add~1|ent~" + name + "_entity|name~" + name);
                    Assert.Null(added.Failure);
                    var saved = browser.Callback("pagACInvest.aspx?tabid=8000", page, "cbHelper", "Save");

                    Assert.Contains("saved successfully", saved.Body);
                    // The form must be stored once, under the ldm schema, and marked as a data
                    // input form.
                    Assert.Equal(1L, Scalar(connection, "SELECT COUNT(*) FROM adm.visualization WHERE visualization_name = @name AND entity_schema_name = 'ldm' AND is_data_input = 1", name));
                    var reloaded = browser.Get("pagACInvest.aspx?tabid=8000");
                    Assert.Null(reloaded.Failure);
                    // After a reload the entity is listed as "LDM <name>_entity".
                    Assert.Contains("LDM " + name + "_entity", reloaded.Body);
                    // An entity's header chosen with no form open yet leaves no form open.
                    Assert.Matches("^\\d+\\|", browser.Callback("pagACInvest.aspx?tabid=8000", reloaded, "contentCBP", "load~1").Body);
                }
                finally
                {
                    // Columns are deleted before their visualization, while the subquery can still
                    // find it by name.
                    Execute(connection, "DELETE FROM adm.visualization_column WHERE visualization_id IN (SELECT visualization_id FROM adm.visualization WHERE visualization_name = @name)", name);
                    Execute(connection, "DELETE FROM adm.visualization WHERE visualization_name = @name", name);
                }
            }
        }

        // A source data source as the metadata layer keeps it: a schema object of the logical (2) and source (3) types.
        private const string DataSourceSql = @"DECLARE @id bigint, @link bigint, @repository_id bigint
SELECT @repository_id = MIN(repository_id) FROM mdm.[_repository]
EXEC mdm.get_next_identifier NULL, @id OUTPUT
INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@id, 1)
INSERT INTO mdm.[_schema] (schema_id, schema_name, schema_label, repository_id) VALUES (@id, @name, @name, @repository_id)
EXEC mdm.get_next_identifier NULL, @link OUTPUT
INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@link, @id, 2)
EXEC mdm.get_next_identifier NULL, @link OUTPUT
INSERT INTO mdm.[_schema_schema_type] (schema_schema_type_id, schema_id, schema_type_id) VALUES (@link, @id, 3)
SELECT @id";

        /// <summary>
        /// Deletes a data source made by DataSourceSql, in the reverse order of its inserts: the
        /// type links, then the schema, then the object.
        /// </summary>
        private static void RemoveDataSource(SqlConnection connection, long schemaId)
        {
            foreach (var sql in new[] { "DELETE FROM mdm.[_schema_schema_type] WHERE schema_id = @id", "DELETE FROM mdm.[_schema] WHERE schema_id = @id", "DELETE FROM mdm.[_object] WHERE object_id = @id" })
            {
                using (var command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@id", schemaId);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The value of the option with the given text in the page's select of that id (its index, as the stand-in posts it).</summary>
        internal static string OptionIndex(Answer page, string id, string text)
        {
            // The select's name must end in "$" followed by id, the way WebForms prefixes control
            // names with their containers; Singleline lets the options span several lines.
            var select = Regex.Match(page.Body, "<select[^>]*name=\"[^\"]*\\$" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            Assert.True(select.Success, "The page has no list " + id);
            // The option text must match exactly, apart from surrounding whitespace, and its value
            // must be a number; the text is escaped so characters like ";" or "." are taken
            // literally.
            var option = Regex.Match(select.Groups[1].Value, "<option[^>]*value=\"(\\d+)\"[^>]*>\\s*" + Regex.Escape(text) + "\\s*<");
            Assert.True(option.Success, id + " offers no " + text);
            return option.Groups[1].Value;
        }

        /// <summary>The visible index of the row of the grid with the given id that shows the text.</summary>
        internal static int RowIndex(Answer page, string id, string text)
        {
            // Takes the markup from the element whose id ends in "_" followed by id, up to the
            // first closing table tag after it.
            var grid = Regex.Match(page.Body, "id=\"[^\"]*_" + id + "\".*?</table>", RegexOptions.Singleline).Value;
            var rows = Regex.Matches(grid, "<tr[^>]*>.*?</tr>", RegexOptions.Singleline);
            var index = 0;
            foreach (Match row in rows)
            {
                // Rows without a td cell, such as header rows, are not counted. With a header row
                // followed by rows showing A and B, the text B gives index 1.
                if (row.Value.Contains("<td"))
                {
                    if (row.Value.Contains(">" + text + "<"))
                    {
                        return index;
                    }
                    index++;
                }
            }
            Assert.True(false, id + " shows no row " + text);
            // This return only fills the method's int result; the failed assertion above has
            // already thrown.
            return -1;
        }

        internal static long Scalar(SqlConnection connection, string sql, string name)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@name", name);
                // A query that returns no row gives null, which Convert.ToInt64 turns into 0; an
                // int result such as COUNT(*) is widened to long.
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        internal static void Execute(SqlConnection connection, string sql, string name)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                // @name is always bound, whichever string the caller passes, even when the SQL
                // does not use it.
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
        }
    }
}
