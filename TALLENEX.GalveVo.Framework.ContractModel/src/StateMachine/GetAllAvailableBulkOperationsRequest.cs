namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Asks which bulk operations apply to the given work items.
    /// </summary>
    [DataContract]
    public class GetAllAvailableBulkOperationsRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the list of work item IDs.
        /// </summary>
        /// <value>The work item IDs.</value>
        [DataMember]
        public List<long> WorkitemIds { get; set; }
    }
}
