using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The override detail of a work item with its state toolbar, and the manual exceptions raised for rows of a
    /// composition's results. The composition is saved with its data model (the cdm entity, its history and latest
    /// view) as the composition manager saves it, and a run's view and row are written as a run writes them.
    /// </summary>
    [Collection("UI site")]
    public class ExceptionsDetailTests
    {
        private readonly UiSiteFixture _site;

        public ExceptionsDetailTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The manual exception popup for one selected row of a composition run shows the row's composition (its entity)
        /// and source row id.
        /// </summary>
        [Fact]
        public void ManualExceptionPopupShowsTheSelectedRow()
        {
            using (var composition = new Composition())
            {
                string path = string.Format("popManualException.aspx?cvid={0}&rowIds=7&colName=Price&val=12.5&defPopupName=c_popManualException", composition.ViewId);
                var browser = _site.SignIn();
                var page = browser.Get(path);

                Assert.Null(page.Failure);
                Assert.Contains("value=\"" + composition.Name + "\"", page.Body);

                Assert.Contains("value=\"7\"", page.Body);
            }
        }

        /// <summary>
        /// An Active composition override opened in the work item popup shows its composition, the cell's current value
        /// in the composition's table and the override context's transitions; Reject moves the work item on.
        /// </summary>
        [Fact]
        public void OverrideDetailShowsTheCellAndRejectsTheOverride()
        {
            using (var composition = new Composition())
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var logicEngine = new LogicEngineAdmin(System.Configuration.ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
                int rule = logicEngine.AddRule(new LogicRule("fixed " + composition.Name, ResultType.String, RuleType.Literal, "Delivery"), "uitest");
                // The override of the cell with its row, and its Active work item (context 2).
                long overrideId = InsertOverride(connection, composition, rule);
                long workItemId = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.workitem (context_id, object_id, current_state_id, note, activity_id, date_created, message, last_updated_date, last_updated_user, identifier, error_message) "
                    + "VALUES (2, @object, 1, '', 5, getdate(), 'Override', getdate(), @user, '', ''); SELECT SCOPE_IDENTITY()", "@object", overrideId, "@user", _site.UserName));
                UiSiteFixture.Execute(connection, "INSERT INTO adm.ui_user_role (roleid, username) VALUES (1, @user)", "@user", _site.UserName);
                try
                {
                    var browser = _site.SignIn();
                    string popup = string.Format("popProcessMgmtWorkItemDetail.aspx?itemId={0}&objectId={1}&contextId=2&activityId=5&defPopup=c_popWorkItem&endCb=endWorkItem", workItemId, overrideId);
                    var page = browser.Get(popup);

                    Assert.Null(page.Failure);
                    Assert.Contains("value=\"" + composition.Name + "\"", page.Body);
                    Assert.Matches("txtOvdVal_I\"[^>]*value=\"12.5\"", page.Body);
                    Assert.Contains("Status: Active", page.Body);
                    Assert.Contains("btnReject_202_", page.Body);

                    var answer = browser.Callback(popup, page, "cbHelper", "Action|cmd~202|");

                    Assert.Contains("Operation succeeded.", answer.Body);

                    Assert.Equal(3, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT current_state_id FROM adm.workitem WHERE workitem_id = @id", "@id", workItemId)));
                    // Reject from a page left open while the work item moved on (Submitted) fails, and says so.
                    UiSiteFixture.Execute(connection, "UPDATE adm.workitem SET current_state_id = 2 WHERE workitem_id = @id", "@id", workItemId);
                    Assert.Contains("Submit operation failed.", browser.Callback(popup, page, "cbHelper", "Action|cmd~202|").Body);
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_user_role WHERE username = @user", "@user", _site.UserName);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.workitem WHERE workitem_id = @id", "@id", workItemId);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.override_row WHERE override_id = @id DELETE FROM adm.override WHERE override_id = @id", "@id", overrideId);
                    logicEngine.DeleteRule(rule);
                }
            }
        }

        /// <summary>
        /// In the browser: the work item popup of an exception raised by hand with the severity Action Required offers New
        /// override; its Save (no comment yet) stores the comment typed, stamped with the user, and says so.
        /// </summary>
        [Fact]
        public void SaveInTheExceptionDetailStoresTheCommentInTheBrowser()
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                long exceptionId = Convert.ToInt64(UiSiteFixture.Scalar(connection, "INSERT INTO adm.exception_entry (activity_id, exception_type_id, exception_severity_id, exception_message, composition_name, "
                    + "composition_column_name, output_value, date_raised) VALUES (5, 1, 3, 'price to check', 'Bonds', 'price', '12.5', getdate()); SELECT SCOPE_IDENTITY()"));
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("popProcessMgmtWorkItemDetail.aspx?itemId=0&contextId=1&activityId=5&defPopup=c_popWorkItem&objectId=" + exceptionId);
                        Assert.True((bool)chromium.Run("return !!document.querySelector('[id$=_btnNewOverride]');"));
                        chromium.Run("txtExcComment.SetText('checked the price');document.querySelector('input[value=Save]').click();");
                        const string Message = "var m=document.querySelector('[id$=_messagePopup]');return m&&m.style.display==''?m.innerText:'';";
                        chromium.WaitFor(() => ((string)chromium.Run(Message)).Contains("Save operation succeeded."));

                        Assert.Matches("^\\[" + _site.UserName + ": [^\\]]+\\] checked the price$",
                            (string)UiSiteFixture.Scalar(connection, "SELECT comment FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exceptionId));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.exception_entry WHERE exception_entry_id = @id", "@id", exceptionId);
                }
            }
        }

        /// <summary>
        /// In the browser, on the Overrides tab: a click on an override's row shows its detail, and Expire of the actions
        /// menu expires it.
        /// </summary>
        [Fact]
        public void RowClickShowsTheOverrideAndTheActionsMenuExpiresItInTheBrowser()
        {
            using (var composition = new Composition())
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var logicEngine = new LogicEngineAdmin(System.Configuration.ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
                int rule = logicEngine.AddRule(new LogicRule("fixed " + composition.Name, ResultType.String, RuleType.Literal, "Delivery"), "uitest");
                long overrideId = InsertOverride(connection, composition, rule);
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("pagACInvest.aspx?tabid=610");
                        chromium.Run("var t=arguments[0];Array.prototype.filter.call(document.getElementById(gvwCompositionOverrides.id).querySelectorAll('tr'),"
                                     + "function(r){return r.innerText.indexOf(t)==0;})[0].click();", overrideId.ToString());
                        const string Detail = "var d=document.querySelector('[id$=_txtCompName_I]');return d?d.value+'|'+document.querySelector('[id$=_txtOvdInfoDescr_I]').value:'';";
                        chromium.WaitFor(() => (string)chromium.Run(Detail) == composition.Name + "|override of a price");

                        chromium.Run("Array.prototype.filter.call(document.querySelectorAll('a'),function(a){return a.textContent=='Expire';})[0].click();");
                        chromium.WaitFor(() => !(bool)UiSiteFixture.Scalar(connection, "SELECT active FROM adm.override WHERE override_id = @id", "@id", overrideId));
                        Assert.Equal(_site.UserName, UiSiteFixture.Scalar(connection, "SELECT expire_user FROM adm.override WHERE override_id = @id", "@id", overrideId));
                    }
                }
                finally
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.override_row WHERE override_id = @id DELETE FROM adm.override WHERE override_id = @id", "@id", overrideId);
                    logicEngine.DeleteRule(rule);
                }
            }
        }

        // The Active override of the composition's cell (price of source row 7) by the rule, with its row: its id.
        private static long InsertOverride(SqlConnection connection, Composition composition, int rule)
        {
            return Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint, @row bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT EXEC mdm.get_next_identifier NULL, @row OUTPUT "
                + "INSERT INTO adm.override (override_id, process_id, process_name, target_attribute_name, override_rule_id, description, active_date, original_value, active, source_rule_id, created_user, activity_id, exception_id) "
                + "VALUES (@id, @composition, @name, 'price', @rule, 'override of a price', getdate(), '11.0', 1, 1, 'uitest', 5, 0) "
                + "INSERT INTO adm.override_row (override_row_id, override_id, row_id, entity_id) VALUES (@row, @id, 7, 1) SELECT @id",
                "@composition", composition.Id, "@name", composition.Name, "@rule", rule));
        }

        /// <summary>A composition saved with its data model, with an active view and one row (source row 7, price 12.5).</summary>
        private sealed class Composition : IDisposable
        {
            private readonly CompositionRuleManager _manager = new CompositionRuleManager();

            public Composition()
            {
                Name = "Exc" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Rule = new CompositionRule(Name) { Focus = 1, Store = "vendorA" };
                Rule.DataSources.Add("vendorA");
                Rule.Columns.Add(new CompositionRuleColumn { Name = "Price", CompositionAttributeName = "price", AttributeLabel = "price", ColumnOrder = 1, IsPartOfRecordName = true, ColumnRuleEntry = new RuleEntry(ParameterType.Attribute, "ldm.vendorA.bond.price") });
                Id = _manager.SaveComposition(Rule, "uitest", false);
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    ViewId = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                        + "INSERT INTO adm.composition_view (composition_view_id, composition_id, create_date, active, note, composition_version_id) VALUES (@id, @composition, getdate(), 1, 'run', @version) "
                        + "INSERT INTO adm.composition_view_description (composition_view_description_id, composition_view_id, column_name, composition_attribute_name, column_order) VALUES (@id, @id, 'Price', 'price', 1) "
                        + "SELECT @id", "@composition", Id, "@version", Rule.RuleVersionId));
                    UiSiteFixture.Execute(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                        + "INSERT INTO [cdm].[" + Name + "] ([AC ID], source_row_id, composition_view_id, row_hash, price) VALUES (@id, 7, @view, '', '12.5')", "@view", ViewId);
                }
            }

            public string Name { get; }

            public CompositionRule Rule { get; }

            public int Id { get; }

            public long ViewId { get; }

            public void Dispose()
            {
                using (var connection = UiSiteFixture.OpenDatabase())
                {
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.composition_view_description WHERE composition_view_id = @id DELETE FROM adm.composition_view WHERE composition_view_id = @id", "@id", ViewId);
                }
                _manager.DeleteComposition(Id);
            }
        }
    }
}
