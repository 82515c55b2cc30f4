/*
 * Tests MappingRule on an ExecutionEngine whose local memory holds one source row, export_id "7"
 * and name "acme", under SourceRowName. A direct map copies the named column, and a complex map
 * runs its sub-rule, the built-in Uppercase, on that column. A map whose rule is not in the cache
 * yields the attribute name with a null value. MappingRuleManager is also checked for the columns
 * a direct map needs from SourceModel's export entity and for the labels it gives rules in the
 * rule list.
 */
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Service.Mapping.Tests
{
    // No database here: rules are made in the test and run on an engine over an in-memory cache,
    // with the source row in local memory under its three-part name, as RowProcessor puts it.
    public class MappingRuleTests
    {
        /// <summary>
        /// Rule attributes address columns of the stored row by appending ".column" to this name,
        /// as in "src.source.export.name".
        /// </summary>
        private const string SourceRowName = "src.source.export";

        [Fact]
        public void DirectMapCopiesTheSourceValueAndReadsOnlyThatColumnAndTheKey()
        {
            MappingRule rule = NewRule(MappingRule.MapDescription.Direct, new RuleEntry());
            rule.SourceAttributeThreePartsName = SourceRowName + ".name";

            // The pair is the attribute name and the copied value, "acme" unchanged.
            Assert.Equal(new KeyValuePair<string, string>("name", "acme"), rule.ExecuteMap(Engine()));

            var manager = new MappingRuleManager(new LogicEngineAdmin(DDLService.GetDefaultConnectionString()));
            List<Attribute> columns = manager.DetermineRequiredAttributes(rule, new SourceModel().Export, null);
            // Only the mapped column and the export_id key are required, in that order; price, the
            // entity's third column, is left out.
            Assert.Equal(new[] { "name", "export_id" }, columns.Select(a => a.Name));
        }

        [Fact]
        public void ComplexMapRunsItsRuleOnTheSourceRow()
        {
            MappingRule rule = NewRule(MappingRule.MapDescription.Complex, Uppercase("Uppercase"));

            Assert.Equal(MappingRule.MapDescription.Complex, rule.RuleMapIs);
            // The same row gives "ACME", because the Uppercase rule from the cache runs on the
            // name column.
            Assert.Equal(new KeyValuePair<string, string>("name", "ACME"), rule.ExecuteMap(Engine()));
        }

        [Fact]
        public void MapWhoseRuleCannotRunGivesTheAttributeWithoutAValue()
        {
            MappingRule rule = NewRule(MappingRule.MapDescription.Complex, Uppercase("NoSuchRule"));

            // The cache holds no "NoSuchRule", so the map keeps its attribute name and gives a
            // null value instead of failing.
            Assert.Equal(new KeyValuePair<string, string>("name", null), rule.ExecuteMap(Engine()));
        }

        /// <summary>
        /// A direct map is shown by the last part of its source attribute label, "name". A complex
        /// map with an empty label is shown as a single space. Both show the entity part of
        /// "src.export", and the group is "None" in both cases.
        /// </summary>
        [Theory]
        [InlineData(MappingRule.MapDescription.Direct, "src.export.name", "name", "Simple")]
        [InlineData(MappingRule.MapDescription.Complex, "", " ", "Advanced")]
        public void RuleListShowsDirectMapsBySourceAttributeAndComplexOnesBySourceEntity(
            MappingRule.MapDescription kind, string sourceAttributeLabel, string shownAttribute, string shownType)
        {
            MappingRule rule = NewRule(kind, Uppercase("Uppercase"));

            MappingRuleUI shown = new MappingRuleManager().CreateContractMappingRule(rule, "ldm.Trade.name", "src.export", sourceAttributeLabel);

            Assert.Equal("export", shown.SourceEntityLabel);
            Assert.Equal(shownAttribute, shown.SourceAttributeLabel);
            Assert.Equal(shownType, shown.RuleTypeLabel);
            Assert.Equal("None", shown.GroupLabel);
        }

        private static MappingRule NewRule(MappingRule.MapDescription kind, RuleEntry subRule)
        {
            // Every test rule has the same destination, source row, group and identity; only the
            // kind and the sub-rule change.
            return new MappingRule(kind, "ldm.src.Trade.name", subRule, SourceRowName, "Main", "Default", "tester", "rule-1", "Copy name");
        }

        private static RuleEntry Uppercase(string ruleName)
        {
            // A rule entry named ruleName that takes one attribute parameter, the name column of
            // the stored source row.
            var entry = new RuleEntry(ParameterType.Rule, ruleName, true);
            entry.Parameters.Add(new RuleEntry(ParameterType.Attribute, SourceRowName + ".name"));
            return entry;
        }

        private static ExecutionEngine Engine()
        {
            // A new cache and engine per call, with Uppercase registered as a built-in rule, so no
            // test sees another test's memory.
            var cache = new RulesCache();
            cache.AddRule("Uppercase", new LogicRule("Uppercase", ResultType.String, RuleType.BuiltIn, "Internal"));
            var engine = new ExecutionEngine(cache, new MemoryModule());
            engine.LocalMemory.SetElement(SourceRowName, ResultType.Data, new Dictionary<string, string> { { "export_id", "7" }, { "name", "acme" } });
            return engine;
        }
    }
}
