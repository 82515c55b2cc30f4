/*
 * Searches rules by a list of group values, optionally including inactive rules.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class FindRulesRequest
	{
		public List<RuleGroupValue> GroupValues { get; set; }
        public bool IncludeInactive { get; set; }
    }
}
