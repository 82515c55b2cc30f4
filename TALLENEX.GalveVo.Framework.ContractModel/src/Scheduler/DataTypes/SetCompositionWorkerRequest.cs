using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes
{
    /// <summary>
    /// Data contract used to execute a composition task on demand
    /// </summary>
    [DataContract()]
    public class SetCompositionWorkerRequest
    {
        /// <summary>
        /// Id of the compositon to run the composition task for
        /// </summary>
        [DataMember()]
        public long CompositionId { get; set; }

        /// <summary>
        /// Name of the compositon to run the composition task for
        /// </summary>
        [DataMember()]
        public string CompositionName { get; set; }

        /// <summary>
        /// Note entered while running the composition(if any)
        /// </summary>
        [DataMember()]
        public string CompositionNote { get; set; }
    }
}
