/*
 * Plain message types, without DataContract attributes, for reading all tags, the tags of one tag
 * type, or a single tag by its id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Tagger
{
    public class GetAllTagsResponse
    {
        public List<Tag> Tags { get; set; }
    }

    public class GetAllTagsByTagTypeIdResponse
    {
        public List<Tag> Tags { get; set; }
    }

    public class GetTagByIdRequest
    {
        public long TagId { get; set; }
    }

    public class GetTagByTagTypeIdRequest
    {
        public long TagTypeId { get; set; }
    }

    public class GetTagByIdResponse
    {
        public Tag Tag { get; set; }
    }
}
