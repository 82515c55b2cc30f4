/*
 * Pairs a distribution Fid id with its name for listing.
 */
namespace TALLENEX.GalveVo.Framework.ContractModel.Distribution
{
    public class DistributionFidSummary
    {
        public long DistributionFidId { get; set; }

        public string DistributionFidName { get; set; }

    }
}
