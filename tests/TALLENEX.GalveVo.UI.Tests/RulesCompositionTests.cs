using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>The rule screens (rule builder, rules management, function builder, rule popups) and the composition screen.</summary>
    [Collection("UI site")]
    public class RulesCompositionTests
    {
        private const string RulePopup = "popRuleSelection.aspx?process=Delivery&subprocess=Composition";

        private readonly UiSiteFixture _site;

        public RulesCompositionTests(UiSiteFixture site)
        {
            _site = site;
        }

        // The text an ASPxCallback sends back to its CallbackComplete handler (after ASP.NET's "n|" prefix).
        private static string Result(Answer answer)
        {
            Assert.Null(answer.Failure);
            return answer.Body.Substring(answer.Body.IndexOf('|') + 1);
        }

        private static object Scalar(string sql, string name, object value)
        {
            using (var connection = UiSiteFixture.OpenDatabase())
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue(name, value);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds a conditional rule in the rule builder as its toolbar and rule grid do (new rule, IF and THEN set to fixed
        /// values, save) and returns its master rule id and label.
        /// </summary>
        private static int BuildRule(Browser browser, string label)
        {
            var page = browser.Get(RulePopup);
            Assert.Null(page.Failure);
            Assert.Equal("0", Result(browser.Callback(RulePopup, page, "cbkNewCondition", "setupNew~1",
                new Dictionary<string, string> { { "txtNewName", label } })));
            var details = browser.Callback(RulePopup, page, "cbpDetails", "selectnewrule~1");
            Assert.Null(details.Failure);
            Assert.Contains("value=\"NEW\"", details.Body);
            Assert.Contains("1 = 1", browser.Callback(RulePopup, page, "cbpDetails",
                "reloadnewrule~1|proc~IF|ruleid~0|subruleid~0|subrulevalue~1 = 1|elseDefault~False|ruleType~L").Body);
            Assert.Contains("Approved", browser.Callback(RulePopup, page, "cbpDetails",
                "reloadnewrule~1|proc~TRUETHEN|ruleid~0|subruleid~0|subrulevalue~Approved|elseDefault~False|ruleType~L").Body);
            var saved = Result(browser.Callback(RulePopup, page, "cbkNewCondition", "saveNew~1",
                new Dictionary<string, string> { { "txtRuleId", "NEW" }, { "txtRuleDetail", label } }));
            return int.Parse(saved);
        }

        [Fact]
        public void RuleBuilderSavesANewConditionalRuleWithItsConditionAndReturnValue()
        {
            var browser = _site.SignIn();
            var label = "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8);

            var masterId = BuildRule(browser, label);

            Assert.True(masterId > 0);
            Assert.Equal(label, Scalar("SELECT label FROM adm.rules WHERE master_rule_id = @id AND enabled = 1 AND rule_type = 0 AND process = 'Delivery'", "@id", masterId));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM adm.child_rules c JOIN adm.rules r ON r.rule_id = c.parent_rule_id WHERE r.master_rule_id = @id AND c.child_rule = 'Approved'", "@id", masterId)));

            // Opened again with the rule's id, the builder shows the saved rule.
            var reopened = browser.Get(RulePopup + "&ruleid=" + masterId);
            Assert.Null(reopened.Failure);
            Assert.Contains("1 = 1", reopened.Body);
            Assert.Contains("value=\"" + masterId + "\"", reopened.Body);
        }

        [Fact]
        public void RulesManagementFindsASavedRuleAndPreviewsItsConditions()
        {
            var browser = _site.SignIn();
            var label = "uitest rule " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var masterId = BuildRule(browser, label);

            const string tab = "pagACInvest.aspx?tabid=980";
            var page = browser.Get(tab);
            Assert.Null(page.Failure);
            var found = browser.Callback(tab, page, "cbpFinder", "search~1");
            Assert.Null(found.Failure);
            Assert.Contains(label, found.Body);

            var preview = browser.Callback(tab, page, "grdRule", "CALLBACK|SelectByMasterId~" + masterId);
            Assert.Null(preview.Failure);
            Assert.Contains("1 = 1", preview.Body);
            Assert.Contains("Approved", preview.Body);
        }
    }
}
