/*
 * Subclasses the source-data manager with the same three constructors and overrides of both
 * AddAttribute overloads, each of which just calls the base method.
 */
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    using Repository = TALLENEX.TM.Framework.DDL.Repository;

    public class SourceDataModelManagerDescendant : SourceDataModelManager
    {
        public SourceDataModelManagerDescendant(Schema schema) : base(schema)
        {
        }

        public SourceDataModelManagerDescendant(Repository repository) : base(repository)
        {
        }

        public SourceDataModelManagerDescendant(string schemaName) : base(schemaName)
        {
        }

        public override Attribute AddAttribute(Entity entity, string attributeName)
        {
            // Calls the base method, so this version adds attributes exactly as
            // SourceDataModelManager does.
            return base.AddAttribute(entity, attributeName);
        }

        public override Attribute AddAttribute(Entity entity, string attributeName, long? length)
        {
            return base.AddAttribute(entity, attributeName, length);
        }
    }
}
