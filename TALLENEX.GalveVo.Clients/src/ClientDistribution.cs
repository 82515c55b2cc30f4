/*
 * Wraps the distribution service's one operation, ListDistributionFids. It opens an operation
 * context on the BaseClient proxy, forwards the request, and sends any exception to the base-class
 * handler for its kind. If that handler returns normally, the caller gets the default response
 * built at the start.
 */
using System;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Distribution;
using System.ServiceModel;

namespace TALLENEX.GalveVo.Clients
{
    public class ClientDistribution : BaseClient<IDistribution>, IDistribution, IDisposable
    {
        public ListDistributionFidsResponse ListDistributionFids(ListDistributionFidsRequest request)
        {
            ListDistributionFidsResponse response = new ListDistributionFidsResponse();
            try
            {
                using (OperationContextScope context = new OperationContextScope((IContextChannel)Proxy))
                {
                    response = Proxy.ListDistributionFids(request);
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
