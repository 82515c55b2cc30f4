/*
 * Declares a WCF contract for state-machine work items: checking whether an object may be updated
 * or an action allowed, applying one or several transitions, and listing guard conditions, work
 * items, next transitions and states for contexts.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
  [ServiceContract]
  public interface IStateMachine
  {
    [OperationContract]
    IsObjectUpdateableResponse IsObjectUpdateable(IsObjectUpdateableRequest request);

    [OperationContract]
    ApplyTransitionResponse ApplyTransition(ApplyTransitionRequest request);

    /// <summary>
    /// Plural form applies several transitions in one call, as does ActionOnTransitions.
    /// </summary>
    [OperationContract]
    ApplyTransitionsResponse ApplyTransitions(ApplyTransitionsRequest request);

    [OperationContract]
    GetAllRoleGuardConditionsResponse GetAllRoleGuardConditions(GetAllRoleGuardConditionsRequest request);

    [OperationContract]
    GetAllWorkItemsResponse GetAllWorkItems(GetAllWorkItemsRequest request);

    [OperationContract]
    GetAllNextTransitionsResponse GetAllNextTransitions(GetAllNextTransitionsRequest request);

    /// <summary>
    /// WCF only requires operation names to be unique within a contract, so this IsAllowed can
    /// share its name with ISecurity.IsAllowed. Its StateMachine-suffixed request and response
    /// types keep it apart from the Security-suffixed types of that operation.
    /// </summary>
    [OperationContract]
    IsAllowedStateMachineResponse IsAllowed(IsAllowedStateMachineRequest request);

    [OperationContract]
    GetWorkItemByObjectIdResponse GetWorkItemByObjectId(GetWorkItemByObjectIdRequest request);

    [OperationContract]
    GetStatesForContextsResponse GetStatesForContexts(GetStatesForContextsRequest request);
  }
}
