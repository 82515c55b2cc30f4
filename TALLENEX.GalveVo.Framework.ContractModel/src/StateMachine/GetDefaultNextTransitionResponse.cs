namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Gets Default Next Transition response
    /// </summary>
    [DataContract]
    public class GetDefaultNextTransitionResponse
    {
        /// <summary>
        /// Gets or sets the Default Next Transition
        /// </summary>
        /// <value>The Default Next Transition.</value>
        [DataMember]
        public StateTransition StateTransition { get; set; }
    }
}
