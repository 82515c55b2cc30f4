using System.Data;
using System.Runtime.Serialization;
using System;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    /// <summary>
    /// Response for data contract used to fetch all match details.
    /// </summary>
    [DataContract()]
    public class GetMatchDelailsResponse : BaseResponse
    {
        /// <summary>
        /// DataTable containing all match details.
        /// </summary>
        [DataMember()]
        public DataTable Data { get; set; }

        //SourceRowValues
        [DataMember()]
        public String SourceRowValues { get; set; }

        /// <summary>
        /// Number of columns in data table which are fixed
        /// </summary>
        [DataMember()]
        public Int32 FreezedColumnsCount { get; set; }
    }
}
