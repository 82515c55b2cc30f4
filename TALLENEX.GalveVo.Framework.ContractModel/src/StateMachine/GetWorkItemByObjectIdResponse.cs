/*
 * Plain class carrying a single work item id back to the caller.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    public class GetWorkItemByObjectIdResponse
    {
        public long WorkItemId { get; set; }
    }
}
