/*
 * Describes one metadata object, such as an attribute in the list responses. It gives the object's
 * id, its short and full name and label, its parent's id, name and label, and its kind and data
 * type as enum values.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class MetadataObjectView
    {
        [DataMember()]
        public Int64 ObjectId { get; set; }
        
        [DataMember()]
        public String ObjectLabel { get; set; }

        [DataMember()]
        public String ObjectName { get; set; }

        [DataMember()]
        public String ObjectFullName { get; set; }

        [DataMember()]
        public String ObjectFullLabel { get; set; }

        [DataMember()]
        public Int64 ParentId { get; set; }

        [DataMember()]
        public String ParentLabel { get; set; }

        [DataMember()]
        public String ParentName { get; set; }

        [DataMember()]
        public ObjectViewType ObjectType { get; set; }

        [DataMember()]
        public DataTypeEnum ObjectDataType { get; set; }
    }
}
