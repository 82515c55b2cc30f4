/*
 * Guard that passes only when the acting user differs from the work item's last updater.
 */
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
namespace TALLENEX.GalveVo.Service.StateMachine
{
    public class ForEyesGuardCondition : IGuardCondition
    {
        #region IGuardCondition Implementation
        public bool CheckCondition(long workItemId, string userName)
        {
            WorkItem workItem = WorkItemHelper.GetWorkItem(workItemId);
            // String != compares ordinally, so names that differ only in case count as different
            // users.
            return workItem.LastUpdatedUserName != userName;
        }
        #endregion

    }
}
