/*
 * Describes a metadata hierarchy as a flat list of Node records, each pointing to its parent
 * through ParentId and tagged with its level through NodeType. GetBranchRequest picks a schema and
 * which levels to include, and GetBranchResponse returns the nodes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract]
    public class Node
    {
        /// <summary>
        /// The values are explicit, so the number for each level stays fixed. Unknown (0) is also
        /// what ContentType holds when a node is built with the parameterless constructor.
        /// </summary>
        public enum NodeType { Unknown = 0, Schema = 1, Entity = 2, AttributeGroup = 3, Attribute = 4 }

        public Node(long id, long? parentId, string text, NodeType contentType, string lookupName)
        {
            this.Id = id;
            this.ParentId = parentId;
            this.Text = text;
            this.ContentType = contentType;
            this.LookupName = lookupName;
        }

        /// <summary>
        /// Shortcut that leaves LookupName null.
        /// </summary>
        public Node(long id, long? parentId, string text, NodeType contentType)
            : this(id, parentId, text, contentType, null)
        {
        }

        public Node()
        {
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long? ParentId { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public NodeType ContentType { get; set; }

        [DataMember]
        public string LookupName { get; set; }
    }

    [DataContract]
    public class GetBranchRequest : BaseRequest
    {
        [DataMember]
        public string SchemaName { get; set; }

        [DataMember]
        public bool IncludeSchemaLevel { get; set; }

        [DataMember]
        public bool IncludeEntityLevel { get; set; }

        [DataMember]
        public bool IncludeAttributeGroupLevel { get; set; }

        [DataMember]
        public bool IncludeAttributeLevel { get; set; }
    }

    [DataContract]
    public class GetBranchResponse : BaseResponse
    {
        [DataMember]
        public List<Node> Nodes { get; set; }
    }
}
