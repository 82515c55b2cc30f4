/*
 * Asks for an item's object by an id and an activity id; the ActivityType enum is registered as a
 * known type for the service.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using GalveVo.Framework.ContractModel.Common;

    [DataContract]
    [ServiceKnownType(typeof(ActivityType))]
    public class GetItemObjectIdRequest : ContractModel.BaseRequest
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int ActivityId { get; set; }
    }
}
