namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Get all next transitions request.
    /// </summary>
    [DataContract]
    public class GetAllNextTransitionsRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        /// <value>The work item id.</value>
        [DataMember]
        public long WorkItemId { get; set; }

        /// <summary>
        /// Gets/Sets a flag indicating if the workItem's StateTransition.BulkOperationId should not be null
        /// </summary>
        [DataMember]
        public bool BulkOperationNotNull { get; set; }

        /// <summary>
        /// Gets/Sets the BulkOperation type
        /// Note: This will be ignored if BulkOperationNotNull is true
        /// </summary>
        [DataMember]
        public BulkOperationType? OperationType { get; set; }
    }
}
