namespace TALLENEX.GalveVo.Service.StateMachine
{
    /// <summary>
    /// Links a state machine workitem to a bulk operation
    /// </summary>
    public class WorkitemBulkOpeationLink
    {
        /// <summary>
        /// State machine workitem identifier.
        /// objects which can be managed by state machine should have workitem identifier
        /// </summary>
        public long WorkitemId { get; set;}

        /// <summary>
        /// Reference to bulk operation
        /// </summary>
        public int BulkOperationType {get; set;}

        /// <summary>
        /// Identifies the target activity
        /// </summary>
        public int ActivityId { get; set; }
        
        /// <summary>
        /// Identifies current context like normalization and validation
        /// </summary>
        public long ContextId { get;set;}

    }
}
