/*
 * Returns the list of MatchAction entries for the bucket named in GetActionsForBucketRequest.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract()]
    public class GetActionsForBucketResponse
    {
        [DataMember()]
        public List<MatchAction> Actions { get; set; }
    }
}
