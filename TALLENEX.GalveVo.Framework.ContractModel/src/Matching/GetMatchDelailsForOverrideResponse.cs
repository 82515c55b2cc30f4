using System.Data;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Response for data contract which is used to fetch override match details for particular override
    /// </summary>
    [DataContract()]
    public class GetMatchDelailsForOverrideResponse:BaseResponse
    {
        /// <summary>
        /// Rows of match details; FreezedColumnsCount leading columns stay frozen when shown.
        /// </summary>
        [DataMember()]
        public DataTable Data { get; set; }
        /// <summary>
        /// Counts columns from the left of Data, so it must not exceed Data's column count.
        /// </summary>
        [DataMember()]
        public int FreezedColumnsCount { get; set; }
    }
}
