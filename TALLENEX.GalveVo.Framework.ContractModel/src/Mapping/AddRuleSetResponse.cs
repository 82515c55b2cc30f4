/*
 * Returns the created rule set. It does not extend BaseResponse, so it carries no Succeeded flag.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class AddRuleSetResponse
    {
        [DataMember]
        public MappingRuleSet MappingRuleSet { get; set; }
    }
}
