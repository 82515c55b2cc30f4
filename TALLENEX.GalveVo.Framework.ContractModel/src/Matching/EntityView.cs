/*
 * Labels one entity together with its schema, as listed in the SourceEntities of the
 * source-entities-of-interest responses, keeping ids and labels as separate members.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class EntityView
    {
        [DataMember()]
        public Int64 EntityId { get; set; }

        [DataMember()]
        public Int64 SchemaId { get; set; }

        [DataMember()]
        public String SchemaLabel { get; set; }

        [DataMember()]
        public String EntityLabel { get; set; }
    }
}
