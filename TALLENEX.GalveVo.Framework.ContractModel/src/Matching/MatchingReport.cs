/*
 * Wraps matching-report results as DataTables. MatchingReport holds a master and a detail table
 * together, while the master and detail wrappers each hold one table and are returned by their own
 * response types. Detail requests select by entity, bucket and match rule, and master requests
 * select by matching rule, with flags to narrow or expand the output. BreakMatchRequest names a
 * match by id, and its response returns a NewMatchId.
 */
using System.Data;
using System.Runtime.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
    [DataContract]
    public class MatchingReportDetail
    {
        [DataMember]
        public DataTable Detail { get; set; }
    }

    [DataContract]
    public class MatchingReportMaster
    {
        [DataMember]
        public DataTable Master { get; set; }
    }

    [DataContract]
    public class MatchingReport
    {
        [DataMember]
        public DataTable Master { get; set; }

        [DataMember]
        public DataTable Detail { get; set; }
    }

    [DataContract]
    public class BreakMatchRequest : BaseRequest
    {
        [DataMember]
        public int MatchToBreakId { get; set; }
    }

    [DataContract]
    public class BreakMatchResponse : BaseResponse
    {
        /// <summary>
        /// Marked DataMember, so under DataContract serialization this value is
        /// sent to the caller.
        /// </summary>
        [DataMember]
        public int NewMatchId { get; set; }
    }

    [DataContract]
    public class GetMatchingReportDetailResponse
    {
        [DataMember]
        public MatchingReportDetail Report { get; set; }
    }

    [DataContract]
    public class GetMatchingReportMasterResponse
    {
        [DataMember]
        public MatchingReportMaster Report { get; set; }
    }

    [DataContract]
    public class GetMatchingReportDetailRequest : BaseRequest
    {
        [DataMember]
        public int EntityId { get; set; }

        [DataMember]
        public int BucketId { get; set; }

        /// <summary>
        /// Named MatchRuleId here but MatchingRuleId in the master request, so a caller building
        /// both must set differently named properties.
        /// </summary>
        [DataMember]
        public long MatchRuleId { get; set; }
    }

    [DataContract]
    public class GetMatchingReportMasterRequest : BaseRequest
    {
        [DataMember]
        public long MatchingRuleId { get; set; }

        [DataMember]
        public bool OnlyIssues { get; set; }
        
        [DataMember]
        public bool ExpandQualityDetails { get; set; }
    }
}
