/*
 * Turns a logical metadata model of entities, attribute groups and attributes into a physical SQL
 * Server model, and can also read existing tables back into metadata. The Add methods only build
 * metadata objects through _ddlObjectManager and link them into the current schema. The Create and
 * Drop methods then act on the database through SMO, making or removing tables, keys, pivot views
 * and insert, update and delete procedures. A logical entity is split so that its primary group
 * becomes a fact table and each other group becomes a table keyed by a foreign key to it. Metadata
 * must therefore be added before the matching Create call, while CreateMetaData works the other
 * way, turning existing tables into new entities.
 */
namespace TALLENEX.TM.Framework.Metadata.Manager {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
    using TALLENEX.GalveVo.Utilities.Logging.Manager;
    using TALLENEX.TM.Framework.DDL;
    using TALLENEX.TM.Framework.Metadata.Repository;
    using TALLENEX.TM.Utilities;
    using Microsoft.SqlServer.Management.Common;
    using Microsoft.SqlServer.Management.Smo;
    using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
    using DataType = TALLENEX.TM.Framework.DDL.DataType;
    using Schema = TALLENEX.TM.Framework.DDL.Schema;
    using SchemaType = TALLENEX.TM.Framework.DDL.SchemaType;

    /// <summary>
    /// Physical-model manager built on DataModelManager; its methods read the base members
    /// _ddlObjectManager, _schema, _database, _databaseSchema and _repository, so they all depend
    /// on those being set by the base constructor.
    /// </summary>
    public class PhysicalDataModelManager : DataModelManager {
        #region Fields

        /// <summary>
        /// Name of the row id column: the key of each fact table that AddFactEntity builds without
        /// an identity attribute, and the row column of every dimension table and pivot view.
        /// </summary>
        public static readonly string ROW_ID_FIELD_NAME = "ac_id";
        /// <summary>
        /// Used only as a suffix in the name of the empty fact group that AddFactEntity adds, e.g.
        /// a table whose database name is 'customer_main' gets a group
        /// 'customer_main_ac_ext_ref_id'.
        /// </summary>
        public static readonly string REF_ID_FIELD_NAME = "ac_ext_ref_id";
        public static readonly string DEFAULT_NAME = "pdm";
        /// <summary>
        /// Column names shared by dimension type tables, dimension tables and the SQL text of the
        /// pivot view; the view's joins and pivot depend on these exact names.
        /// </summary>
        private const string ATTRIBUTE_NAME_FIELD_NAME = "attribute_name";
        private const string ATTRIBUTE_VALUE_FIELD_NAME = "attribute_value";
        private const string ATTRIBUTE_ID_FIELD_NAME = "attribute_id";
        /// <summary>
        /// Schema type that AddSchema keeps from _ddlObjectManager.SchemaTypes for every new
        /// schema.
        /// </summary>
        public static readonly SchemaTypeEnum SCHEMA_TYPE = SchemaTypeEnum.PDM;

        #endregion

        #region Constructors

        /// <summary>
        /// Each constructor only forwards to the matching DataModelManager constructor; this class
        /// adds no setup of its own.
        /// </summary>
        public PhysicalDataModelManager(Repository repository)
            : base(repository) {
        }

        public PhysicalDataModelManager(string schemaName)
            : base(schemaName) {
        }

