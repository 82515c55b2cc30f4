using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.Web.Compilation;

namespace GalveVo.Services
{
    /// <summary>
    /// Hosts a service whose contract derives from another interface and carries operation behaviours such as
    /// [WebInvoke] (014 CompositionExtractService: ICompositionExtractService : IDisposable). Reading such a contract
    /// for the service type, Mono's ServiceHost reads it a second time for its base interface and adds each operation's
    /// behaviours again, which their collection refuses (ArgumentException); here the contracts are read as a client
    /// reads them, from the contract type alone.
    /// </summary>
    public class ContractServiceHostFactory : ServiceHostFactory
    {
        // Mono's ServiceHostFactory leaves this unimplemented; the site hands the service type's full name.
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return new ContractServiceHost(BuildManager.GetType(constructorString, true), baseAddresses);
        }

        private class ContractServiceHost : ServiceHost
        {
            private readonly Type _serviceType;

            public ContractServiceHost(Type serviceType, Uri[] baseAddresses)
            {
                _serviceType = serviceType;
                InitializeDescription(serviceType, new UriSchemeKeyedCollection(baseAddresses));
            }

            protected override ServiceDescription CreateDescription(out IDictionary<string, ContractDescription> implementedContracts)
            {
                implementedContracts = _serviceType.GetInterfaces()
                    .Where(contract => contract.IsDefined(typeof(ServiceContractAttribute), false))
                    .Select(contract => ContractDescription.GetContract(contract))
                    .ToDictionary(contract => contract.ConfigurationName);
                return ServiceDescription.GetService(_serviceType);
            }
        }
    }
}
