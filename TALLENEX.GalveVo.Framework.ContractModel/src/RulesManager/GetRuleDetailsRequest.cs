/*
 * Asks for the details of one rule by its master rule id.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class GetRuleDetailsRequest
	{
		public int MasterRuleId { get; set; }
	}
}
