/*
 * Asks for the match actions of one bucket under a given matching rule, answered by
 * GetActionsForBucketResponse.
 */
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetActionsForBucketRequest : BaseRequest
    {
        [DataMember()]
        public long MatchingRuleId { get; set; }

        [DataMember()]
        public long BucketId { get; set; }
    }
}
