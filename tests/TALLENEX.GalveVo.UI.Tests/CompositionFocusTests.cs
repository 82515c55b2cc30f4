/*
 * Checks in a headless browser that choosing an ldm entity as a new composition's focus turns on
 * the default data source box and fills the Scope list with tags from that entity's tag rules. The
 * test seeds a tag type, a tag and an always-true tag rule with SQL, drives the page through
 * Chromium, and removes the seeded rows in a finally block whatever the outcome.
 */
using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The focus chosen for a new composition in headless Chromium (ctlComposition).</summary>
    [Collection("UI site")]
    public class CompositionFocusTests
    {
        private readonly UiSiteFixture _site;

        public CompositionFocusTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// Choosing the ldm entity mm_security as the focus enables Default data source and lists in Scope the tag that a
        /// tag rule of the entity gives (cbpScopeRefresh).
        /// </summary>
        [Fact]
        public void ChoosingAnLdmFocusEnablesTheDefaultDataSourceAndListsItsScopes()
        {
            var entity = TestModel.LdmEntity();
            // Eight hex characters of a new GUID make the names unique per run, so leftover rows
            // never match the test's lookups.
            var name = "scope" + Guid.NewGuid().ToString("N").Substring(0, 8);
            const string Scopes = "return Array.prototype.map.call(document.querySelector('select[id$=_cboScope_I]').options,function(o){return o.text;}).join('|');";
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                // One batch links the rows by name: the tag takes the type's id, and the rule,
                // whose where clause is always true, takes the tag's id and is bound to "ldm."
                // plus the entity's third item.
                UiSiteFixture.Execute(connection, "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                    + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name, 'x' FROM adm.tag_type WHERE tag_type_name = @name "
                    + "INSERT INTO adm.tag_rule (entity_name, where_clause, tag_id, active, rule_type_id, tag_rule_name) "
                    + "SELECT @entity, '1 = 1', tag_id, 1, 33, @name FROM adm.tag WHERE tag_label = @name", "@name", name, "@entity", "ldm." + entity.Item3);
                try
                {
                    using (var chromium = new Chromium(_site))
                    {
                        ClientScriptTests.NewComposition(chromium);
                        Assert.Equal(true, chromium.Run("return document.getElementById(c_cboDefaultDS.id+'_I').disabled;"));
                        Assert.Equal("", chromium.Run(Scopes));

                        ClientScriptTests.ChooseFocus(chromium, entity.Item2);

                        Assert.Equal(false, chromium.Run("return document.getElementById(c_cboDefaultDS.id+'_I').disabled;"));
                        // The scope list fills asynchronously, so the check is polled; the leading
                        // bar means the tag must follow another option.
                        chromium.WaitFor(() => ((string)chromium.Run(Scopes)).Contains("|" + name));
                    }
                }
                finally
                {
                    // The rule goes first and the tag before its type, so no row is left pointing
                    // at one already removed.
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag_rule WHERE tag_rule_name = @name", "@name", name);
                    UiSiteFixture.Execute(connection, "DELETE FROM adm.tag WHERE tag_label = @name DELETE FROM adm.tag_type WHERE tag_type_name = @name", "@name", name);
                }
            }
        }
    }
}
