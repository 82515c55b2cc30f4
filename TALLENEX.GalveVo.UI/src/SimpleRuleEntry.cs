/*
 * Extends RuleEntry with parent and rule IDs, an else-default flag and a nested RuleEntry in
 * ruleEntry.
 */
namespace TALLENEX.GalveVo.UI
{
    using GalveVo.Framework.LogicEngine;

    public class SimpleRuleEntry : RuleEntry
    {
        public int ParentID { get; set; }
        public int RuleID { get; set; }
        public bool ElseDefault { get; set; }
        public RuleEntry ruleEntry { get; set; }

        public SimpleRuleEntry()
        {

        }
    }
}
