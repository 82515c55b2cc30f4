namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Updates workitem task response.
    /// </summary>
    [DataContract]
    public class UpdateTaskResponse : BaseResponse
    {
        
    }
}
