/*
 * Returns a rule version id with the rules that use it, its keywords and its audit history
 * entries.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class GetRuleDetailsResponse
	{
        public int RuleVersionId { get; set; }
		public List<UsedByRuleSummaryInfo> UsedByRules { get; set; }
		public List<RuleKeyword> RuleKeywords { get; set; }
		public List<RuleAuditSummaryInfo> RuleAuditSummaryInfos { get; set; }
	}
}
