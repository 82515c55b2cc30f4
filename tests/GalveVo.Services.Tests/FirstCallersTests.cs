/*
 * Creates a throwaway entity with three rows, a tag type, a tag and an active tag rule in the
 * database. It then starts the services site on its own port four times, fires two simultaneous
 * ExecuteRulesByEntity SOAP calls at the tagger on each start, and stops the site again. Serve
 * runs serve.sh from the first folder above the test output that holds it, and fails the test on a
 * nonzero exit. Execute runs one SQL batch with the entity name bound as @name, and Together sends
 * one SOAP envelope from several threads at once. The rows are removed in a finally block, so they
 * go even when a start or a call fails.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace GalveVo.Services.Tests
{
    /// <summary>
    /// Two programs given a worker at once call TaggerService together right after serve.sh has started the services
    /// site (here on a port of its own). In about half of the starts one of them failed: Mono's WCF lost one of two first
    /// requests to a service (or nginx answered 502 before the FastCGI server listened), or the call ran on a thread where
    /// Mono's help page had left an open transaction and could not open its second connection. So the site is started
    /// four times.
    /// </summary>
    public class FirstCallersTests
    {
        /// <summary>
        /// Differs from the 8093 that ServicesSiteFixture serves on, so this test's starts and
        /// stops leave that site alone.
        /// </summary>
        private const string Port = "8091";

        private static readonly string Tagger = "http://127.0.0.1:" + Port + "/TaggerService.svc";

        [Fact]
        public void TwoFirstCallersOfAJustStartedSiteBothHaveTheEntitysRowsTagged()
        {
            // The name is "fc" plus the first ten hex digits of a fresh GUID, twelve characters in
            // all. It names the entity, the ldm table, the tag type, the tag label and the rule,
            // so each run works on its own rows and the cleanup finds them all by that name.
            var name = "fc" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // get_next_identifier fills @entity, which becomes both the object id and the entity
            // id, and the entity is registered under the ldm schema. The table gets rows 1 and 3
            // with 'DE' and row 2 with 'FR', so the rule's where clause (doubled quotes make it
            // country_code = 'DE') selects rows 1 and 3. The table name is concatenated because an
            // identifier cannot be a parameter; it is built only from the GUID prefix.
            Execute(name, "DECLARE @entity bigint EXEC mdm.get_next_identifier NULL, @entity OUTPUT "
                          + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity, 2) "
                          + "INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled) "
                          + "SELECT @entity, @name, @name, NULL, schema_id, 1 FROM mdm.[_schema] WHERE schema_name = 'ldm' "
                          + "CREATE TABLE ldm.[" + name + "] (ac_id bigint NOT NULL, country_code nvarchar(2) NOT NULL) "
                          + "INSERT INTO ldm.[" + name + "] (ac_id, country_code) VALUES (1, 'DE'), (2, 'FR'), (3, 'DE') "
                          + "INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                          + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name, 'DE' FROM adm.tag_type WHERE tag_type_name = @name "
                          + "INSERT INTO adm.tag_rule (entity_name, where_clause, tag_id, active, rule_type_id, tag_rule_name) "
                          + "SELECT 'ldm.' + @name, 'country_code = ''DE''', tag_id, 1, 32, @name FROM adm.tag WHERE tag_label = @name");
            try
            {
                // If a start fails about half the time, four clean passes happen by chance about
                // once in sixteen runs (0.5 to the fourth). The loop ends at the first pass whose
                // assertion fails.
                for (var start = 1; start <= 4; start++)
                {
                    Serve("start services " + Port);
                    try
                    {
                        // A WebException lands in answers as its message, so the Assert below
                        // fails showing that text rather than a thread throwing.
                        var answers = Together(2, "ExecuteRulesByEntity", "<a:EntityName>ldm." + name + "</a:EntityName>");

                        // The d4p1 prefix is matched literally, so the check depends on the exact
                        // prefix the response serializer gives the Success element.
                        Assert.All(answers, answer => Assert.Contains("<d4p1:Success>true</d4p1:Success>", answer));
                    }
                    finally
                    {
                        // Stopping in finally frees the port even after a failed assertion.
                        Serve("stop " + Port);
                    }
                }
            }
            finally
            {
                // Tag data and rules go first, then the tag, tag type and table. The object row is
                // found through the entity row, so it must be deleted before the entity row it
                // looks up.
                Execute(name, "DELETE FROM adm.tag_data WHERE entity_name = 'ldm.' + @name DELETE FROM adm.tag_rule WHERE entity_name = 'ldm.' + @name "
                              + "DELETE FROM adm.tag WHERE tag_label = @name DELETE FROM adm.tag_type WHERE tag_type_name = @name DROP TABLE ldm.[" + name + "] "
                              + "DELETE FROM mdm.[_object] WHERE object_id IN (SELECT entity_id FROM mdm.[_entity] WHERE entity_name = @name) "
                              + "DELETE FROM mdm.[_entity] WHERE entity_name = @name");
            }
        }

        // The answers of the given number of TaggerService calls sent together, each on its own thread and connection.
        private static string[] Together(int callers, string operation, string request)
        {
            // Raising the per-host limit to the number of callers gives each call its own
            // connection, so none waits for another and all reach the site together.
            ServicePointManager.FindServicePoint(new Uri(Tagger)).ConnectionLimit = callers;
            // The request fragment goes inside a request element that declares the "a" prefix for
            // the tagger data contract namespace, so callers must write their fields with that
            // prefix.
            var envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation + " xmlns=\"http://tempuri.org/\">"
                           + "<request xmlns:a=\"http://schemas.datacontract.org/2004/07/TALLENEX.GalveVo.Framework.ContractModel.Tagger\">" + request
                           + "</request></" + operation + "></s:Body></s:Envelope>";
            var answers = new string[callers];
            // All threads are created before any starts, then started in one pass and joined, so
            // the requests leave as close together as threads allow. Each thread writes only its
            // own slot of answers.
            var threads = Enumerable.Range(0, callers).Select(caller => new Thread(() =>
            {
                var call = WebRequest.Create(Tagger);
                call.Method = "POST";
                // A lost request surfaces as a WebException after 30 seconds instead of blocking
                // the Join forever.
                call.Timeout = 30000;
                call.ContentType = "text/xml; charset=utf-8";
                // The SOAPAction is quoted and names the ITaggerService operation, which is how
                // the service picks the method to dispatch.
                call.Headers.Add("SOAPAction", "\"http://tempuri.org/ITaggerService/" + operation + "\"");
                var body = Encoding.UTF8.GetBytes(envelope);
                try
                {
                    using (var stream = call.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    using (var response = call.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        answers[caller] = reader.ReadToEnd();
                    }
                }
                catch (WebException e)
                {
                    answers[caller] = e.Message;
                }
            })).ToList();
            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());
            return answers;
        }

        private static void Serve(string arguments)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one folder at a time from the test output folder until it reaches the one
            // holding serve.sh.
            while (!File.Exists(Path.Combine(root, "serve.sh")))
            {
                root = Path.GetDirectoryName(root);
            }
            // bash runs directly, without the shell, from the folder found above. Waiting for exit
            // and asserting 0 makes a failed start or stop fail the test.
            using (var process = Process.Start(new ProcessStartInfo("bash", "serve.sh " + arguments) { WorkingDirectory = root, UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static void Execute(string name, string sql)
        {
            // Every batch opens a new connection from DefaultConnectionString. The setup and
            // cleanup batches both bind @name here, so lookups use exactly the value the inserts
            // wrote.
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
        }
    }
}
