/*
 * Integration tests that call client classes against a running services site and database. The
 * first saves a composition rule and writes an entity and an active view for it with SQL. It then
 * asks the client for the attributes and checks the returned columns. A finally block removes
 * every row it wrote before deleting the composition. The second asks for a rule's matching
 * summary and checks a column of its table.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Clients;
using TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using Xunit;

namespace GalveVo.Services.Tests
{
    /// <summary>Its classes run after the others of this project, not beside them: each serves the site on the same port.</summary>
    [CollectionDefinition("Services site after the others", DisableParallelization = true)]
    public class ServicesSiteAfterTheOthers
    {
    }

    // The SQL Server stand-in on 127.0.0.1:1433 with the GalveVo schema must be running (README, "The database").
    /// <summary>The 001 clients (TALLENEX.GalveVo.Clients) calling their services on the services site.</summary>
    [Collection("Services site after the others")]
    public class ClientsTests : IClassFixture<ServicesSiteFixture>
    {
        /// <summary>
        /// A composition with a run (its active view, the view's column Price of the attribute price): the 001 client asks
        /// the services site for the columns of the composition's latest view.
        /// </summary>
        [Fact]
        public void GetAttributesThroughTheClientListsTheColumnsOfTheLatestView()
        {
            // An 8-hex-digit random suffix makes the composition and entity name unique per run,
            // so rows left by an earlier failed run do not collide.
            var name = "extract" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var rule = new CompositionRule(name) { Focus = 1, Store = "vendorA" };
            rule.DataSources.Add("vendorA");
            // The single column Price maps to attribute price with a static value; the view
            // description inserted below repeats these names and the order 1.
            rule.Columns.Add(new CompositionRuleColumn { Name = "Price", CompositionAttributeName = "price", AttributeLabel = "price", ColumnOrder = 1, ColumnRuleEntry = new RuleEntry(ParameterType.Static, "12.5") });
            var manager = new CompositionRuleManager();
            // The returned id is bound as @composition in both the setup and the cleanup SQL.
            var compositionId = manager.SaveComposition(rule, "servicestest", true);
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString))
            {
                // All setup runs as one batch on this open connection, so #attributes exists while
                // mdm.add_physical_entity runs. The identifier from mdm.get_next_identifier serves
                // as both the view id and the description id.
                connection.Open();
                // The composition's entity of cdm as rows only, and the run's view.
                Execute(connection, "CREATE TABLE #attributes (n int NOT NULL, attribute_name nvarchar(256) NOT NULL, data_type_id bigint NOT NULL, mandatory bit NOT NULL) "
                    + "INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (0, N'source_row_id', 2, 1) "
                    + "INSERT INTO #attributes (n, attribute_name, data_type_id, mandatory) VALUES (1, N'price', 1, 0) "
                    + "EXEC mdm.add_physical_entity N'cdm', @name, N'composition_view_id' "
                    + "DROP TABLE #attributes "
                    + "DECLARE @id bigint EXEC mdm.get_next_identifier NULL, @id OUTPUT "
                    + "INSERT INTO adm.composition_view (composition_view_id, composition_id, create_date, active, note, composition_version_id) VALUES (@id, @composition, getdate(), 1, 'run', @version) "
                    + "INSERT INTO adm.composition_view_description (composition_view_description_id, composition_view_id, column_name, composition_attribute_name, column_order) VALUES (@id, @id, 'Price', 'price', 1)",
                    "@name", name, "@composition", compositionId, "@version", rule.RuleVersionId);
                // The try starts only after setup, so the cleanup runs whether the client call or
                // an assertion fails.
                try
                {
                    using (var client = new ClientCompositionExtractService())
                    {
                        var response = client.GetAttributes(new GetAttributesRequest { CompositionName = name });

                        Assert.Equal("OK", response.Status);
                        // The order is fixed: first composition_view_id, the key name passed to
                        // add_physical_entity. Then source_row_id, the row with n 0. Last comes
                        // the view's column Price.
                        Assert.Equal(new[] { "composition_view_id", "source_row_id", "Price" }, response.Data.Columns.Select(c => c.Name));
                        // Index 2 is Price, whose meta attribute name must be the composition
                        // attribute name written in the view description.
                        Assert.Equal("price", response.Data.Columns[2].MetaAttributeName);
                    }
                }
                finally
                {
                    // Rows are deleted children before parents. Description rows go before views,
                    // then object properties and objects of the entity, its groups and attributes,
                    // then attributes, groups and the entity. @entity is found by schema cdm and
                    // the test's name; if nothing matches it stays NULL and the entity deletes
                    // remove nothing.
                    Execute(connection, "DELETE FROM adm.composition_view_description WHERE composition_view_id IN (SELECT composition_view_id FROM adm.composition_view WHERE composition_id = @composition) "
                        + "DELETE FROM adm.composition_view WHERE composition_id = @composition "
                        + "DECLARE @entity bigint SELECT @entity = e.entity_id FROM mdm.[_entity] e INNER JOIN mdm.[_schema] s ON s.schema_id = e.schema_id WHERE s.schema_name = 'cdm' AND e.entity_name = @name "
                        + "DELETE FROM mdm.[_object_property] WHERE object_id IN (SELECT a.attribute_id FROM mdm.[_attribute] a INNER JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @entity) "
                        + "OR object_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                        + "DELETE FROM mdm.[_object] WHERE object_id = @entity "
                        + "OR object_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                        + "OR object_id IN (SELECT a.attribute_id FROM mdm.[_attribute] a INNER JOIN mdm.[_attribute_group] g ON g.attribute_group_id = a.attribute_group_id WHERE g.entity_id = @entity) "
                        + "DELETE FROM mdm.[_attribute] WHERE attribute_group_id IN (SELECT attribute_group_id FROM mdm.[_attribute_group] WHERE entity_id = @entity) "
                        + "DELETE FROM mdm.[_attribute_group] WHERE entity_id = @entity "
                        + "DELETE FROM mdm.[_entity] WHERE entity_id = @entity",
                        "@composition", compositionId, "@name", name);
                    // The composition is deleted last, once no inserted row still refers to its
                    // id.
                    manager.DeleteComposition(compositionId);
                }
            }
        }

        /// <summary>The matching summary of a rule comes back through the client (its table is named, so it can be sent).</summary>
        [Fact]
        public void GetMatchingReportMasterThroughTheClientSendsTheSummaryTable()
        {
            // Matching rule 1 must already exist in the database; the test creates no rule of its
            // own.
            var response = new ClientMatchingService().GetMatchingReportMaster(new GetMatchingReportMasterRequest { MatchingRuleId = 1 });

            // Master is a DataTable, so its columns are cast to DataColumn before their names are
            // searched for bucket_id.
            Assert.Contains("bucket_id", response.Report.Master.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        /// <summary>
        /// Parameters come as alternating name and value pairs: name at i, value at i + 1. An odd
        /// count makes the last read fail with an index out of range. AddWithValue infers each SQL
        /// type from the value's .NET type.
        /// </summary>
        private static void Execute(SqlConnection connection, string sql, params object[] parameters)
        {
            using (var command = new SqlCommand(sql, connection))
            {
                for (var i = 0; i < parameters.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
