/*
 * Tests the parts of matching that run before or without SQL. Matching rules and match keys are
 * built as objects, then turned into LogicRule, the form the managers read. Those LogicRules are
 * read back, so each property asserted here has to survive that round trip. The tests check
 * priority ordering, quality derived from a key's action, argument checks on bucket lookups, and a
 * confirm replay that stops before any connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Framework.LogicEngine;
using Xunit;

namespace TALLENEX.GalveVo.Service.Matching.Tests
{
    // No database here: only what runs before or without a SQL call.
    public class MatchingTests
    {
        [Fact]
        public void MatchingRulesOfTheProcessRunInPriorityOrderOnTheirEntity()
        {
            // The process's rules are mixed: two matching rules listed out of priority order, with
            // a match key between them.
            var rules = new List<LogicRule>
            {
                Matching("Securities by name", "security", 2),
                MatchKey("By ISIN", "1", 1, "isin"),
                Matching("Issuers", "issuer", 1)
            };

            // Sorted by priority, Issuers (1) comes before Securities (2), and the match key is
            // dropped.
            List<MatchingRule> sorted = MatchingManager.GetSortedMatchingRules(rules);

            // The match keys of the process are not matching rules themselves.
            Assert.Equal(new[] { "issuer", "security" }, sorted.Select(r => r.Entity));
        }

        [Fact]
        public void ChildRulesBucketByTheirKeysInPriorityOrder()
        {
            var keys = new List<MatchRule>
            {
                new MatchRule(MatchKey("By name", "2", 5, "name")),
                new MatchRule(MatchKey("By ISIN and CUSIP", "1", 1, "isin", "cusip"))
            };

            // Keys are given with priorities 5 then 1 and come back as children ordered 1 then 5.
            List<ChildMatchingRule> children = ChildMatchingRule.SortByPriority(10, null, keys, 3, true);

            Assert.Equal(new[] { "By ISIN and CUSIP", "By name" }, children.Select(c => c.Name));
            // The attributes keep the order in which the key lists them.
            Assert.Equal(new[] { "isin", "cusip" }, children[0].Attributes);
            Assert.Equal("*", children[0].Scope);
        }

        /// <summary>
        /// Action "1" makes a key a good match and "close" makes it a fail match, each with its
        /// display name.
        /// </summary>
        [Theory]
        [InlineData("1", MatchRule.QualityType.Good, "Good Match")]
        [InlineData("close", MatchRule.QualityType.Fail, "Fail Match")]
        public void MatchKeyActionGivesTheQualityOfThePairsItMatches(string action, MatchRule.QualityType quality, string name)
        {
            var key = new MatchRule(MatchKey("By ISIN", action, 1, "isin"));

            Assert.Equal(quality, key.Quality);
            Assert.Equal(name, key.QualityName);
        }

        [Fact]
        public void ReplayedActionsWithoutAnOverrideChangeNoMatch()
        {
            // A confirm with no stored override returns before it opens a connection.
            MatchingManager.ApplyActionToRows(new List<ActionRow>
            {
                new ActionRow { Action = MatchActionType.Confirm, SourceRowId = 7, MatchRuleId = 3, SourceBucketId = 4, OverrideId = null }
            });
        }

        [Fact]
        public void BucketMembershipNeedsABucketAndARow()
        {
            var service = new MatchingService();

            // Id 0 counts as missing for both the bucket id and the source row id.
            Assert.Throws<ArgumentNullException>(() => service.GetMatchIdsForBucket(new GetMatchIdsForBucketRequest { BucketId = 0 }));
            Assert.Throws<ArgumentNullException>(() => service.GetBucketIdsForMatch(new GetBucketIdsForMatchRequest { SourceRowId = 0 }));
        }

        private static LogicRule Matching(string name, string entity, int priority)
        {
            var rule = new MatchingRule(name) { Entity = entity, Priority = priority };
            // Returned as a LogicRule, so the managers see the rule in the form they load.
            return rule.AsLogicRule();
        }

        private static LogicRule MatchKey(string name, string action, int priority, params string[] attributes)
        {
            // Scope "*" and the given priority and action are what the tests read back after
            // conversion.
            var key = new MatchRule(name) { Action = action, Scope = "*", Priority = priority };
            key.Attributes.AddRange(attributes);
            return key.AsLogicRule();
        }
    }
}
