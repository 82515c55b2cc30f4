/*
 * Exercises screens that read adm schema metadata. Each test seeds its own rows with direct SQL,
 * then drives a page either through the fixture's browser callbacks or through headless Chromium.
 * It asserts on the answer and on the stored rows, and deletes what it seeded in a finally block.
 * Names carry a random eight-character suffix, so the cleanup finds exactly the rows it made by
 * that name. Compositions and their views are seeded with the helpers of
 * VisualisationExceptionsTests.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The screens that read the application schema adm through the metadata repository (19_adm_metadata.sql): the
    /// tag rules for distribution, the column choice of the visualisation and the history of an overridden cell.
    /// </summary>
    [Collection("UI site")]
    public class AdmMetadataTests
    {
        /// <summary>
        /// Every Get and Callback of the column test goes to this path, and each callback is sent
        /// along with the page answer fetched from it.
        /// </summary>
        private const string VisualisationTab = "pagACInvest.aspx?tabid=860";

        /// <summary>
        /// xUnit hands this same fixture to every class of the "UI site" collection, so sign-in,
        /// database helpers and the services host are shared across tests.
        /// </summary>
        private readonly UiSiteFixture _site;

        public AdmMetadataTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>A tag rule for distribution (rule type 37) is saved for an entity of the adm schema.</summary>
        [Fact]
        public void TagDistributionSavesARuleForAnAdmEntity()
        {
            const string path = "pagACInvest.aspx?tabid=1230";
            const string entity = "adm.composition_view_description";
            // The first eight hex characters of a GUID without dashes, e.g. tag3f9a01c2, so the
            // tag type, the tag and its rule all share one name to be looked up and deleted by.
            var name = "tag" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // One batch runs in order: the second INSERT finds the new tag type by name, so
                // the type must exist before the tag. The tag's label is the text cmbTags is asked
                // to pick below.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                                    + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name, 'x' FROM adm.tag_type WHERE tag_type_name = @name", "@name", name);
                // Seeding happens before the try, so the finally runs only once both rows exist.
                try
                {
                    var browser = _site.SignIn();
                    var page = browser.Get(path);
                    Assert.Null(page.Failure);
                    // ADDNEW opens the grid's edit form. That answer is what Browser.Option is
                    // given to map the shown entity and tag text to the values posted with UPDATE.
                    var form = browser.Callback(path, page, "ASPxGridView1", "ADDNEW");
                    var saved = browser.Callback(path, page, "ASPxGridView1", "UPDATE", form, new Dictionary<string, string>
                    {
                        { "cmbEntities", Browser.Option(form, "cmbEntities", entity) },
                        { "cmbTags", Browser.Option(form, "cmbTags", name) },
                        { "whereClause", "column_order = 1" },
                        { "activeCheckBox", "on" },
                    });

                    // The UPDATE answer must mention the entity. The count then demands exactly
                    // one rule of type 37 joined to the new tag, so a duplicate save fails as
                    // surely as a missing one.
                    Assert.Contains(entity, saved.Body);
                    Assert.Equal(1, Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COUNT(*) FROM adm.tag_rule r INNER JOIN adm.tag t ON t.tag_id = r.tag_id "
                                                                       + "WHERE r.entity_name = @entity AND t.tag_label = @name AND r.rule_type_id = 37",
                                                                       "@entity", entity, "@name", name)));
                }
                finally
                {
                    // Rules are found through the tag's id by subquery, so they must be deleted
                    // while the tag rows still exist to be looked up.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag_rule WHERE tag_id IN (SELECT tag_id FROM adm.tag WHERE tag_label = @name)", "@name", name);
                    // The tag and then its type, both matched by the same generated name.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag WHERE tag_label = @name DELETE FROM adm.tag_type WHERE tag_type_name = @name", "@name", name);
                }
            }
        }

        /// <summary>
        /// A tag rule for distribution whose where clause is wrong is opened with Edit, corrected and verified in headless
        /// Chromium: the preview (TaggerService on the services site) shows the columns of adm.override, not the syntax error.
        /// </summary>
        [Fact]
        public void TagRuleVerifyPreviewsTheEntityForTheCorrectedWhereClause()
        {
            // Reads the preview panel's text. The id is matched by substring, since the panel's
            // client id is only known to contain _previewGridPanel.
            const string Panel = "return document.querySelector('[id*=_previewGridPanel]').innerText;";
            var name = "tag" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // Besides the tag and its type, this seeds an active rule of type 37 on
                // adm.override whose where clause '1 = = 1' is malformed, so the Edit form opens
                // on the broken clause. The rule is named like the tag, which lets the grid row be
                // found by it.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                                    + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name, 'x' FROM adm.tag_type WHERE tag_type_name = @name "
                                    + "INSERT INTO adm.tag_rule (entity_name, where_clause, tag_id, active, rule_type_id, tag_rule_name) "
                                    + "SELECT 'adm.override', '1 = = 1', tag_id, 1, 37, @name FROM adm.tag WHERE tag_label = @name", "@name", name);
                try
                {
                    // The services site is started on port 8090 before Chromium opens, and the
                    // finally stops the same port even when a wait fails.
                    _site.Serve("start services 8090");
                    using (var chromium = new Chromium(_site))
                    {
                        chromium.SignIn();
                        chromium.Go("pagACInvest.aspx?tabid=1230");
                        // The prepended Row script defines row, called here with the grid selector
                        // and the rule's name as arguments[0]. Of that row's links, the one
                        // reading Edit is clicked.
                        chromium.Run(MappingAdminBrowserTests.Row + "Array.prototype.filter.call(row('[id$=_ASPxGridView1]',arguments[0]).querySelectorAll('a'),function(a){return a.innerText.trim()=='Edit';})[0].click();", name);
                        // The textarea for the where clause exists only once the edit form has
                        // been drawn.
                        chromium.WaitFor(() => (bool)chromium.Run("return !!document.querySelector('textarea[name$=whereClause]');"));
                        // The current preview panel is marked before Verify is clicked. Without
                        // the mark, the wait could return at once and read the preview left from
                        // before the corrected clause.
                        chromium.Run("document.querySelector('[id*=_previewGridPanel]').setAttribute('data-old','1');"
                                     + "document.querySelector('textarea[name$=whereClause]').value='1 = 1';document.querySelector('input[name$=btnVerify]').click();");
                        // True only after the callback has replaced the panel with one lacking
                        // data-old.
                        chromium.WaitFor(() => (bool)chromium.Run("var p=document.querySelector('[id*=_previewGridPanel]');return !!p&&!p.hasAttribute('data-old');"));

                        var preview = (string)chromium.Run(Panel);
                        // override_id is a column of adm.override, so it appears only if the
                        // corrected clause ran. The second assertion keeps the seeded clause's SQL
                        // error from passing as a preview.
                        Assert.Contains("override_id", preview);
                        Assert.DoesNotContain("Incorrect syntax", preview);
                    }
                }
                finally
                {
                    // The services site is stopped before the rows are deleted.
                    _site.Serve("stop 8090");
                    // Rule, tag and type are each matched by the generated name. The rule goes
                    // first, while the tag it points to still exists.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag_rule WHERE tag_rule_name = @name DELETE FROM adm.tag WHERE tag_label = @name "
                                        + "DELETE FROM adm.tag_type WHERE tag_type_name = @name", "@name", name);
                }
            }
        }

        /// <summary>
        /// Loading a view of a composition offers the view's columns (read through adm.composition_view_description);
        /// choosing them all and showing the results stores the chosen columns for the user.
        /// </summary>
        [Fact]
        public void VisualisationOffersTheColumnsOfTheViewAndStoresTheChosenOnes()
        {
            // SaveBonds stores a composition whose price column is the static value 12.5 and
            // returns the rule whose name and version id the view and entity need.
            var manager = new CompositionRuleManager();
            CompositionRule rule;
            int compositionId = VisualisationExceptionsTests.SaveBonds(manager, "price", new RuleEntry(ParameterType.Static, "12.5"), out rule);
            string name = rule.CompositionName;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // The composition's entity of cdm as rows only (its tables can't be made here, README).
                long entity = AddCompositionEntity(connection, name);
                // The view row ties the composition and its rule version to the id that the
                // versions grid selects below and that the stored setting's name ends with.
                long viewId = VisualisationExceptionsTests.InsertCompositionView(connection, compositionId, rule.RuleVersionId, "run");
                try
                {
                    var browser = _site.SignIn();
                    var tab = browser.Get(VisualisationTab);
                    // Posted state of the composition lookup's grid selecting the composition by
                    // its key; for id 42 it reads {"s":["42"],"f":-1}.
                    var lookup = "{\"s\":[\"" + compositionId + "\"],\"f\":-1}";
                    // Its answer is not checked; only the load callback below is asserted on.
                    browser.Callback(VisualisationTab, tab, "cbpReloadVersions", "clear~1", new Dictionary<string, string> { { "glComposition$DDD_gv", lookup } });
                    // Both selections are posted with every later callback, so each one carries
                    // the same composition and view.
                    var fields = new Dictionary<string, string>
                    {
                        { "glComposition$DDD_gv", lookup },
                        { "grdCompositionVersions", "{\"s\":[\"" + viewId + "\"],\"f\":-1}" },
                    };

                    // load~1 is the argument posted to contentCBP to draw the column choice for
                    // the selected view.
                    var design = browser.Callback(VisualisationTab, tab, "contentCBP", "load~1", fields);

                    Assert.Null(design.Failure);
                    // The option must come straight after the available list box's opening tag, so
                    // Price has to be its first column; it is shown capitalised although the
                    // seeded attribute is price.
                    Assert.Matches("lbAvailable_I\"[^>]*>\\s*<option[^>]*>\\s*Price\\s*<", design.Body);

                    // The buttons ">>" and "View Results" send these callbacks.
                    browser.Callback(VisualisationTab, tab, "contentCBP", ClickArgument(design, "btnMoveAllItemsToRight"), fields);
                    // Unlike >>, whose argument is read from the rendered onclick, the View
                    // Results argument is written out here.
                    browser.Callback(VisualisationTab, tab, "contentCBP", "view~View Results", fields);

                    // The setting's name must end in the column grid's key, the composition id and
                    // the view id joined by bars, e.g. …/gvwVisualisation/columns|42|7. The
                    // leading % accepts any prefix, and the stored value must be only Price.
                    Assert.Equal("Price", UiSiteFixture.Scalar(connection, "SELECT StringValue FROM adm.ui_setting WHERE UserName = @user AND Name LIKE @name",
                                                 "@user", _site.UserName, "@name", "%/gvwVisualisation/columns|" + compositionId + "|" + viewId));
                }
                finally
                {
                    // Removes every ui_setting of the test user, not only the one this test
                    // checked.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.ui_setting WHERE UserName = @user", "@user", _site.UserName);
                    VisualisationExceptionsTests.DeleteCompositionView(connection, viewId);
                    // The _object rows are deleted first because their subqueries find the groups
                    // and attributes through rows deleted later. After them come attributes, the
                    // group and the entity, children before parents.
                    UiSiteFixture.Execute(connection, "DELETE FROM mdm.[_object] WHERE object_id = @entity "
                                        + "OR object_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                                        + "OR object_id IN (SELECT a.attribute_id FROM mdm.[_attribute] a INNER JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @entity) "
                                        + "DELETE FROM mdm.[_attribute] WHERE attribute_group_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                                        + "DELETE FROM mdm.[_attribute_group] WHERE entity_id = @entity "
                                        + "DELETE FROM mdm.[_entity] WHERE entity_id = @entity", "@entity", entity);
                    // The composition goes last, after the view that refers to its id.
                    manager.DeleteComposition(compositionId);
                }
            }
        }

        /// <summary>
        /// The history popup of a cell an override applies to lists the override and names the override's rule, a fixed
        /// value.
        /// </summary>
        [Fact]
        public void OverwriteHistoryOfAnOverriddenCellShowsTheOverrideAndItsFixedValue()
        {
            var manager = new CompositionRuleManager();
            CompositionRule rule;
            // This time the price column takes its value from the vendor attribute rather than
            // from a static value.
            int compositionId = VisualisationExceptionsTests.SaveBonds(manager, "price", new RuleEntry(ParameterType.Attribute, "ldm.vendorA.bond.price"), out rule);
            string name = rule.CompositionName;
            // LogicEngineAdmin works on the connection string named DefaultConnectionString in the
            // test configuration.
            var logicEngine = new LogicEngineAdmin(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
            // A literal string rule with the value Delivery. Its id becomes the override's
            // override_rule_id, which is what the popup is expected to show as a fixed value.
            int overrideRule = logicEngine.AddRule(new LogicRule("fixed " + name, ResultType.String, RuleType.Literal, "Delivery"), "uitest");
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                long viewId = VisualisationExceptionsTests.InsertCompositionView(connection, compositionId, rule.RuleVersionId, "run");
                string description = "override of " + name;
                // get_next_identifier fills @id, which is used both for the override and for its
                // applied row. That ties the cell (this view, column Price, source row 7) to the
                // override, and the final SELECT returns @id for the cleanup.
                long overrideId = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                    + "INSERT INTO adm.override (override_id, process_id, process_name, target_attribute_name, override_rule_id, description, active_date, original_value, active, source_rule_id, created_user, activity_id) "
                    + "VALUES (@id, @composition, @name, 'Price', @rule, @description, getdate(), '12.5', 1, 1, 'uitest', 5) "
                    + "INSERT INTO adm.override_applied (override_id, composition_view_id, composition_column_name, source_row_id) VALUES (@id, @view, 'Price', 7) "
                    + "SELECT @id", "@composition", compositionId, "@name", name, "@rule", overrideRule, "@description", description, "@view", viewId));
                try
                {
                    // cvid, bucketid 7 and colname1 Price name the same view, row and column as
                    // the override_applied row; ruleId carries the composition id and
                    // ruleVersionId the rule's version.
                    var popup = _site.SignIn().Get(string.Format("popOverwriteHistory.aspx?cvid={0}&bucketid=7&colname1=Price&ruleId={1}&ruleVersionId={2}&val=13",
                        viewId, compositionId, rule.RuleVersionId));

                    Assert.Null(popup.Failure);
                    Assert.Contains(description, popup.Body);
                    // The text right after the label's id attribute must be Fixed Value: followed
                    // at once by a tag.
                    Assert.Matches("lblRuleType\">Fixed Value: <", popup.Body);
                }
                finally
                {
                    // Applied row, override, view, logic rule and composition are removed in the
                    // reverse of the order they were made.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.override_applied WHERE override_id = @id DELETE FROM adm.override WHERE override_id = @id", "@id", overrideId);
                    VisualisationExceptionsTests.DeleteCompositionView(connection, viewId);
                    logicEngine.DeleteRule(overrideRule);
                    manager.DeleteComposition(compositionId);
                }
            }
        }

        // The composition's entity in cdm, labelled with its name, with the view's key fields and its column price.
        private static long AddCompositionEntity(SqlConnection connection, string name)
        {
            // Template for one attribute: {0} sets the ordinal and picks the @a and @t parameters,
            // so index 1 gives @a1 and @t1, source_row_id with type 2, at ordinal 1. Each copy
            // reuses @attribute, and its EXEC assigns it a new id first.
            const string Attribute = "EXEC mdm.get_next_identifier NULL, @attribute OUTPUT "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@attribute, 4) "
                + "INSERT INTO mdm.[_attribute] (attribute_id, attribute_name, attribute_label, data_type_id, attribute_group_id, mandatory, ordinal, enabled, attributeLookupId) "
                + "VALUES (@attribute, @a{0}, @a{0}, @t{0}, @group, 0, {0}, 1, NULL) ";
            // A single batch creates the entity in schema cdm with its object row, one attribute
            // group named like the entity, and the three attributes composition_view_id,
            // source_row_id and price, then selects the entity's id. If no schema is named cdm,
            // the entity INSERT adds no row.
            return Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @entity bigint, @group bigint, @attribute bigint "
                + "EXEC mdm.get_next_identifier NULL, @entity OUTPUT "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity, 2) "
                + "INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled) "
                + "SELECT @entity, @name, @name, NULL, schema_id, 1 FROM mdm.[_schema] WHERE schema_name = 'cdm' "
                + "EXEC mdm.get_next_identifier NULL, @group OUTPUT "
                + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@group, 3) "
                + "INSERT INTO mdm.[_attribute_group] (attribute_group_id, attribute_group_name, attribute_group_label, entity_id, ordinal, data_class_id, enabled) "
                + "VALUES (@group, @name, @name, @entity, 0, NULL, 1) "
                + string.Format(Attribute, 0) + string.Format(Attribute, 1) + string.Format(Attribute, 2)
                + "SELECT @entity", "@name", name, "@a0", "composition_view_id", "@t0", 2, "@a1", "source_row_id", "@t1", 2, "@a2", "price", "@t2", 1));
        }

        /// <summary>The argument the client Click of the button with the given id passes to PerformCallback.</summary>
        private static string ClickArgument(Answer answer, string id)
        {
            // Captures the onclick of the input whose name ends in $ plus the id, allowing other
            // attributes between name and onclick. When nothing matches, Groups[1].Value is an
            // empty string, and the assertion below reports it.
            var click = Regex.Match(answer.Body, "name=\"[^\"]*\\$" + id + "\"(?: [\\w-]+=\"[^\"]*\")*? onclick=\"([^\"]*)\"").Groups[1].Value;
            // HtmlDecode turns entity-encoded quotes back into characters so the pattern can take
            // the single-quoted argument of PerformCallback.
            var argument = Regex.Match(System.Net.WebUtility.HtmlDecode(click), "PerformCallback\\('([^']*)'\\)");
            Assert.True(argument.Success, id + " sends no callback");
            return argument.Groups[1].Value;
        }
    }
}
