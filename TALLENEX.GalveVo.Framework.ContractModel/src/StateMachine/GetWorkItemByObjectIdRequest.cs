/*
 * Looks up a work item from an object id within one ContextType.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    public class GetWorkItemByObjectIdRequest
    {
        public long Objectid { get; set; }
        public ContextType Context { get; set; }
    }
}
