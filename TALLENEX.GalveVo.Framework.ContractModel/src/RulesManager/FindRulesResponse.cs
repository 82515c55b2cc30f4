/*
 * Returns summaries of the rules found, as RuleSummaryInfo items.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class FindRulesResponse
	{
		public List<RuleSummaryInfo> RuleSummaryInfos { get; set; }
	}
}
