using System;
using System.Net;
using System.Net.Sockets;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using Xunit;

namespace TALLENEX.GalveVo.Framework.ClientFactory.Tests
{
    // Alone: under Mono, a client of the pooled factory disposed unused (as ClientFactoryTests' are) aborts its channel,
    // and with it the factory's transport under a call in flight.
    [CollectionDefinition("Timed-out call, alone", DisableParallelization = true)]
    public class TimedOutCallAlone
    {
    }

    // App.config's tagger endpoint is 127.0.0.1:8080 with a 5 s send timeout: a listener there that never answers
    // makes each call time out, as a worker's call to a service that gives no answer does.
    [Collection("Timed-out call, alone")]
    public class TimedOutCallTests
    {
        [Fact]
        public void AClientMadeAfterATimedOutCallStillSendsItsCall()
        {
            var silent = new TcpListener(IPAddress.Loopback, 8080);
            silent.Start();
            try
            {
                for (var call = 1; call <= 2; call++)
                {
                    using (var client = new ClientFactory<ITaggerService>().GetClient())
                    {
                        // Mono's WCF gives the call's timeout as a TimeoutException or, on a loaded machine, as its request's WebException.
                        var timedOut = Record.Exception(() => client.ExecuteRulesByRuleType(new ExecuteRulesByRuleTypeRequest { RuleTypeId = 33 }));
                        Assert.True(timedOut is TimeoutException || (timedOut as WebException)?.Status == WebExceptionStatus.Timeout, timedOut?.ToString());
                    }
                }
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
