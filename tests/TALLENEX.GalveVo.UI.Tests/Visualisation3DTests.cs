/*
 * Exercises the 3D visualisation tab over plain HTTP instead of a real browser. A signed-in
 * Browser loads the page once and then sends control callbacks to it: lhsCBP for the tree,
 * contentCBP for loading, views and searches, the design transfer panels and the search grid. Each
 * test checks the Body and Failure of the answers. Tree node indexes and generated field names are
 * pulled out of earlier answers with regular expressions or Browser.FieldName and fed into later
 * callbacks, so the calls run in order on one page state. Some tests first write rows and mapping
 * links straight to the database so the searches have something to find.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The 3D visualisation (tab 7000, ctl3DVisualization) of an ldm entity made through the site.
    /// </summary>
    [Collection("UI site")]
    public class Visualisation3DTests
    {
        /// <summary>
        /// Tab 7000 hosts the 3D visualisation; every Get and Callback here goes to this page.
        /// </summary>
        private const string Tab = "pagACInvest.aspx?tabid=7000";

        private readonly UiSiteFixture _site;

        public Visualisation3DTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// An ldm entity's row mapped from a row of the source mm_src, as a mapping run leaves it: a visualisation of the
        /// entity added in the tree, given the entity's fields and saved, finds the row by its isin from that source and
        /// browses it.
        /// </summary>
        [Fact]
        public void AddedLdmVisualisationBrowsesTheRowMappedFromTheChosenSource()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var entity = TestModel.CreateLdmEntity(browser, "vis entity " + suffix, "isin");
            var name = "vis_entity_" + suffix;
            var isin = "XS" + new Random().Next(100000000, 999999999);
            // Declared outside the using so the mm_src schema id stays usable after the connection
            // closes.
            object source;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                var row = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT SELECT @id"));
                UiSiteFixture.Execute(connection, "EXEC ldm." + name + "_insert @row, NULL, @isin", "@row", row, "@isin", isin);
                // Links source row 1 to the new row, as a mapping run would.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, 1, @entity, @row)",
                    "@source", TestModel.SourceEntity(), "@entity", entity, "@row", row);
                // The search callback names its data source by this schema id.
                source = UiSiteFixture.Scalar(connection, "SELECT schema_id FROM mdm.[_schema] WHERE schema_name = 'mm_src'");
            }

            var page = browser.Get(Tab);
            // The answer to the add carries the tree markup, including the new entity node.
            var added = browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~" + name + "|name~Vis " + suffix);
            // Tree nodes render as an id ending _TC_<n>_0 followed by their label; group 1 is the
            // node index n that the EXPAND and load callbacks take.
            var root = Regex.Match(added.Body, "_TC_(\\d+)_0\" style=\"cursor:pointer;\">LDM " + name + "<");
            Assert.True(root.Success, "the tree does not show the entity's visualisations");
            // The tree's callback name is read from the add answer rather than written out.
            var expanded = browser.Callback(Tab, page, Browser.FieldName(added, "ldmTree"), "EXPAND|" + root.Groups[1].Value);
            var node = Regex.Match(expanded.Body, "_TC_(\\d+)_0\" style=\"cursor:pointer;\">Vis " + suffix + "<");
            Assert.True(node.Success, "the tree does not show the added visualisation");

            var design = browser.Callback(Tab, page, "contentCBP", "load~" + node.Groups[1].Value);
            // addAll moves every attribute of the entity into the design.
            Assert.Null(browser.Callback(Tab, page, Browser.FieldName(design, "designTransferCBP"), "addAll~1|ent~" + name).Failure);
            Assert.EndsWith("saved successfully.", browser.Callback(Tab, page, "cbHelper", "Save").Body);
            var search = browser.Callback(Tab, page, "contentCBP", "view~Search");
            // The isin criterion of search row 0 has a generated name ending
            // searchGrid$cell0_<n>$isin; it is read from the search answer and posted with the
            // isin as its value.
            var field = Regex.Match(search.Body, "name=\"([^\"]*searchGrid\\$cell0_\\d+\\$isin)\"").Groups[1].Value;
            // The search answer is passed as the form state to post, with the criterion field set.
            var browsed = browser.Callback(Tab, page, "contentCBP", "search~1|ds~" + source, search, new Dictionary<string, string> { { field, isin } });

            Assert.Null(browsed.Failure);
            // The isin must appear as a cell's whole text between tags.
            Assert.Matches(">\\s*" + isin + "\\s*<", browsed.Body);
        }

        /// <summary>
        /// Of two unsaved LDM visualisations of different entities, the one added last (the active one) removed with the
        /// tree's remove leaves the other listed in the tree.
        /// </summary>
        [Fact]
        public void RemovingAnUnsavedLdmVisualisationKeepsThatOfAnotherEntity()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get(Tab);
            // The entity names here are never created as entities, yet the adds must succeed.
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~kept_" + suffix + "|name~Kept " + suffix).Failure);
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~removed_" + suffix + "|name~Removed " + suffix).Failure);
            // rem~1 removes the active entry, which is the one added last.
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "rem~1").Failure);

            // A third add serves to fetch the tree markup: kept must remain listed and removed
            // must be gone.
            var tree = browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~other_" + suffix + "|name~Other " + suffix);
            Assert.Contains(">LDM other_" + suffix + "<", tree.Body);
            Assert.DoesNotContain(">LDM removed_" + suffix + "<", tree.Body);
            Assert.Contains(">LDM kept_" + suffix + "<", tree.Body);
        }

        /// <summary>Of two source schemas' entities of one name, each schema's group lists only its own visualisations.</summary>
        [Fact]
        public void SourceGroupListsOnlyItsSchemasVisualisations()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get(Tab);
            // Both entries share the entity name same under the source schemas a_ and b_; source
            // nodes are labelled by schema and entity.
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~a_" + suffix + "|ent~same|name~A " + suffix).Failure);
            var added = browser.Callback(Tab, page, "lhsCBP", "add~1|sch~b_" + suffix + "|ent~same|name~B " + suffix);
            var root = Regex.Match(added.Body, "_TC_(\\d+)_0\" style=\"cursor:pointer;\">b_" + suffix + " same<");
            // srcTree holds the source schemas' entries; expanding b's node must list B and not A.
            var expanded = browser.Callback(Tab, page, Browser.FieldName(added, "srcTree"), "EXPAND|" + root.Groups[1].Value);
            Assert.Contains(">B " + suffix + "<", expanded.Body);
            Assert.DoesNotContain(">A " + suffix + "<", expanded.Body);
        }

        /// <summary>An entity's root chosen in the tree while no visualisation is active answers without an error.</summary>
        [Fact]
        public void EntityRootChosenWithNoActiveVisualisationLoads()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = browser.Get(Tab);
            var added = browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~kept_" + suffix + "|name~Kept " + suffix);
            // Index of kept's root node, read before the removal.
            var root = Regex.Match(added.Body, "_TC_(\\d+)_0\" style=\"cursor:pointer;\">LDM kept_" + suffix + "<");
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~removed_" + suffix + "|name~Removed " + suffix).Failure);
            // Removing the last added leaves no active visualisation.
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "rem~1").Failure);
            // Loading the root node must answer with a body starting "0|".
            Assert.StartsWith("0|", browser.Callback(Tab, page, "contentCBP", "load~" + root.Groups[1].Value).Body);
        }

        /// <summary>A search row added to a visualisation whose columns are all of a related entity answers without an error.</summary>
        [Fact]
        public void SearchRowAddedWithOnlyRelatedColumns()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Item2 of LdmEntity names the related entity whose attributes go into the related
            // design.
            var related = TestModel.LdmEntity().Item2;
            TestModel.SourceEntity();
            var page = browser.Get(Tab);
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~focus_" + suffix + "|name~Focus " + suffix).Failure);
            var design = browser.Callback(Tab, page, "contentCBP", "view~Design");
            // Only related columns are added; the focus entity gets none.
            Assert.Null(browser.Callback(Tab, page, Browser.FieldName(design, "relatedDesignTransferCBP"), "addAll~1|ent~" + related).Failure);
            var search = browser.Callback(Tab, page, "contentCBP", "view~Search");
            // CUSTOM|addNew~1 goes to the search grid's own callback; the answer must hold no
            // dxgvEditingErrorRow element.
            Assert.DoesNotContain("dxgvEditingErrorRow", browser.Callback(Tab, page, Browser.FieldName(search, "searchGrid"), "CUSTOM|addNew~1").Body);
        }

        /// <summary>A related entity's column removed leaves the focus entity's column of the same attribute name.</summary>
        [Fact]
        public void RemovingARelatedColumnKeepsTheFocusColumnOfItsName()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var focus = TestModel.LdmEntity().Item2;
            TestModel.CreateLdmEntity(browser, "rel entity " + suffix, "isin");
            // Underscored name of the entity just created, as the transfer panels take it.
            var related = "rel_entity_" + suffix;
            var page = browser.Get(Tab);
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~" + focus + "|name~Rel " + suffix).Failure);
            var design = browser.Callback(Tab, page, "contentCBP", "view~Design");
            Assert.Null(browser.Callback(Tab, page, Browser.FieldName(design, "designTransferCBP"), "addAll~1|ent~" + focus).Failure);
            var transfer = Browser.FieldName(design, "relatedDesignTransferCBP");
            var added = browser.Callback(Tab, page, transfer, "addAll~1|ent~" + related);
            // Posts relatedDesignGrid's selection as JSON {"s":["isin"]} together with rem~1, so
            // only the related isin is removed.
            Assert.Null(browser.Callback(Tab, page, transfer, "rem~1|ent~" + related, added, new Dictionary<string, string> { { "relatedDesignGrid", "{\"s\":[\"isin\"]}" } }).Failure);
            // rem~ with nothing chosen goes to the focus panel; its answer must not contain
            // ldm.<focus>.isin.
            var shown = browser.Callback(Tab, page, Browser.FieldName(design, "designTransferCBP"), "rem~|ent~" + focus);
            Assert.DoesNotContain("ldm." + focus + ".isin", shown.Body);
        }

        /// <summary>
        /// Of two rows of an ldm entity with a yes/no field, mapped from mm_src, a search for Yes in that field browses the
        /// row flagged yes and not the other.
        /// </summary>
        [Fact]
        public void BooleanSearchCriterionBrowsesOnlyTheRowsItChooses()
        {
            var browser = _site.SignIn();
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var entity = TestModel.CreateLdmEntity(browser, "flag entity " + suffix, "isin", "flag:3");
            var name = "flag_entity_" + suffix;
            object source;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // One row per flag value; the isin ends in the bool's text, for example
                // XS1a2b3c4dTrue and XS1a2b3c4dFalse, so each row can be told apart in the answer.
                foreach (var flag in new[] { true, false })
                {
                    var row = Convert.ToInt64(UiSiteFixture.Scalar(connection, "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT SELECT @id"));
                    UiSiteFixture.Execute(connection, "EXEC ldm." + name + "_insert @row, NULL, @isin, @flag", "@row", row, "@isin", "XS" + suffix + flag, "@flag", flag);
                    // The source row id equals the ldm row id here, so each row gets a mapping
                    // link of its own.
                    UiSiteFixture.Execute(connection, "INSERT INTO adm.mapping_link (source_entity_id, source_row_id, destination_entity_id, destination_row_id) VALUES (@source, @row, @entity, @row)",
                        "@source", TestModel.SourceEntity(), "@entity", entity, "@row", row);
                }
                source = UiSiteFixture.Scalar(connection, "SELECT schema_id FROM mdm.[_schema] WHERE schema_name = 'mm_src'");
            }

            var page = browser.Get(Tab);
            Assert.Null(browser.Callback(Tab, page, "lhsCBP", "add~1|sch~LDM|ent~" + name + "|name~Flag " + suffix).Failure);
            var design = browser.Callback(Tab, page, "contentCBP", "view~Design");
            Assert.Null(browser.Callback(Tab, page, Browser.FieldName(design, "designTransferCBP"), "addAll~1|ent~" + name).Failure);
            var search = browser.Callback(Tab, page, "contentCBP", "view~Search");
            // Row 0's flag criterion, found the same way as the isin one, and posted with the
            // value "0".
            var field = Regex.Match(search.Body, "name=\"([^\"]*searchGrid\\$cell0_\\d+\\$flag)\"").Groups[1].Value;
            var browsed = browser.Callback(Tab, page, "contentCBP", "search~1|ds~" + source, search, new Dictionary<string, string> { { field, "0" } });

            // The True row must be browsed and the False row must not.
            Assert.Matches(">\\s*XS" + suffix + "True\\s*<", browsed.Body);
            Assert.DoesNotMatch(">\\s*XS" + suffix + "False\\s*<", browsed.Body);
        }
    }
}
