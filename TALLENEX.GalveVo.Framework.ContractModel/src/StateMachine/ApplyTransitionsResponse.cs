/*
 * Response for applying transitions to many items: a list of object ids, with no per-item work
 * item ids.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ApplyTransitionsResponse : BaseResponse
    {
        [DataMember]
        public List<long> ObjectIds { get; set; }
    }
}
