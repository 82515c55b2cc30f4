/*
 * Sends an attribute name and asks for its full label, returned in GetFullAttributeLabelResponse.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetFullAttributeLabelRequest : BaseRequest
    {
        [DataMember()]
        public String AttributeName { get; set; }
    }
}
