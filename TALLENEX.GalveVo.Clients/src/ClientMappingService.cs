/*
 * Implements IMappingService on the client side by forwarding rule-list and map-deletion requests
 * to the remote service through BaseClient's proxy. Both operations follow one shape: a default
 * response, a call inside an OperationContextScope on the proxy's channel, and routing of
 * exceptions to the base class by type.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientMappingService : BaseClient<IMappingService>, IMappingService
    {
        #region Implementation of IMappingService
        public GetRulesResponse GetRulesList(GetRulesRequest request)
        {
            GetRulesResponse response = new GetRulesResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.GetRulesList(request);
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

        public DeleteMapResponse DeleteMap(DeleteMapRequest request)
        {
            DeleteMapResponse response = new DeleteMapResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    // A timeout here does not show whether the service finished the delete. If the
                    // handler does not throw, the method still returns the default response.
                    response = Proxy.DeleteMap(request);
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

        #endregion
    }
}
