using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Request for data contract used to fetch match ids for a bucket
    /// </summary>
    public class GetMatchIdsForBucketRequest 
    {
        /// <summary>
        /// Bucket Id
        /// </summary>
        public Int64 BucketId { get; set; }
    }

}
