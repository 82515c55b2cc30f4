/*
 * Data contract for a mapping rule group: a numeric id and its name.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class MappingRuleGroup
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }
            
    }

    
}
