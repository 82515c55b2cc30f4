using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Response for data contract used to fetch match ids for a bucket
    /// </summary>
    public class GetMatchIdsForBucketResponse 
    {
        /// <summary>
        /// List of match ids for given bucket
        /// </summary>
        public List<Int64> RowIds { get; set; }
    }

}
