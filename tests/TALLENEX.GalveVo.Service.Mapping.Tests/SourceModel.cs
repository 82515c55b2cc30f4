/*
 * Builds a disconnected metadata model for the mapping tests. Each schema, entity, group,
 * attribute and data type is made by the DDL manager's Create and then given fixed ids and names
 * in code. Each entity gets one attribute group named "Main". AddAttribute puts every attribute in
 * that group, with its key flags as extended properties. Other tests depend on these numbers:
 * StagingTests expects Trade as entity 2 and quantity as attribute 22.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.GalveVo.Service.Mapping.Tests
{
    /// <summary>
    /// A disconnected metadata model: source entity "src.export" (export_id key, name, price) and
    /// destination entity "ldm.Trade" (trade_id key, quantity number, price decimal, name text).
    /// </summary>
    internal class SourceModel
    {
        public readonly DDLObjectManager Ddl = new DDLObjectManager("Data Source=127.0.0.1;Initial Catalog=GalveVo;Integrated Security=True");
        public readonly SchemaTypeCollection Types = new SchemaTypeCollection();
        public readonly Entity Export;
        public readonly Entity Trade;

        public SourceModel()
        {
            // The three data types are made once and shared by every attribute that uses them.
            DataType number = StoredDataType(DataTypeEnum.Number);
            DataType money = StoredDataType(DataTypeEnum.Decimal);
            DataType text = StoredDataType(DataTypeEnum.Text);

            Export = NewEntity(NewSchema(100, "src"), 1, "export");
            AddAttribute(Export, 11, "export_id", number, true);
            AddAttribute(Export, 12, "name", text, false);
            // Price is text in the source but decimal in Trade, so staging has to convert it.
            AddAttribute(Export, 13, "price", text, false);

            Trade = NewEntity(NewSchema(200, "ldm"), 2, "Trade");
            AddAttribute(Trade, 21, "trade_id", number, true);
            AddAttribute(Trade, 22, "quantity", number, false);
            AddAttribute(Trade, 23, "price", money, false);
            AddAttribute(Trade, 24, "name", text, false);
        }

        private Schema NewSchema(long id, string name)
        {
            Schema schema = Ddl.Create<Schema>(Types, true);
            schema.SchemaID = id;
            schema.SchemaName = name;
            return schema;
        }

        private DataType StoredDataType(DataTypeEnum id)
        {
            DataType dataType = new DataType();
            dataType.Create(new _data_type { data_type_id = (long)id, data_type_name = id.ToString() }, Ddl, true);
            return dataType;
        }

        private Entity NewEntity(Schema schema, long id, string name)
        {
            Entity entity = Ddl.Create<Entity>(Types, true);
            entity.EntityID = id;
            entity.Schema = schema;
            entity.EntityName = name;
            schema.Entities.Add(entity);

            AttributeGroup group = Ddl.Create<AttributeGroup>(Types, true);
            // The group id is the entity id times 100, giving 100 for export and 200 for Trade.
            group.AttributeGroupID = id * 100;
            group.AttributeGroupName = "Main";
            group.Entity = entity;
            entity.AttributeGroups.Add(group);
            return entity;
        }

        private void AddAttribute(Entity entity, long id, string name, DataType dataType, bool isKey)
        {
            // Relies on NewEntity having added the "Main" group, which is looked up by name.
            AttributeGroup group = entity.AttributeGroups["Main"];
            Attribute attribute = Ddl.Create<Attribute>(Types, true);
            attribute.AttributeID = id;
            attribute.AttributeName = name;
            attribute.DataType = dataType;
            attribute.AttributeGroup = group;
            // The same isKey value goes into all three flags, as "True" or "False" from
            // bool.ToString, so a key attribute is primary, identity and external reference at
            // once.
            foreach (string flag in new[] { "is_primary", "is_identity", "is_external_reference" })
            {
                ExtendedProperty property = Ddl.Create<ExtendedProperty>(true);
                property.PropertyName = flag;
                property.PropertyValue = isKey.ToString();
                attribute.ExtendedProperties.Add(property);
            }
            group.Attributes.Add(attribute);
            // Called after every addition, so the entity is refreshed each time an attribute joins
            // its group.
            entity.RefreshAttributes();
        }
    }
}
