/*
 * Declares a WCF contract for managing tagger rules: listing them all, by rule type or by entity
 * name, fetching, saving and deleting one, and listing the tags of an entity and the tags not in
 * use.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
  [ServiceContract]
  public interface ITaggerRulesManager
  {
    /// <summary>
    /// This operation takes no request, so clients cannot narrow or page the full list of rules.
    /// </summary>
    [OperationContract]
    GetAllRulesResponse GetAllRules();

    [OperationContract]
    GetRulesByRuleTypeResponse GetRulesByRuleType(GetRulesByRuleTypeRequest request);

    [OperationContract]
    SaveRuleResponse SaveRule(SaveRuleRequest request);

    [OperationContract]
    GetRuleByIdResponse GetRuleById(GetRuleByIdRequest request);

    [OperationContract]
    DeleteRuleResponse DeleteRule(DeleteRuleRequest request);

    [OperationContract]
    GetRulesByEntityNameResponse GetRulesByEntityName(GetRulesByEntityNameRequest request);

    [OperationContract]
    GetAllTagsByEntityResponse GetAllTagsByEntity(GetAllTagsByEntityRequest request);

    [OperationContract]
    ListNotUsedTagsResponse ListNotUsedTags(ListNotUsedTagsRequest request);
  }
}
