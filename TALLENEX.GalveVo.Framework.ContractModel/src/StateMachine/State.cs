/*
 * Serializable state record: an int id, a name and a PreventObjectUpdate flag.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class State
    {
        /// <summary>
        /// An int, matching the int? FromStateId and ToStateId on StateTransition.
        /// </summary>
        [DataMember]
        public int StateId { get; set; }

        [DataMember]
        public string StateName { get; set; }

        [DataMember]
        public bool PreventObjectUpdate { get; set; }
    }
}
