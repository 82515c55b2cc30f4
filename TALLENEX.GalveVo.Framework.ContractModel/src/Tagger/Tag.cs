/*
 * Holds the Tag record and the messages that list unused tags, list the tags for an entity, and
 * delete one tag by id. Tag links to its type and its rule through TagTypeId and TagRuleId, with
 * Label and TagData as free strings.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
    public class ListNotUsedTagsResponse
    {
        public System.Collections.Generic.List<Tag> Tags { get; set; }
    }
    
    public class GetAllTagsByEntityRequest 
    { 
        public string EntityName { get; set; } 
    }

    public class GetAllTagsByEntityResponse 
    { 
        public System.Collections.Generic.List<Tag> Tags { get; set; } 
    }
    
    public class Tag
    {
        public string Label { get; set; }
        public string TagData { get; set; }
        public long TagTypeId { get; set; }
        public long TagId { get; set; }
        public long TagRuleId { get; set; }
    }
    
    
    public class DeleteTagRequest { public long TagId { get; set; } }
    public class DeleteTagResponse { public long TagId { get; set; } }
}
