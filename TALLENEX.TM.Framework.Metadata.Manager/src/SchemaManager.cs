/*
 * Builds schemas at two levels. AddSchema creates a repository Schema object from a set of schema
 * types, names it and registers it in the repository. CreateSchema creates the matching schema on
 * the SQL Server database through SMO.
 */
using System.Linq.Expressions;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    using Repository = TALLENEX.TM.Framework.DDL.Repository;

    public class SchemaManager : RepositoryManager
    {

        #region Methods (4)

        public SchemaManager(Repository repository) : base(repository)
        {
        }

        public SchemaManager(string repositoryName) : base(repositoryName)
        {
        }
        public Schema AddSchema(SchemaTypeCollection schemaTypes, string schemaName)
        {
                var schema = _ddlObjectManager.Create<Schema>(schemaTypes);

                foreach (var schemaType in schemaTypes)
                {
                    // Every type in the passed collection is added to the new schema's
                    // SchemaTypes.
                    schema.SchemaTypes.Add(schemaType);
                }

                schema.SchemaName = schemaName;
                // The schema is registered in the repository only after its name is set.
                Repository.Schemas.Add(schema);

                return schema;
        }

        public Microsoft.SqlServer.Management.Smo.Schema CreateSchema(Schema schema, string owner)
        {
            var smoSchema = new Microsoft.SqlServer.Management.Smo.Schema(_database, schema.SchemaName);
            smoSchema.Owner = owner;
            // SMO's Create runs against the server of _database and throws if the server rejects
            // the schema.
            smoSchema.Create();

            return smoSchema;
        }

        #endregion Methods


        #region Properties (1)

        public SchemaTypeCollection SchemaTypes
        {
            get {return _ddlObjectManager.SchemaTypes;}
        }

        #endregion Properties
    }
}
