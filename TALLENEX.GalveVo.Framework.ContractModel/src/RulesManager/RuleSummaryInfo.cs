/*
 * Summarises one rule by id, name and label, its process and sub-process, and free-text detail.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class RuleSummaryInfo
	{
		public int RuleId { get; set; }
		public string RuleName { get; set; }
		public string RuleLabel { get; set; }
		public string Process { get; set; }
		public string SubProcess { get; set; }
		public string DetailInfo { get; set; }
	}
}
