/*
 * Wraps a LogicRule as a matching rule, keeping the entity name and the names of its match rules
 * as the logic rule's children, entity first. Loading a stored rule reads those children back and
 * fetches each match rule by name through a MatchingRuleHelper. AsLogicRule writes them out again
 * in the same order. Most other properties read and write straight through to the wrapped
 * LogicRule.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Matching
{
    public class MatchingRule
    {
        /// <summary>
        /// Created by Deserialize and used only for the child reads that follow it.
        /// </summary>
        private MatchingRuleDeserializingPackage deserializingPackage;

        public LogicRule BaseRule { get; private set; }

        /// <summary>
        /// Id is the rule's version id, while AlternateId is its rule id; the helper's delete calls
        /// use AlternateId.
        /// </summary>
        public int Id
        {
            get { return BaseRule.RuleVersionId; }
        }

        public int AlternateId
        {
            get { return BaseRule.RuleId; }
        }

        public string Name
        {
            get { return BaseRule.Name; }
        }

        public string Entity { get; set; }
        
        /// <summary>
        /// Stored in the logic rule's InvertResult flag, so setting one changes the other.
        /// </summary>
        public bool CompleteKeySetRequired
        {
            get { return BaseRule.InvertResult; }
            set { BaseRule.InvertResult = value; }
        }
        public List<MatchRule> MatchRules { get; set; }

        public string Note
        {
            get { return BaseRule.Note; }
            set { BaseRule.Note = value; }
        }

        public List<string> Keywords
        {
            get { return BaseRule.Keywords; }
        }

        public int Priority
        {
            get { return BaseRule.Priority; }
            set { BaseRule.Priority = value; }
        }

        /// <summary>
        /// A new rule has no children: Entity stays null and MatchRules empty until the caller sets
        /// them.
        /// </summary>
        public MatchingRule(string ruleName)
        {
            BaseRule = new LogicRule(ruleName, ResultType.True, RuleType.MatchingRule, MatchingRuleHelper.MatchingProcessName);
            MatchRules = new List<MatchRule>();
        }

        public MatchingRule(LogicRule rule)
        {
            BaseRule = rule;
            MatchRules = new List<MatchRule>();
            Deserialize();
        }

        /// <summary>
        /// With createForImport true nothing is read from the rule's children, so Entity is null
        /// and MatchRules empty until the caller fills them.
        /// </summary>
        public MatchingRule(LogicRule rule, bool createForImport)
        {
            BaseRule = rule;
            MatchRules = new List<MatchRule>();
            if (!createForImport)
            {
                Deserialize();
            }
            
        }

        private void Deserialize()
        {
            deserializingPackage = new MatchingRuleDeserializingPackage(BaseRule);
            DeserializeSimpleStuff();
            DeserializeMatchingRules();
        }

        private void DeserializeSimpleStuff()
        {
            Entity = deserializingPackage.GetNextChildString();
        }

        private void DeserializeMatchingRules()
        {
            // Each remaining child is fetched as a stored match rule by its name and tagged with
            // this rule's entity.
            while (deserializingPackage.MoveNextRuleChild())
            {
                MatchRule rule = deserializingPackage.GetCurrentChildMatchRule();
                rule.EntityName = Entity;
                MatchRules.Add(rule);
            }
        }

        /// <summary>
        /// Serializes the object and returns the result as a LogicRule
        /// </summary>
        /// <returns></returns>
        public LogicRule AsLogicRule()
        {
            // The entity must stay the first child, because Deserialize reads it first; for
            // example, entity Customer with match rules A and B gives the children Customer, A, B.
            List<IRuleChild> ruleChildren = new List<IRuleChild> { new RuleChild(Entity) };

            foreach (MatchRule rule in MatchRules)
            {
                ruleChildren.Add(new RuleChild(rule.Name));
            }
            // RulesInSet is replaced on the wrapped instance itself, so the LogicRule returned is
            // BaseRule.
            BaseRule.RulesInSet = ruleChildren;

            return BaseRule;
        }
    }

    internal class MatchingRuleDeserializingPackage : RuleDeserializingPackage
    {
        public MatchingRuleHelper MatchingRuleHelper { get; private set; }

        public MatchingRuleDeserializingPackage(LogicRule rule) : base(rule)
        {
            // The parameterless helper opens its own LogicEngineAdmin on the default connection
            // string.
            MatchingRuleHelper = new MatchingRuleHelper();
        }

        public MatchRule GetCurrentChildMatchRule()
        {
            string childName = GetCurrentRuleChild().Text;
            return MatchingRuleHelper.GetMatchRuleByName(childName);
        }
    }
    
}
