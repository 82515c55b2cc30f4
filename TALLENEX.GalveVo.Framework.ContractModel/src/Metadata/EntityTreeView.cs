/*
 * Defines rows for entity trees: each EntityTreeView row is linked to its parent by ParentID and
 * carries its own child count in NoofChildren. The LDM and source treeview requests add no fields
 * beyond BaseRequest, and their responses return lists of these rows. The validate-label pair
 * sends one label and gets back an IsValid flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract]
    public class EntityTreeView
    {
        [DataMember]
        public long Field { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string FieldLabel { get; set; }
        [DataMember]
        public string FullFieldID { get; set; }
        [DataMember]
        public string FullFieldName { get; set; }
        [DataMember]
        public string FieldType { get; set; }
        /// <summary>
        /// Not nullable, so a row with no parent still carries a number, which is 0 if it is never
        /// set.
        /// </summary>
        [DataMember]
        public long ParentID { get; set; }
        [DataMember]
        public string Schema { get; set; }
        [DataMember]
        public string Source { get; set; }
        [DataMember]
        public string Entity { get; set; }
        [DataMember]
        public string Attribute { get; set; }
        [DataMember]
        public int NoofChildren { get; set; }
    }

    /// <summary>
    /// Has an empty body, so this call is told apart from others by its type alone.
    /// </summary>
    [DataContract]
    public class GetLDMEntityTreeviewRequest : BaseRequest { }

    [DataContract]
    public class GetLDMEntityTreeviewResponse : BaseResponse
    {
        [DataMember]
        public List<EntityTreeView> TreeView { get; set; }
    }

    [DataContract]
    public class GetSourceEntityTreeviewRequest : BaseRequest { }

    [DataContract]
    public class GetSourceEntityTreeviewResponse : BaseResponse
    {
        [DataMember]
        public List<EntityTreeView> TreeView { get; set; }
    }


    [DataContract]
    public class ValidateAttributeLabelRequest : BaseRequest
    {
         [DataMember]
        public string Label { get; set; }
    }

    [DataContract]
    public class ValidateAttributeLabelResponse  : BaseResponse
    {
        [DataMember]
        public bool IsValid { get; set; }
    }

}
