/*
 * Returns an object id and a flag telling whether a work item may be created, next to the
 * BaseResponse members.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ActionOnTransitionResponse : BaseResponse
    {
        [DataMember]
        public long ObjectId { get; set; }

        [DataMember]
        public bool CanCreateWorkItem { get; set; }
    }
}
