using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Request for data contract used to fetch all match details.
    /// </summary>
    [DataContract()]
    public class GetMatchDelailsRequest : BaseRequest
    {
        /// <summary>
        /// Entity id of target entity
        /// </summary>
        [DataMember()]
        public Int64 EntityId { get; set; }

        /// <summary>
        /// Bucket id of matching row if any
        /// </summary>
        [DataMember()]
        public Int64 BucketId { get; set; }

        /// <summary>
        /// Matching rule id applied to given target entity
        /// </summary>
        [DataMember()]
        public Int64 MatchingRuleId { get; set; }

        /// <summary>
        /// Match id of target row
        /// </summary>
        [DataMember()]
        public Int64 MatchId { get; set; }

        /// <summary>
        /// Id of source entity
        /// </summary>
        [DataMember()]
        public Int64 SourceEntityId { get; set; }
    }
}
