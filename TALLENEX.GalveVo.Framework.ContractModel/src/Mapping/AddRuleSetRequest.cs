/*
 * Requests a new mapping rule set by name, entity id, tag id and enabled flag, along with the user
 * and exclude fields from BaseRequest.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class AddRuleSetRequest: BaseRequest
    {
        [DataMember]
        public string MappingRuleSetName { get; set; }

        [DataMember]
        public long EntityId { get; set; }

        [DataMember]
        public long TagId { get; set; }

        [DataMember]
        public bool Enabled { get; set; }
    }
}
