/*
 * Declares a WCF contract for listing rule groups, finding rules and fetching one rule's details,
 * and each operation has its own request and response type.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.RulesManager
{
  [ServiceContract]
  public interface IRulesManagerService
  {
    #region operations
		[OperationContract]
		ListRuleGroupsResponse ListRuleGroups(ListRuleGroupsRequest request);

		[OperationContract]
		FindRulesResponse FindRules(FindRulesRequest request);

		[OperationContract]
		GetRuleDetailsResponse GetRuleDetails(GetRuleDetailsRequest request);

    #endregion
  }
}
