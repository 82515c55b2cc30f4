using TALLENEX.GalveVo.Framework.WorkflowEngine;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    /// <summary>
    /// Activity that processes a worker
    /// </summary>
    public interface IActivity
    {
        /// <summary>
        /// Returns true when the worker was processed successfully.
        /// </summary>
        bool ProcessWorker(Worker worker);
    }
}
