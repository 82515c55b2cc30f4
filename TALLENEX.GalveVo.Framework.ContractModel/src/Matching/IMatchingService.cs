/*
 * Declares a WCF contract for master and detail matching reports and for lookups that go both
 * ways: match ids for a bucket, and bucket ids for a match.
 */
using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
	[ServiceContract]
	public interface IMatchingService
	{

		[OperationContract]
		GetMatchingReportMasterResponse GetMatchingReportMaster(GetMatchingReportMasterRequest request);

		[OperationContract]
		GetMatchingReportDetailResponse GetMatchingReportDetail(GetMatchingReportDetailRequest request);

    [OperationContract]
    GetMatchIdsForBucketResponse GetMatchIdsForBucket(GetMatchIdsForBucketRequest request);

    [OperationContract]
    GetBucketIdsForMatchResponse GetBucketIdsForMatch(GetBucketIdsForMatchRequest request);
	}
}