        public PhysicalDataModelManager(Schema schema)
            : base(schema) {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the physical data model manager.
        /// </summary>
        /// <value>The physical data model manager.</value>
        internal override PhysicalDataModelManager PDMManager {
            // Returns this instance, so code written against the base sees this manager as its own
            // physical manager.
            get {
                return this;
            }

            // The setter discards the value, so the property always resolves to this instance.
            set {
            }
        }

        #endregion

        #region Methods

        #region Logical Data Model Create/Remove/Drop Methods

        /// <summary>
        /// Removes the logical entity.
        /// </summary>
        /// <param name="logicalEntity">The logical entity.</param>
        /// <returns></returns>
        public Entity RemoveLogicalEntity(Entity logicalEntity) {

            // Deletes from metadata, through RemoveEntity, each physical entity the logical entity
            // owns: its dimension type entity, fact entity, dimension entities and each group's
            // physical table. Nothing in the database is touched; DropLogicalEntity handles the
            // database objects.
            if (logicalEntity.DimensionTypeEntity != null) {
                RemoveEntity(logicalEntity.DimensionTypeEntity);
            }

            if (logicalEntity.FactEntity != null) {
                RemoveEntity(logicalEntity.FactEntity);
            }

            // Null slots in DimensionEntities are skipped.
            foreach (Entity dimEntity in logicalEntity.DimensionEntities.Values) {
                if (dimEntity != null) {
                    RemoveEntity(dimEntity);
                }
            }

            foreach (AttributeGroup attributeGroup in logicalEntity.AttributeGroups) {
                if (attributeGroup.PhysicalEntity != null) {
                    RemoveEntity(attributeGroup.PhysicalEntity);
                }
            }

            // Returns the argument so calls can be chained.
            return logicalEntity;
        }

        /// <summary>
        /// Drops the logical entity.
        /// </summary>
        /// <param name="logicalEntity">The logical entity.</param>
        /// <returns></returns>
        public bool DropLogicalEntity(Entity logicalEntity) {

            // Drops the database objects for the same set of physical entities that
            // RemoveLogicalEntity deletes from metadata, in the same order. The results of
            // DropEntity are not checked, so the method returns true even when a drop reports
            // failure.
            if (logicalEntity.DimensionTypeEntity != null) {
                DropEntity(logicalEntity.DimensionTypeEntity);
            }

            if (logicalEntity.FactEntity != null) {
                DropEntity(logicalEntity.FactEntity);
            }

            foreach (Entity dimEntity in logicalEntity.DimensionEntities.Values) {
                if (dimEntity != null) {
                    DropEntity(dimEntity);
                }
            }

            foreach (AttributeGroup attributeGroup in logicalEntity.AttributeGroups) {
                if (attributeGroup.PhysicalEntity != null) {
                    DropEntity(attributeGroup.PhysicalEntity);
                }
            }

            return true;
        }

        /// <summary>
        /// Drops an entity's database objects: the pivot view and the three generated procedures
        /// when their names are set, then the table last. Only the table drop decides the return
        /// value.
        /// </summary>
        public override bool DropEntity(Entity entity) {

            if (entity.PivotViewName != null) {
                DropView(entity.PivotViewName);
            }

            if (entity.InsertCommandName != null) {
                DropCommand(entity.InsertCommandName);
            }

            if (entity.UpdateCommandName != null) {
                DropCommand(entity.UpdateCommandName);
            }

            if (entity.DeleteCommandName != null) {
                DropCommand(entity.DeleteCommandName);
            }

            return DropTable(entity.DatabaseObjectName);
        }
        #endregion

        #region Attribute

        /// <summary>
        /// Creates a logical attribute.
        /// </summary>
        /// <param name="logicalAttribute">The attribute.</param>
        /// <returns></returns>
        public Attribute AddLogicalAttribute(Attribute logicalAttribute) {
            // The logical attribute's group must already have a physical entity, which
            // AddLogicalAttributeGroup sets. The new column goes into that entity's default group
            // named after the entity and takes the logical attribute's database name, uniqueness
            // and data type. IsPrimary is passed as the mandatory argument, and length, precision
            // and scale are left null.
            Entity physicalEntity = logicalAttribute.AttributeGroup.PhysicalEntity;
            Attribute physicalAttribute = AddAttribute(physicalEntity, logicalAttribute.DatabaseObjectName, logicalAttribute.IsPrimary, logicalAttribute.IsUnique, logicalAttribute.DataType.DataTypeID, null, null, null);
            // This link lets CreateLogicalAttribute and DropLogicalAttribute reach the column
            // later.
            logicalAttribute.PhysicalAttribute = physicalAttribute;

            return logicalAttribute;
        }

        /// <summary>
        /// Adds the logical entity.
        /// </summary>
        /// <param name="logicalEntity">The logical entity.</param>
        /// <returns></returns>
        public Entity AddLogicalEntity(Entity logicalEntity) {
            string primaryKeyAlias = logicalEntity.DatabaseObjectName;
            // The primary group is the first group holding an attribute marked primary; at least
            // one such group is required, because the next calls dereference it.
            AttributeGroup primaryAttributeGroup = logicalEntity.AttributeGroups.FirstOrDefault(ag => ag.Attributes.FirstOrDefault(a => a.IsPrimary) != null);
            AddLogicalAttributeGroup(primaryAttributeGroup);
            // The primary group's physical table also serves as the entity's fact table, which
            // CreateLogicalEntity later recognises by EntityID.
            logicalEntity.FactEntity = primaryAttributeGroup.PhysicalEntity;

            // Every other group gets its own table with a foreign key to the fact table; groups
            // are compared by ID so the primary group is not added twice.
            foreach (AttributeGroup ag in logicalEntity.AttributeGroups) {
                if (ag.ID != primaryAttributeGroup.ID) {
                    AddLogicalAttributeGroup(ag, primaryAttributeGroup.PhysicalEntity);
                }
            }

            return logicalEntity;
        }

        /// <summary>
        /// Adds a logical attribute group.
        /// </summary>
        /// <param name="ag">The attribute group.</param>
        /// <returns></returns>
        public AttributeGroup AddLogicalAttributeGroup(AttributeGroup ag) {
            // Passing no fact entity makes the group the fact table itself.
            return AddLogicalAttributeGroup(ag, null);
        }

        /// <summary>
        /// Adds a logical attribute group.
        /// </summary>
        /// <param name="ag">The attribute group.</param>
        /// <param name="factEntity">The fact entity.</param>
        /// <returns></returns>
        public AttributeGroup AddLogicalAttributeGroup(AttributeGroup ag, Entity factEntity) {
            Entity newEntity = null;
            // Without a fact entity the group becomes the fact table, with the row id as its key (an identity when
            // the logical key is one).
            // Otherwise the group gets its own table whose key is the foreign key to the fact
            // table.
            if (factEntity == null) {
                Attribute primaryKey = ag.Attributes.FirstOrDefault(a => a.IsPrimary);
                // Example: entity 'customer' and group 'main' give table name 'customer_main'. The
                // logical key is passed along so that AddFactEntity links it to the new ac_id
                // column.
                newEntity = AddFactEntity(string.Format("{0}_{1}", ag.Entity.Name, ag.Name), null, primaryKey != null && primaryKey.IsIdentity, primaryKey);
            } else {
                newEntity = AddEntity(string.Format("{0}_{1}", ag.Entity.Name, ag.Name));
                
                // AddRelationship(parent, child) gives the new table a reference group and a
                // column copied from the fact table's first key column. Marking that column
                // primary makes it the table's key, so there is at most one row per fact row.
                Attribute foreignKey = AddRelationship(factEntity, newEntity).ChildAttribute;
                foreignKey.IsPrimary = true;
            }
            // Set before the loop, because AddLogicalAttribute reads the group's PhysicalEntity.
            ag.PhysicalEntity = newEntity;

            foreach (var a in ag.Attributes) {
                // Identity and primary attributes get no column of their own; the row id or the
                // foreign key made above takes their role.
                if (!a.IsIdentity && !a.IsPrimary) {
                    AddLogicalAttribute(a);
                }
            }

            return ag;
        }

        public AttributeGroup CreateLogicalAttributeGroup(AttributeGroup attributeGroup) {
            // The group's table is the fact table when its EntityID equals that of the parent
            // entity's fact entity, and only that table is created with the versioning column.
            // Either call drops any existing table of that name first.
            if (attributeGroup.PhysicalEntity.EntityID == ((Entity)(object)attributeGroup.Parent).FactEntity.EntityID) {
                CreatePhysicalEntity(attributeGroup.PhysicalEntity);
            } else {
                CreateEntity(attributeGroup.PhysicalEntity);
            }
            return attributeGroup;
        }

        public Attribute CreateLogicalAttribute(Attribute attribute) {
            // Identity, primary and external reference attributes have no physical column of their
            // own, so nothing is created and the argument is returned as is.
            if (attribute.IsIdentity || attribute.IsPrimary || attribute.IsExternalReference) {
                return attribute;
            }

            var physicalAttribute = attribute.PhysicalAttribute;
            // Requires PhysicalAttribute to be set, as AddLogicalAttribute does.
            CreateAttribute(physicalAttribute);
            // Procedures are rebuilt here even when the column already existed, because
            // CreateAttribute rebuilds them only when it adds a column.
            CreateCommands(physicalAttribute.AttributeGroup.Entity);
            return attribute;
        }

        /// <summary>
        /// Drops the logical attribute.
        /// </summary>
        /// <param name="attribute">The logical attribute.</param>
        /// <returns></returns>
        public bool DropLogicalAttribute(Attribute attribute) {
            // Key, identity and external reference attributes cannot be dropped this way; false
            // signals the refusal.
            if (attribute.IsIdentity || attribute.IsPrimary || attribute.IsExternalReference) {
                return false;
            }

            try {
                // An attribute that was never given a column counts as dropped.
                if (attribute.PhysicalAttribute == null) return true;
                Attribute physicalAttribute = attribute.PhysicalAttribute;
                // The metadata entry is deleted before the column is dropped, and then the object
                // manager is refreshed; any exception in these steps is caught and reported as
                // false.
                RemoveAttribute(physicalAttribute);
                DropAttribute(physicalAttribute);
                _ddlObjectManager.Refresh();
                return true;
            } catch (Exception) {
                return false;
            }
        }

        public Attribute CreateDimensionType(Attribute attribute) {
            // Adds one row to the entity's dimension type table. The attribute ID is written into
            // the SQL text and the database name is sent as a parameter, with null sent as an
            // empty string. Example: ID 42 on table T runs 'insert T values (42,
            // @attribute_name)'. The positional insert relies on the column order attribute_id
            // then attribute_name, which AddDimensionTypeEntity builds. The repository connection
            // must already be open.
            string commandText = string.Format("insert {0} values ({1}, @attribute_name)", attribute.AttributeGroup.Entity.DimensionTypeEntity.FullyQualifiedDatabaseObjectName, attribute.AttributeID);
            using (SqlCommand cmd = new SqlCommand(commandText, attribute.AttributeGroup.Entity.Schema.Repository.Connection)) {
                cmd.Parameters.AddWithValue("@attribute_name", attribute.DatabaseObjectName ?? string.Empty);
                cmd.ExecuteNonQuery();
                return attribute;
            }
        }

        public Attribute DropDimensionType(Attribute attribute) {
            // Removes that attribute's row from the dimension type table by attribute_id, e.g.
            // 'delete T where attribute_id = 42'.
            string commandText = string.Format("delete {0} where {1} = {2}",
                                      attribute.AttributeGroup.Entity.DimensionTypeEntity.FullyQualifiedDatabaseObjectName,
                                      ATTRIBUTE_ID_FIELD_NAME,
                                      attribute.AttributeID);
            using (SqlCommand cmd = new SqlCommand(commandText, attribute.AttributeGroup.Entity.Schema.Repository.Connection)) {
                cmd.ExecuteNonQuery();
                return attribute;
            }
        }

        #endregion

        /// <summary>
        /// Creates a table and its procedures for each group that has a physical entity. The fact
        /// table gets the versioning column only when the entity has no master entity; all other
        /// tables, and the fact table of an entity that has a master, are created without it.
        /// </summary>
        public Entity CreateLogicalEntity(Entity entity) {

            foreach (AttributeGroup attributeGroup in entity.AttributeGroups) {
                if (attributeGroup.PhysicalEntity != null) {
                    if (attributeGroup.PhysicalEntity.EntityID == entity.FactEntity.EntityID && entity.MasterEntity == null) {
                        CreatePhysicalEntity(attributeGroup.PhysicalEntity);
                    }
                    else {
                        CreateEntity(attributeGroup.PhysicalEntity);
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Builds one dimension entity for each data type known to _ddlObjectManager, keyed by that
        /// type's ID. Names follow '{entity}_dim_{type name in lower case}', so entity 'sales' and
        /// a type named 'Text' give 'sales_dim_text'. Two types with the same ID would make
        /// Dictionary.Add throw.
        /// </summary>
        protected Dictionary<DataTypeEnum, Entity> AddDimensionEntities(string entityName) {
            Dictionary<DataTypeEnum, Entity> dimEntities = new Dictionary<DataTypeEnum, Entity>();
            string dimEntityName = null;
            Entity dimEntity = null;
            foreach (DataType dataType in _ddlObjectManager.DataTypes) {
                dimEntityName = string.Format("{0}_dim_{1}", entityName, dataType.DataTypeName.ToLower());
                dimEntity = AddDimensionEntity(dimEntityName, dataType.DataTypeID);
                dimEntities.Add(dataType.DataTypeID, dimEntity);
            }
            return dimEntities;
        }

        #region Entity

        /// <summary>
        /// Adds the entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns></returns>
        public override Entity AddEntity(string entityName) {
            // New entities are made by _ddlObjectManager with this schema's types, set enabled and
            // added to the schema's entity list; no table exists until CreateEntity or
            // CreatePhysicalEntity runs.
            Entity newEntity = this._ddlObjectManager.Create<Entity>(this._schema.SchemaTypes);
            newEntity.Enabled = true;
            newEntity.EntityName = entityName;
            this._schema.Entities.Add(newEntity);
            return newEntity;
        }

        /// <summary>
        /// Copies the entity.
        /// </summary>
        /// <param name="entity">The entity to copy.</param>
        /// <returns></returns>
        public override Entity CopyEntity(Entity entity) {
            // The copy is added to this manager's schema under the same name, and its groups and
            // attributes are rebuilt through the Add methods, so ordinals and data types are set
            // afresh. Relationships are not copied here. CopyRelationship looks entities up by
            // name in the target schema, so entities have to be copied before their relationships.
            Entity newEntity = AddEntity(entity.Name);
            newEntity.EntityLabel = entity.EntityLabel;

            foreach (AttributeGroup attributeGroup in entity.AttributeGroups) {
                // Group flags are passed through, so a copied primary or reference group keeps its
                // role.
                AttributeGroup newAttributeGroup = AddAttributeGroup(newEntity, attributeGroup.AttributeGroupName, attributeGroup.IsFact, attributeGroup.IsPrimary, attributeGroup.IsReference);
                newAttributeGroup.AttributeGroupLabel = attributeGroup.AttributeGroupLabel;
                foreach (Attribute attribute in attributeGroup.Attributes) {
                    // AddAttribute sets mandatory, unique, type and sizes; the remaining flags and
                    // the label are copied after it.
                    Attribute newAttribute = AddAttribute(newAttributeGroup, attribute.AttributeName, attribute.Mandatory, attribute.IsUnique, attribute.DataType.DataTypeID, attribute.Length, attribute.Precision, attribute.Scale);
                    newAttribute.IsPrimary = attribute.IsPrimary;
                    newAttribute.IsIdentity = attribute.IsIdentity;
                    newAttribute.AttributeLabel = attribute.AttributeLabel;
                    newAttribute.IsExternalReference = attribute.IsExternalReference;
                }
            }

            return newEntity;
        }

        /// <summary>
        /// Copies the attribute.
        /// </summary>
        /// <param name="a">The attribute.</param>
        /// <param name="to">The attribute group to add to.</param>
        /// <returns></returns>
        public override Attribute CopyAttribute(Attribute a, AttributeGroup to) {
            // Same attribute copy as in CopyEntity, but into a given group.
            Attribute newAttribute = AddAttribute(to, a.AttributeName, a.Mandatory, a.IsUnique, a.DataType.DataTypeID, a.Length, a.Precision, a.Scale);
            newAttribute.IsPrimary = a.IsPrimary;
            newAttribute.IsIdentity = a.IsIdentity;
            newAttribute.AttributeLabel = a.AttributeLabel;
            newAttribute.IsExternalReference = a.IsExternalReference;
            return newAttribute;
        }

        /// <summary>
        /// Copies the attribute.
        /// </summary>
        /// <param name="a">The attribute to copy.</param>
        /// <param name="to">The entity to add to.</param>
        /// <returns></returns>
        public override Attribute CopyAttribute(Attribute a, Entity to) {
            // The copy lands in the entity's default group named after the entity, which
            // AddAttribute creates when it is missing.
            Attribute newAttribute = AddAttribute(to, a.AttributeName, a.Mandatory, a.IsUnique, a.DataType.DataTypeID, a.Length, a.Precision, a.Scale);
            newAttribute.IsPrimary = a.IsPrimary;
            newAttribute.IsIdentity = a.IsIdentity;
            newAttribute.AttributeLabel = a.AttributeLabel;
            newAttribute.IsExternalReference = a.IsExternalReference;
            return newAttribute;
        }

        /// <summary>
        /// Copies the attribute groups.
        /// </summary>
        /// <param name="ag">The attribute group.</param>
        /// <param name="to">The entity to add the attribute group to.</param>
        /// <returns></returns>
        public override AttributeGroup CopyAttributeGroup(AttributeGroup ag, Entity to) {
            // Only the group, its flags and its label are copied; its attributes are not and have
            // to be added with CopyAttribute.
            AttributeGroup newAttributeGroup = AddAttributeGroup(to, ag.AttributeGroupName, ag.IsFact, ag.IsPrimary, ag.IsReference);
            newAttributeGroup.AttributeGroupLabel = ag.AttributeGroupLabel;

            return newAttributeGroup;
        }

        /// <summary>
        /// Copies the relationship.
        /// </summary>
        /// <param name="relationship">The relationship.</param>
        /// <param name="toSchema">To schema.</param>
        /// <returns></returns>
        public override Relationship CopyRelationship(Relationship relationship, Schema toSchema) {
            Entity oldChildEntity = relationship.ChildEntity;
            // Parent, child and the child's key column are found by name in the target schema, so
            // both entities must already be there.
            Entity newParentEntity = toSchema.Entities[relationship.ParentEntity.Name];
            Entity newChildEntity = toSchema.Entities[oldChildEntity.Name];
            Attribute newChildAttribute = newChildEntity.Attributes[relationship.ChildAttribute.Name];

            // If the child already has the key column, the relationship reuses it. Otherwise
            // AddRelationship adds a reference group and a column modelled on the parent's first
            // key attribute.
            Relationship newRelationship = newChildAttribute != null
                                            ? AddRelationship(newParentEntity, newChildAttribute)
                                            : AddRelationship(newParentEntity, newChildEntity);

            // The associate link is kept only when the target schema already holds a relationship
            // of that name, so the result depends on the order in which relationships are copied.
            if (relationship.AssociateRelationship != null && toSchema.Relationships.Contains(relationship.AssociateRelationship.Name)) {
                newRelationship.AssociateRelationship =
                    toSchema.Relationships[relationship.AssociateRelationship.Name];
            }

            return newRelationship;
        }

        /// <summary>
        /// Removes the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public override bool RemoveEntity(Entity entity) {
            // Deletes only the metadata object; the table stays until DropEntity. Always returns
            // true.
            _ddlObjectManager.Delete(entity);

            return true;
        }
        #endregion

        #region Attribute Group
        /// <summary>
        /// Adds the attribute group.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="attributeGroupName">Name of the attribute group.</param>
        /// <returns></returns>
        public override AttributeGroup AddAttributeGroup(Entity entity, string attributeGroupName) {
            // Plain group: not fact, not primary, not reference.
            return AddAttributeGroup(entity, attributeGroupName, false, false, false);
        }

        /// <summary>
        /// Adds the attribute group.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="attributeGroupName">Name of the attribute group.</param>
        /// <param name="isFact">if set to <c>true</c> [is fact].</param>
        /// <param name="isPrimary">if set to <c>true</c> [is primary].</param>
        /// <param name="isReference">if set to <c>true</c> [is reference].</param>
        /// <returns></returns>
        public AttributeGroup AddAttributeGroup(Entity entity, string attributeGroupName, bool isFact, bool isPrimary, bool isReference) {
            AttributeGroup newAttributeGroup = this._ddlObjectManager.Create<AttributeGroup>(this._schema.SchemaTypes);
            newAttributeGroup.AttributeGroupName = attributeGroupName;
            newAttributeGroup.IsFact = isFact;
            newAttributeGroup.IsPrimary = isPrimary;
            newAttributeGroup.IsReference = isReference;
            // Ordinal is one past the current count, so the first group gets 1. The procedure
            // builders sort groups by this value.
            newAttributeGroup.Ordinal = entity.AttributeGroups.Count + 1;
            entity.AttributeGroups.Add(newAttributeGroup);

            return newAttributeGroup;
        }

        /// <summary>
        /// Removes the attribute group.
        /// </summary>
        /// <param name="attributeGroup">The attribute group.</param>
        /// <returns></returns>
        public override bool RemoveAttributeGroup(AttributeGroup attributeGroup) {
            // Removes the group from metadata only; its columns stay until DropAttributeGroup.
            _ddlObjectManager.Delete(attributeGroup);

            return true;
        }
        #endregion

        #region Attribute
        /// <summary>
        /// Adds the attribute.
        /// </summary>
        /// <param name="attributeGroup">The attribute group.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns></returns>
        public override Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName) {
            // Defaults: optional, not unique, Text type, no sizes, and included in difference
            // checks.
            return AddAttribute(attributeGroup, attributeName, false, false, DataTypeEnum.Text, null, null, null, false);
        }

        /// <summary>
        /// Adds the attribute.
        /// </summary>
        /// <param name="attributeGroup">The attribute group.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="mandatory">if set to <c>true</c> [mandatory].</param>
        /// <param name="isUnique">if set to <c>true</c> [is unique].</param>
        /// <param name="dataTypeID">The data type ID.</param>
        /// <param name="length">The length.</param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The scale.</param>
        /// <returns></returns>
        public override Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName, bool mandatory, bool isUnique, DataTypeEnum dataTypeID, long? length, long? precision, long? scale) {
            // Forwards with isExcludedFromDifferenceChecks set to false.
            return AddAttribute(attributeGroup, attributeName, mandatory, isUnique, dataTypeID, length, precision, scale, false);
        }

        /// <summary>
        /// Adds the attribute.
        /// </summary>
        /// <param name="attributeGroup">The attribute group.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="mandatory">if set to <c>true</c> [mandatory].</param>
        /// <param name="isUnique">if set to <c>true</c> [is unique].</param>
        /// <param name="dataTypeID">The data type ID.</param>
        /// <param name="length">The length.</param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The scale.</param>
        /// <returns></returns>
        public Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName, bool mandatory, bool isUnique, DataTypeEnum dataTypeID, long? length, long? precision, long? scale, bool isExcludedFromDifferenceChecks) {
            Attribute newAttribute = this._ddlObjectManager.Create<Attribute>(this._schema.SchemaTypes);
            newAttribute.AttributeName = attributeName;
            newAttribute.Mandatory = mandatory;
            // Ordinal counts within the group, so the third attribute added gets 3.
            newAttribute.Ordinal = attributeGroup.Attributes.Count + 1;
            newAttribute.IsUnique = isUnique;
            newAttribute.Length = length;
            newAttribute.Precision = precision;
            newAttribute.Scale = scale;
            // The data type is looked up by enum member name: DataTypeEnum.Number looks up the
            // entry keyed 'Number'. The DataTypes collection must hold a matching entry.
            newAttribute.DataType = _ddlObjectManager.DataTypes[Enum.GetName(typeof(DataTypeEnum), dataTypeID)];
            newAttribute.IsExcludedFromDifferenceChecks = isExcludedFromDifferenceChecks;
            attributeGroup.Attributes.Add(newAttribute);

            return newAttribute;
        }

        /// <summary>
        /// Adds the attribute.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="mandatory">if set to <c>true</c> [mandatory].</param>
        /// <param name="isUnique">if set to <c>true</c> [is unique].</param>
        /// <param name="dataTypeID">The data type ID.</param>
        /// <param name="length">The length.</param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The scale.</param>
        /// <returns></returns>
        public Attribute AddAttribute(Entity entity, string attributeName, bool mandatory, bool isUnique, DataTypeEnum dataTypeID, long? length, long? precision, long? scale) {
            return AddAttribute(entity, attributeName, mandatory, isUnique, dataTypeID, length, precision, scale, false);
        }

        public Attribute AddAttribute(Entity entity, string attributeName, bool mandatory, bool isUnique, DataTypeEnum dataTypeID, long? length, long? precision, long? scale, bool isExcludedFromDifferenceChecks) {
            // An entity-level attribute goes into a group named exactly like the entity, made on
            // first use, so repeated calls share one group.
            if (!entity.AttributeGroups.Contains(entity.EntityName)) {
                AddAttributeGroup(entity, entity.EntityName);
            }
            AttributeGroup ag = entity.AttributeGroups[entity.EntityName];

            return AddAttribute(ag, attributeName, mandatory, isUnique, dataTypeID, length, precision, scale, isExcludedFromDifferenceChecks);
        }

        /// <summary>
        /// Removes the attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns></returns>
        public override bool RemoveAttribute(Attribute attribute) {
            // Metadata only, like RemoveEntity; DropAttribute removes the column.
            _ddlObjectManager.Delete(attribute);

            return true;
        }
        #endregion

        #region Add Types

        /// <summary>
        /// Adds the schema.
        /// </summary>
        /// <param name="schemaName">Name of the schema.</param>
        /// <param name="additionalSchemaTypes">The additional schema types.</param>
        /// <returns></returns>
        public override Schema AddSchema(string schemaName, SchemaTypeCollection additionalSchemaTypes) {
            // Every new schema gets the PDM schema type from the object manager plus any extra
            // types passed in; null extra types means PDM only.
            SchemaTypeCollection schemaTypes = new SchemaTypeCollection(_ddlObjectManager.SchemaTypes.Where(st => st.SchemaTypeID == SCHEMA_TYPE), this._ddlObjectManager, false);
            if (additionalSchemaTypes != null) {
                foreach (SchemaType st in additionalSchemaTypes) {
                    schemaTypes.Add(st);
                }
            }

            return AddSchema(schemaTypes, schemaName);
        }

        /// <summary>
        /// Adds the schema.
        /// </summary>
        /// <param name="schemaName">Name of the schema.</param>
        /// <returns></returns>
        public override Schema AddSchema(string schemaName) {
            return AddSchema(schemaName, null);
        }

        /// <summary>
        /// Adds the relationship.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        /// <returns></returns>
        public Relationship AddRelationship(Entity parent, Entity child) {
            // The child's new reference column copies the name, mandatory flag, type and sizes of
            // the parent's first primary key attribute. The relationship is named
            // 'fk_{child}_{parent}' from database names: parent 'order' keyed by ac_id and child
            // 'order_line' give 'fk_order_line_order' with a child column 'ac_id'. The parent
            // needs at least one primary key attribute.
            Attribute primaryKeyAttribute = parent.PrimaryKeyAttributes[0];
            string relationshipName = string.Format("fk_{0}_{1}", child.DatabaseObjectName, parent.DatabaseObjectName);
            return AddRelationship(parent, child, relationshipName, primaryKeyAttribute.DatabaseObjectName, primaryKeyAttribute.Mandatory, primaryKeyAttribute.DataType.DataTypeID, primaryKeyAttribute.Length, primaryKeyAttribute.Precision, primaryKeyAttribute.Scale);
        }

        /// <summary>
        /// Adds the relationship.
        /// </summary>
        /// <param name="parentEntity">The parent entity.</param>
        /// <param name="childAttribute">The child attribute.</param>
        /// <returns></returns>
        public override Relationship AddRelationship(Entity parentEntity, Attribute childAttribute) {
            // Unlike the other overloads, this one adds no group or column: the child attribute
            // already exists, and its entity is taken as the child.
            Relationship newRelationship = this._ddlObjectManager.Create<Relationship>(this._schema.SchemaTypes);
            Entity child = childAttribute.AttributeGroup.Entity;
            string relationshipName = string.Format("fk_{0}_{1}",child.DatabaseObjectName, parentEntity.DatabaseObjectName);
            
            newRelationship.RelationshipName = relationshipName;
            newRelationship.ParentEntity = parentEntity;
            newRelationship.ChildAttribute = childAttribute;

            // The relationship is registered on both sides so either entity can reach it.
            parentEntity.ChildRelationships.Add(newRelationship);
            child.ParentRelationships.Add(newRelationship);

            return newRelationship;
        }

        /// <summary>
        /// Adds the relationship.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        /// <param name="relationshipName">Name of the relationship.</param>
        /// <param name="childAttributeName">Name of the child attribute.</param>
        /// <param name="mandatory">if set to <c>true</c> [mandatory].</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="length">The length.</param>
        /// <param name="precision">The precision.</param>
        /// <param name="scale">The scale.</param>
        /// <returns></returns>
        public Relationship AddRelationship(Entity parent, Entity child, string relationshipName, string childAttributeName, bool mandatory, DataTypeEnum dataTypeID, long? length, long? precision, long? scale) {
            Relationship newRelationship = this._ddlObjectManager.Create<Relationship>(this._schema.SchemaTypes);

            newRelationship.RelationshipName = relationshipName;
            newRelationship.ParentEntity = parent;

            // Each relationship gets its own reference group named after it and flagged
            // IsReference, holding only the new child column. The column is never unique, because
            // many child rows may point to one parent.
            AttributeGroup attributeGroup = AddAttributeGroup(child, newRelationship.RelationshipName, false, false, true);
            newRelationship.ChildAttribute = AddAttribute(attributeGroup, childAttributeName, mandatory, false, dataTypeID, length, precision, scale);

            parent.ChildRelationships.Add(newRelationship);
            child.ParentRelationships.Add(newRelationship);

            return newRelationship;
        }

        /// <summary>
        /// Adds the fact entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="logicalPrimaryKey">The logical primary key.</param>
        /// <returns></returns>
        private Entity AddFactEntity(string entityName, Attribute logicalPrimaryKey) {
            // Used when the key is the plain row id rather than an identity.
            return AddFactEntity(entityName, null, false, logicalPrimaryKey);
        }

        /// <summary>
        /// Adds the fact entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="identityAttribute">The identity attribute.</param>
        /// <param name="isPrimaryKeyIdentity">if set to <c>true</c> [is primary key identity].</param>
        /// <param name="logicalPrimaryKey">The logical primary key.</param>
        /// <returns></returns>
        private Entity AddFactEntity(string entityName, Attribute identityAttribute, bool isPrimaryKeyIdentity, Attribute logicalPrimaryKey) {
            Entity newEntity = AddEntity(entityName);

            // The key group 'pk_{table}' is flagged primary; CreateTable uses it for the primary
            // key index and its name.
            AttributeGroup factPK = AddAttributeGroup(newEntity, string.Format("pk_{0}", newEntity.DatabaseObjectName), false, true, false);
            if (identityAttribute == null) {
                // Without an identity attribute the key is a mandatory Number column named ac_id,
                // and it is an identity only if the caller asks for one.
                Attribute newPK = AddAttribute(factPK, ROW_ID_FIELD_NAME, true, false, DataTypeEnum.Number, null, null, null);
                newPK.IsPrimary = true;
                newPK.IsIdentity = isPrimaryKeyIdentity;
                if (logicalPrimaryKey != null) {
                    // The logical key now points at the physical key, so later code can find it.
                    logicalPrimaryKey.PhysicalAttribute = newPK;
                }
            } else {
                // With an identity attribute, its name, mandatory flag, type and sizes are copied,
                // and the key is always an identity.
                Attribute newPK = AddAttribute(factPK, identityAttribute.DatabaseObjectName, identityAttribute.Mandatory, false, identityAttribute.DataType.DataTypeID, identityAttribute.Length, identityAttribute.Precision, identityAttribute.Scale);
                newPK.IsPrimary = true;
                newPK.IsIdentity = true;
                if (logicalPrimaryKey != null) {
                    logicalPrimaryKey.PhysicalAttribute = newPK;
                }
            }
            // An empty fact group is added after the key group, so it gets ordinal 2.
            AddAttributeGroup(newEntity, string.Format("{0}_{1}", newEntity.DatabaseObjectName, REF_ID_FIELD_NAME), true, false, false);

            return newEntity;
        }

        /// <summary>
        /// Builds and creates a view that turns a dimension table's name/value rows into one row
        /// per ac_id with one column per attribute. Any existing view with the same name is dropped
        /// first.
        /// </summary>
        private View CreateDimensionPivotView(Entity logicalEntity, Entity dimEntity, List<Attribute> dimEntityAttributes) {
            string viewText = string.Format("select {1}{0}", Environment.NewLine, ROW_ID_FIELD_NAME);
            // The type name is parsed ignoring case. Boolean dimensions need a separate query
            // because the SQL Server MAX aggregate does not accept bit values.
            if ((DataTypeEnum)Enum.Parse(typeof(DataTypeEnum), dimEntity.DataType.DataTypeName, true) == DataTypeEnum.Boolean) {
                foreach (Attribute dimEntityAttribute in dimEntityAttributes) {
                    // Each attribute becomes "cast(max(case when attribute_name = 'color' then
                    // cast(attribute_value as tinyint) end) as bit) [color]", so for each row id
                    // the flag is taken from the row with that name and returned as a bit.
                    viewText += string.Format(", cast(max(case when {2} = '{0}' then cast({3} as tinyint) end) as bit) [{0}]{1}",
                                                  dimEntityAttribute.DatabaseObjectName,
                                                  Environment.NewLine,
                                                  ATTRIBUTE_NAME_FIELD_NAME,
                                                  ATTRIBUTE_VALUE_FIELD_NAME);
                }
                // Without a dimension type table, the attribute names come from
                // mdm.get_dimension_entity_attributes called with the entity ID and the Boolean
                // type number; otherwise they come from the dimension type table.
                if (logicalEntity.DimensionTypeEntity == null) {
                    viewText += string.Format("from mdm.get_dimension_entity_attributes({0},{1}) dt{2}",
                        logicalEntity.EntityID,
                        Convert.ToInt64(DataTypeEnum.Boolean),
                        Environment.NewLine);
                }
                else {
                    viewText += string.Format("from {0} dt{1}",
                        logicalEntity.DimensionTypeEntity.FullyQualifiedDatabaseObjectName,
                        Environment.NewLine);
                }
                // Dimension rows are matched to names through attribute_id, and grouping by ac_id
                // folds them into one row.
                viewText += string.Format("inner join {0} d on d.{2} = dt.{2}{1}",
                                              dimEntity.FullyQualifiedDatabaseObjectName,
                                              Environment.NewLine,
                                              ATTRIBUTE_ID_FIELD_NAME);
                viewText += string.Format("{0}group by {1}",
                                              Environment.NewLine,
                                              ROW_ID_FIELD_NAME);
            }
            else {
                // Other types use PIVOT; each name is bracketed once and used both in the select
                // list and in the IN list.
                List<string> dimAttributeNames = new List<string>();
                foreach (Attribute dimEntityAttribute in dimEntityAttributes) {
                    dimAttributeNames.Add(string.Format("[{0}]", dimEntityAttribute.DatabaseObjectName));
                }
                viewText += ",";
                viewText += string.Join(string.Format(",{0}", Environment.NewLine), dimAttributeNames.ToArray());
                viewText += string.Format(" from {0}", Environment.NewLine);
                // For attributes color and size the text reads 'select ac_id, [color], [size] from
                // (select d.ac_id, dt.attribute_name, d.attribute_value from ... dt inner join D d
                // on d.attribute_id = dt.attribute_id) dim pivot (max(attribute_value) for
                // attribute_name in ([color], [size])) pvt'.
                viewText += string.Format("(select d.{1}, dt.{2}, d.{3}{0}", Environment.NewLine,
                                              ROW_ID_FIELD_NAME,
                                              ATTRIBUTE_NAME_FIELD_NAME,
                                              ATTRIBUTE_VALUE_FIELD_NAME);
                if (logicalEntity.DimensionTypeEntity == null) {
                    // In this branch the function gets the dimension's own data type number rather
                    // than Boolean.
                    viewText += string.Format("from mdm.get_dimension_entity_attributes({0},{1}) dt{2}",
                        logicalEntity.EntityID,
                        Convert.ToInt64(dimEntity.DataType.DataTypeID),
                        Environment.NewLine);
                }
                else {
                    viewText += string.Format("from {0} dt{1}",
                        logicalEntity.DimensionTypeEntity.FullyQualifiedDatabaseObjectName,
                        Environment.NewLine);
                }
                viewText += string.Format("inner join {0} d on d.{2} = dt.{2}) dim{1}",
                                              dimEntity.FullyQualifiedDatabaseObjectName,
                                              Environment.NewLine,
                                              ATTRIBUTE_ID_FIELD_NAME);
                viewText += string.Format("pivot (max({2}) for {1} in {0}",
                                              Environment.NewLine,
                                              ATTRIBUTE_NAME_FIELD_NAME,
                                              ATTRIBUTE_VALUE_FIELD_NAME);
                viewText += string.Format("({0})) pvt",
                                              string.Join(string.Format(",{0}", Environment.NewLine), dimAttributeNames.ToArray()));
            }

            // The view is named '{dimension table}_view', e.g. 'sales_dim_text_view', and lives in
            // this manager's database schema.
            string viewName = string.Format("{0}_view", dimEntity.DatabaseObjectName);
            if (this._database.Views[viewName, this._databaseSchema.Name] != null) {
                this._database.Views[viewName, this._databaseSchema.Name].Drop();
            }
            View pivotView = new View(this._database, viewName, this._databaseSchema.Name);
            // With TextMode false, SMO writes the create statement itself and TextBody holds only
            // the select.
            pivotView.TextMode = false;
            pivotView.TextBody = viewText;
            pivotView.Create();

            return pivotView;
        }

        /// <summary>
        /// Adds the dimension type entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <returns></returns>
        private Entity AddDimensionTypeEntity(string entityName) {
            Entity entity = AddEntity(entityName);
            // Dimension type tables are keyed by attribute_id, a mandatory, unique Number.
            AttributeGroup pk = AddAttributeGroup(entity, string.Format("pk_{0}", entity.DatabaseObjectName), false, true, false);
            Attribute attribute = AddAttribute(pk, ATTRIBUTE_ID_FIELD_NAME, true, true, DataTypeEnum.Number, null, null, null);
            attribute.IsPrimary = true;

            AttributeGroup fact = AddAttributeGroup(entity, string.Format("{0}_fact", entity.EntityName), true, false, false);
            // attribute_name is unique Text of length 128, so each name appears once;
            // CreateDimensionType fills this table positionally.
            attribute = AddAttribute(fact, ATTRIBUTE_NAME_FIELD_NAME, true, true, DataTypeEnum.Text, 128, null, null);
            attribute.IsUnique = true;
            entity.IsDimensionType = true;

            return entity;
        }

        /// <summary>
        /// Adds the dimension entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <returns></returns>
        private Entity AddDimensionEntity(string entityName, DataTypeEnum dataTypeID) {
            Entity entity = AddEntity(entityName);
            // The key group holds ac_id and attribute_id, each indexed, not unique and not
            // clustered, so one row id can carry many attributes and one attribute can have many
            // row ids.
            AttributeGroup pk = AddAttributeGroup(entity, string.Format("pk_{0}", entity.EntityName), false, true, false);
            Attribute attribute = AddAttribute(pk, ROW_ID_FIELD_NAME, true, false, DataTypeEnum.Number, null, null, null);
            attribute.IsUnique = false;
            attribute.IsIndex = true;
            attribute.IsClustered = false;

            attribute = AddAttribute(pk, ATTRIBUTE_ID_FIELD_NAME, true, false, DataTypeEnum.Number, null, null, null);
            attribute.IsUnique = false;
            attribute.IsIndex = true;
            attribute.IsClustered = false;

            // The dimension's data type is kept on the entity; CreateDimensionPivotView reads it
            // to pick its query.
            entity.DataType = _ddlObjectManager.DataTypes[Enum.GetName(typeof(DataTypeEnum), dataTypeID)];

            AttributeGroup fact = AddAttributeGroup(entity, string.Format("{0}_fact", entity.EntityName), true, false, false);
            // attribute_value is optional and takes the dimension's type, e.g. Number for a Number
            // dimension.
            AddAttribute(fact, ATTRIBUTE_VALUE_FIELD_NAME, false, false, dataTypeID, null, null, null);

            return entity;
        }

        /// <summary>
        /// Prefers the first group flagged primary and returns its whole attribute list. If there
        /// is none, it gathers the attributes flagged IsPrimary from every group, and the result
        /// may be empty.
        /// </summary>
        private static AttributeCollection GetPrimaryKeyAttributes(Entity entity) {
            AttributeGroup primaryKey = entity.AttributeGroups.FirstOrDefault(ag => ag.IsPrimary);
            if (primaryKey != null) {
                return primaryKey.Attributes;
            }

            AttributeCollection attributes = new AttributeCollection();
            foreach (AttributeGroup attributeGroup in entity.AttributeGroups) {
                foreach (Attribute attribute in attributeGroup.Attributes) {
                    if (attribute.IsPrimary) {
                        attributes.Add(attribute);
                    }
                }
            }

            return attributes;
        }
        #endregion

        #region Create Objects

        /// <summary>
        /// Creates the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public override Entity CreateEntity(Entity entity) {
            // Drops and rebuilds the table without the versioning column, then regenerates its
            // procedures.
            CreateTable(entity, false);
            CreateCommands(entity);
            return entity;
        }

