/*
 * Resolves WCF clients through ClientFactory from the components App.config registers, without
 * ever calling a service.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Clients;
using TALLENEX.GalveVo.Framework.ContractModel.Distribution;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using Xunit;

namespace TALLENEX.GalveVo.Framework.ClientFactory.Tests
{
    // App.config registers the Windsor components and the WCF endpoints (127.0.0.1, never called).
    public class ClientFactoryTests
    {
        [Fact]
        public void GetClientResolvesTheWcfClientConfiguredUnderTheContractName()
        {
            using (var client = new ClientFactory<ITaggerService>().GetClient())
            {
                // The component registered for ITaggerService resolves to a ClientTaggerService.
                Assert.IsType<ClientTaggerService>(client);
            }
        }

        [Fact]
        public void GetClientsSkipsNamesWithoutAComponent()
        {
            // Of the two names asked for, only one has a component. The other is left out instead
            // of throwing, so exactly one ClientDistribution comes back.
            var clients = new ClientFactory<IDistribution>().GetClients<IDistribution>(new List<string> { "Local", "Remote" });

            Assert.IsType<ClientDistribution>(Assert.Single(clients));
        }
    }
}
