/*
 * Asks for the full name of an attribute within one entity, identified by EntityId and
 * AttributeName.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Metadata
{
    [DataContract()]
    public class GetFullAttributeNameRequest : BaseRequest
    {

        [DataMember()]
        public Int64 EntityId { get; set; }

        [DataMember()]
        public String AttributeName { get; set; }



    }
}
