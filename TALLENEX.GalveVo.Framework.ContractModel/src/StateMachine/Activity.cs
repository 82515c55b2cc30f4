/*
 * Serializable pair of a numeric activity id and its name, used as a dictionary key elsewhere in
 * these contracts.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Activity
    {
        [DataMember]
        public int ActivityId { get; set; }

        [DataMember]
        public string ActivityName { get; set; }
    }
}
