namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
  public interface IStateMachine
  {
    IsObjectUpdateableResponse IsObjectUpdateable(IsObjectUpdateableRequest request);

    ApplyTransitionResponse ApplyTransition(ApplyTransitionRequest request);

    /// <summary>
    /// Plural form applies several transitions in one call, as does ActionOnTransitions.
    /// </summary>
    ApplyTransitionsResponse ApplyTransitions(ApplyTransitionsRequest request);

    GetAllRoleGuardConditionsResponse GetAllRoleGuardConditions(GetAllRoleGuardConditionsRequest request);

    GetAllWorkItemsResponse GetAllWorkItems(GetAllWorkItemsRequest request);

    GetAllNextTransitionsResponse GetAllNextTransitions(GetAllNextTransitionsRequest request);

    IsAllowedStateMachineResponse IsAllowed(IsAllowedStateMachineRequest request);

    GetWorkItemByObjectIdResponse GetWorkItemByObjectId(GetWorkItemByObjectIdRequest request);

    GetStatesForContextsResponse GetStatesForContexts(GetStatesForContextsRequest request);
  }
}
