namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Bulk operations that are available for the requested work items.
    /// </summary>
    [DataContract]
    public class GetAllAvailableBulkOperationsResponse : BaseResponse
    {
        /// <summary>
        /// Gets or sets the avilable possible Bulk Operations.
        /// </summary>
        /// <value>The operaions.</value>
        [DataMember]
        public Dictionary<BulkOperation, int> Operations { get; set; }
    }
}
