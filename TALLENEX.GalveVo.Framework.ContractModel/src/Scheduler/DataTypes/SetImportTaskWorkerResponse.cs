using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to execute a import task on demand
    /// </summary>
    [DataContract()]
    public class SetImportTaskWorkerResponse : SchedulerOnDemandResponseBase
    {
    }
}
