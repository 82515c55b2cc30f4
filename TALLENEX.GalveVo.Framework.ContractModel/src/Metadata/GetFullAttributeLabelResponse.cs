/*
 * Returns the full label for the attribute name given in the request.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetFullAttributeLabelResponse
    {
        [DataMember()]
        public String AttributeLabel { get; set; }
    }
}
