/*
 * Wraps a LogicRule and exposes its id, name and version as read-only properties that read through
 * to the wrapped rule on each access.
 */
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Service.Override.LogicRules
{
    public class OverrideRule
    {
        public int AlternateId
        {
            get { return BaseRule.RuleId; }
        }

        public int MasterRuleId
        {
            get { return BaseRule.RuleId; }
        }

        public string RuleName
        {
            get { return BaseRule.Name; }
        }

        public int RuleVersionId
        {
            get { return BaseRule.RuleVersionId; }
        }

        /// <summary>
        /// The private setter means only this class's constructors can assign the wrapped rule.
        /// </summary>
        public LogicRule BaseRule { get; private set; }

        public OverrideRule(LogicRule logicRule)
        {
            BaseRule = logicRule;
        }

        public OverrideRule(string name) 
        {
        }
    }
}
