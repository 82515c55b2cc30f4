/*
 * Source-side counterpart of the destination attribute list contracts, with a search string and a
 * list but no IncludePrimaryKeys flag; the response returns label strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract]
    public class GetSourceAttributeListRequest : BaseRequest
    {
        [DataMember]
        public string SearchString { get; set; }

        [DataMember]
        public List<string> List { get; set; }
    }

    [DataContract]
    public class GetSourceAttributeListResponse : BaseResponse
    {
        [DataMember]
        public List<string> AttributeLabelList { get; set; }
    }
}
