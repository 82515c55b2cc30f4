/*
 * Builds a metadata model in memory, without a database: a schema with two entities, their
 * attributes and a relationship, for the query and statement builders to read. Every object is
 * made through the DDL object manager with the shared type collection, then given ids and names by
 * hand. Objects are linked in both directions, including the parent and child collections.
 * Entities carry extended properties naming their stored procedures, and attributes carry key
 * flags. The generated statement text takes its procedure names, output parameters and join
 * columns from these.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL.Tests
{
    /// <summary>
    /// A small disconnected metadata model built in memory: schema "ldm" with entities Customer
    /// (ac_id identity key, name) and Order (order_id key, customer_id referencing Customer).
    /// </summary>
    internal class MetadataModel
    {
        public readonly DDLObjectManager Ddl = new DDLObjectManager("Data Source=127.0.0.1;Initial Catalog=GalveVo;Integrated Security=True");
        public readonly SchemaTypeCollection Types = new SchemaTypeCollection();
        public readonly DataType Number;
        public readonly DataType Text;
        public readonly Schema Schema;
        public readonly Entity Customer;
        public readonly Entity Order;

        public MetadataModel()
        {
            // Data types are built first because the attributes created below refer to them.
            Number = StoredDataType(DataTypeEnum.Number);
            Text = StoredDataType(DataTypeEnum.Text);

            Schema = Ddl.Create<Schema>(Types, true);
            Schema.SchemaID = 100;
            Schema.SchemaName = "ldm";

            Customer = NewEntity(1, "Customer");
            AddAttribute(Customer, 11, "ac_id", Number, "is_primary", "is_identity", "is_external_reference");
            AddAttribute(Customer, 12, "name", Text);

            Order = NewEntity(2, "Order");
            AddAttribute(Order, 21, "order_id", Number, "is_primary", "is_external_reference");
            Attribute customerId = AddAttribute(Order, 22, "customer_id", Number);

            // The relationship makes Customer the parent and Order.customer_id the child column,
            // and it is added to both entities' collections.
            Relationship relationship = Ddl.Create<Relationship>(Types, true);
            relationship.RelationshipID = 30;
            relationship.RelationshipName = "order_customer";
            relationship.ParentEntity = Customer;
            relationship.ChildAttribute = customerId;
            Customer.ParentRelationships.Add(relationship);
            Order.ChildRelationships.Add(relationship);
        }

        private DataType StoredDataType(DataTypeEnum id)
        {
            DataType dataType = new DataType();
            // The enum value becomes the id and its name becomes the type name, e.g.
            // DataTypeEnum.Number gives a type named "Number".
            dataType.Create(new _data_type { data_type_id = (long)id, data_type_name = id.ToString() }, Ddl, true);
            return dataType;
        }

        private Entity NewEntity(long id, string name)
        {
            Entity entity = Ddl.Create<Entity>(Types, true);
            entity.EntityID = id;
            entity.Schema = Schema;
            entity.EntityName = name;
            Schema.Entities.Add(entity);
            foreach (string command in new[] { "insert", "update", "delete" })
            {
                // For "Customer" this adds insert_command = customer_insert, update_command =
                // customer_update and delete_command = customer_delete.
                entity.ExtendedProperties.Add(Property(command + "_command", name.ToLower() + "_" + command));
            }

            AttributeGroup group = Ddl.Create<AttributeGroup>(Types, true);
            // Group ids are the entity id times 100: 100 for Customer and 200 for Order.
            group.AttributeGroupID = id * 100;
            group.AttributeGroupName = "Main";
            group.Entity = entity;
            entity.AttributeGroups.Add(group);
            return entity;
        }

        /// <summary>
        /// Adds an attribute to the entity's group; the named flags are set True, the other flags
        /// the statements read are set False.
        /// </summary>
        private Attribute AddAttribute(Entity entity, long id, string name, DataType dataType, params string[] flags)
        {
            // Every entity has exactly one group, named "Main", which NewEntity creates.
            AttributeGroup group = entity.AttributeGroups["Main"];
            Attribute attribute = Ddl.Create<Attribute>(Types, true);
            attribute.AttributeID = id;
            attribute.AttributeName = name;
            attribute.DataType = dataType;
            attribute.AttributeGroup = group;
            foreach (string flag in new[] { "is_primary", "is_identity", "is_external_reference" })
            {
                // bool.ToString gives "True" or "False". For example, name, with no flags, gets
                // all three properties set to "False".
                attribute.ExtendedProperties.Add(Property(flag, (System.Array.IndexOf(flags, flag) >= 0).ToString()));
            }
            group.Attributes.Add(attribute);
            // This is called after each addition, and the tests look attributes up by name through
            // entity.Attributes.
            entity.RefreshAttributes();
            return attribute;
        }

        private ExtendedProperty Property(string name, string value)
        {
            ExtendedProperty property = Ddl.Create<ExtendedProperty>(true);
            property.PropertyName = name;
            property.PropertyValue = value;
            return property;
        }
    }
}
