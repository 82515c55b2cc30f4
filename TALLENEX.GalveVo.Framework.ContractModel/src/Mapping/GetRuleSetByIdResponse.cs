/*
 * Returns the requested rule set together with the inherited Succeeded flag.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class GetRuleSetByIdResponse : BaseResponse
    {
        [DataMember]
        public MappingRuleSet MappingRuleSet { get; set; }
    }
}
