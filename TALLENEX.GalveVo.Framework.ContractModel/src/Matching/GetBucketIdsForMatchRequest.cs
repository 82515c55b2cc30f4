using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Request for data contract which is used to fetch buckets for all matches.
    /// </summary>
    public class GetBucketIdsForMatchRequest
    {
        /// <summary>
        /// Not marked as a data contract, so the default serializer rules apply to it.
        /// </summary>
        public Int64 SourceRowId { get; set; }
    }
}
