using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.WorkflowActivities;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.UI.Tests
{
    /// <summary>
    /// A composition column whose rule comes from the rule popups: a conditional rule of the rule builder (a Logic entry)
    /// or an attribute (an Input entry).
    /// </summary>
    [Collection("UI site")]
    public class CompositionLogicColumnTests
    {
        private const string CompositionTab = "pagACInvest.aspx?tabid=700";
        private const string RulePopup = "popRuleSelection.aspx?process=Delivery&subprocess=Composition";

        private readonly UiSiteFixture _site;

        public CompositionLogicColumnTests(UiSiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The rule builder's rule "IF CompareText(isin, =, XS0000000002) THEN second ELSE other", given to the isin column
        /// of a composition (rulescope conditional), and isin as an attribute (rulescope simple) given to its other column:
        /// the preview and a run give each row the rule's value and the attribute's.
        /// </summary>
        [Fact]
        public void ConditionalRuleColumnHoldsTheRuleValueInThePreviewAndTheRun()
        {
            var browser = _site.SignIn();
            Answer page;
            var composition = CompositionResultsTests.Define(browser, out page);
            var entity = "cr_entity_" + composition.Item4;
            var admin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // The built-in function as a stored rule of the function list (the engine's rules keep the first of a name).
            int compareId;
            using (var connection = UiSiteFixture.OpenDatabase())
            {
                compareId = Convert.ToInt32(UiSiteFixture.Scalar(connection, "SELECT COALESCE(MIN(master_rule_id), 0) FROM adm.rules WHERE rule_name = 'CompareText' AND process = 'Global' AND enabled = 1"));
            }
            if (compareId == 0)
            {
                var compare = new LogicRule("CompareText", ResultType.Logical, RuleType.BuiltIn, "Global");
                compare.ExpectedParameterString = "left|1|1|0\r\noperator|2|1|0\r\nright|3|1|0";
                compareId = admin.AddRule(compare, "uitest");
            }

            var builder = browser.Get(RulePopup);
            Assert.Equal("0", RulesCompositionTests.Result(browser.Callback(RulePopup, builder, "cbkNewCondition", "setupNew~1",
                new Dictionary<string, string> { { "txtNewName", "uitest band " + composition.Item4 } })));
            Assert.Null(browser.Callback(RulePopup, builder, "cbpDetails", "selectnewrule~1").Failure);
            foreach (var step in new[]
            {
                "proc~IF|subruleid~" + compareId + "|subrulevalue~CompareText|ruleType~R",
                "proc~IFPARAM|subruleid~0|subrulevalue~ldm.mm_src." + entity + ".isin|ruleType~A|ruleentryposition~1|paramno~1",
                "proc~IFPARAM|subruleid~0|subrulevalue~=|ruleType~L|ruleentryposition~2|paramno~2",
                "proc~IFPARAM|subruleid~0|subrulevalue~XS0000000002|ruleType~L|ruleentryposition~3|paramno~3",
                "proc~TRUETHEN|subruleid~0|subrulevalue~second|ruleType~L",
            })
            {
                Assert.Null(browser.Callback(RulePopup, builder, "cbpDetails", "reloadnewrule~1|ruleid~0|elseDefault~False|" + step).Failure);
            }
            Assert.Null(browser.Callback(RulePopup, builder, "cbpDetails", "reloadnewrule~1|proc~TRUETHEN|ruleid~0|subruleid~0|subrulevalue~other|elseDefault~True|ruleType~L").Failure);
            var rule = RulesCompositionTests.Result(browser.Callback(RulePopup, builder, "cbkNewCondition", "saveNew~1",
                new Dictionary<string, string> { { "txtRuleId", "NEW" }, { "txtRuleDetail", "uitest band " + composition.Item4 } }));

            // The second of the picked columns is isin.
            Assert.Null(browser.Callback(CompositionTab, page, "cbkComposition", "cvID~" + composition.Item1 + "|cvdetailID~2|rulescope~conditional|subruleid~" + rule,
                composition.Item3).Failure);
            // The first column reads isin through an Input entry, which the composition takes while the function popup keeps
            // a function (its TOPLEVEL entry).
            var selector = browser.Get("popSimpleRuleSelector.aspx");
            Assert.Null(browser.Callback("popSimpleRuleSelector.aspx", selector, "grdRule", "proc~TOPLEVEL|ruleType~R|subruleid~" + compareId + "|subrulevalue~CompareText|paramCount~0").Failure);
            Assert.Null(browser.Callback(CompositionTab, page, "cbkComposition", "cvID~" + composition.Item1 + "|cvdetailID~1|rulescope~simple|subruletype~Attribute|subruleid~0|subrulevalue~ldm.mm_src."
                + entity + ".isin|ColDataSource~mm_src", composition.Item3).Failure);
            Assert.Null(browser.Callback(CompositionTab, page, "cbpRuleDetail", "save~1", composition.Item3).Failure);

            CompositionResultsTests.AddRows(composition, 2);

            var preview = browser.Callback(CompositionTab, page, "cbpLoadPreview", "load~1", composition.Item3);
            Assert.Null(preview.Failure);
            Assert.Contains(">second<", preview.Body);
            Assert.Contains(">other<", preview.Body);
            Assert.Contains(">XS0000000002<", preview.Body);

            Assert.True(CompositionResultsTests.Run(browser, page, composition, "logic column"));
            using (var connection = UiSiteFixture.OpenDatabase())
            // The first column is EXTERNAL REFERENCE ID_1 in the composition's table, which has an EXTERNAL REFERENCE ID of its own.
            using (var command = new SqlCommand("SELECT [EXTERNAL REFERENCE ID_1] + '/' + isin FROM cdm.[" + composition.Item2 + "] ORDER BY source_row_id", connection))
            using (var reader = command.ExecuteReader())
            {
                var values = new List<string>();
                while (reader.Read())
                {
                    values.Add(Convert.ToString(reader[0]));
                }
                Assert.Equal(new[] { "XS0000000001/other", "XS0000000002/second" }, values);
            }
        }

        /// <summary>
        /// The attributes a run reads for a composition: those that a Logic column's conditional rule names, that an Input
        /// column names and that a function column (RuleReference) gives its function.
        /// </summary>
        [Fact]
        public void AnalyseListsTheAttributesOfLogicInputAndFunctionColumns()
        {
            var band = new ConditionalRule(Guid.NewGuid().ToString());
            band.Process = "Delivery";
            band.SubProcess = "Composition";
            var condition = new ConditionRuleCondition();
            condition.ConditionRule = new RuleEntry(ParameterType.Rule, "CompareText", true);
            condition.ConditionRule.Parameters.AddRange(new[] { new RuleEntry(ParameterType.Attribute, "ldm.mm_src.sec.isin"), new RuleEntry(ParameterType.Literal, "="), new RuleEntry(ParameterType.Literal, "XS1") });
            condition.TrueReturnRule = new RuleEntry(ParameterType.Literal, "yes");
            band.Conditions.Add(condition);
            var rule = new LogicEngineAdmin(DDLService.GetDefaultConnectionString()).AddRule(band.AsLogicRule(), "uitest");
            var composition = new CompositionRule("uitest analyse");
            composition.Columns.Add(new CompositionRuleColumn { Name = "band", ColumnOrder = 1, ColumnRuleEntry = new RuleEntry(ParameterType.Logic, "band") { RuleId = rule } });
            composition.Columns.Add(new CompositionRuleColumn { Name = "px", ColumnOrder = 2, ColumnRuleEntry = new RuleEntry(ParameterType.Input, "ldm.mm_src.sec.px") });
            var function = new RuleEntry(ParameterType.RuleReference, "band") { RuleId = rule };
            function.Parameters.Add(new RuleEntry(ParameterType.Attribute, "ldm.mm_src.sec.cusip"));
            composition.Columns.Add(new CompositionRuleColumn { Name = "fn", ColumnOrder = 3, ColumnRuleEntry = function });

            var contents = new CompositionRuleManager().Analyse(composition, new DDLService());

            Assert.Equal(new[] { "ldm.mm_src.sec.cusip", "ldm.mm_src.sec.isin", "ldm.mm_src.sec.px" }, contents.AttributeNames.OrderBy(a => a));
        }
    }
}
