/*
 * Returns the bucket ids for the ambiguity row as Int64 values, with the BaseResponse members.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetAllBucketIdsForAmbiguityRowResponse : BaseResponse
    {
        [DataMember()]
        public List<Int64> BucketIds { get; set; }
    }
}
