using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
  /// <summary>
  /// Has no ServiceContract, so these members are not WCF operations.
  /// </summary>
  public interface IRulesManagerService
  {
    #region operations
		ListRuleGroupsResponse ListRuleGroups(ListRuleGroupsRequest request);

		FindRulesResponse FindRules(FindRulesRequest request);

		GetRuleDetailsResponse GetRuleDetails(GetRuleDetailsRequest request);

    #endregion
  }
}
