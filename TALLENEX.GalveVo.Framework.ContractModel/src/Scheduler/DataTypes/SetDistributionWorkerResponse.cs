using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to execute a distribution task on demand
    /// </summary>
    [DataContract()]
    public class SetDistributionWorkerResponse : SchedulerOnDemandResponseBase
    {
    }
}
