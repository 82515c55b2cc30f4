/*
 * Wraps a LogicRule as an import match rule whose child list holds, in order, the action, the
 * scope and then any number of attributes. The LogicRule constructor splits the children into
 * those fields, and AsLogicRule writes them back in the same order, so reading a rule and writing
 * it back keeps the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Import.LogicRules
{
    public class ImportMatchRule
    {
        public LogicRule BaseRule { get; private set; }
        public int Id { get { return BaseRule.RuleVersionId; } }
        public int AlternateId { get { return BaseRule.RuleId; } }
        public string Name { get { return BaseRule.Name; } }
        public string Action { get; set; }
        public List<string> Attributes { get; set; }
        public string Scope { get; set; }
        public int Priority { get { return BaseRule.Priority; } set { BaseRule.Priority = value; } }
        public string AttributesAsText { get { return string.Join(";", Attributes.ToArray()); } }

        public ImportMatchRule(LogicRule rule)
        {
            // A null rule leaves BaseRule and Attributes unset.
            if (rule == null)
                return;

            BaseRule = rule;

            Attributes = new List<string>();

            if (rule != null)
            {
                // The child list needs at least two entries. For example, children X, Y, a, b give
                // Action X, Scope Y and Attributes a and b, and AttributesAsText then returns
                // "a;b".
                Action = rule.RulesInSet[0].Text;
                Scope = rule.RulesInSet[1].Text;

                for (int i = 2; i < rule.RulesInSet.Count; ++i)
                {
                    Attributes.Add(rule.RulesInSet[i].Text);
                }
            }
        }

        public ImportMatchRule(string name)
        {
            BaseRule = new LogicRule(name, ResultType.Undefined, RuleType.ImportMatchRule, ImportMatchingRuleHelper.MatchingProcessName);
            Attributes = new List<string>();
        }

        public LogicRule AsLogicRule()
        {
            List<IRuleChild> rulesInSet = new List<IRuleChild>();
            rulesInSet.Add(new RuleChild(Action));
            rulesInSet.Add(new RuleChild(Scope));

            foreach (string att in Attributes)
                rulesInSet.Add(new RuleChild(att));

            // Replaces the child list of the held BaseRule itself and returns that same object.
            BaseRule.RulesInSet = rulesInSet;

            return BaseRule;
        }
    }
}
