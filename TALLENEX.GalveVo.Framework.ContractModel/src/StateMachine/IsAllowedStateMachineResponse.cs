namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Is Allowed state machine response.
    /// </summary>
    [DataContract]
    public class IsAllowedStateMachineResponse : BaseResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IsAllowedStateMachineResponse"/> is allowed.
        /// </summary>
        /// <value><c>true</c> if allowed; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool Allowed { get; set; }
    }
}
