/*
 * Asks for attributes across several entity ids and attribute ids, plus free-text SearchText and
 * SearchGroupText fields. The result comes back as MetadataObjectView items in
 * GetListAttributesByIdResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetListAttributesByIdRequest : BaseRequest
    {

        [DataMember()]
        public List<Int64> EntityIds { get; set; }

        [DataMember()]
        public List<Int64> AttributesIds { get; set; }

        [DataMember()]
        public String  SearchText { get; set; }

        [DataMember()]
        public String SearchGroupText { get; set; }
    }
}
