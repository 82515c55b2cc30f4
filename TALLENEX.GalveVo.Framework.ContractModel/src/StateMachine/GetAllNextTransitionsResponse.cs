namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Get all next transitions response.
    /// </summary>
    [DataContract]
    public class GetAllNextTransitionsResponse : BaseResponse
    {
        /// <summary>
        /// Gets or sets the state transitions.
        /// </summary>
        /// <value>The state transitions.</value>
        [DataMember]
        public List<StateTransition> StateTransitions { get; set; }
    }
}
