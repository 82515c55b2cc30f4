/*
 * Service contract with two operations: one returns a list of rules, the other deletes a map.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
  [ServiceContract]
  public interface IMappingService
  {
    #region operations
    [OperationContract]
    GetRulesResponse GetRulesList(GetRulesRequest request);
		
		[OperationContract]
		DeleteMapResponse DeleteMap(DeleteMapRequest request);
		
    #endregion
  }
}
