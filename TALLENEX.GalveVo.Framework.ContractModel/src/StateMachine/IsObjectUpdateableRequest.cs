namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Asks whether the object linked to a work item can currently be updated.
    /// </summary>
    [DataContract]
    public class IsObjectUpdateableRequest : BaseRequest
    {
        // Work item ID for which we need to determine if its object can be updated
        [DataMember]
        public long WorkItemId { get; set; }
    }
}