        /// <summary>
        /// Creates the physical entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public Entity CreatePhysicalEntity(Entity entity) {
            // Same as CreateEntity, but the versioning column is added as the last column.
            CreateTable(entity, true);
            CreateCommands(entity);
            return entity;
        }

        /// <summary>
        /// Creates the commands.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void CreateCommands(Entity entity) {
            // Each builder drops and recreates its procedure, and the names are stored so that
            // DropEntity can drop them later.
            entity.InsertCommandName = CreateInsertCommand(entity).Name;
            entity.DeleteCommandName = CreateDeleteCommand(entity).Name;
            entity.UpdateCommandName = CreateUpdateCommand(entity).Name;
        }

        /// <summary>
        /// Creates the insert command.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        private StoredProcedure CreateInsertCommand(Entity entity) {
            // The procedure is named '{table}_insert', e.g. 'customer_main_insert'; an existing
            // one is dropped first.
            string commandName = string.Format("{0}_insert", entity.DatabaseObjectName);
            var command = _database.StoredProcedures[commandName, _databaseSchema.Name];
            if (command != null) {
                command.Drop();
            }
            command = new StoredProcedure(_database, commandName, _databaseSchema.Name);
            // The procedure is created with ANSI_NULLS and QUOTED_IDENTIFIER off. With TextMode
            // false, SMO builds the header from the parameter list.
            command.AnsiNullsStatus = false;
            command.QuotedIdentifierStatus = false;
            command.TextMode = false;

            List<string> columnNames = new List<string>();
            List<string> parameterNames = new List<string>();
            string outputParameter = null;

            // Parameters follow group ordinal, then attribute ordinal, with one per attribute
            // named '@' plus its database name.
            foreach (var attributeGroup in entity.AttributeGroups.OrderBy(eag => eag.Ordinal)) {
                foreach (var attribute in attributeGroup.Attributes.OrderBy(aga => aga.Ordinal)) {
                    StoredProcedureParameter pdmObjectParameter = new StoredProcedureParameter(command, string.Format("@{0}", attribute.DatabaseObjectName));
                    pdmObjectParameter.DataType = _attribute.GetSQLDataType(attribute.Data);
                    // An identity attribute becomes an output parameter and is left out of the
                    // insert list, so the database assigns its value.
                    if (attribute.IsIdentity) {
                        pdmObjectParameter.IsOutputParameter = true;
                        outputParameter = pdmObjectParameter.Name;
                    }
                    else {
                        // Column names pass through ToDatabaseSafeObjectName; parameter names keep
                        // the raw database name.
                        columnNames.Add(attribute.DatabaseObjectName.ToDatabaseSafeObjectName());
                        parameterNames.Add(pdmObjectParameter.Name);
                    }
                    command.Parameters.Add(pdmObjectParameter);
                }
            }

            string commandBody = string.Format("begin{0}", Environment.NewLine);
            commandBody += string.Format("declare @err int,{0}@tran_count int{0}", Environment.NewLine);
            commandBody += string.Format("select @tran_count = @@trancount{0}", Environment.NewLine);
            commandBody += string.Format("begin tran{0}", Environment.NewLine);
            var tableName = entity.FullyQualifiedDatabaseObjectName;
            // Example: ac_id as identity and name give 'insert T(name) values(@name)' followed by
            // 'select @ac_id = scope_identity()'. With only an identity column, 'insert T default
            // values' is used.
            if (columnNames.Count > 0) {
                commandBody += string.Format("insert {0}({1}){2}", tableName, string.Join(", ", columnNames.ToArray()), Environment.NewLine);
                commandBody += string.Format("values({0}){1}", string.Join(", ", parameterNames.ToArray()), Environment.NewLine);
            }
            else {
                commandBody += string.Format("insert {0} default values{1}", tableName, Environment.NewLine);
            }

            // When an error occurs the procedure returns the error code, rolling back first only
            // when no transaction was open on entry; a caller's transaction is left to the caller.
            commandBody += string.Format("select @err = @@error{0}if @err <> 0 begin if @tran_count = 0 rollback transaction return @err end{0}", Environment.NewLine);
            if (outputParameter != null) {
                commandBody += string.Format("select {0} = scope_identity(){1}", outputParameter, Environment.NewLine);
            }
            commandBody += string.Format("commit tran{0}", Environment.NewLine);
            commandBody += string.Format("end");

            command.TextBody = commandBody;
            command.Create();

            return command;
        }

        /// <summary>
        /// Creates the update command.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        private StoredProcedure CreateUpdateCommand(Entity entity) {
            // The procedure is named '{table}_update'. It sets every non-key column from its
            // parameter for the row matched on all key columns.
            string commandName = string.Format("{0}_update", entity.DatabaseObjectName);
            var command = _database.StoredProcedures[commandName, _databaseSchema.Name];
            if (command != null) {
                command.Drop();
            }
            command = new StoredProcedure(_database, commandName, _databaseSchema.Name);
            command.AnsiNullsStatus = false;
            command.QuotedIdentifierStatus = false;
            command.TextMode = false;

            List<string> whereClauseColumnNames = new List<string>();
            List<string> whereClauseParameterNames = new List<string>();
            List<string> updateColumnNames = new List<string>();
            List<string> updateParameterNames = new List<string>();

            foreach (var attributeGroup in entity.AttributeGroups.OrderBy(eag => eag.Ordinal)) {
                foreach (var attribute in attributeGroup.Attributes.OrderBy(aga => aga.Ordinal)) {
                    var columnName = attribute.DatabaseObjectName.ToDatabaseSafeObjectName();
                    var paramName = attribute.DatabaseObjectName;

                    StoredProcedureParameter pdmObjectParameter = new StoredProcedureParameter(command, string.Format("@{0}", attribute.DatabaseObjectName));
                    pdmObjectParameter.DataType = _attribute.GetSQLDataType(attribute.Data);

                    // A column is a key if its group is primary or it is flagged primary; every
                    // attribute, key or not, becomes a parameter.
                    if (attributeGroup.IsPrimary || attribute.IsPrimary) {
                        whereClauseColumnNames.Add(columnName);
                        whereClauseParameterNames.Add(paramName);
                    }
                    else {
                        updateColumnNames.Add(columnName);
                        updateParameterNames.Add(paramName);
                    }
                    command.Parameters.Add(pdmObjectParameter);
                }
            }

            string commandBody = string.Format("begin{0}", Environment.NewLine);
            commandBody += string.Format("declare @err int,{0}@tran_count int{0}", Environment.NewLine);
            commandBody += string.Format("select @tran_count = @@trancount{0}", Environment.NewLine);
            commandBody += string.Format("begin tran{0}", Environment.NewLine);
            // Example: key ac_id with columns name and city gives 'update T set name = @name, city
            // = @city where ac_id = @ac_id'. At least one key column is needed when there are
            // non-key columns. With no non-key columns the body only opens and commits a
            // transaction.
            if (updateColumnNames.Count > 0) {
                var tableName = entity.FullyQualifiedDatabaseObjectName;
                commandBody += string.Format("update {0}{1}", tableName, Environment.NewLine);
                commandBody += string.Format("{0}{1}", string.Format("set {0} = @{1}", updateColumnNames[0], updateParameterNames[0]), Environment.NewLine);
                for (int i = 1; i < updateColumnNames.Count; i++) {
                    commandBody += string.Format("{0}{1}", string.Format(", {0} = @{1}", updateColumnNames[i], updateParameterNames[i]), Environment.NewLine);
                }
                commandBody += string.Format("where {0} = @{1}{2}", whereClauseColumnNames[0], whereClauseParameterNames[0], Environment.NewLine);
                for (int i = 1; i < whereClauseColumnNames.Count; i++) {
                    commandBody += string.Format("and {0} = @{1}{2}", whereClauseColumnNames[i], whereClauseParameterNames[i], Environment.NewLine);
                }
                commandBody += string.Format("select @err = @@error{0}if @err <> 0 begin if @tran_count = 0 rollback transaction return @err end{0}", Environment.NewLine);
            }
            commandBody += string.Format("commit tran{0}", Environment.NewLine);
            commandBody += string.Format("end");

            command.TextBody = commandBody;
            command.Create();

            return command;
        }

        /// <summary>
        /// Creates the delete command.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        private StoredProcedure CreateDeleteCommand(Entity entity) {
            // The procedure is named '{table}_delete' and takes only the key columns as
            // parameters.
            string commandName = string.Format("{0}_delete", entity.DatabaseObjectName);
            var command = _database.StoredProcedures[commandName, _databaseSchema.Name];
            if (command != null) {
                command.Drop();
            }
            command = new StoredProcedure(_database, commandName, _databaseSchema.Name);
            command.AnsiNullsStatus = false;
            command.QuotedIdentifierStatus = false;
            command.TextMode = false;

            List<string> columnNames = new List<string>();
            List<string> parameterNames = new List<string>();
            foreach (var attributeGroup in entity.AttributeGroups.OrderBy(eag => eag.Ordinal)) {
                foreach (var attribute in attributeGroup.Attributes.OrderBy(aga => aga.Ordinal)) {
                    if (attributeGroup.IsPrimary || attribute.IsPrimary) {
                        var columnName = attribute.DatabaseObjectName.ToDatabaseSafeObjectName();
                        var paramName = attribute.DatabaseObjectName;

                        StoredProcedureParameter pdmObjectParameter = new StoredProcedureParameter(command, string.Format("@{0}", attribute.DatabaseObjectName));
                        pdmObjectParameter.DataType = _attribute.GetSQLDataType(attribute.Data);
                        columnNames.Add(columnName);
                        parameterNames.Add(paramName);
                        command.Parameters.Add(pdmObjectParameter);
                    }
                }
            }

            string commandBody = string.Format("begin{0}", Environment.NewLine);
            commandBody += string.Format("declare @err int,{0}@tran_count int{0}", Environment.NewLine);
            commandBody += string.Format("select @tran_count = @@trancount{0}", Environment.NewLine);
            commandBody += string.Format("begin tran{0}", Environment.NewLine);
            var tableName = entity.FullyQualifiedDatabaseObjectName;
            // Example: key ac_id gives 'delete T where ac_id = @ac_id', and several keys are
            // joined with 'and'. The entity must have at least one key column, because the where
            // clause starts from the first one.
            commandBody += string.Format("delete {0}{1}", tableName, Environment.NewLine);
            commandBody += string.Format("where {0} = @{1}{2}", columnNames[0], parameterNames[0], Environment.NewLine);
            for (int i = 1; i < columnNames.Count; i++) {
                commandBody += string.Format("and {0} = @{1}{2}", columnNames[i], parameterNames[i], Environment.NewLine);
            }
            commandBody += string.Format("select @err = @@error{0}if @err <> 0 begin if @tran_count = 0 rollback transaction return @err end{0}", Environment.NewLine);
            commandBody += string.Format("commit tran{0}", Environment.NewLine);
            commandBody += string.Format("end");

            command.TextBody = commandBody;
            command.Create();

            return command;
        }

        /// <summary>
        /// Creates the foreign key.
        /// </summary>
        /// <param name="r">The Relationship.</param>
        /// <returns></returns>
        private ForeignKey CreateForeignKey(Relationship r) {
            // Builds a one-column foreign key from the child attribute's column to the parent's
            // first key column, within this manager's database schema; the child table must
            // already exist.
            string parentTableName = r.ParentEntity.DatabaseObjectName;
            string parentColumnName = GetPrimaryKeyAttributes(r.ParentEntity)[0].DatabaseObjectName;
            string childTableName = r.ChildAttribute.AttributeGroup.Entity.DatabaseObjectName;
            string childColumnName = r.ChildAttribute.DatabaseObjectName;

            Table childTable = _database.Tables[childTableName, _databaseSchema.Name];

            ForeignKey fk = new ForeignKey(childTable, r.RelationshipName);
            fk.Columns.Add(new ForeignKeyColumn(fk, childColumnName, parentColumnName));
            fk.ReferencedTableSchema = _databaseSchema.Name;
            fk.ReferencedTable = parentTableName;
            fk.Create();

            return fk;
        }
        #endregion

        #region Update objects

        /// <summary>
        /// Creates the attribute group.
        /// </summary>
        /// <param name="attributeGroup">The attribute group.</param>
        /// <returns></returns>
        public override AttributeGroup CreateAttributeGroup(AttributeGroup attributeGroup) {
            // Attributes are added one column at a time through CreateAttribute, which rebuilds
            // the procedures after each new column.
            foreach (Attribute attribute in attributeGroup.Attributes) {
                CreateAttribute(attribute);
            }
            return attributeGroup;
        }

        /// <summary>
        /// Drops the attribute group.
        /// </summary>
        /// <param name="attributeGroup">The attribute group.</param>
        /// <returns></returns>
        public override bool DropAttributeGroup(AttributeGroup attributeGroup) {
            bool success = true;

            // Keeps going after a failed drop so the other columns are still tried; the result is
            // false if any drop failed.
            foreach (Attribute attribute in attributeGroup.Attributes) {
                if (!DropAttribute(attribute)) {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns></returns>
        public override Attribute CreateAttribute(Attribute attribute) {
            string tableName = attribute.AttributeGroup.Entity.DatabaseObjectName;
            Table table = this._database.Tables[tableName, this._databaseSchema.Name];
            // Nothing happens if the column already exists, so the call can be repeated.
            if (table.Columns[attribute.DatabaseObjectName] == null) {
                // drop the RowVersioning column to ensure that it is the last column in the table
                if (table.Columns[RowVersioningFlagName] == null) {
                    // Without a versioning column the new column is simply appended.
                    table.Columns.Add(CreateColumn(table, attribute));
                }
                else {
                    // handle RowVersioning bit
                    if (table.Columns[RowVersioningFlagName].DefaultConstraint != null) {
                        table.Columns[RowVersioningFlagName].DefaultConstraint.Drop();
                    }

                    table.Columns[RowVersioningFlagName].Drop();
                    table.Columns.Add(CreateColumn(table, attribute));
                    // Alter table after dropping the RowVersioning bit before readding it
                    table.Alter();
                    table.Columns.Add(CreateVersioningColumn(table));
                }

                table.Alter();
                // The table's procedures take every column, so they are made again with the new one.
                CreateCommands(attribute.AttributeGroup.Entity);
            }

            return attribute;
        }

        public override void CreateAttributes(List<Attribute> attributes) {
            // A null or empty list does nothing.
            if (attributes == null || attributes.Count == 0)  return;
            attributes.ForEach(a => CreateAttribute(a));
        }

        public override void CreateAttributeList(List<Attribute> attributes) {
            // Physically a list is created column by column, as CreateAttributes does.
            CreateAttributes(attributes);
        }

        /// <summary>
        /// Drops the attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns></returns>
        public override bool DropAttribute(Attribute attribute) {
            // Drops the column named by the attribute from its entity's table through the base
            // DropColumn.
            return DropColumn(attribute.AttributeGroup.Entity.DatabaseObjectName, attribute.DatabaseObjectName);
        }
        #endregion

        #region Tables/Columns

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="addVersioningFlag">if set to <c>true</c> [add versioning flag].</param>
        /// <returns></returns>
        private Table CreateTable(Entity entity, bool addVersioningFlag) {
            // Rebuilds a table from metadata. An existing table of that name is dropped first,
            // together with its data; then there is one column per attribute in collection order,
            // and the versioning column comes last if requested.
            string tableName = entity.DatabaseObjectName;

            if (this._database.Tables[tableName, this._databaseSchema.Name] != null) {
                this._database.Tables[tableName, this._databaseSchema.Name].Drop();
            }

            Table table = new Table(this._database, tableName, this._databaseSchema.Name);

            foreach (AttributeGroup ag in entity.AttributeGroups) {
                foreach (Attribute att in ag.Attributes) {
                    table.Columns.Add(CreateColumn(table, att));
                }
            }
            if (addVersioningFlag) {
                table.Columns.Add(CreateVersioningColumn(table));
            }

            // At most one group may be flagged primary, because SingleOrDefault throws when there
            // are two. That group's name becomes the primary key name, and all its attributes
            // become the key columns.
            AttributeGroup primaryAttributeGroup = entity.AttributeGroups.SingleOrDefault(ag => ag.IsPrimary);
            // Attributes flagged unique are gathered for the unique key.
            List<Attribute> attributes = entity.Attributes.Where(a => a.IsUnique).ToList();
            if (primaryAttributeGroup != null) {
                Index index = new Index(table, primaryAttributeGroup.AttributeGroupName);
                table.Indexes.Add(index);
                foreach (Attribute attribute in primaryAttributeGroup.Attributes) {
                    index.IndexedColumns.Add(new IndexedColumn(index, attribute.DatabaseObjectName));
                }
                index.IndexKeyType = IndexKeyType.DriPrimaryKey;
            }
            else {
                // Without a primary group, the attributes flagged IsPrimary in any group form a
                // non-clustered primary key named 'pk_{entity name}'.
                var primaryKeyAttributes = new List<Attribute>();
                foreach (var ag in entity.AttributeGroups) {
                    foreach (Attribute attribute in ag.Attributes) {
                        if (attribute.IsPrimary) {
                            primaryKeyAttributes.Add(attribute);
                        }
                    }
                }

                if (primaryKeyAttributes.Count > 0) {
                    Index index = new Index(table, string.Format("pk_{0}", entity.EntityName));
                    table.Indexes.Add(index);
                    foreach (Attribute attribute in primaryKeyAttributes) {
                        index.IndexedColumns.Add(new IndexedColumn(index, attribute.DatabaseObjectName));
                    }
                    index.IsClustered = false;
                    index.IndexKeyType = IndexKeyType.DriPrimaryKey;
                }
            }
            // Create unique key index
            if (attributes.Count > 0) {
                Index index = new Index(table, string.Format("uk_{0}", entity.EntityName));
                foreach (Attribute attribute in attributes) {
                    index.IndexedColumns.Add(new IndexedColumn(index, attribute.DatabaseObjectName));
                }
                index.IsUnique = true;
                index.IndexKeyType = IndexKeyType.DriUniqueKey;
            }


            table.Create();

            return table;
        }

        /// <summary>
        /// Adds the column.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="pdmObject">The PDM object.</param>
        private void AddColumn(Entity entity, Attribute pdmObject) {
            // Appends one column and alters the table; unlike CreateAttribute, it neither checks
            // for an existing column nor rebuilds the procedures.
            string tableName = entity.DatabaseObjectName;

            Table table = this._database.Tables[tableName, this._databaseSchema.Name];
            table.Columns.Add(CreateColumn(table, pdmObject));

            table.Alter();
        }

        public void CreateMetaData() {
            // Imports every table in this manager's database schema as a new entity, in SMO's
            // table order. Foreign keys become relationships only when the parent entity is
            // already in the repository schema, so a child table read before its parent gets no
            // relationship.
            foreach (Table t in this._database.Tables) {
                if (t.Schema == this._databaseSchema.Name) {
                    CreateMetaData(t);
                }
            }
        }

        public Entity CreateMetaData(string tableName) {
            // Looks the table up under _schema.SchemaName, not under _databaseSchema.Name as the
            // other methods do.
            return CreateMetaData(this._database.Tables[tableName, this._schema.SchemaName]);
        }

        /// <summary>
        /// Builds an entity named after the table: key columns go to a primary group 'pk_{table}',
        /// foreign key columns each go to their own reference group, and the rest go to a fact
        /// group '{entity}_fact'.
        /// </summary>
        public Entity CreateMetaData(Table table) {
            Entity entity = AddEntity(table.Name);
            List<Microsoft.SqlServer.Management.Smo.Column> primaryKeyColumns = new List<Microsoft.SqlServer.Management.Smo.Column>();
            List<Microsoft.SqlServer.Management.Smo.Column> foreignKeyColumns = new List<Microsoft.SqlServer.Management.Smo.Column>();
            List<Microsoft.SqlServer.Management.Smo.Column> otherColumns = new List<Microsoft.SqlServer.Management.Smo.Column>();

            foreach (Microsoft.SqlServer.Management.Smo.Column column in table.Columns) {
                // A column in the primary key counts as a key even if it is also a foreign key, so
                // it gets no relationship.
                if (column.InPrimaryKey) {
                    primaryKeyColumns.Add(column);
                }
                else if (column.IsForeignKey) {
                    foreignKeyColumns.Add(column);
                }
                else {
                    otherColumns.Add(column);
                }
            }

            if (primaryKeyColumns.Count > 0) {
                AttributeGroup primaryKey = AddAttributeGroup(entity, string.Format("pk_{0}", table.Name), false, true, false);
                foreach (Microsoft.SqlServer.Management.Smo.Column c in primaryKeyColumns) {
                    // SMO reports 0 for sizes that do not apply, and these become null; a column
                    // with MaximumLength 50 and zero precision and scale gives length 50 with null
                    // precision and scale.
                    long? maxLength = c.DataType.MaximumLength != 0 ? (long?)c.DataType.MaximumLength : null;
                    long? scale = c.DataType.NumericScale != 0 ? (long?)c.DataType.NumericScale : null;
                    long? precision = c.DataType.NumericPrecision != 0 ? (long?)c.DataType.NumericPrecision : null;
                    // The SMO type is turned into a name by _data_type.GetDataTypeName and parsed
                    // into DataTypeEnum ignoring case; a name with no matching member makes
                    // Enum.Parse throw.
                    var attribute = AddAttribute(primaryKey, c.Name, !c.Nullable, false,
                                                 (DataTypeEnum)Enum.Parse(typeof(DataTypeEnum), _data_type.GetDataTypeName(c.DataType.SqlDataType), true),
                                                 maxLength, precision, scale);
                    attribute.IsPrimary = true;
                    attribute.IsIdentity = c.Identity;
                }
            }

            #region Create Reference attribute groups

            if (foreignKeyColumns.Count > 0) {
                foreach (ForeignKey fc in table.ForeignKeys) {
                    // Only the first column of each foreign key is read. A key whose column is not
                    // in the foreign key list, such as one on a primary key column, is skipped.
                    ForeignKeyColumn fkc = fc.Columns[0];
                    string parentTableName = fc.ReferencedTable;
                    Microsoft.SqlServer.Management.Smo.Column column = table.Columns[fkc.Name];
                    if (foreignKeyColumns.Contains(column)) {

                        // this fk column may be a pk column in the parent table, if so we need 
                        // to get the full name of this column, so look up the parent table
                        Entity parentEntity =
                            this._repository.Schemas[this._schema.SchemaName].Entities.SingleOrDefault(e => e.DatabaseObjectName == parentTableName);
                        // The parent is found by database name among entities already in the
                        // repository schema; if it is not there yet, no relationship is added.
                        if (parentEntity != null) {
                            // Sizes are read as int and widened to long to match AddRelationship.
                            int? maxLength = column.DataType.MaximumLength != 0 ? (int?)column.DataType.MaximumLength : null;
                            int? scale = column.DataType.NumericScale != 0 ? (int?)column.DataType.NumericScale : null;
                            int? precision = column.DataType.NumericPrecision != 0 ? (int?)column.DataType.NumericPrecision : null;

                            // The relationship keeps the database's foreign key name and column
                            // name, and AddRelationship puts the column into its own reference
                            // group.
                            this.AddRelationship(parentEntity, entity, fc.Name, column.Name,
                                            !column.Nullable, (DataTypeEnum)Enum.Parse(typeof(DataTypeEnum), _data_type.GetDataTypeName(column.DataType.SqlDataType), true),
                                            (maxLength == null ? (long?)null : (long)maxLength),
                                            (precision == null ? (long?)null : (long)precision),
                                            (scale == null ? (long?)null : (long)scale));
                        }
                    }
                }
            }

            #endregion

            if (otherColumns.Count > 0) {
                // All remaining columns share one fact group, with ordinals in SMO column order.
                AttributeGroup fact = AddAttributeGroup(entity, string.Format("{0}_fact", entity.EntityName), true, false, false);
                foreach (Microsoft.SqlServer.Management.Smo.Column c in otherColumns) {
                    long? maxLength = c.DataType.MaximumLength != 0 ? (long?)c.DataType.MaximumLength : null;
                    long? scale = c.DataType.NumericScale != 0 ? (long?)c.DataType.NumericScale : null;
                    long? precision = c.DataType.NumericPrecision != 0 ? (long?)c.DataType.NumericPrecision : null;

                    AddAttribute(
                        fact,
                        c.Name,
                        !c.Nullable,
                        false,
                        (DataTypeEnum)Enum.Parse(typeof(DataTypeEnum), _data_type.GetDataTypeName(c.DataType.SqlDataType), true),
                        maxLength, precision, scale);

                }
            }

            // The entity exists in schema metadata only; no table or procedure is changed.
            return entity;
        }
        #endregion

        #endregion
    }
}
