/*
 * Result of applying one transition.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ApplyTransitionResponse : BaseResponse
    {
        /// <summary>
        /// Nullable, so a response can carry an object id with no work item id.
        /// </summary>
        [DataMember]
        public long? WorkItemId { get; set; }

        [DataMember]
        public long ObjectId { get; set; }
    }
}
