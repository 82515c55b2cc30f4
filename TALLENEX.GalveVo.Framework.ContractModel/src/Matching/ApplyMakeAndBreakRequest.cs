/*
 * Carries one make-and-break action on a matched row: the acting user, the matching rule and match
 * rule, the source entity, the source and destination rows and buckets, the source row values, an
 * expiry and a description. ApplyMakeAndBreakResponse carries back an OverrideId.
 */
using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class ApplyMakeAndBreakRequest : BaseRequest
    {
        [DataMember()]
        public MatchActionType Action { get; set; }

        [DataMember()]
        public String UserName { get; set; }

        [DataMember()]
        public long MatchingRuleId { get; set; }

        [DataMember()]
        public long MatchRuleId { get; set; }
        
        [DataMember()]
        public long SourceEntityId { get; set; }

        [DataMember()]
        public long SourceRowId { get; set; }

        [DataMember()]
        public long DestinationRowId { get; set; }

        [DataMember()]
        public string SourceRowValues { get; set; }

        [DataMember()]
        public long SourceBucketId { get; set; }

        [DataMember()]
        public long DestinationBucketId { get; set; }

        /// <summary>
        /// Nullable, so callers may leave the expiry unset.
        /// </summary>
        [DataMember()]
        public DateTime? ExpirationDate { get; set; }

        [DataMember()]
        public string Description { get; set; }
    }
}
