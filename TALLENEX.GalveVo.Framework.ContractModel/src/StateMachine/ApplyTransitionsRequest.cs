namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Applies the transition request.
    /// </summary>
    [DataContract]
    public class ApplyTransitionsRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        /// <value>The work item id.</value>
        [DataMember]
        public List<long> WorkItemIds { get; set; }

        /// <summary>
        /// Gets or sets the state transition id.
        /// </summary>
        /// <value>The state transition id.</value>
        [DataMember]
        public long? StateTransitionId { get; set; }

        /// <summary>
        /// Gets or sets the context id.
        /// </summary>
        /// <value>The context id.</value>
        [DataMember]
        public long ContextId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the Activity
        /// </summary>
        [DataMember]
        public int ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the object ID.
        /// </summary>
        /// <value>The object ID.</value>
        [DataMember]
        public List<long> ObjectIds { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        [DataMember]
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Perform the work flow related activity (i.e. SaveWorkItem and CreateBulkTask) to be perform 
        /// asynchronously instead of synchronously
        /// This will speed up the performance of the transition service (more scalability) but at the cost of consistency
        /// </summary>
        [DataMember]
        public bool SaveHistoryAsync { get; set; }
    }
}
