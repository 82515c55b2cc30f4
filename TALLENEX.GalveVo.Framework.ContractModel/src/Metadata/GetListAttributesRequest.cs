/*
 * Asks for the attributes of a single entity, with SearchText as a text field.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetListAttributesRequest : BaseRequest
    {
        [DataMember()]
        public Int64 EntityId { get; set; }

        [DataMember()]
        public String SearchText { get; set; }
    }
}
