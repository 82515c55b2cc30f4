/*
 * Returns a rule set's rules as MappingRuleUI items. It has no Succeeded flag.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetRulesByRuleSetResponse
    {
        [DataMember]
        public List<MappingRuleUI> Rules { get; set; }
    }
}
