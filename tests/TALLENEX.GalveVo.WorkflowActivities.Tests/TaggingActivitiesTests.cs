using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Description;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Service.Tagging;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.WorkflowActivities.Tests
{
    /// <summary>
    /// The workers of the tagging programs (032 Acquisition.LDMTagging, 034 Tagging) call the tagger service, hosted here
    /// at App.config's address, which tags the rows its rules pick. The data: an ldm entity of the test's own (its metadata
    /// as the DDL objects store it, its rows in ldm.[name] keyed by ac_id), a tag type, a tag and one active rule.
    /// </summary>
    public class TaggingActivitiesTests : IDisposable
    {
        private readonly string name = "tg" + Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly ServiceHost tagger;

        public TaggingActivitiesTests()
        {
            Execute("DECLARE @entity bigint EXEC mdm.get_next_identifier NULL, @entity OUTPUT "
                    + "INSERT INTO mdm.[_object] (object_id, object_type_id) VALUES (@entity, 2) "
                    + "INSERT INTO mdm.[_entity] (entity_id, entity_name, entity_label, entity_class_id, schema_id, enabled) "
                    + "SELECT @entity, @name, @name, NULL, schema_id, 1 FROM mdm.[_schema] WHERE schema_name = 'ldm'");
            Execute("CREATE TABLE ldm.[" + name + "] (ac_id bigint NOT NULL, country_code nvarchar(2) NOT NULL)");
            Execute("INSERT INTO ldm.[" + name + "] (ac_id, country_code) VALUES (1, 'DE'), (2, 'FR'), (3, 'DE')");
            Execute("INSERT INTO adm.tag_type (tag_type_name, locked) VALUES (@name, 0) "
                    + "INSERT INTO adm.tag (tag_type_id, tag_label, tag_data) SELECT tag_type_id, @name, 'DE' FROM adm.tag_type WHERE tag_type_name = @name");

            tagger = new ServiceHost(typeof(TaggerRulesManager).Assembly.GetType("TALLENEX.GalveVo.Service.Tagging.TaggerService"));
            tagger.AddServiceEndpoint(typeof(ITaggerService), new BasicHttpBinding(), "http://127.0.0.1:8092/TaggerService.svc");
            // As the services site's Web.config: Mono's help page leaves an open transaction on the thread that opens the host.
            tagger.Description.Behaviors.Find<ServiceDebugBehavior>().HttpHelpPageEnabled = false;
            tagger.Open();
        }

        public void Dispose()
        {
            tagger.Close();
            Execute("DELETE FROM adm.tag_data WHERE entity_name = 'ldm.' + @name DELETE FROM adm.tag_rule WHERE entity_name = 'ldm.' + @name "
                    + "DELETE FROM adm.tag WHERE tag_label = @name DELETE FROM adm.tag_type WHERE tag_type_name = @name");
            Execute("DROP TABLE ldm.[" + name + "]");
            Execute("DELETE FROM mdm.[_object] WHERE object_id IN (SELECT entity_id FROM mdm.[_entity] WHERE entity_name = @name) "
                    + "DELETE FROM mdm.[_entity] WHERE entity_name = @name");
        }

        // The rule as the tag rule screens save it (ctlTagPostMapping: rule type 33, ctlTagPostImport: 32).
        private void SaveRule(int ruleType)
        {
            var tagId = Convert.ToInt64(Scalar("SELECT tag_id FROM adm.tag WHERE tag_label = @name"));
            new TaggerRulesManager().SaveRule(new SaveRuleRequest
            {
                Rule = new TagRule { EntityName = "ldm." + name, RuleName = name, RuleTypeId = ruleType, TagId = tagId, WhereClause = " country_code = 'DE'", Active = true }
            });
        }

        private List<long> Tagged()
        {
            var rows = new List<long>();
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand("SELECT ac_id FROM adm.tag_data WHERE entity_name = 'ldm.' + @name ORDER BY ac_id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", name);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(reader.GetInt64(0));
                }
            }
            return rows;
        }

        // LDM tagging runs every rule of type 33, whatever its entity: other tests' rules may fail, so only this entity's rows are checked.
        [Fact]
        public void LdmTaggingWorkerTagsTheRowsPickedByTheRulesAfterMapping()
        {
            SaveRule(33);

            LDMTaggingActivity.Instance.ProcessWorker(new Worker(name + ".feed", "Acquisition.LDMTagging"));

            Assert.Equal(new long[] { 1, 3 }, Tagged());
        }

        [Fact]
        public void TaggingWorkerNamedByAnEntityTagsTheRowsItsRulesPick()
        {
            SaveRule(32);

            Assert.True(TaggingActivity.Instance.ProcessWorker(new Worker("ldm." + name, "Tagging")));

            Assert.Equal(new long[] { 1, 3 }, Tagged());
        }

        private void Execute(string sql)
        {
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql)
        {
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", name);
                return command.ExecuteScalar();
            }
        }
    }
}
