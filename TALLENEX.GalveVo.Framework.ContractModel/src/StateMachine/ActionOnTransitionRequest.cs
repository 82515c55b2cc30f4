namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Asks the service to run the transition and activity selected by Command against one object.
    /// </summary>
    [DataContract]
    public class ActionOnTransitionRequest : BaseRequest
    {
        /// <summary>
        /// Object id used to identify the object uniquely for an action
        /// </summary>
        [DataMember]
        public long? ObjectId { get; set; }

        /// <summary>
        /// xRM command used to identify the transition and the activity
        /// </summary>
        [DataMember]
        public string Command { get; set; }

        /// <summary>
        /// Custom value for the caller's logic
        /// </summary>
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
