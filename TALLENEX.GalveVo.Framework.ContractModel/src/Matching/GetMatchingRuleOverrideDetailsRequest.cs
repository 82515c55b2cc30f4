/*
 * Identifies one override by OverrideId so its matching rule details can be looked up.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetMatchingRuleOverrideDetailsRequest: BaseRequest
    {
        [DataMember()]
        public Int64 OverrideId { get; set; }
    }
}
