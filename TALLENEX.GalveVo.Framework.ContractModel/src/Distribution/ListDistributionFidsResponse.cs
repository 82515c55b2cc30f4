/*
 * Returns a composition's Fid summaries as a data contract list. The list is null unless the
 * service sets it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Distribution
{
    [DataContract]
    public class ListDistributionFidsResponse
    {
        [DataMember]
        public List<DistributionFidSummary> DistributionFidSummarys { get; set; }

    }
}
