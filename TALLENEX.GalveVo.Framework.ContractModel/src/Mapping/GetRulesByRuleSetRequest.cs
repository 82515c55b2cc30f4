using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetRulesByRuleSetRequest : BaseRequest
    {
        /// <summary>
        /// The id of the rule set whose rules  we want to retrieve
        /// </summary>
        [DataMember]
        public long RuleSetId { get; set; }
    }
}
