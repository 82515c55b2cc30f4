using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to execute a distribution task on demand
    /// </summary>
    [DataContract()]
    public class SetDistributionWorkerRequest : SchedulerOnDemandRequestBase
    {
        /// <summary>
        /// Id of the composition for which the distribution has to be triggered
        /// </summary>
        [DataMember()]
        public long CompositionViewId { get; set; }

        /// <summary>
        /// Name of the distribution to be excecutes
        /// </summary>
        [DataMember()]
        public string DistributionName { get; set; }
    }
}
