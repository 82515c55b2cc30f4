/*
 * Adds nothing to the base response's ResponseCode and worker ids.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    [DataContract]
    public class AdvanceLatestToMatchingResponse : SchedulerOnDemandResponseBase
    {
    }
}
