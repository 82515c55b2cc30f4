/*
 * Asks for rule group values, filtered by one Group value.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
	public class ListRuleGroupsRequest
	{
		public Group GroupFilter { get; set; }
	}
}
