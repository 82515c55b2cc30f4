/*
 * A guard condition: its id, a string value, a GuardConditionType, and the id of the state
 * transition it belongs to.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [ServiceKnownType(typeof(GuardConditionType))]
    [DataContract]
    public class GuardCondition
    {
        [DataMember]
        public long GuardConditionId { get; set; }

        [DataMember]
        public string Value { get; set; }
        
        [DataMember]
        public GuardConditionType Type { get; set; }

        /// <summary>
        /// Same type as StateTransition.StateTransitionId, so it can be matched against
        /// transitions.
        /// </summary>
        [DataMember]
        public long StateTransitionId { get; set; }
    }
}
