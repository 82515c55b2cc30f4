using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using Xunit;

namespace TALLENEX.GalveVo.Service.Composition.Tests
{
    public class CompositionRuleTests
    {
        // A rating column chooses among three sources with the built-in SourceMajorityText (no script evaluation). The
        // rule is stored and read back, and its column runs over one bucket's rows put into the engine as RecordProcessor
        // puts them: the value two sources agree on wins; with no two agreeing the column is empty.
        [Theory]
        [InlineData("AA", "BB", "AA", "AA")]
        [InlineData("AA", "BB", "CC", "")]
        public void ColumnTakesTheValueMostSourcesAgreeOn(string vendorA, string vendorB, string vendorC, string expected)
        {
            var rule = new CompositionRule("Bonds") { Focus = 12, Store = "vendorA" };
            rule.DataSources.AddRange(new[] { "vendorA", "vendorB", "vendorC" });
            var majority = new RuleEntry(ParameterType.Rule, "SourceMajorityText", true);
            majority.Parameters.Add(new RuleEntry(ParameterType.Static, "2"));
            majority.Parameters.AddRange(rule.DataSources.Select(s => new RuleEntry(ParameterType.Attribute, "ldm." + s + ".bond.rating")));
            rule.Columns.Add(new CompositionRuleColumn { Name = "Rating", CompositionAttributeName = "rating", ColumnOrder = 1, ColumnRuleEntry = majority });

            var stored = new CompositionRule(rule.AsLogicRule());

            var bucket = new RelatedRecordSet { BucketId = 7 };
            bucket.Add("ldm.vendorA.bond", "rating", vendorA);
            bucket.Add("ldm.vendorB.bond", "rating", vendorB);
            bucket.Add("ldm.vendorC.bond", "rating", vendorC);
            var cache = new RulesCache();
            cache.AddRule("SourceMajorityText", new LogicRule("SourceMajorityText", ResultType.String, RuleType.BuiltIn, "Internal"));
            var engine = new ExecutionEngine(cache);
            foreach (var row in bucket.RelatedDataRows)
            {
                engine.LocalMemory.SetElement(row.Key, ResultType.Data, row.Value);
            }

            Assert.Equal(new List<string> { "vendorA", "vendorB", "vendorC" }, stored.DataSources);
            Assert.Equal(expected, Convert.ToString(engine.Execute(stored.Columns.Single().ColumnRuleEntry)));
        }

        // A column given a fixed value (the column rule menu's Fixed value, an InputValue entry) is stored and read back,
        // and composes that value as RecordProcessor runs its column.
        [Fact]
        public void FixedValueColumnComposesItsValue()
        {
            var rule = new CompositionRule("Bonds");
            rule.Columns.Add(new CompositionRuleColumn { Name = "Currency", CompositionAttributeName = "currency", ColumnOrder = 1, ColumnRuleEntry = new RuleEntry(ParameterType.InputValue, "EUR") });

            var stored = new CompositionRule(rule.AsLogicRule());

            Assert.Equal("EUR", Convert.ToString(new ExecutionEngine(new RulesCache()).Execute(stored.Columns.Single().ColumnRuleEntry)));
        }

        // Entries are read by position; a rule stored before the focus attribute group and the matching qualities were
        // written ends after its entities, and reading it keeps the configured qualities (App.config: 2 and 1).
        [Fact]
        public void RuleStoredWithoutTrailingEntriesKeepsConfiguredMatchingQualities()
        {
            var rule = new CompositionRule("Bonds") { FocusAttributeGroup = 5, DefaultSourceMatchingQuality = 4, OtherSourcesMatchingQuality = 3 };
            rule.DataSources.Add("vendorA");
            rule.Entities.Add(31);
            LogicRule stored = rule.AsLogicRule();
            stored.RulesInSet.RemoveRange(stored.RulesInSet.Count - 3, 3);

            var readBack = new CompositionRule(stored);

            Assert.Equal(new List<long> { 31 }, readBack.Entities);
            Assert.Equal(0, readBack.FocusAttributeGroup);
            Assert.Equal(2, readBack.DefaultSourceMatchingQuality);
            Assert.Equal(1, readBack.OtherSourcesMatchingQuality);
        }

        // A scope id beyond the int range is stored and read back with the settings after it.
        [Fact]
        public void RuleWithALongScopeIsReadBack()
        {
            var rule = new CompositionRule("Bonds") { Scope = 3000000000L, Focus = 12 };

            var readBack = new CompositionRule(rule.AsLogicRule());

            Assert.Equal(3000000000L, readBack.Scope);
            Assert.Equal(12, readBack.Focus);
        }

        // New attribute names count up past the composition table's system fields and the rule's other columns.
        [Fact]
        public void UniqueAttributeNameSkipsSystemFieldsAndTakenNames()
        {
            var rule = new CompositionRule("Bonds");
            rule.Columns.Add(new CompositionRuleColumn { Name = "Amount", CompositionAttributeName = "Amount" });
            rule.Columns.Add(new CompositionRuleColumn { Name = "Amount 1", CompositionAttributeName = "Amount_1" });
            var manager = new CompositionRuleManager();

            Assert.Equal("Amount_2", manager.GetUniqueAttributeName("Amount", 0, rule));
            Assert.Equal("source_row_id_1", manager.GetUniqueAttributeName("source_row_id", 0, rule));
        }
    }
}
