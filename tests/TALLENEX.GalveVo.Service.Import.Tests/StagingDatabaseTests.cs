using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using Xunit;

namespace TALLENEX.GalveVo.Service.Import.Tests
{
    /// <summary>
    /// The staging and load step against the GalveVo database (stubs/SqlServer/start.sh and
    /// database/create.sh must have run; App.config holds DefaultConnectionString): a source schema with
    /// its staging schema is made as the acquisition screen makes it, then a file is imported into it.
    /// </summary>
    public class StagingDatabaseTests : TestFiles
    {
        private static Schema CreateSourceSchema(string name)
        {
            DDLObjectManager ddl = new DDLObjectManager();
            Repository repository = ddl.Repositories.FirstOrDefault(r => r.RepositoryName == "GalveVo");
            if (repository == null)
            {
                repository = ddl.Create<Repository>(false);
                repository.RepositoryID = ddl.GetNextIdentifier();
                repository.RepositoryName = "GalveVo";
                repository.ConnectionString = DDLService.GetDefaultConnectionString();
                ddl.Repositories.Add(repository);
                ddl.Commit();
            }

            SourceDataModelManager source = new SourceDataModelManager(repository);
            Schema sourceSchema = source.AddSchema(name);
            source.CreateSchema(sourceSchema);
            source.Commit();
            StagingDataModelManager staging = new StagingDataModelManager(repository);
            Schema stagingSchema = staging.AddSchema(name + "_stg");
            staging.CreateSchema(stagingSchema);
            staging.Commit();
            sourceSchema.StagingSchema = stagingSchema;
            stagingSchema.SourceSchema = sourceSchema;
            ddl.Commit();
            return sourceSchema;
        }

        [Fact]
        public void DelimitedFileIsStagedAndAppendedToItsSourceEntity()
        {
            string name = "imp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Schema schema = CreateSourceSchema(name);
            string file = Write("prices.csv", "Code,Name\nA1,Widget\nB2,Gadget\n");
            var definition = Definition(new FileFormat());
            definition.SourceTableName = "prices";
            definition.ImportMode = "append";
            var reader = new ImportDelimitedFlatFileWithHeaderRow(schema, file, "prices", 1, 1, ',', ',', 0, null, null, null, null, "", definition);

            List<long> entityIds = new List<long>();
            reader.Import(entityIds);

            Entity source = new DDLService().Schemas[name].Entities["prices"];
            var rows = new DataTable();
            using (var adapter = new SqlDataAdapter(string.Format("SELECT code, name FROM {0} ORDER BY code", source.FullyQualifiedDatabaseObjectName), DDLService.GetDefaultConnectionString()))
            {
                adapter.Fill(rows);
            }
            Assert.Single(entityIds);
            Assert.Equal(new[] { "A1", "B2" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["code"]));
            Assert.Equal("Gadget", rows.Rows[1]["name"]);
        }
    }
}
