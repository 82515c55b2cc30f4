namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Batch result, keyed by object ID in ascending order through SortedList.
    /// </summary>
    [DataContract]
    public class ActionOnTransitionsResponse : BaseResponse
    {
        // A service attributes based on command values
        [DataMember]
        public SortedList<long, Dictionary<string, object>> ObjectIdAndValues { get; set; }

        // If this service can create a work based on a condition
        [DataMember]
        public bool CanCreateWorkItems { get; set; }
    }
}
