/*
 * Drives the mapping admin and mapping review tabs in headless Chromium and checks the results
 * both in the page and in the adm tables. Choose and Row are JavaScript helpers prepended to the
 * scripts that use them. Choose selects an option by its text and fires change; Row finds the
 * innermost table row that contains a text. AddSet and OpenSet hold the shared steps of making and
 * opening a set. Each test deletes its rows in finally, so a failed wait leaves nothing in the
 * database.
 */
using System;
using System.Threading;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The mapping admin (tab 882) in headless Chromium: a mapping set of a source entity is added, opened, given its ldm
    /// entity and a mapping of a source attribute to an ldm attribute, and the saved mapping opens again and is removed.
    /// </summary>
    [Collection("UI site")]
    public class MappingAdminBrowserTests
    {
        /// <summary>
        /// Every option whose trimmed text equals t is selected in turn, so the last such option
        /// wins. change is fired even when none matched.
        /// </summary>
        internal const string Choose = "var choose=function(f,t){for(var i=0;i<f.options.length;i++)if(f.options[i].text.trim()==t)f.selectedIndex=i;f.dispatchEvent(new Event('change'));};";
        /// <summary>
        /// Rows that contain another tr are skipped, so a layout row wrapping a whole grid never
        /// matches; returns the first match, or undefined when there is none.
        /// </summary>
        internal const string Row = "var row=function(sel,t){return Array.prototype.filter.call(document.querySelectorAll(sel+' tr'),function(r){return !r.querySelector('tr')&&r.innerText.indexOf(t)>=0;})[0];};";

        private readonly UiSiteFixture _site;

        public MappingAdminBrowserTests(UiSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void SourceAttributeMappedToAnLdmAttributeIsSavedOpensAgainAndIsRemoved()
        {
            // The entities that the set and its mapping use must exist before the tab can list
            // them.
            TestModel.SourceEntity();
            TestModel.LdmEntity();
            var name = "Set " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    AddSet(chromium, name);
                    OpenSet(chromium, name);

                    // Choosing mm_security as destination fills the ldm attribute picker; the wait
                    // passes once security_name is listed.
                    chromium.Run(Choose + "choose(document.querySelector('select[id$=_cboDestinationEntity_I]'),'mm_security');");
                    chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_ldmAttributePicker_attributeLookup_DDD_gv]','security_name');"));
                    chromium.Run("document.querySelector('input[value=New]').click();");
                    // New enables Save; waiting for that keeps the attribute picks from landing
                    // before the form can be edited.
                    chromium.WaitFor(() => (bool)chromium.Run("return !document.querySelector('input[value=Save]').disabled;"));
                    chromium.Run(Row + "row('[id$=_srcAttributePicker_attributeLookup_DDD_gv]','long_name').click();row('[id$=_ldmAttributePicker_attributeLookup_DDD_gv]','security_name').click();"
                                 + "document.querySelector('input[value=Save]').click();");
                    // The save is asynchronous to the script, so the database is polled until the
                    // set has exactly one assignment row.
                    chromium.WaitFor(() => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rule_set_assigment a JOIN adm.rule_set s ON s.ruleset_id = a.ruleset_id WHERE s.ruleset_name = @name", name)) == 1);

                    // Reloading the tab discards client state, so what follows shows only what was
                    // saved.
                    chromium.Go("pagACInvest.aspx?tabid=882");
                    OpenSet(chromium, name);
                    chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_MapDtlGv]','security_name');"));
                    chromium.Run(Row + "row('[id$=_MapDtlGv]','security_name').click();");
                    // "Mapping Id: " appears only once a saved mapping is loaded, and both pickers
                    // must show the saved attributes.
                    chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(ContentCbp.id).innerText.indexOf('Mapping Id: ')>=0&&document.querySelector('input[id$=_srcAttributePicker_attributeLookup_I]').value=='long_name'"
                        + "&&document.querySelector('input[id$=_ldmAttributePicker_attributeLookup_I]').value=='security_name';"));

                    // Remove deletes the mapping selected in the grid.
                    chromium.Run("document.querySelector('input[value=Remove]').click();");
                    chromium.WaitFor(() => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rule_set_assigment a JOIN adm.rule_set s ON s.ruleset_id = a.ruleset_id WHERE s.ruleset_name = @name", name)) == 0);
                    // After removal, the grid must also stop listing the mapping.
                    chromium.WaitFor(() => !(bool)chromium.Run(Row + "return !!row('[id$=_MapDtlGv]','security_name');"));
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // Deletes the rule rows whose master is one of the set's assignments, then
                        // the assignments, then the set. Each statement matches nothing when the
                        // test failed before creating that part.
                        UiSiteFixture.Execute(connection, "DELETE FROM adm.rules WHERE master_rule_id IN (SELECT a.rule_id FROM adm.rule_set_assigment a JOIN adm.rule_set s ON s.ruleset_id = a.ruleset_id WHERE s.ruleset_name = @name); "
                            + "DELETE FROM adm.rule_set_assigment WHERE ruleset_id IN (SELECT ruleset_id FROM adm.rule_set WHERE ruleset_name = @name); DELETE FROM adm.rule_set WHERE ruleset_name = @name", "@name", name);
                    }
                }
            }
        }

        /// <summary>
        /// The mapping review (tab 881): with a source entity ticked, Apply lists its mappings; Clear unticks it.
        /// </summary>
        [Fact]
        public void MappingReviewAppliesTheTickedSourceEntityAndClearUnticksIt()
        {
            // CreateMapping makes a set on the first source entity through callbacks; Item3 is the
            // set name the grid shows and Item1 is the set id.
            var mapping = MappingMatchingTests.CreateMapping(_site.SignIn());
            // Box returns the checkbox of the mm_feed row in SrcTl. It is wrapped in a function
            // call to click it, or followed by .checked to read it.
            const string Box = "return row('[id$=_SrcTl]','mm_feed').querySelector('input[type=checkbox]')";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=881");
                    chromium.Run(Row + "(function(){" + Box + ";})().click();document.querySelector('input[value=Apply]').click();");
                    // Apply lists the ticked entity's mappings; the set's name appearing in
                    // MapDtlGv shows the mapping was listed.
                    chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_MapDtlGv]','" + mapping.Item3 + "');"));
                    chromium.Run("document.querySelector('input[value=Clear]').click();");
                    chromium.WaitFor(() => !(bool)chromium.Run(Row + Box + ".checked;"));
                }
                finally
                {
                    MappingMatchingTests.DeleteMapping(mapping.Item1);
                }
            }
        }

        /// <summary>
        /// A set's right-click menu: Delete deletes the set (tree_NodeDeleting), and the tab opened again lists it no more.
        /// </summary>
        [Fact]
        public void MappingSetDeletedFromItsMenuIsGoneWhenTheTabOpensAgain()
        {
            TestModel.SourceEntity();
            var name = "Set " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The set name is passed as arguments[0] whenever Listed runs.
            const string Listed = Row + "return !!row('[id$=_tree]',arguments[0]);";
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    AddSet(chromium, name);
                    chromium.Go("pagACInvest.aspx?tabid=882");
                    chromium.WaitFor(() => (bool)chromium.Run(Listed, name));
                    // A contextmenu event opens the tree's popup menu, and its Delete link is
                    // found by its trimmed text.
                    chromium.Run(Row + "row('[id$=_tree]',arguments[0]).dispatchEvent(new MouseEvent('contextmenu',{bubbles:true,cancelable:true}));"
                                 + "Array.prototype.filter.call(document.getElementById(popMenuNavigationTree.id).querySelectorAll('a'),function(a){return a.textContent.trim()=='Delete';})[0].click();", name);
                    chromium.WaitFor(() => !(bool)chromium.Run(Listed, name));
                    // Once the node has gone from the tree, the set row must also be gone from the
                    // database.
                    Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rule_set WHERE ruleset_name = @name", name)));

                    chromium.Go("pagACInvest.aspx?tabid=882");
                    // Reloading the tab shows that the set does not come back from the server.
                    Assert.False((bool)chromium.Run(Listed, name));
                }
                finally
                {
                    using (var connection = UiSiteFixture.OpenDatabase())
                    {
                        // Matches nothing when the delete in the test succeeded.
                        UiSiteFixture.Execute(connection, "DELETE FROM adm.rule_set WHERE ruleset_name = @name", "@name", name);
                    }
                }
            }
        }

        // Signs in and adds a set of mm_src.mm_feed through Add mapping set's popup; the tree then lists it.
        private static void AddSet(Chromium chromium, string name)
        {
            chromium.SignIn();
            chromium.Go("pagACInvest.aspx?tabid=882");
            chromium.Run("document.querySelector('input[value=\"Add mapping set\"]').click();");
            // The popup's schema combo is ready once its text contains mm_src.
            chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(cbxPopSchema.id).innerText.indexOf('mm_src')>=0;"));
            // choose runs only when the combo's text is not already mm_src.
            chromium.Run(Choose + "if(cbxPopSchema.GetText()!='mm_src')choose(document.getElementById(cbxPopSchema.id+'_I'),'mm_src');");
            // The entity list is ready once it contains mm_feed; only then can the entity be
            // chosen.
            chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(lbPopEntity.id).innerText.indexOf('mm_feed')>=0;"));
            chromium.Run(Choose + "choose(document.getElementById(lbPopEntity.id+'_I'),'mm_feed');document.getElementById(txtMappingSetName.id+'_I').value=arguments[0];"
                         + "document.querySelector('input[value=Add]').click();", name);
            // AddSet returns only after the tree lists the new set.
            chromium.WaitFor(() => (bool)chromium.Run(Row + "return !!row('[id$=_tree]',arguments[0]);", name));
        }

        // A click on the set's entity and then on the set (a click on the focused node moves no focus and loads nothing).
        private static void OpenSet(Chromium chromium, string name)
        {
            chromium.Run(Row + "row('[id$=_tree]','mm_feed').click();");
            // Waits until the tree has a focused node key, then pauses a fixed two seconds so the
            // entity's load can finish before the set is clicked.
            chromium.WaitFor(() => (bool)chromium.Run("return String(tree.GetFocusedNodeKey())!=''&&!!document.querySelector('[id$=_tree]');"));
            Thread.Sleep(2000);
            chromium.Run(Row + "row('[id$=_tree]',arguments[0]).click();", name);
            // The content panel's heading carries the set's name once the set has loaded.
            chromium.WaitFor(() => (bool)chromium.Run("return document.getElementById(ContentCbp.id).innerText.indexOf('Mapping Rule Set: '+arguments[0])>=0;", name));
        }

        private static object Scalar(string sql, string name)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                return UiSiteFixture.Scalar(connection, sql, "@name", name);
            }
        }
    }
}
