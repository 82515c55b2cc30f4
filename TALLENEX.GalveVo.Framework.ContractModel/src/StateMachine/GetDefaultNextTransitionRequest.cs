namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Gets the Default Next Transition request.
    /// </summary>
    [DataContract]
    public class GetDefaultNextTransitionRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the context id.
        /// </summary>
        /// <value>The context id.</value>
        [DataMember]
        public long ContextId { get; set; }

        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        /// <value>The work item id.</value>
        [DataMember]
        public long WorkItemId { get; set; }
    }
}
