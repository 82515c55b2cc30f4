/*
 * Asks for the entity names tied to one tag rule type; unlike most requests in this model, it does
 * not derive from BaseRequest.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract]
    public class GetEntitiesByTagRuleTypeRequest
    {
        [DataMember]
        public long TagRuleTypeId { get; set; }
    }

    [DataContract]
    public class GetEntitiesByTagRuleTypeResponse
    {
        [DataMember]
        public List<string> EntityNames { get; set; }
    }

}
