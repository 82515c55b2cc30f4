/*
 * Returns mapping rule groups, each an id and name pair, together with the Succeeded flag
 * inherited from BaseResponse.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using TALLENEX.GalveVo.Framework.ContractModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetMappingRuleGroupsResponse :BaseResponse
    {
        [DataMember]
        public List<MappingRuleGroup> MappingRuleGroups { get; set; }

    }
}
