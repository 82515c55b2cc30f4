/*
 * Wraps a single MatchingRuleOverrideDetails object for the override named in the request.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetMatchingRuleOverrideDetailsResponse
    {
        [DataMember()]
        public MatchingRuleOverrideDetails MatchingRuleDetails { get; set; }
    }
}
