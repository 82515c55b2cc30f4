/*
 * Returns the attributes found as MetadataObjectView items, alongside the BaseResponse members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetListAttributesByIdResponse : BaseResponse
    {

        [DataMember()]
        public List<MetadataObjectView> Attributes { get; set; }
    }
}
