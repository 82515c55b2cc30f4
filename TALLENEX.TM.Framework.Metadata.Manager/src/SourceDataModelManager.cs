/*
 * Adds numeric attributes to source entities and keeps each attribute group at no more than 300
 * attributes. A new attribute goes into the group with the highest Ordinal, and a new group is
 * opened when that group is full. AddSchema limits the new schema's types to SOURCE_VIEW.
 */
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    using Repository = TALLENEX.TM.Framework.DDL.Repository;

    public class SourceDataModelManager : LogicalDataModelManager
    {
        #region Fields(1)
        /// <summary>
        /// A group holding this many attributes counts as full and gets no further attributes.
        /// </summary>
        private const int COLUMNS_LIMIT_COUNT = 300;
        #endregion Fields

        #region Methods (6)

        // Public Methods (6) 

        public SourceDataModelManager(Schema schema) : base(schema)
        {

        }

        public SourceDataModelManager(Repository repository) : base(repository)
        {

        }

        public SourceDataModelManager(string schemaName) : base(schemaName)
        {

        }

        public virtual Attribute AddAttribute(Entity entity, string attributeName)
        {
            // This overload hands the entity straight to the base method, so the 300-attribute
            // group split below does not apply here.
            return base.AddAttribute(entity, attributeName, false, false, DataTypeEnum.Number, null, null, null);
        }

        public virtual Attribute AddAttribute(Entity entity, string attributeName, long? length)
        {
            // Max is inside the predicate, so on an entity with no groups the predicate never runs
            // and FirstOrDefault yields null.
            var attributeGroup = entity.AttributeGroups.FirstOrDefault (ag => ag.Ordinal == entity.AttributeGroups.Max (agm => agm.Ordinal));

            if (attributeGroup == null)
            {
                attributeGroup = AddAttributeGroup(entity, entity.EntityName + "_0");
            }

            if (attributeGroup.Attributes.Count >= COLUMNS_LIMIT_COUNT)
            {
                // The new group is named after the group count. For example, an entity "Orders"
                // with 2 full groups gets "Orders_2".
                attributeGroup = AddAttributeGroup(entity, string.Format("{0}_{1}", entity.EntityName, entity.AttributeGroups.Count));
            }

            // Every attribute added here is non-key, non-nullable Number with the given length.
            return base.AddAttribute(attributeGroup, attributeName, false, false, DataTypeEnum.Number, length, null, null);
        }

        public override Schema AddSchema(string schemaName)
        {
            var schemaTypes = new SchemaTypeCollection(
                _ddlObjectManager.SchemaTypes.Where(
                    st => st.SchemaTypeID == SchemaTypeEnum.SOURCE_VIEW
                 ), 
                 _ddlObjectManager, 
                 false
            );

            return base.AddSchema(schemaName, schemaTypes);
        }

        #endregion Methods
    }
}
