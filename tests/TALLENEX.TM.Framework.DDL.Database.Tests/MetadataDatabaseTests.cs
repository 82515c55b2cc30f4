using System;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.TM.Framework.Metadata.Repository;
using Xunit;

namespace TALLENEX.TM.Framework.DDL.Database.Tests
{
    /// <summary>
    /// Goes through the metadata layer's own data access (LINQ to SQL, SimpleDataAccess) to the GalveVo database:
    /// stubs/SqlServer/start.sh and database/create.sh must have run. App.config holds DefaultConnectionString.
    /// </summary>
    public class MetadataDatabaseTests
    {
        // Saved as the logical data model manager (038) does: objects made by the manager, added to their parents,
        // then one Commit; a second manager reads the attribute back by its full name.
        [Fact]
        public void SavedEntityWithAttributeReadsBack()
        {
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            DDLObjectManager ddl = new DDLObjectManager();

            Repository repository = ddl.Create<Repository>(false);
            repository.RepositoryID = ddl.GetNextIdentifier();
            repository.RepositoryName = name;
            repository.ConnectionString = DDLService.GetDefaultConnectionString();

            SchemaTypeCollection types = new SchemaTypeCollection(ddl.SchemaTypes.Where(st => st.SchemaTypeID == SchemaTypeEnum.Logical), ddl, false);
            Schema schema = ddl.Create<Schema>(types);
            schema.SchemaTypes.Add(types[0]);
            schema.SchemaName = name;
            schema.Repository = repository;
            ddl.Schemas.Add(schema);

            Entity entity = ddl.Create<Entity>(types);
            entity.Enabled = true;
            schema.Entities.Add(entity);
            entity.EntityName = "Customer";

            AttributeGroup group = ddl.Create<AttributeGroup>(types);
            group.AttributeGroupName = "Customer";
            group.Ordinal = 1;
            group.Enabled = true;
            entity.AttributeGroups.Add(group);

            Attribute attribute = ddl.Create<Attribute>(types);
            attribute.AttributeName = "name";
            attribute.Ordinal = 1;
            attribute.Mandatory = true;
            attribute.DataType = ddl.DataTypes["Text"];
            attribute.Enabled = true;
            group.Attributes.Add(attribute);
            ddl.Commit();

            DDLService service = new DDLService();
            Attribute saved = (Attribute)service.Objects.Get(name + ".Customer.Customer.name");
            Assert.Equal(attribute.AttributeID, saved.AttributeID);
            Assert.Equal("Text", saved.DataType.Name);
            Assert.True(saved.Mandatory);
            Assert.Equal(name, service.Schemas[name].Repository.RepositoryName);
            Assert.Equal(SchemaTypeEnum.Logical, service.Schemas[name].SchemaTypes[0].SchemaTypeID);
        }

        // A connected clone of a group keeps its name and label and belongs to the same entity.
        [Fact]
        public void ClonedAttributeGroupKeepsItsLabelAndEntity()
        {
            DDLObjectManager ddl = new DDLObjectManager();
            SchemaTypeCollection types = new SchemaTypeCollection(ddl.SchemaTypes.Where(st => st.SchemaTypeID == SchemaTypeEnum.Logical), ddl, false);
            Entity entity = ddl.Create<Entity>(types);
            entity.EntityName = "Customer";
            AttributeGroup group = ddl.Create<AttributeGroup>(types);
            group.AttributeGroupName = "Address";
            entity.AttributeGroups.Add(group);

            AttributeGroup copy = (AttributeGroup)group.Clone(false);

            Assert.Equal("Address", copy.AttributeGroupLabel);
            Assert.Same(entity, copy.Entity);
        }

        // mdm.get_next_identifier hands its id back in an output parameter; increment reserves a block, so the next id
        // lies past it (other callers of the shared counter may take ids in between).
        [Fact]
        public void NextIdentifierReservesTheIncrement()
        {
            MetadataRepositoryDataContext context = new MetadataRepositoryDataContext(DDLService.GetDefaultConnectionString());
            long first = _identifier.GetNextIdentifier(context, 5);
            long next = new DDLService().GetNextIdentifier();

            Assert.True(first > 0);
            Assert.InRange(next, first + 5, long.MaxValue);
        }

        // SingleConnectionPool (App.config) pools one connection: a second named connection gets it only once the
        // first has given it back.
        [Fact]
        public void NamedConnectionGoesBackToThePoolWhenDisposed()
        {
            for (int i = 0; i < 2; i++)
            {
                using (SimpleDataAccess.IConnection connection = SimpleDataAccess.ConnectWith("SingleConnectionPool"))
                {
                    Assert.Equal(1, connection.Statement("SELECT 1").UsingStrategy(SimpleDataAccess.ReturnScalarValue<int>).Execute());
                }
            }
        }

        [Fact]
        public void UnknownTableGivesSqlServerError208()
        {
            using (SimpleDataAccess dataAccess = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                SqlException error = Assert.Throws<SqlException>(() => dataAccess.ExecuteQuery("SELECT * FROM mdm.[_no_such_table]"));
                Assert.Equal(208, error.Number);
            }
        }
    }
}
