/*
 * Forwards composition-extract requests to the remote service through the proxy that BaseClient
 * holds. GetData, FindData and GetAttributes all follow one pattern. Each builds a default
 * response, makes the remote call inside an OperationContextScope on the proxy's channel, and
 * hands any failure to the base-class handler for its exception type.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract;
using System.ServiceModel;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientCompositionExtractService : BaseClient<ICompositionExtractService>, ICompositionExtractService, IDisposable
    {
        public GetDataResponse GetData(GetDataRequest request)
        {
            // Built first so that, when a base handler returns instead of throwing, the caller
            // gets this object rather than null. A null returned by the proxy itself still
            // replaces it.
            GetDataResponse response = new GetDataResponse();
            try
            {
                // The scope makes a new operation context current for this channel only while the
                // call runs, and disposing it restores the previous one. The cast is inside the
                // try, so a proxy that is not an IContextChannel ends up in the general handler.
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetData(request);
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

        public FindDataResponse FindData(FindDataRequest request)
        {
            FindDataResponse response = new FindDataResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.FindData(request);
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

        public GetAttributesResponse GetAttributes(GetAttributesRequest request)
        {
            GetAttributesResponse response = new GetAttributesResponse();

            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetAttributes(request);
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
    }
}
