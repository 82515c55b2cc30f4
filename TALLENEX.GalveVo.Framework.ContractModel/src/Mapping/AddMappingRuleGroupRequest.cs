/*
 * Requests the creation of a mapping rule group with the given name.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class AddMappingRuleGroupRequest
    {
        [DataMember]
        public string GroupName { get; set; }
    }
}
