namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Gets the actionable object ids response.
    /// </summary>
    [DataContract]
    public class GetAllActionableObjectIdsResponse : BaseResponse
    {
        /// <summary>
        /// Object IDs that can be acted on in the requested state.
        /// </summary>
        [DataMember]
        public List<long> Ids { get; set; }
    }
}
