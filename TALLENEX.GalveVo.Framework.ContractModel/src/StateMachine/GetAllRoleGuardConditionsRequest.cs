namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Get all role guard conditions request.
    /// </summary>
    [DataContract]
    public class GetAllRoleGuardConditionsRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the context id.
        /// </summary>
        /// <value>The context id.</value>
        [DataMember]
        public long ContextId { get; set; }
    }
}
