using System.ServiceModel;
using System.ServiceModel.Web;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
  [ServiceContract]
  public interface ITaggerRulesManager
  {
    /// <summary>
    /// Only members with OperationContract are exposed; GetAllTagsByEntity and ListNotUsedTags are
    /// not.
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
    GetAllTagsByEntityResponse GetAllTagsByEntity(GetAllTagsByEntityRequest request);
    ListNotUsedTagsResponse ListNotUsedTags(ListNotUsedTagsRequest request);
  }
}
