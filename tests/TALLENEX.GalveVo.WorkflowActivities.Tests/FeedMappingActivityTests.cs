using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.Metadata.Manager;
using Xunit;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.WorkflowActivities.Tests
{
    /// <summary>
    /// The Acquisition.Mapping activity over the GalveVo database (stubs/SqlServer/start.sh and database/create.sh must have
    /// run): each test makes a source entity of the source schema fmtest with two rows, an ldm entity and a mapping set of
    /// direct maps from the one to the other, as the acquisition, data model and mapping admin screens and the import make them.
    /// </summary>
    public class FeedMappingActivityTests : IDisposable
    {
        private const string SourceSchema = "fmtest";
        private readonly string name = "fm" + Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly string connectionString = DDLService.GetDefaultConnectionString();
        private Entity feed;
        private Entity security;
        private MappingRuleSet ruleSet;

        public void Dispose()
        {
            Execute(@"delete from adm.workitem where context_id = 4 and object_id in (select exception_entry_id from adm.exception_entry where source_entity_id = @id)
                      delete from adm.exception_entry where source_entity_id = @id
                      delete from adm.child_rules where parent_rule_id in (select r.rule_id from adm.rules r join adm.rule_set_assigment a on a.rule_id = r.master_rule_id where a.ruleset_id = @set)
                      delete from adm.rules where master_rule_id in (select rule_id from adm.rule_set_assigment where ruleset_id = @set)
                      delete from adm.rule_set_assigment where ruleset_id = @set delete from adm.rule_set where ruleset_id = @set
                      delete from adm.tag_data where entity_name = @entity delete from adm.tag_rule where entity_name = @entity
                      delete from adm.workers where worker_name = @entity",
                new SqlParameter("@set", ruleSet == null ? 0 : ruleSet.RuleSetId), new SqlParameter("@entity", SourceSchema + "." + name), new SqlParameter("@id", feed == null ? 0 : feed.ID));
        }

        // A worker queued as a producer queues it, with the staged entity in its "2D table" metadata, is taken by the
        // activity's polling: the entity's rows become rows of the ldm entity and the worker waits in the next activity.
        [Fact]
        public void MappingWorkerMapsTheStagedRowsToTheLdmAndMovesOn()
        {
            long[] rows = CreateModel(-1, "7");
            // Another counter of mdm._identifier (the entities', set well ahead here) is not moved back by the run.
            long entityId = Scalar("declare @id bigint exec mdm.get_next_identifier 'Entity', @id output, 1000000 select @id + 999999");
            Workflow flow = new Workflow(new DBWorkflowQueue(connectionString), ActivityMap.CreateActivityMap(connectionString), null, new WorkerMetadataAdmin(connectionString));
            Worker worker = new Worker(feed.FullName, "Acquisition.Mapping");
            flow.AddNewWorker(worker, new WorkerMetadata("2D table", "", new List<WorkerAttribute> { new WorkerAttribute("entity", feed.ID) }));

            FeedMappingActivity.Instance.Start();
            try
            {
                for (int i = 0; i < 600 && !flow.GetWorkers("Acquisition.LDMTagging", WorkState.Waiting).Any(w => w.Id == worker.Id); i++)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                FeedMappingActivity.Instance.Stop();
            }

            Assert.Contains(flow.GetWorkers("Acquisition.LDMTagging", WorkState.Waiting), w => w.Id == worker.Id);
            Assert.Equal(new[] { "US0378331005|Apple Inc|12", "US5949181045|Microsoft Corp|7" }, LdmRows());
            Assert.Equal(2L, Scalar("select count(*) from adm.mapping_link where source_entity_id = @id and source_row_id in (@row1, @row2) and destination_entity_id = @ldm",
                new SqlParameter("@id", feed.ID), new SqlParameter("@row1", rows[0]), new SqlParameter("@row2", rows[1]), new SqlParameter("@ldm", security.ID)));
            Assert.True(Scalar("declare @id bigint exec mdm.get_next_identifier 'Entity', @id output select @id") > entityId);
        }

        // A mapping set scoped to a tag maps only the rows a tag rule of that tag has tagged (adm.FlattenTagData).
        [Fact]
        public void SetScopedToATagMapsOnlyTheRowsTaggedWithIt()
        {
            long tag = Scalar(@"insert into adm.tag_type (tag_type_name) values (@name) insert into adm.tag (tag_type_id, tag_label, tag_data) values (SCOPE_IDENTITY(), @name, @name)
                                select cast(SCOPE_IDENTITY() as bigint)", new SqlParameter("@name", name));
            long[] rows = CreateModel(tag, "7");
            Execute(@"insert into adm.tag_rule (entity_name, where_clause, tag_id, tag_rule_name) values (@entity, '', @tag, @entity)
                      insert into adm.tag_data (entity_name, ac_id, tag_rule_id, active) values (@entity, @row, SCOPE_IDENTITY(), 1)",
                new SqlParameter("@entity", feed.FullName), new SqlParameter("@tag", tag), new SqlParameter("@row", rows[1]));
            try
            {
                Assert.True(new MappingManager().Process(feed.FullName, "Sys", true));

                Assert.Equal(new[] { "US5949181045|Microsoft Corp|7" }, LdmRows());
            }
            finally
            {
                Execute("delete from adm.tag where tag_id = @tag delete from adm.tag_type where tag_type_name = @name", new SqlParameter("@tag", tag), new SqlParameter("@name", name));
            }
        }

        // Mapped again after an import updated a source row, the rows update the ldm rows they were first mapped to.
        [Fact]
        public void SecondRunUpdatesTheLdmRowsTheFirstMade()
        {
            long[] rows = CreateModel(-1, "7");
            Assert.True(new MappingManager().Process(feed.FullName, "Sys", true));
            DataTable update = feed.ToDataTable();
            update.Rows.Add(rows[0], "R1", "US0378331005", "Apple Incorporated", "13");
            BulkUpdateManager import = new BulkUpdateManager(feed);
            import.QueueTable(update);
            import.Commit();

            Assert.True(new MappingManager().Process(feed.FullName, "Sys", true));

            Assert.Equal(new[] { "US0378331005|Apple Incorporated|13", "US5949181045|Microsoft Corp|7" }, LdmRows());
        }

        // A value that does not fit its ldm attribute's type is left out of the row and raised, by the activities' user,
        // as a mapping exception: an Active work item of context 4.
        [Fact]
        public void ValueThatDoesNotFitItsLdmAttributeIsRaisedAsAMappingException()
        {
            long[] rows = CreateModel(-1, "seven");

            Assert.True(new MappingManager().Process(feed.FullName, "Sys", true));

            Assert.Equal(new[] { "US0378331005|Apple Inc|12", "US5949181045|Microsoft Corp|" }, LdmRows());
            Assert.Equal(1L, Scalar(@"select count(*) from adm.exception_entry e join adm.workitem w on w.object_id = e.exception_entry_id and w.context_id = 4
                                      where e.source_entity_id = @id and e.source_row_id = @row and e.target_attribute_id = @attribute and w.current_state_id = 1",
                new SqlParameter("@id", feed.ID), new SqlParameter("@row", rows[1]), new SqlParameter("@attribute", security.Attributes["quantity"].ID)));
        }

        /// <summary>
        /// The source entity (text fields isin_code, long_name, qty) with two rows (the second's qty given), the ldm entity
        /// <name>_security (isin, security_name, the number quantity) with its history, and a set with the given scope (-1
        /// none) mapping each source field to the ldm field beside it: the rows' ids.
        /// </summary>
        private long[] CreateModel(long scope, string secondQuantity)
        {
            DDLObjectManager ddl = new DDLObjectManager();
            if (!ddl.Schemas.Contains(SourceSchema))
            {
                SourceDataModelManager schemas = new SourceDataModelManager(ddl.Repositories[DDLService.ApplicationRepositoryName()]);
                schemas.CreateSchema(schemas.AddSchema(SourceSchema));
                schemas.Commit();
            }
            SourceDataModelManager source = new SourceDataModelManager(SourceSchema);
            feed = source.AddEntity(name);
            source.AddAttribute(feed, "isin_code", false, false, DataTypeEnum.Text, 20, null, null);
            source.AddAttribute(feed, "long_name", false, false, DataTypeEnum.Text, 100, null, null);
            source.AddAttribute(feed, "qty", false, false, DataTypeEnum.Text, 20, null, null);
            source.CreateEntity(feed);
            source.Commit();

            LogicalDataModelManager ldm = new LogicalDataModelManager("ldm");
            security = ldm.AddEntity(name + "_security");
            ldm.AddAttribute(security, "isin", false, false, DataTypeEnum.Text, 20, null, null);
            ldm.AddAttribute(security, "security_name", false, false, DataTypeEnum.Text, 100, null, null);
            ldm.AddAttribute(security, "quantity", false, false, DataTypeEnum.Number, null, null, null);
            ldm.CreateEntity(security);
            HistoricDataModelManager history = new HistoricDataModelManager(ldm.Schema.HistorySchema);
            history.CreateEntity(history.AddMasterEntity(security));
            history.Commit();
            ldm.Commit();

            // The rows, as the import loads a source entity.
            DataTable table = feed.ToDataTable();
            long id = ddl.GetNextIdentifier(2);
            table.Rows.Add(id, "R1", "US0378331005", "Apple Inc", "12");
            table.Rows.Add(id + 1, "R2", "US5949181045", "Microsoft Corp", secondQuantity);
            BulkInsertManager insert = new BulkInsertManager(feed);
            insert.QueueTable(table);
            insert.Commit();

            // The set and its maps, as the mapping admin saves them (027 MappingHelper.CreateMapDirect, AddRuleToRuleSet).
            ruleSet = new MappingService().AddRuleSet(new AddRuleSetRequest { EntityId = feed.ID, MappingRuleSetName = name, TagId = scope, Enabled = true }).MappingRuleSet;
            MappingRuleManager rules = new MappingRuleManager(new LogicEngineAdmin(connectionString));
            foreach (string[] map in new[] { new[] { "isin_code", "isin" }, new[] { "long_name", "security_name" }, new[] { "qty", "quantity" } })
            {
                RuleEntry entry = new RuleEntry(ParameterType.ReferenceAttribute, string.Format("{0}.source.{1}.{2}", SourceSchema, name, map[0]));
                MappingRule rule = rules.CreateMappingRule(ruleSet, MappingRule.MapDescription.Direct, Light(feed.Attributes[map[0]]), Light(security.Attributes[map[1]]), null, "", "tester", entry);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    MappingRulesSet.AddMappingRuleToSet((int)ruleSet.RuleSetId, rule.Id, connection);
                }
            }
            return new[] { id, id + 1 };
        }

        private static LightAttribute Light(Attribute attribute)
        {
            Entity entity = attribute.AttributeGroup.Entity;
            LightSchema schema = new LightSchema { Id = entity.Schema.ID, Name = entity.Schema.Name, Label = entity.Schema.Name };
            return new LightAttribute { Id = attribute.ID, Name = attribute.Name, Label = attribute.Name, EntityObject = new LightEntity { Id = entity.ID, Name = entity.Name, Label = entity.Name, Schema = schema } };
        }

        private string[] LdmRows()
        {
            List<string> rows = new List<string>();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("select isin, security_name, quantity from " + security.FullyQualifiedDatabaseObjectName + " order by isin", connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(reader.GetString(0) + "|" + reader.GetString(1) + "|" + reader[2]);
                }
            }
            return rows.ToArray();
        }

        private void Execute(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        private long Scalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
