using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
namespace TALLENEX.GalveVo.Service.StateMachine.GuardConditions
{
    public class DismissOnlyGuardCondition : IGuardCondition
    {
        #region IGuardCondition Implementation
        /// <summary>
        /// Allows the transition only for non-critical exceptions; a missing work item is refused.
        /// </summary>
        public bool CheckCondition(long workItemId, string userName)
        {
            WorkItem workItem = WorkItemHelper.GetWorkItem(workItemId);
            if (workItem == null)
            {
                return false;
            }

            ExceptionSeverity severity = (ExceptionSeverity)workItem.ExceptionSeverityId;
            // None on the work item means no severity was stored there, so the exception entry
            // keyed by ObjectId is checked instead.
            if (severity == ExceptionSeverity.None)
            {
                severity = StateMachine.ExceptionHelper.GetExceptionSeverity(workItem.ObjectId);
            }

            // Critical and Error block dismissal; every other severity, including a None that
            // stays unresolved, passes.
            if (severity == ExceptionSeverity.Critical || severity == ExceptionSeverity.Error)
            {
                return false;
            }

            return true;
        }
        #endregion

    }
}
