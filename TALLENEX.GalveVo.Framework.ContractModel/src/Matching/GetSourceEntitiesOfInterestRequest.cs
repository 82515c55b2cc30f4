using System;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Request for data contract used to fetch entites of interest for a given target entity
    /// </summary>
    [DataContract()]
    public class GetSourceEntitiesOfInterestRequest : BaseRequest
    {
        /// <summary>
        /// The matching rule applied to target entity
        /// </summary>
        [DataMember()]
        public long MatchingRuleId { get; set; }

        /// <summary>
        /// The target entity whos source entities are to be fetched
        /// </summary>
        [DataMember()]
        public long EntityId { get; set; }

        /// <summary>
        /// Ignore matching scope of entity
        /// </summary>
        [DataMember()]
        public Boolean IgnoreMatchingScope { get; set; }
    }
}
