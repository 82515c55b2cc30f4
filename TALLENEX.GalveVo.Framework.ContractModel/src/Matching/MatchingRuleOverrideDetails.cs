/*
 * Pairs the matching rule's id and name with the match rule's id and key. Both ids are int here,
 * while the request types carry them as long.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class MatchingRuleOverrideDetails
    {
        [DataMember()]
        public int MatchingRuleId { get; set; }

        [DataMember()]
        public string MatchingRuleName { get; set; }

        [DataMember()]
        public int MatchRuleId { get; set; }

        [DataMember()]
        public string MatchRuleKey { get; set; }
    }
}
