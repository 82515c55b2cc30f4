namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Get all actionable object ids for a state
    /// </summary>
    [DataContract]
    public class GetAllActionableObjectIdsRequest : BaseRequest
    {
        /// <summary>
        /// A long here, although State.StateId is an int.
        /// </summary>
        [DataMember]
        public long StateId { get; set; }
    }
}
