/*
 * Asks for one mapping rule set by its RuleSetId.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetRuleSetByIdRequest: BaseRequest
    {
        [DataMember]
        public long RuleSetId { get; set; }
    }
}
