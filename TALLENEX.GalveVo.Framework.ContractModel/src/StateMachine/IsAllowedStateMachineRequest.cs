namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Is allowed state machine request.
    /// </summary>
    [DataContract]
    public class IsAllowedStateMachineRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the process id.
        /// </summary>
        /// <value>The process id.</value>
        [DataMember]
        public int ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the state transition id.
        /// </summary>
        /// <value>The state transition id.</value>
        [DataMember]
        public long StateTransitionId { get; set; }
    }
}
