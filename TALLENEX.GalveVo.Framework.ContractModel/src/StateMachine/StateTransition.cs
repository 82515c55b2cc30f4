/*
 * Serializable description of one transition within a context, with optional source and target
 * state ids, a default flag, a command string and an optional bulk operation id.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    [DataContract]
    public class StateTransition
    {
        [DataMember]
        public long StateTransitionId { get; set; }
        
        [DataMember]
        public string TransitionName { get; set; }

        [DataMember]
        public string TransitionLabel { get; set; }

        [DataMember]
        public long ContextId { get; set; }

        /// <summary>
        /// Nullable, so a transition may omit either endpoint state.
        /// </summary>
        [DataMember]
        public int? FromStateId { get; set; }

        [DataMember]
        public int? ToStateId { get; set; }

        [DataMember]
        public bool DefaultTransition { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public int? BulkOperationId { get; set; }
    }
}
