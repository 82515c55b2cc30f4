namespace TALLENEX.GalveVo.Framework.ContractModel.StateMachine
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Get all role guard conditions response.
    /// </summary>
    [DataContract]
    public class GetAllRoleGuardConditionsResponse : BaseResponse
    {
        /// <summary>
        /// Gets or sets the guard conditions.
        /// </summary>
        /// <value>The guard conditions.</value>
        [DataMember]
        public List<GuardCondition> GuardConditions { get; set; }    
    }
}
