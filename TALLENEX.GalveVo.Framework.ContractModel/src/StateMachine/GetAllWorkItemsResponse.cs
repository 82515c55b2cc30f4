namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class GetAllWorkItemsResponse : BaseResponse
    {
        /// <summary>
        /// List of WorkItem records; it stays null when the response leaves it unset.
        /// </summary>
        [DataMember]
        public List<WorkItem> WorkItems { get; set; }
    }
}
