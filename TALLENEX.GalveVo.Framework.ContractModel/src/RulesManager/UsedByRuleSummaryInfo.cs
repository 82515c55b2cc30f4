/*
 * Extends a rule summary with the Context in which it is used.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class UsedByRuleSummaryInfo : RuleSummaryInfo
	{
        public string Context { get; set; }
	}
}
