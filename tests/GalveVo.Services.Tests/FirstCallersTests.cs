using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace GalveVo.Services.Tests
{
    // Two callers that reach the services site together right after serve.sh has started it (two programs given a
    // worker at once) both get their answer. Mono's WCF lost one of them, or nginx answered 502 before the FastCGI
    // server listened, in about half of the starts: the site is started three times.
    public class FirstCallersTests
    {
        private const string Port = "8091";

        [Fact]
        public void TwoFirstCallersOfAJustStartedSiteAreBothAnswered()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "serve.sh")))
            {
                root = Path.GetDirectoryName(root);
            }
            var tagger = new Uri("http://127.0.0.1:" + Port + "/TaggerService.svc");

            for (var start = 1; start <= 3; start++)
            {
                Serve(root, "start services " + Port);
                try
                {
                    var calls = Enumerable.Range(0, 2).Select(caller => new Call(tagger)).ToArray();
                    Array.ForEach(calls, call => call.Thread.Start());
                    Array.ForEach(calls, call => call.Thread.Join());

                    Assert.All(calls, call => Assert.Equal(HttpStatusCode.OK, call.Status));
                }
                finally
                {
                    Serve(root, "stop " + Port);
                }
            }
        }

        private static void Serve(string root, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("bash", "serve.sh " + arguments) { WorkingDirectory = root, UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private class Call
        {
            public Call(Uri uri)
            {
                Thread = new Thread(() =>
                {
                    var request = WebRequest.Create(uri);
                    request.Timeout = 30000;
                    try
                    {
                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            Status = response.StatusCode;
                        }
                    }
                    catch (WebException e)
                    {
                        Status = e.Response == null ? (HttpStatusCode)0 : ((HttpWebResponse)e.Response).StatusCode;
                    }
                });
            }

            public Thread Thread { get; private set; }

            public HttpStatusCode Status { get; private set; }
        }
    }
}
