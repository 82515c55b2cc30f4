/*
 * Returns FullAttributeName. The type derives from BaseRequest, so it also carries those members.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetFullAttributeNameResponse : BaseRequest
    {

        [DataMember()]
        public String FullAttributeName { get; set; }
    }
}
