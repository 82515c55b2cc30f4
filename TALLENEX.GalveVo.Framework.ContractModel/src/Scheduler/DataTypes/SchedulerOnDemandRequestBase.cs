using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Base contact for requests to demand tasks
    /// </summary>
    [DataContract()]
    [KnownType(typeof(SetImportTaskWorkerRequest))]
    public class SchedulerOnDemandRequestBase
    {
        /// <summary>
        /// File definition Id of the import file
        /// </summary>
        [DataMember()]
        public long FileDefinitionId { get; set; }
    }
}
