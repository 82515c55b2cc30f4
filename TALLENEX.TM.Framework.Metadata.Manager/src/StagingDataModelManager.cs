/*
 * Manages a staging schema. It inherits the source manager's 300-attribute group split and
 * restricts new schemas to the STAGING_VIEW type. AddSourceEntity copies an entity from another
 * schema into this manager's schema.
 */
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    using Repository = TALLENEX.TM.Framework.DDL.Repository;

    public class StagingDataModelManager : SourceDataModelManager
    {
        public static readonly string DEFAULT_NAME = "stg";

        public StagingDataModelManager(Schema schema) : base(schema)
        {
        }

        public StagingDataModelManager(Repository repository) : base(repository)
        {
        }

        public StagingDataModelManager(string schemaName) : base(schemaName)
        {
        }

        public Entity AddSourceEntity(Entity sourceEntity)
        {
            // The entity is copied rather than reused, so the source entity stays in its own
            // schema.
            var entity = CopyEntity(sourceEntity);
            // CopyEntity takes no target schema, so the copy is moved into this manager's schema
            // afterwards.
            entity.Schema = _schema;

            return entity;
        }

        public override Schema AddSchema (string schemaName)
        {
            // Only the STAGING_VIEW schema types are kept, in place of the source manager's
            // SOURCE_VIEW filter.
            var schemaTypes = new SchemaTypeCollection(
                _ddlObjectManager.SchemaTypes.Where(
                    st => st.SchemaTypeID == SchemaTypeEnum.STAGING_VIEW
                 ),
                 _ddlObjectManager,
                 false
            );

            return base.AddSchema(schemaName, schemaTypes);
        }
    }
}
