using System.ServiceModel;

namespace TALLENEX.GalveVo.Framework.ContractModel.Matching
{
	[ServiceContract]
	public interface IMatchingService
	{

		/// <summary>
		/// Only the first two members carry OperationContract. GetMatchIdsForBucket and
		/// GetBucketIdsForMatch are not exposed through WCF.
		/// </summary>
		[OperationContract]
		GetMatchingReportMasterResponse GetMatchingReportMaster(GetMatchingReportMasterRequest request);

		[OperationContract]
		GetMatchingReportDetailResponse GetMatchingReportDetail(GetMatchingReportDetailRequest request);
    GetMatchIdsForBucketResponse GetMatchIdsForBucket(GetMatchIdsForBucketRequest request);
    GetBucketIdsForMatchResponse GetBucketIdsForMatch(GetBucketIdsForMatchRequest request);
	}
}
