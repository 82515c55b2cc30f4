namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    public class GetAllWorkItemsRequest : BaseRequest
    {
        /// <summary>
        /// Nullable, so a request may leave the guard condition id unset.
        /// </summary>
        [DataMember]
        public long? GuardConditionId { get; set; }
    }
}
