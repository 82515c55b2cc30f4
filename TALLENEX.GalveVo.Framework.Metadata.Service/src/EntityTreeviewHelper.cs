/*
 * Flattens metadata schemas into a list of EntityTreeView nodes that a tree control can rebuild
 * through ParentID. AddSchemaToTreeView appends one schema's nodes to a caller's list. Each schema
 * yields its root node, then each kept entity node, each followed directly by its attribute nodes.
 * Flags choose whether attributes are left out or whether primary-key attributes are dropped. The
 * drop-PK path sorts attributes by label, while the other path keeps their source order.
 */
using System.Collections.Generic;

using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Framework.Metadata.Service
{
    public class EntityTreeviewHelper
    {
        # region MetadataManager
        /// <summary>
        /// Builds a new DDLObjectManager on every access, so GetSourceSchemas and GetLdm each read
        /// from a separate instance and nothing is kept between calls.
        /// </summary>
        private static DDLObjectManager _DDLObjectManager
        {
            get
            {
                return new DDLObjectManager();
            }
        }

        /// <summary>
        /// Passes "." as the separator between schema and entity names in attribute FullFieldName
        /// values. For example, schema "Sales", entity "Order" and attribute "Amount" give
        /// "Sales.Order.Amount".
        /// </summary>
        private static List<EntityTreeView> GetSchemaEntityTreeview(Schema schema,
                                                                    bool excludeAttributes,
                                                                    bool excludePrimary)
        {
            return GetSchemaEntityTreeview(".", schema, excludeAttributes, excludePrimary);
        }

        internal static SchemaCollection GetSourceSchemas()
        {
            return _DDLObjectManager.SourceSchemas;
        }

        internal static Schema GetLdm()
        {
            return _DDLObjectManager.LDM;
        }
        # endregion

        /// <summary>
        /// Sorts the given list in place by FieldLabel using string.CompareTo, which orders by the
        /// current culture. It returns the same list object, not a copy, and an empty list comes
        /// back untouched.
        /// </summary>
        internal static List<EntityTreeView> SortByLabel(List<EntityTreeView> treeView)
        {
            if (treeView.Count > 0)
            {
                treeView.Sort(
                    delegate(EntityTreeView a, EntityTreeView b)
                    {
                        return a.FieldLabel.CompareTo(b.FieldLabel);
                    });
            }
            return treeView;
        }

        /// <summary>
        /// Appends the schema's flattened nodes to the caller's list and returns that same list, so
        /// several schemas can be chained into one tree. A schema node is appended even when the
        /// schema has no kept entities.
        /// </summary>
        internal static List<EntityTreeView> AddSchemaToTreeView(List<EntityTreeView> treeView,
                                                                 Schema schema,
                                                                 bool excludeAttributes,
                                                                 bool excludePrimary)
        {
            List<EntityTreeView> schemaTreeView = EntityTreeviewHelper.GetSchemaEntityTreeview(schema,
                                                                                               excludeAttributes,
                                                                                               excludePrimary);
            if (schemaTreeView.Count > 0)
            {
                treeView.AddRange(schemaTreeView);
            }
            return treeView;
        }

        /// <summary>
        /// Builds the schema root with ParentID 0 and the bare schema ID as FullFieldID, then adds
        /// entity and attribute nodes after it. The schema node is therefore always first in the
        /// result.
        /// </summary>
        private static List<EntityTreeView> GetSchemaEntityTreeview(string schemaDescription,
                                                                   Schema schema,
                                                                   bool excludeAttributes,
                                                                   bool excludePrimary)
        {
            List<EntityTreeView> ret = new List<EntityTreeView>();
            // FieldType holds the simple type name, here "Schema", which is how node kinds can be
            // told apart in the flat list.
            string elementType = typeof(Schema).Name;

            EntityTreeView schemaTreeView = new EntityTreeView()
            {
                ParentID = 0,
                Field = schema.SchemaID,
                FieldName = schema.SchemaName,
                FieldLabel = schema.SchemaLabel,
                FullFieldID = schema.SchemaID.ToString(),
                FullFieldName = schema.FullName,
                FieldType = elementType
            };

            ret.Add(schemaTreeView);

            List<EntityTreeView> children = EntityTreeviewHelper.GetEntitiesTreeview
                (schemaDescription, schema, excludeAttributes, excludePrimary);
            if (children.Count > 0)
            {
                ret.AddRange(children);
            }

            return ret;
        }

        /// <summary>
        /// Walks schema.Entities in order and emits each kept entity node followed at once by its
        /// attribute nodes. ParentID on each node holds its parent's ID.
        /// </summary>
        private static List<EntityTreeView> GetEntitiesTreeview(string schemaDescription,
                                                                Schema schema,
                                                                bool excludeAttributes,
                                                                bool excludePrimary)
        {
            List<EntityTreeView> ret = new List<EntityTreeView>();
            string elementType = typeof(Entity).Name;

            foreach (Entity entity in schema.Entities)
            {
                if (entity.Enabled)
                {
                    // An entity with exactly one attribute group is kept only when that group is
                    // enabled, while entities with zero or several groups pass. The &&
                    // short-circuit means index 0 is read only when the count is 1, so an empty
                    // group list never throws here.
                    if (entity.AttributeGroups.Count != 1 || entity.AttributeGroups[0].Enabled)
                    {
                        // FullFieldID joins the IDs with dots, so schema 3 and entity 12 give
                        // "3.12".
                        EntityTreeView entityTreeView = new EntityTreeView()
                        {
                            ParentID = schema.SchemaID,
                            Field = entity.EntityID,
                            FieldLabel = entity.EntityLabel,
                            FieldName = entity.EntityName,
                            FullFieldID = schema.SchemaID + "." + entity.EntityID,
                            FullFieldName = entity.FullName,
                            FieldType = elementType
                        };

                        ret.Add(entityTreeView);

                        // When excludeAttributes is true, only entity nodes follow the schema
                        // node.
                        if (!excludeAttributes)
                        {
                            List<EntityTreeView> children;
                            // excludePrimary true leads to the call that drops primary-key
                            // attributes, and false leads to the call that keeps them.
                            if (excludePrimary)
                            {
                                children = EntityTreeviewHelper.GetAttributesTreeviewWithoutPK(schema,
                                                                                               entity,
                                                                                               schemaDescription);
                            }
                            else
                            {
                                children = EntityTreeviewHelper.GetAttributesTreeview(schema,
                                                                                     entity,
                                                                                     schemaDescription);
                            }
                            if (children.Count > 0)
                            {
                                ret.AddRange(children);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Emits a node for each attribute that is enabled and whose attribute group is enabled, in
        /// entity.Attributes order and with primary-key attributes included. FullFieldID extends
        /// the entity path, e.g. "3.12.40". FullFieldName puts schemaDescription between the schema
        /// and entity names.
        /// </summary>
        public static List<EntityTreeView> GetAttributesTreeview(Schema schema,
                                                                 Entity entity,
                                                                 string schemaDescription)
        {
            List<EntityTreeView> ret = new List<EntityTreeView>();
            string elementType = typeof(Attribute).Name;

            foreach (Attribute attribute in entity.Attributes)
            {
                if (attribute.Enabled && attribute.AttributeGroup.Enabled)
                {
                    EntityTreeView att = new EntityTreeView()
                    {
                        ParentID = entity.EntityID,
                        Field = attribute.AttributeID,
                        FieldLabel = attribute.AttributeLabel,
                        FieldName = attribute.AttributeName,
                        FullFieldID = schema.SchemaID + "." + entity.EntityID + "." + attribute.AttributeID,
                        FullFieldName = schema.SchemaName + schemaDescription + entity.EntityName + "." +
                                        attribute.AttributeName,
                        FieldType = elementType
                    };

                    ret.Add(att);
                }
            }

            return ret;
        }

        /// <summary>
        /// Works like GetAttributesTreeview but skips any attribute found in
        /// entity.PrimaryKeyAttributes and sorts the result by label.
        /// </summary>
        public static List<EntityTreeView> GetAttributesTreeviewWithoutPK(Schema schema,
                                                                          Entity entity,
                                                                          string schemaDescription,
                                                                          bool showAllAttrbuteGroups = false)
        {
            List<EntityTreeView> ret = new List<EntityTreeView>();
            string elementType = typeof(Attribute).Name;

            foreach (Attribute attribute in entity.Attributes)
            {
                if (!entity.PrimaryKeyAttributes.Contains(attribute))
                {
                    bool processThis = true;
                    // With showAllAttrbuteGroups true the enabled checks are skipped, so disabled
                    // attributes and attributes of disabled groups are included.
                    // GetEntitiesTreeview always uses the default false.
                    if (!showAllAttrbuteGroups)
                    {
                        if ((attribute.Enabled && attribute.AttributeGroup.Enabled) == false)
                        {
                            processThis = false;
                        }
                    }
                    if (processThis)
                    {
                        EntityTreeView att = new EntityTreeView()
                        {
                            ParentID = entity.EntityID,
                            Field = attribute.AttributeID,
                            FieldLabel = attribute.AttributeLabel,
                            FieldName = attribute.AttributeName,
                            FullFieldID = schema.SchemaID + "." + entity.EntityID + "." + attribute.AttributeID,
                            FullFieldName = schema.SchemaName + schemaDescription + entity.EntityName + "." +
                                            attribute.AttributeName,
                            FieldType = elementType
                        };
                        ret.Add(att);
                    }
                }
            }

            // Sorts the freshly built list in place, so this output's order differs from
            // GetAttributesTreeview, which keeps source order.
            return EntityTreeviewHelper.SortByLabel(ret);
        }
    }
}
