namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ApplyBulkTransitionCountsResponse : BaseResponse
    {
        /// <summary>
        /// Activity has no Equals or GetHashCode override, so keys match by reference: two Activity
        /// objects with the same ActivityId stay separate entries.
        /// </summary>
        [DataMember]
        public Dictionary<Activity,int> ActivityCounts { get; set; }
    }
}
