namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    /// <summary>
    /// Applies the transition request.
    /// </summary>
    public class ApplyTransitionRequest : BaseRequest
    {
        /// <summary>
        /// Sets the default explicitly, so history is saved synchronously unless a caller opts in.
        /// </summary>
        public ApplyTransitionRequest()
        {
            // Synchronous by default, trading speed for consistency.
            this.SaveHistoryAsync = false;
        }

        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        /// <value>The work item id.</value>
        public long? WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the state transition id.
        /// </summary>
        /// <value>The state transition id.</value>
        public long? StateTransitionId { get; set; }

        /// <summary>
        /// Gets or sets the context id.
        /// </summary>
        /// <value>The context id.</value>
        public long ContextId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the Activity
        /// </summary>
        public int ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the object ID.
        /// </summary>
        /// <value>The object ID.</value>
        public long? ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }

        /// <summary>
        /// Copied onto the work item as its identifier, like WorkItem.Identifier.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the ErrorMessage of the item.
        /// </summary>
        /// <value>The ErrorMessage.</value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Perform the work flow related activity (i.e. SaveWorkItem and CreateBulkTask) to be perform 
        /// asynchronously instead of synchronously
        /// This will speed up the performance of the transition service (more scalability) but at the cost of consistency
        /// </summary>
        public bool SaveHistoryAsync { get; set; }
    }
}
