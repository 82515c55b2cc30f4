using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Response for data contract which is used to fetch buckets for all matches.
    /// </summary>
    public class GetBucketIdsForMatchResponse 
    {
        /// <summary>
        /// List of buckets for all matches
        /// </summary>
        public List<Int64> BucketIds { get; set; }
    }
}
