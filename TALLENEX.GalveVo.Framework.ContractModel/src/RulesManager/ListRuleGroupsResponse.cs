/*
 * Returns the rule group values as RuleGroupValue items, each pairing a Group with a value.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class ListRuleGroupsResponse
	{
		public List<RuleGroupValue> RuleGroupValues { get; set; }
	}
}
