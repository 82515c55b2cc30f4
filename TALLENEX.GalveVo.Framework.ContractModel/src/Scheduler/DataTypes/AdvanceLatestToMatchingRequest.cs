using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Used to advance the latest to matching columns for a file
    /// </summary>
    [DataContract]
    public class AdvanceLatestToMatchingRequest : SchedulerOnDemandRequestBase
    {
    }
}
