/*
 * Returns the id of the work item created by the task request, next to the BaseResponse members.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Creates task response.
    /// </summary>
    [DataContract]
    public class CreateTaskResponse : BaseResponse
    {
        [DataMember]
        public long WorkItemId { get; set; }
    }
}
