/*
 * Request and response for looking up destination attribute labels: the request carries a search
 * string, a list of strings and a primary-key flag, and the response returns label strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract]
    public class GetDestinationAttributeListRequest : BaseRequest
    {
        [DataMember]
        public string SearchString { get; set; }

        [DataMember]
        public bool IncludePrimaryKeys { get; set; }
        
        [DataMember]
        public List<string> List { get; set; }
    }

    [DataContract]
    public class GetDestinationAttributeListResponse : BaseResponse
    {
        [DataMember] 
        public List<string> AttributeLabelList { get; set; }
    }
}
