namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Requests how many work items each activity would affect, without applying the operation.
    /// </summary>
    [ServiceKnownType(typeof(BulkOperationType))]
    [DataContract]
    public class ApplyBulkTransitionCountsRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the list of work item I ds.
        /// </summary>
        /// <value>The work item I ds.</value>
        [DataMember]
        public List<long> WorkitemIds { get; set; }

        /// <summary>
        /// The bulk operation whose per-activity counts are wanted.
        /// </summary>
        [DataMember]
        public BulkOperationType Operation { get; set; }
    }
}
