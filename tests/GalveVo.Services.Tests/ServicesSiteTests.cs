/*
 * Runs client calls against the live services site. xUnit creates ServicesSiteFixture once for
 * ServicesSiteTests; the fixture starts the site before the first test and stops it after the
 * last. One test gets a tagger client from ClientFactory and previews a where clause. The other
 * opens a security channel from the shared ChannelFactoryPool and asks for the roles of an unknown
 * user.
 */
using System;
using System.Diagnostics;
using System.IO;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.Security;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using Xunit;

namespace GalveVo.Services.Tests
{
    /// <summary>
    /// Serves the services/ site with serve.sh on 127.0.0.1:8093 (the port App.config's endpoints name) for the
    /// tests of this class, and stops it afterwards.
    /// </summary>
    public class ServicesSiteFixture : IDisposable
    {
        private const string Port = "8093";

        /// <summary>
        /// The first folder up from the test output that holds serve.sh; the start and the stop
        /// both run from it.
        /// </summary>
        private readonly string _root;

        public ServicesSiteFixture()
        {
            _root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one folder at a time until serve.sh is found.
            while (!File.Exists(Path.Combine(_root, "serve.sh")))
            {
                _root = Path.GetDirectoryName(_root);
            }

            // serve.sh returns once each service answers.
            Serve("start services " + Port);
        }

        public void Dispose()
        {
            Serve("stop " + Port);
        }

        private void Serve(string arguments)
        {
            // Waits for bash to exit and asserts code 0, so a failed start throws in the
            // constructor and fails every test of the class.
            var start = new ProcessStartInfo("bash", "serve.sh " + arguments) { WorkingDirectory = _root, UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }

    // The SQL Server stand-in on 127.0.0.1:1433 with the GalveVo schema must be running (README, "The database").
    public class ServicesSiteTests : IClassFixture<ServicesSiteFixture>
    {
        [Fact]
        public void TaggerServiceAnswersAWhereClausePreviewThroughTheClientFactory()
        {
            using (var tagger = new ClientFactory<ITaggerService>().GetClient())
            {
                // MaxColumnsReturned = 2 caps the preview, which the assertion below checks as
                // exactly two columns in the first table.
                var response = tagger.ValidateWhereClause(new ValidateWhereClauseRequest
                {
                    EntityName = "adm.ui_role",
                    WhereClause = "roleid > 0",
                    MaxColumnsReturned = 2
                });

                Assert.Equal(2, response.Data.Tables[0].Columns.Count);
            }
        }

        [Fact]
        public void SecurityServiceListsNoRolesForAnUnknownUser()
        {
            var security = ChannelFactoryPool.Instance.GetChannelFactory<ISecurity>().CreateChannel();

            // Assert.Empty needs a collection, so this also checks that Roles comes back empty
            // rather than null for a user with no roles.
            var response = security.GetAllUserRoles(new GetAllUserRolesRequest { UserId = "nobody" });

            Assert.Empty(response.Roles);
        }
    }
}
