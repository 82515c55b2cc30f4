/*
 * Data contract for one mapping rule set. It holds the set's id, name and label, parent id,
 * sequence, source entity id, scope id and an enabled flag. Each of the eight members is a
 * DataMember.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Mapping
{
    [DataContract]
    public class MappingRuleSet
    {
        [DataMember]
        public long ParentId { get; set; }

        [DataMember]
        public string RuleSetName { get; set; }

        [DataMember]
        public string RuleSetLabel { get; set; }

        [DataMember]
        public long RuleSetId { get; set; }

        /// <summary>
        /// Sequence is an int, while every id here is a long.
        /// </summary>
        [DataMember]
        public int Sequence { get; set; }

        [DataMember]
        public long SourceEntityId { get; set; }

        [DataMember]
        public long ScopeId { get; set; }

        [DataMember]
        public bool Enabled { get; set; }
    }
}
