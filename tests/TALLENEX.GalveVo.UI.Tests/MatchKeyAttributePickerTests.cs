/*
 * Drives a signed-in headless Chromium through the matching rule screen. It first creates an ldm
 * entity with an isin field and adds a rule over it. It then opens a new match key's attribute
 * picker, checks isin, confirms the key with a quality, and saves. The test checks the message
 * shown and the child rule row in the database. It uses MatchingRuleSetupTests to add the rule and
 * for its script snippets, and MappingMatchingTests to delete the rule at the end.
 */
using System;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// The matching manager's setup in headless Chromium: a match key's attributes picked in popSelectAttributes, and
    /// Save's message (popTreeMessage).
    /// </summary>
    [Collection("UI site")]
    public class MatchKeyAttributePickerTests
    {
        /// <summary>
        /// This is a JavaScript expression, not a value: it is spliced into scripts and finds the
        /// key's attribute box by its id suffix, so it yields null while no key edit form is open.
        /// </summary>
        private const string Box = "document.querySelector('input[id$=_btnDisplayAttributes_I]')";

        private readonly UiSiteFixture _site;

        public MatchKeyAttributePickerTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A new rule's new key: the box's button opens the picker listing the entity's attributes; isin checked and OK
        /// put "isin;" in the box; the key is added with a quality and Save saves it and shows its message.
        /// </summary>
        [Fact]
        public void AttributesPickedInThePickerMakeTheKeyAndSaveShowsItsMessage()
        {
            // Eight hex digits of a fresh Guid make the entity label and rule name unique per run,
            // e.g. "mk1a2b3c4d" and "mk1a2b3c4d rule".
            var label = "mk" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var name = label + " rule";
            TestModel.CreateLdmEntity(_site.SignIn(), label, "isin");
            // Stays 0 until AddRule returns, so the finally block deletes a rule only when one was
            // created.
            long rule = 0;
            using (var chromium = new Chromium(_site))
            {
                try
                {
                    chromium.SignIn();
                    chromium.Go("pagACInvest.aspx?tabid=782");
                    rule = MatchingRuleSetupTests.AddRule(chromium, label, name);

                    chromium.Run(MatchingRuleSetupTests.Link + "link('New').click();");
                    // The 'New' link answers with a callback; the box appearing means the key's
                    // edit form is open.
                    chromium.WaitFor(() => (bool)chromium.Run("return !!" + Box + ";"));
                    chromium.Run(Box + ".parentNode.querySelector('input[type=button]').click();");
                    // Picks the picker grid row whose whole text is exactly isin. The wait below
                    // also requires popSelectAttributes to be shown, because the row can exist
                    // before the popup is displayed.
                    const string Row = "Array.prototype.filter.call(document.querySelectorAll('[id$=_grdAttributesPicker] tr'),function(r){return r.innerText.trim()=='isin';})[0]";
                    chromium.WaitFor(() => (bool)chromium.Run("return !!" + Row + "&&document.getElementById(popSelectAttributes.id).style.display!='none';"));
                    chromium.Run(Row + ".querySelector('input[type=checkbox]').click();document.getElementById(popSelectAttributes.id).querySelector('input[value=OK]').click();");
                    // OK writes the picked attributes into the box as a semicolon-terminated list,
                    // so one pick gives "isin;".
                    chromium.WaitFor(() => (bool)chromium.Run("var b=" + Box + ";return !!b&&b.value=='isin;';"));
                    Assert.Equal("none", chromium.Run("return document.getElementById(popSelectAttributes.id).style.display;"));
                    chromium.Run(MatchingRuleSetupTests.Choose + MatchingRuleSetupTests.Link + "choose(document.querySelector('[id$=_DXEditFormTable] select'),'Good Match');link('Update').click();");
                    // The box disappearing means Update's callback has come back and the edit form
                    // has closed.
                    chromium.WaitFor(() => !(bool)chromium.Run("return !!" + Box + ";"));
                    // The rules grid should read key number 1, its attributes, then the chosen
                    // quality.
                    Assert.Matches("1\\s+isin\\s+Good Match", (string)chromium.Run("return document.querySelector('[id$=_grdMatchRules]').innerText;"));

                    chromium.Run("document.querySelector('input[value=Save]').click();");
                    const string Message = "var m=document.querySelector('[id$=_popTreeMessage]');return m&&m.style.display!='none'?m.innerText:'';";
                    chromium.WaitFor(() => ((string)chromium.Run(Message)).Contains("Matching rule was saved successfully."));
                    // Exactly one enabled rule under the master rule id must carry the child rule
                    // named after the rule plus " MatchRuleChild 1".
                    Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM adm.rules r JOIN adm.child_rules c ON c.parent_rule_id = r.rule_id WHERE r.master_rule_id = @id AND r.enabled = 1 AND c.child_rule = @name", "@id", rule, "@name", name + " MatchRuleChild 1")));
                    // alerts is a script array read from the page; the test expects it to hold
                    // nothing.
                    Assert.Empty((object[])chromium.Run("return alerts;"));
                }
                finally
                {
                    if (rule != 0)
                    {
                        MappingMatchingTests.DeleteRule(rule);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a fresh connection for each query and disposes it once the single value is read.
        /// </summary>
        private static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                return UiSiteFixture.Scalar(connection, sql, parameters);
            }
        }
    }
}
