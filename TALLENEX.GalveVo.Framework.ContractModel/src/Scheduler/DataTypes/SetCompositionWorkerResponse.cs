using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to execute a composition task on demand
    /// </summary>
    [DataContract()]
    public class SetCompositionWorkerResponse:SchedulerOnDemandResponseBase
    {
    }
}
