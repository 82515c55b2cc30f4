namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Applies the transition request.
    /// </summary>
    [ServiceKnownType(typeof(BulkOperationType))]
    [DataContract]
    public class ApplyBulkTransitionRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the work item ids.
        /// </summary>
        /// <value>The work item ids.</value>
        [DataMember]
        public List<long> WorkitemIds { get; set; }

        /// <summary>
        /// Gets or sets the bulk operation type.
        /// </summary>
        /// <value>The bulk operation type.</value>
        [DataMember]
        public BulkOperationType Operation { get; set; }

        /// <summary>
        /// One note shared by every work item in the batch.
        /// </summary>
        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Perform the work flow related activity (i.e. SaveWorkItem and CreateBulkTask) to be perform 
        /// asynchronously instead of synchronously
        /// This will speed up the performance of the transition service (more scalability) but at the cost of consistency
        /// </summary>
        [DataMember]
        public bool SaveHistoryAsync { get; set; }
    }
}
