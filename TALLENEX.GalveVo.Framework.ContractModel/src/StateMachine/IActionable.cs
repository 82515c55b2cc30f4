/*
 * Acts on state machine items: one transition, several transitions in one call, or fetching an
 * item's object.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
	public interface IActionable
	{
		ActionOnTransitionResponse ActionOnTransition(ActionOnTransitionRequest request);

    ActionOnTransitionsResponse ActionOnTransitions(ActionOnTransitionsRequest request);

    GetItemObjectIdResponse GetItemObject(GetItemObjectIdRequest request);
	}
}
