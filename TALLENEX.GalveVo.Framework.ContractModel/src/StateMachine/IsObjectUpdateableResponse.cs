namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Result of the updateability check.
    /// </summary>
    [DataContract]
    public class IsObjectUpdateableResponse : BaseResponse
    {
        // If this object can be updated
        [DataMember]
        public bool IsUpdateable { get; set; }
    }
}
