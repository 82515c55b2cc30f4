/*
 * Checks the visualisation, overrides and work item screens by requesting pages and posting
 * callbacks as a browser would. Each test writes its data straight to the database, through the
 * composition rule manager or SQL, and removes it in a finally block. The helpers below make those
 * rows in the shapes the site reads: a composition view for a run, an override of the Composition
 * activity, and a work item for an exception. Every id comes from the identifier procedure or from
 * SCOPE_IDENTITY. The tests then check the page body, or the rows the callback changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The visualisation and exception screens: the overrides tab (610), the work item popup with the exception and
    /// override details and their state toolbar, driven as the browser does.
    /// </summary>
    [Collection("UI site")]
    public class VisualisationExceptionsTests
    {
        private const string OverridesTab = "pagACInvest.aspx?tabid=610";
        private const string VisualisationTab = "pagACInvest.aspx?tabid=860";

        private readonly UiSiteFixture _site;

        public VisualisationExceptionsTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A composition with a run lists in the visualisation tab; choosing it lists its views (runs) with their
        /// notes.
        /// </summary>
        [Fact]
        public void VisualisationTabListsTheCompositionsAndTheViewsOfTheChosenOne()
        {
            // Saves and deletes compositions directly, without the site.
            var manager = new CompositionRuleManager();
            // Only the rule: the composition's table is made through the metadata repository, which does not yet give
            // logical entities and attributes their extended properties (is_primary, ...).
            CompositionRule rule;
            int compositionId = SaveBonds(manager, "price", new RuleEntry(ParameterType.Static, "12.5"), out rule);
            string name = rule.CompositionName;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                string note = "run of " + name;
                // Stands in for a run of the composition, so the tab has a view to list.
                long viewId = InsertCompositionView(connection, compositionId, rule.RuleVersionId, note);
                try
                {
                    var browser = _site.SignIn();
                    var tab = browser.Get(VisualisationTab);

                    Assert.Null(tab.Failure);
                    Assert.Contains(name, tab.Body);

                    // Posts the composition dropdown's selection state with the composition's id
                    // in "s", as choosing it in the browser would, together with the reload
                    // callback.
                    var versions = Callback(browser, VisualisationTab, tab, "cbpReloadVersions", "clear~1",
                        "glComposition$DDD_gv", "{\"s\":[\"" + compositionId + "\"],\"f\":-1}");

                    Assert.Null(versions.Failure);
                    Assert.Contains(viewId.ToString(), versions.Body);
                    Assert.Contains(note, versions.Body);
                }
                finally
                {
                    // The view is deleted before the composition it belongs to.
                    DeleteCompositionView(connection, viewId);
                    manager.DeleteComposition(compositionId);
                }
            }
        }

        /// <summary>
        /// The history popup of a composition cell names the cell and its value and, for a column that takes an
        /// attribute as it is, the attribute; it has no overwrites or overrides to list.
        /// </summary>
        [Fact]
        public void OverwriteHistoryOfACellShowsTheColumnAndItsAttribute()
        {
            var manager = new CompositionRuleManager();
            CompositionRule rule;
            // The price column takes the attribute ldm.vendorA.bond.price as it is, so the popup
            // names that attribute.
            int compositionId = SaveBonds(manager, "clean price", new RuleEntry(ParameterType.Attribute, "ldm.vendorA.bond.price"), out rule);
            string name = rule.CompositionName;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                long viewId = InsertCompositionView(connection, compositionId, rule.RuleVersionId, "run of " + name);
                try
                {
                    // The popup gets the view, the column, the rule and its version, and the
                    // cell's value through its query string.
                    var popup = _site.SignIn().Get(string.Format("popOverwriteHistory.aspx?cvid={0}&bucketid=7&colname1=Price&ruleId={1}&ruleVersionId={2}&val=101.25",
                        viewId, compositionId, rule.RuleVersionId));

                    Assert.Null(popup.Failure);
                    Assert.Matches("id=\"lblSelectedField\">Price<", popup.Body);
                    Assert.Matches("id=\"lblValue\">101.25<", popup.Body);
                    Assert.Matches("lblRuleDetails\">clean price<", popup.Body);
                    Assert.Contains("Attribute name: ", popup.Body);
                }
                finally
                {
                    DeleteCompositionView(connection, viewId);
                    manager.DeleteComposition(compositionId);
                }
            }
        }

        /// <summary>
        /// An active override and an inactive one are written; the tab must list only the active
        /// one.
        /// </summary>
        [Fact]
        public void OverridesTabListsTheActiveOverrides()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                long active = InsertOverride(connection, "active override " + Guid.NewGuid().ToString("N"), true);
                long expired = InsertOverride(connection, "expired override " + Guid.NewGuid().ToString("N"), false);
                try
                {
                    var tab = _site.SignIn().Get(OverridesTab);

                    Assert.Null(tab.Failure);
                    Assert.Contains(Description(connection, active), tab.Body);
                    // The description is read back from the database, so the check does not depend
                    // on how the test built it.
                    Assert.DoesNotContain(Description(connection, expired), tab.Body);
                }
                finally
                {
                    DeleteOverrides(connection, active, expired);
                }
            }
        }

        /// <summary>
        /// Expire on the tab must clear the override's active flag, store the signed-in user as
        /// expire_user, and take the override off the list.
        /// </summary>
        [Fact]
        public void ExpireOnTheOverridesTabExpiresTheOverride()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                string description = "override to expire " + Guid.NewGuid().ToString("N");
                long id = InsertOverride(connection, description, true);
                try
                {
                    var browser = _site.SignIn();
                    var tab = browser.Get(OverridesTab);
                    // The expire callback names the override by its id.
                    var answer = Callback(browser, OverridesTab, tab, "compExcDetailsCBP", "expire~" + id);

                    Assert.Null(answer.Failure);
                    using (var command = new SqlCommand("SELECT active, expire_user FROM adm.override WHERE override_id = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", id);
                        using (var reader = command.ExecuteReader())
                        {
                            Assert.True(reader.Read());
                            Assert.False(reader.GetBoolean(0));
                            Assert.Equal(_site.UserName, reader.GetString(1));
                        }
                    }
                    // Loads the tab again, so the list shown is the one the server gives after the
                    // expiry.
                    Assert.DoesNotContain(description, browser.Get(OverridesTab).Body);
                }
                finally
                {
                    DeleteOverrides(connection, id);
                }
            }
        }

        /// <summary>
        /// An Active composition exception opened in the work item popup shows its data and the transitions of the
        /// user's role; Submit stores the overwrite value and the comment and moves the work item on.
        /// </summary>
        [Fact]
        public void ExceptionDetailSubmitsTheOverwriteValue()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                string message = "price out of range " + Guid.NewGuid().ToString("N");
                // SCOPE_IDENTITY returns a decimal, so the id is converted to long.
                long exceptionId = Convert.ToInt64(Scalar(connection,
                    "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, exception_message, composition_name, composition_column_name, output_value, date_raised, comment) " +
                    "VALUES (5, 1, 3, @message, 'Bonds', 'price', '12.5', getdate(), ''); SELECT SCOPE_IDENTITY()", "@message", message));
                // Work item of context 1 whose object is the exception.
                long workItemId = InsertWorkItem(connection, 1, exceptionId);
                // Gives the user role 1, so the popup shows that role's transitions; the row is
                // deleted again in the finally block.
                Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                try
                {
                    var browser = _site.SignIn();
                    string popup = string.Format("popProcessMgmtWorkItemDetail.aspx?itemId={0}&objectId={1}&contextId=1&activityId=5&defPopup=c_popWorkItem&endCb=endWorkItem&cEndCb=endOverride", workItemId, exceptionId);
                    var page = browser.Get(popup);

                    Assert.Null(page.Failure);
                    Assert.Contains(message, page.Body);
                    Assert.Contains("Status: Active", page.Body);
                    // The Submit button's id carries the command number 102, the same number
                    // posted as cmd below.
                    Assert.Contains("btnSubmit_102_", page.Body);

                    // The argument starts with Submit and is split by pipes into the overwrite
                    // value, the comment and the command.
                    var answer = Callback(browser, popup, page, "cbHelper", "Submit|ovwValue~13.0|commentValue~checked|cmd~102|");

                    Assert.Contains("Submit operation succeeded.", answer.Body);
                    // A successful Submit moves the work item from state 1, as inserted, to state
                    // 2.
                    Assert.Equal(2, Convert.ToInt32(Scalar(connection, "SELECT current_state_id FROM adm.workitem WHERE workitem_id = @id", "@id", workItemId)));
                    Assert.Equal("13.0", Scalar(connection, "SELECT overwrite_value FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exceptionId));
                }
                finally
                {
                    // The role and the work item are deleted before the exception entry the work
                    // item points to.
                    Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                    Execute(connection, "DELETE FROM adm.workitem WHERE workitem_id = @id", "@id", workItemId);
                    Execute(connection, "DELETE FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exceptionId);
                }
            }
        }

        // Pairs of field and value that follow the argument change those fields, as the browser would post them.
        private static Answer Callback(Browser browser, string path, Answer page, string id, string argument, params string[] fields)
        {
            // Fields come in name and value pairs; an odd count throws when fields[i + 1] is read,
            // and a name given twice keeps its last value.
            var changed = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                changed[fields[i]] = fields[i + 1];
            }
            return browser.Callback(path, page, id, argument, changed);
        }

        // A composition of vendorA's bonds with the one column Price, labelled and given by the entry; saved, its id.
        internal static int SaveBonds(CompositionRuleManager manager, string label, RuleEntry price, out CompositionRule rule)
        {
            // The eight hex digits from a new GUID keep each saved composition's name distinct.
            rule = new CompositionRule("Bonds" + Guid.NewGuid().ToString("N").Substring(0, 8)) { Focus = 1, Store = "vendorA" };
            rule.DataSources.Add("vendorA");
            rule.Columns.Add(new CompositionRuleColumn { Name = "Price", CompositionAttributeName = "price", AttributeLabel = label, ColumnOrder = 1, ColumnRuleEntry = price });
            // Saves under the user uitest and returns the composition's id.
            return manager.SaveComposition(rule, "uitest", true);
        }

        // The rows a run of the composition writes for its view: the view, active, and the view's column.
        internal static long InsertCompositionView(SqlConnection connection, int compositionId, int ruleVersionId, string note)
        {
            // The same id serves both the view and its one description row.
            long id = NextIdentifier(connection);
            using (var command = new SqlCommand(
                "INSERT INTO adm.composition_view (composition_view_id, composition_id, create_date, active, note, composition_version_id) VALUES (@id, @composition, getdate(), 1, @note, @version); " +
                "INSERT INTO adm.composition_view_description (composition_view_description_id, composition_view_id, column_name, composition_attribute_name, column_order) VALUES (@id, @id, 'Price', 'price', 1)", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@composition", compositionId);
                command.Parameters.AddWithValue("@note", note);
                command.Parameters.AddWithValue("@version", ruleVersionId);
                command.ExecuteNonQuery();
            }
            return id;
        }

        internal static void DeleteCompositionView(SqlConnection connection, long viewId)
        {
            // Description rows go first, then the view, in one batch.
            Execute(connection, "DELETE FROM adm.composition_view_description WHERE composition_view_id = @id DELETE FROM adm.composition_view WHERE composition_view_id = @id", "@id", viewId);
        }

        // A composition override of the Composition activity (5), as OverrideService.SaveOverride writes it.
        private static long InsertOverride(SqlConnection connection, string description, bool active)
        {
            // Draws the override's id from the identifier procedure.
            long id = NextIdentifier(connection);
            using (var command = new SqlCommand(
                "INSERT INTO adm.override (override_id, process_id, process_name, target_attribute_name, description, active_date, original_value, active, source_rule_id, created_user, activity_id) " +
                "VALUES (@id, 1, 'Bonds', 'price', @description, getdate(), '12.5', @active, 1, 'uitest', 5)", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@description", description);
                command.Parameters.AddWithValue("@active", active);
                command.ExecuteNonQuery();
            }
            return id;
        }

        // An Active work item of the context, as the state machine's CreateTask writes it.
        private long InsertWorkItem(SqlConnection connection, int contextId, long objectId)
        {
            // The work item starts in state 1; SCOPE_IDENTITY gives its id, which is converted to
            // long.
            using (var command = new SqlCommand(
                "INSERT INTO adm.workitem (context_id, object_id, current_state_id, note, activity_id, date_created, message, last_updated_date, last_updated_user, identifier, error_message) " +
                "VALUES (@context, @object, 1, '', 5, getdate(), 'Manual exception', getdate(), @user, '', ''); SELECT SCOPE_IDENTITY()", connection))
            {
                command.Parameters.AddWithValue("@context", contextId);
                command.Parameters.AddWithValue("@object", objectId);
                command.Parameters.AddWithValue("@user", _site.UserName);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        private static string Description(SqlConnection connection, long overrideId)
        {
            // Reads back the stored description of the override.
            return (string)Scalar(connection, "SELECT description FROM adm.override WHERE override_id = @id", "@id", overrideId);
        }

        private static void DeleteOverrides(SqlConnection connection, params long[] ids)
        {
            // One delete per id; an empty list deletes nothing.
            foreach (var id in ids)
            {
                Execute(connection, "DELETE FROM adm.override WHERE override_id = @id", "@id", id);
            }
        }

        private static long NextIdentifier(SqlConnection connection)
        {
            // The procedure is called with a null object type name and hands back the next
            // identifier through its bigint output parameter.
            using (var command = new SqlCommand("mdm.get_next_identifier", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@object_type_name", DBNull.Value);
                command.Parameters.Add("@next_identifier", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                return (long)command.Parameters["@next_identifier"].Value;
            }
        }

        private static object Scalar(SqlConnection connection, string sql, string name, object value)
        {
            // Runs a query with its one parameter and returns the first column of the first row.
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue(name, value);
                return command.ExecuteScalar();
            }
        }

        private static void Execute(SqlConnection connection, string sql, string name, object value)
        {
            // Runs a statement with its one parameter, for when no result is needed.
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue(name, value);
                command.ExecuteNonQuery();
            }
        }
    }
}
