/*
 * Forwards matching-report requests and match/bucket lookups to the remote matching service
 * through the BaseClient proxy. Every method builds a default response and opens an
 * OperationContextScope on the proxy's channel, so the call has its own operation context. It then
 * invokes the operation of the same name and passes communication, timeout or other exceptions to
 * the base-class handler for that kind. The methods share only the inherited proxy, and each makes
 * one independent round trip.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientMatchingService : BaseClient<IMatchingService>, IMatchingService
    {
        public GetMatchingReportMasterResponse GetMatchingReportMaster(GetMatchingReportMasterRequest request)
        {
            // This stays the return value when a base handler returns normally, so callers should
            // not treat a non-null response as proof that the call succeeded.
            GetMatchingReportMasterResponse response = new GetMatchingReportMasterResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Whatever the proxy returns, including null, replaces the default response.
                    response = Proxy.GetMatchingReportMaster(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }
            return response;
        }

        public GetMatchingReportDetailResponse GetMatchingReportDetail(GetMatchingReportDetailRequest request)
        {
            GetMatchingReportDetailResponse response = new GetMatchingReportDetailResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Uses the same context and error handling as the master report. The two
                    // reports come from separate calls, and nothing here ties a detail request to
                    // an earlier master response.
                    response = Proxy.GetMatchingReportDetail(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }
            return response;
        }

        public GetMatchIdsForBucketResponse GetMatchIdsForBucket(GetMatchIdsForBucketRequest request)
        {
            GetMatchIdsForBucketResponse response = new GetMatchIdsForBucketResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // The scope is disposed as an exception leaves the using block, before any
                    // catch body runs, so the base handlers see the previous operation context
                    // already restored.
                    response = Proxy.GetMatchIdsForBucket(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }
            return response;
        }

        public GetBucketIdsForMatchResponse GetBucketIdsForMatch(GetBucketIdsForMatchRequest request)
        {
            GetBucketIdsForMatchResponse response = new GetBucketIdsForMatchResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetBucketIdsForMatch(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                // Any failure the two handlers above do not take ends up here, including an
                // invalid cast of the proxy.
                base.OnException(ex);
            }
            return response;
        }
    }
}
