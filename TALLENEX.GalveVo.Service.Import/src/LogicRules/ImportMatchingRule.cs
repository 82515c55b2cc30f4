/*
 * Wraps a LogicRule as an import matching rule made of an entity name plus a list of
 * ImportMatchRule children. Its stored child list holds the entity name first and then only the
 * names of the match rules, so the match rules are kept as separate rules and looked up by name.
 * Building from a LogicRule reads that list through ImportMatchingRuleDeserializingPackage, which
 * fetches each match rule with an ImportMatchingRuleHelper. AsLogicRule writes the list back in
 * the same layout.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Import.LogicRules
{
    public class ImportMatchingRule
    {
        /// <summary>
        /// The last generic LogicRule that was cast into this entity.
        /// Preferably should use this entity to manage its child Rules.
        /// </summary>
        public LogicRule BaseRule { get; private set; }

        public int Id { get { return BaseRule.RuleVersionId; } }
        public int AlternateId { get { return BaseRule.RuleId; } }
        public string Name { get { return BaseRule.Name; } }
        public string Entity { get; set; }
        public List<ImportMatchRule> ImportMatchRules { get; private set; }
        public string Note { get { return BaseRule.Note; } set { BaseRule.Note = value; } }
        public List<string> Keywords { get { return BaseRule.Keywords; } }
        public int Priority { get { return BaseRule.Priority; } set { BaseRule.Priority = value; } }

        private ImportMatchingRuleDeserializingPackage deserializingPackage;


        public ImportMatchingRule()
        {
        }

        public ImportMatchingRule(string ruleName)
        {
            BaseRule = new LogicRule(ruleName, ResultType.Undefined, RuleType.MatchingRule, ImportMatchingRuleHelper.MatchingProcessName);
            ImportMatchRules = new List<ImportMatchRule>();
        }

        public ImportMatchingRule(LogicRule rule)
        {
            BaseRule = rule;
            ImportMatchRules = new List<ImportMatchRule>();
            // Deserialize adds to ImportMatchRules, so the list must be created first.
            Deserialize();
        }

        private void Deserialize()
        {
            deserializingPackage = new ImportMatchingRuleDeserializingPackage(BaseRule);
            // Order matters here: the entity name is the first child, and the match rule names
            // follow it.
            DeserializeSimpleStuff();
            DeserializeMatchingRules();
        }

        private void DeserializeSimpleStuff()
        {
            Entity = deserializingPackage.GetNextChildString();
        }

        private void DeserializeMatchingRules()
        {
            while (deserializingPackage.MoveNextRuleChild())
            {
                ImportMatchRules.Add(deserializingPackage.GetCurrentChildMatchRule());
            }
        }

        public LogicRule AsLogicRule()
        {
            List<IRuleChild> rulesInSet = new List<IRuleChild>()
                {
                    new RuleChild(Entity)
                };

            foreach (var matchRule in ImportMatchRules)
                rulesInSet.Add(new RuleChild(matchRule.Name));

            BaseRule.RulesInSet = rulesInSet;

            return BaseRule;
        }
    }

    internal class ImportMatchingRuleDeserializingPackage : RuleDeserializingPackage
    {
        public ImportMatchingRuleHelper ImportMatchingRuleHelper { get; private set; }

        public ImportMatchingRuleDeserializingPackage(LogicRule rule)
            : base(rule)
        {
            // Each package builds its own helper through the default constructor, which creates a
            // LogicEngineAdmin on the logic engine connection string.
            this.ImportMatchingRuleHelper = new ImportMatchingRuleHelper();
        }

        public ImportMatchRule GetCurrentChildMatchRule()
        {
            string matchRuleName = GetCurrentRuleChild().Text;
            return ImportMatchingRuleHelper.GetMatchRuleByName(matchRuleName);
        }
    }
}
