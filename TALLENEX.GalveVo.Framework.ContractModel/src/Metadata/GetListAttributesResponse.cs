/*
 * Returns the attributes of the requested entity as a list of MetadataObjectView items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetListAttributesResponse : BaseResponse
    {

        [DataMember()]
        public List<MetadataObjectView> Attributes { get;set; }
    }
}
