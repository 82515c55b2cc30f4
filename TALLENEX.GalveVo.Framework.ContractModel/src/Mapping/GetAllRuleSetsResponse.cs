/*
 * Returns the mapping rule sets as a list, alongside the Succeeded flag from BaseResponse.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetAllRuleSetsResponse:BaseResponse
    {
        [DataMember]
        public List<MappingRuleSet> MappingRuleSets { get; set; }
    }
}
