/*
 * Names a matching rule and a bucket, asking for the bucket ids linked to that ambiguity row.
 */
using System;
using System.Runtime.Serialization;


namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetAllBucketIdsForAmbiguityRowRequest : BaseRequest
    {
        [DataMember()]
        public Int64 MatchingRuleId { get; set; }

        [DataMember()]
        public Int64 BucketId { get; set; }
    }
}
