/*
 * Extends ConditionRuleCondition with parent and rule IDs, an else-default flag, FirstTrueAction
 * and FirstFalseAction actions, and a condition operator.
 */
namespace TALLENEX.GalveVo.UI
{
    using GalveVo.Framework.LogicEngine;

    public class RuleBuilder : ConditionRuleCondition
    {
        public int ParentID { get; set; }
        public int RuleID { get; set; }
        public bool ElseDefault { get; set; }
        public ConditionRuleAction FirstTrueAction { get; set; }
        public ConditionRuleAction FirstFalseAction { get; set; }
        public ConditionOperator Operator { get; set;}

        public RuleBuilder()
        {

        }
    }
}
