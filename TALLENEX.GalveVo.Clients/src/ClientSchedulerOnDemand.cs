/*
 * Client for on-demand scheduler operations: setting import, distribution and composition workers,
 * checking worker status and advancing the latest data to matching. Each is forwarded to the
 * operation of the same name on BaseClient's proxy. Each method makes one remote call inside an
 * OperationContextScope on the proxy's channel and sends exceptions to the base-class handler that
 * matches their type. The class keeps no state besides the inherited proxy, so it enforces no
 * order between the calls.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler;
using System.ServiceModel;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientSchedulerOnDemand : BaseClient<ISchedulerOnDemand>, ISchedulerOnDemand, IDisposable
    {
        public SetImportTaskWorkerResponse SetImportTaskWorker(SetImportTaskWorkerRequest request)
        {
            // Returned as is when a base handler returns normally, so a caller can receive this
            // default response without any exception being raised.
            SetImportTaskWorkerResponse response = new SetImportTaskWorkerResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // A timeout here does not show whether the service applied the worker setting
                    // before the client stopped waiting.
                    response = Proxy.SetImportTaskWorker(request);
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

        public CheckWorkerStatusResponse CheckWorkerStatus(CheckWorkerStatusRequest request)
        {
            CheckWorkerStatusResponse response = new CheckWorkerStatusResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Each status check is a separate round trip with its own operation context,
                    // and nothing is cached between calls.
                    response = Proxy.CheckWorkerStatus(request);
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

        public AdvanceLatestToMatchingResponse AdvanceLatestToMatching(AdvanceLatestToMatchingRequest request)
        {
            AdvanceLatestToMatchingResponse response = new AdvanceLatestToMatchingResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // The request passes through unchanged, and this client makes no checks on it
                    // before the call.
                    response = Proxy.AdvanceLatestToMatching(request);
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
                // Catches the remaining failures, including an InvalidCastException if Proxy is
                // not an IContextChannel, because the cast happens inside the try.
                base.OnException(ex);
            }

            return response;
        }

        public SetDistributionWorkerResponse SetDistributionWorker(SetDistributionWorkerRequest request)
        {
            SetDistributionWorkerResponse response = new SetDistributionWorkerResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // Follows the same pattern as SetImportTaskWorker; only the remote operation
                    // and the response type differ.
                    response = Proxy.SetDistributionWorker(request);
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

        public SetCompositionWorkerResponse SetCompositionWorker(SetCompositionWorkerRequest request)
        {
            SetCompositionWorkerResponse response = new SetCompositionWorkerResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.SetCompositionWorker(request);
                }
            }
            catch (CommunicationException ex)
            {
                base.OnCommunicationException(ex);
            }
            catch (TimeoutException ex)
            {
                // Kept separate because TimeoutException does not derive from
                // CommunicationException, so the first catch would not take it.
                base.OnTimeoutException(ex);
            }
            catch (Exception ex)
            {
                base.OnException(ex);
            }

            return response;
        }
    }
}
