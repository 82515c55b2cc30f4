namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Batch form of the single-object action request, covering every ID in ObjectIds.
    /// </summary>
    [DataContract]
    public class ActionOnTransitionsRequest : BaseRequest
    {
        /// <summary>
        /// Object id used to identify the object uniquely for an action
        /// </summary>
        [DataMember]
        public List<long> ObjectIds { get; set; }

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
