/*
 * Tests two parts of mapping execution without mapping rules running. ExecutionEntity.PopulateRow
 * fills a Trade data row from mapped text values, converting each to its column's type. A value
 * that does not fit becomes null and is reported as a validation exception. MappingRulesSets finds
 * sets by the rule ids they hold, or one set by its own id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using Xunit;

namespace TALLENEX.GalveVo.Service.Mapping.Tests
{
    public class StagingTests
    {
        [Fact]
        public void MappedValuesAreConvertedToTheDestinationTypesAndMisfitsAreNulledAndReported()
        {
            var model = new SourceModel();
            var entity = new MappingExecutionManager.ExecutionEntity(model.Trade)
            {
                AddExceptionRqst = new AddExceptionRequest { GalveVoException = new GalveVoExceptionCore { SourceEntityId = 1, SourceRowId = 7, User = "tester" } },
                AttributeToRule = new Dictionary<string, Dictionary<int, long>>
                {
                    { "quantity", new Dictionary<int, long> { { 5, 12 } } },
                    { "price", new Dictionary<int, long> { { 6, -1 } } }
                }
            };
            DataRow row = model.Trade.ToDataTable().NewRow();

            // "abc" cannot be a number for quantity, "-.5" parses as a decimal for price, and
            // "acme" is plain text for name.
            entity.PopulateRow(row, new Dictionary<string, string> { { "quantity", "abc" }, { "price", "-.5" }, { "name", "acme" } });

            Assert.Equal(-0.5m, row["price"]);
            Assert.Equal("acme", row["name"]);
            Assert.Equal(DBNull.Value, row["quantity"]);
            GalveVoExceptionCore exception = Assert.Single(entity.ValidationExceptions);
            // Traced: 1 and 7 come from the template, 2 is Trade, 22 is quantity in SourceModel,
            // and 12 is the source attribute paired with rule 5.
            Assert.Equal(new long[] { 1, 7, 2, 22, 12 }, new[] { exception.SourceEntityId, exception.SourceRowId, exception.TargetEntityId, exception.TargetAttributeId, exception.SourceAttributeId });
            Assert.Equal(5, exception.RuleId);
            // The exception keeps the rejected text, while the row holds DBNull.
            Assert.Equal("abc", exception.OutputValue);
        }

        [Fact]
        public void RuleSetsAreFoundByTheRulesTheyHold()
        {
            var sets = new MappingRulesSets();
            sets.Add(NewSet(1, 5, 6));
            sets.Add(NewSet(2, 6));

            // Set 1 holds rules 5 and 6 and set 2 holds 6, so rule 6 finds both sets in the order
            // they were added.
            Assert.Equal(new long[] { 1, 2 }, sets.FindRuleSets(6).Select(s => s.RulesetId));
            Assert.Equal(new long[] { 1 }, sets.FindRuleSets(5).Select(s => s.RulesetId));
            Assert.Empty(sets.FindRuleSets(9));
            // FindRuleSet looks up a set id, and there is no set 3, so the result is null.
            Assert.Null(sets.FindRuleSet(3));
        }

        private static MappingRulesSet NewSet(long id, params long[] ruleIds)
        {
            var set = new MappingRulesSet { RulesetId = id, RuleSetName = "Set " + id };
            set.RulesIds.AddRange(ruleIds);
            return set;
        }
    }
}
