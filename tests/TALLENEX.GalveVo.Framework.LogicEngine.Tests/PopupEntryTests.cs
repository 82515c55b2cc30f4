/*
 * Runs the entries that the rule popups and the rule builder save through an ExecutionEngine, with
 * the source record stored in local memory under its entity prefix. The first test uses a
 * RulesCache of built-in rules. It nests a RuleName entry inside a RuleReference entry, then runs
 * a Logic entry and a bare Input entry. The second test builds a ConditionalRule, converts it with
 * AsLogicRule and runs it by name.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Tests
{
    /// <summary>
    /// The entries the composition's rule popups save: a column's Logic entry (a rule by its id), RuleReference entry (the
    /// function popup's function) and Input entry (an attribute), and the RuleName, Literal and AttributeName entries of
    /// the rule builder's conditional rules.
    /// </summary>
    public class PopupEntryTests
    {
        [Fact]
        public void LogicAndRuleReferenceEntriesRunTheirRulesOverInputLiteralRuleNameAndAttributeNameEntries()
        {
            var cache = new RulesCache();
            // The ids passed here are the ones the RuleId of each entry below must match.
            cache.AddRule("CompareText", EngineFactory.BuiltIn("CompareText", ResultType.Logical), 100);
            cache.AddRule("Uppercase", EngineFactory.BuiltIn("Uppercase", ResultType.String), 101);
            var engine = new ExecutionEngine(cache, new MemoryModule());
            // Attribute names such as ldm.src.sec.isin resolve to the dictionary key after this
            // prefix, so isin reads XS1 and code reads xs1.
            engine.LocalMemory.SetElement("ldm.src.sec", ResultType.Data, new Dictionary<string, string> { { "isin", "XS1" }, { "code", "xs1" } });
            var upper = new RuleEntry(ParameterType.RuleName, "Uppercase") { RuleId = 101 };
            upper.Parameters.Add(new RuleEntry(ParameterType.AttributeName, "ldm.src.sec.code"));
            var function = new RuleEntry(ParameterType.RuleReference, "CompareText") { RuleId = 100 };
            function.Parameters.AddRange(new[] { new RuleEntry(ParameterType.Input, "ldm.src.sec.isin"), new RuleEntry(ParameterType.Literal, "="), upper });
            // The entry's text matches no rule name, so the XS2 result shows that a Logic entry
            // runs the rule whose RuleId is 101 (Uppercase) over its Literal argument.
            var logic = new RuleEntry(ParameterType.Logic, "Upper code") { RuleId = 101 };
            logic.Parameters.Add(new RuleEntry(ParameterType.Literal, "xs2"));

            // CompareText receives XS1, "=" and the nested Uppercase result of xs1, which is XS1,
            // so the comparison returns true.
            Assert.Equal(true, engine.Execute(function));
            Assert.Equal("XS2", engine.Execute(logic));
            Assert.Equal("XS1", engine.Execute(new RuleEntry(ParameterType.Input, "ldm.src.sec.isin")));
        }

        [Theory]
        [InlineData("12", "HIGH")]
        [InlineData("8", "LOW")]
        public void ConditionalRuleAsTheBuilderSavesItRunsItsConditions(string price, string expected)
        {
            var band = new ConditionalRule("PriceBand");
            var condition = new ConditionRuleCondition();
            condition.ConditionRule = new RuleEntry(ParameterType.Rule, "CompareNumber", true);
            // With the price "8", a text comparison would rank it above "10". The LOW result for 8
            // shows the values are compared as numbers.
            condition.ConditionRule.Parameters.AddRange(new[] { new RuleEntry(ParameterType.Attribute, "ldm.src.sec.px"), new RuleEntry(ParameterType.Static, ">"), new RuleEntry(ParameterType.Static, "10") });
            condition.TrueReturnRule = new RuleEntry(ParameterType.Static, "HIGH");
            band.Conditions.Add(condition);
            band.DefaultReturnRule = new RuleEntry(ParameterType.Static, "LOW");
            // The built-in CompareNumber is registered next to the converted rule because the
            // condition calls it by name.
            var engine = EngineFactory.Create(band.AsLogicRule(), EngineFactory.BuiltIn("CompareNumber", ResultType.Logical));
            engine.LocalMemory.SetElement("ldm.src.sec", ResultType.Data, new Dictionary<string, string> { { "px", price } });

            Assert.Equal(RuleType.Conditional, band.BaseRule.RuleType);
            Assert.Equal(expected, engine.Execute("PriceBand"));
        }
    }
}
