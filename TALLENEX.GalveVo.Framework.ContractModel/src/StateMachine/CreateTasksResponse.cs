namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Creates tasks response.
    /// </summary>
    [DataContract]
    public class CreateTasksResponse : BaseResponse
    {
        
    }
}
