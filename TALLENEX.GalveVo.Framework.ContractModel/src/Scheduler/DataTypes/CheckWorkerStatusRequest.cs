using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to check the status of a worker with given worker id
    /// </summary>
    [DataContract()]
    public class CheckWorkerStatusRequest
    {
        /// <summary>
        /// Id of the worker to check the status of
        /// </summary>
        [DataMember()]
        public int WorkerId { get; set; }
    }
}
