/*
 * Maintains a logical data model on top of a physical one and turns it into SQL Server objects
 * through SMO. Each logical schema is paired with a physical schema, and each logical entity is
 * split into attribute groups whose physical tables are handled by the PhysicalDataModelManager
 * held in _pdmManager. The Add, Copy and Remove methods edit metadata objects made by
 * _ddlObjectManager. The Create methods ask _pdmManager to build tables, then regenerate a
 * flattened view and insert, update and delete procedures for the entity. CreateMetaData works the
 * other way, reading existing tables and keys of the database schema and building entities,
 * attribute groups and relationships from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using Microsoft.SqlServer.Management.Smo;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;
using mr = TALLENEX.TM.Framework.Metadata.Repository;
using Schema = TALLENEX.TM.Framework.DDL.Schema;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    /// <summary>
    /// A logical entity's groups map to physical entities, one of which is the entity's FactEntity.
    /// Generated SQL always treats that fact table as the row source and the other group tables as
    /// 1:1 extensions joined on the physical row id column.
    /// </summary>
    public class LogicalDataModelManager : DataModelManager
    {
		/// <summary>
		/// Builds the physical manager over the schema's PhysicalSchema, so later physical calls
		/// target the schema paired with this logical one.
		/// </summary>
		public LogicalDataModelManager(Schema schema) : base(schema)
		{
			_pdmManager = new PhysicalDataModelManager(_schema.PhysicalSchema);
		}

		/// <summary>
		/// This constructor leaves _pdmManager unset; DropSchema and RemoveSchema test it for null
		/// before they use it.
		/// </summary>
		public LogicalDataModelManager(TALLENEX.TM.Framework.DDL.Repository repository): base(repository) 
		{ }

		public LogicalDataModelManager(string schemaName) :base(schemaName)
		{ 
			_pdmManager = new PhysicalDataModelManager(_schema.PhysicalSchema);
		}

        // The name before the product's rename (AC -> TALLENEX), which the given SQL reads a logical row by: [ac id].
        public static readonly string ROW_ID_FIELD_NAME = "AC ID";
        /// <summary>
        /// Name of the optional text attribute that AddEntity flags with IsExternalReference;
        /// AddRelationship keys child columns to that attribute when a parent has one.
        /// </summary>
        public static readonly string ROW_REF_ID_FIELD_NAME = "EXTERNAL REFERENCE ID";

        /// <summary>
        /// Physical counterpart that every Create, Drop and Remove call here delegates table work
        /// to; it is replaced through PDMManager or by RemoveSchema when it is null.
        /// </summary>
        protected PhysicalDataModelManager _pdmManager;

        internal override PhysicalDataModelManager PDMManager { get { return _pdmManager; } set { _pdmManager = value; } }

        public override Schema AddSchema(string schemaName)
        {
            // Derives the physical schema name by appending an underscore and
            // PhysicalDataModelManager.DEFAULT_NAME to the logical name, so a logical schema
            // "Sales" pairs with "Sales_" followed by that constant.
            return AddSchema(schemaName, string.Format("{0}_{1}", schemaName, PhysicalDataModelManager.DEFAULT_NAME), null);
        }

        /// <summary>
        /// overload so that the physical schema name can be specified
        /// </summary>
        public virtual Schema AddSchema(string schemaName, string physicalSchemaName)
        {
            // Lets the caller choose the physical name instead of the derived one; no extra schema
            // types are added.
            return AddSchema(schemaName, physicalSchemaName, null);
        }

        public override Schema AddSchema(string schemaName, SchemaTypeCollection additionalSchemaTypes)
        {
            // Same derived physical name as the single-argument overload, plus extra schema types
            // for the logical side.
            return AddSchema(schemaName, string.Format("{0}_{1}", schemaName, PhysicalDataModelManager.DEFAULT_NAME), additionalSchemaTypes);
        }

        public virtual Schema AddSchema(string schemaName, string physicalSchemaName, SchemaTypeCollection additionalSchemaTypes)
        {
            // Starts from every known schema type whose ID is Logical; the extra types below are
            // added to this set only.
            SchemaTypeCollection logicalSchemaTypes = new SchemaTypeCollection(_ddlObjectManager.SchemaTypes.Where(st => st.SchemaTypeID == SchemaTypeEnum.Logical), this._ddlObjectManager, false);
            // The physical schema gets only the Physical types, so additionalSchemaTypes never
            // reach it.
            SchemaTypeCollection physicalSchemaTypes = new SchemaTypeCollection(_ddlObjectManager.SchemaTypes.Where(st => st.SchemaTypeID == SchemaTypeEnum.Physical), this._ddlObjectManager, false);
            // add the additionally specified schema types
            if (additionalSchemaTypes != null)
            {
                foreach (SchemaType st in additionalSchemaTypes)
                { logicalSchemaTypes.Add(st); }
            }
            // create the logical schema
            Schema schema = base.AddSchema(logicalSchemaTypes, schemaName);
            // create the physical schema
            Schema physicalSchema = base.AddSchema(physicalSchemaTypes, physicalSchemaName);
            // CreateSchema, RemoveSchema and the constructors later read this link, so a logical
            // schema made here always has its physical partner attached before it is returned.
            schema.PhysicalSchema = physicalSchema;
            return schema;
        }

        // create the phyiscal schema BEFORE the logical schema since the AdditionalSchemaType
        // sets will get resolved like this, this technique should ensure correct schema type
        // resolution.
        public override Microsoft.SqlServer.Management.Smo.Schema CreateSchema(TALLENEX.TM.Framework.DDL.Schema schema, string owner)
        {
            Schema physicalSchema = schema.PhysicalSchema;
            base.CreateSchema(physicalSchema, owner);
            // Returns the SMO schema of the logical side; the SMO schema created for the physical
            // side is not returned.
            return base.CreateSchema(schema, owner);
        }

        public override Entity AddEntity(string entityName)
        {
            // Defaults: a non-identity numeric row id key plus a text external reference column.
            return AddEntity(entityName, true, false, true);
        }

        /// <summary>
        /// Both default columns are placed in an attribute group named after the entity, the same
        /// group that AddAttribute(Entity, ...) fills, so later attributes added by entity land
        /// beside them.
        /// </summary>
        public Entity AddEntity(string entityName, bool defaultPrimaryKeyColumn, bool isPrimaryKeyIdentity, bool defaultExternalReferenceColumn)
        {
            // create the entity
            Entity entity = _ddlObjectManager.Create<Entity>(_schema.SchemaTypes);
            entity.Enabled = true;
            _schema.Entities.Add(entity);
            entity.EntityName = entityName;
            // if true, create default ROW_ID key column
            if (defaultPrimaryKeyColumn)
            {
                // create the attribute group
                AttributeGroup ag = this.AddAttributeGroup(entity, entityName);
                // The key is mandatory, unique and numeric, with no length, precision or scale.
                Attribute primaryKey = this.AddAttribute(ag, ROW_ID_FIELD_NAME, true, true, DataTypeEnum.Number, null, null, null);
                primaryKey.IsPrimary = true;
                primaryKey.IsIdentity = isPrimaryKeyIdentity;
            }
            // if true, create default external row reference column
            if (defaultExternalReferenceColumn)
            {
                AttributeGroup ag = null;
                // When the key column was skipped the entity-named group does not exist yet;
                // otherwise it is reused, so both default columns share one group.
                if (!entity.AttributeGroups.Contains(entityName))
                {
                    ag = this.AddAttributeGroup(entity, entityName);
                }
                else
                {
                    ag = entity.AttributeGroups[entityName];
                }
                // Optional, non-unique text column; only the IsExternalReference flag sets it
                // apart from an ordinary attribute.
                Attribute externalRowRef = this.AddAttribute(ag, ROW_REF_ID_FIELD_NAME, false, false, DataTypeEnum.Text, null, null, null);
                externalRowRef.IsExternalReference = true;
            }
            return entity;
        }

        /// <summary>
        /// removes the entity and all of its related logical attributes...
        /// </summary>
        public override bool RemoveEntity(Entity entity)
        {
            // Physical removal is requested before the metadata object is deleted, while the
            // entity still carries its physical mapping.
            _pdmManager.RemoveLogicalEntity(entity);
            _ddlObjectManager.Delete(entity);
            return true;
        }

        /// <summary>
        /// removes the attribute
        /// </summary>
        public override bool RemoveAttribute(Attribute attribute)
        {
            // Metadata is deleted only when the physical drop reports success; on false the
            // attribute stays in the model and false is returned.
            if (_pdmManager.DropLogicalAttribute(attribute))
            {
                _ddlObjectManager.Delete(attribute);
                // Reloads the object manager after the delete so later lookups no longer see the
                // removed attribute.
                _ddlObjectManager.Refresh();
                return true;
            }
            return false;            
        }

        /// <summary>
        /// Keeps going after a failed attribute so the others are still removed; the result is
        /// false if any single removal failed.
        /// </summary>
        public override bool RemoveAttributeGroup(AttributeGroup attributeGroup)
        {
            bool success = true;
            foreach (Attribute att in attributeGroup.Attributes)
            {
                if (!RemoveAttribute(att))
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// The copy is added to this manager's schema with no default columns, because the copied
        /// attributes already carry the source's key and reference columns, if it had them.
        /// </summary>
        public override Entity CopyEntity(Entity entity)
        {
            // create the new entity
            Entity returnVal = this.AddEntity(entity.Name, false, false, false);

            // copy the entity label
            returnVal.EntityLabel = entity.EntityLabel;

            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // create the new attributeGroup on the new entity.
                AttributeGroup agNew = this.AddAttributeGroup(returnVal, ag.AttributeGroupName);
                // copy the attributeGroup label
                agNew.AttributeGroupLabel = ag.AttributeGroupLabel;

                // for each attribute in the current attributeGroup 
                foreach (var att in ag.Attributes)
                {
                    // add a copy to the new entity.
                    Attribute attNew = this.AddAttribute(agNew, att.AttributeName, att.Mandatory, att.IsUnique,
                        att.DataType.DataTypeID, att.Length, att.Precision, att.Scale);
                    // AddAttribute takes none of these flags, so they are copied after the
                    // attribute exists; dropping these lines would lose the key, identity and
                    // reference roles.
                    attNew.IsPrimary = att.IsPrimary;
                    attNew.IsIdentity = att.IsIdentity;
                    attNew.AttributeLabel = att.AttributeLabel;
                    attNew.IsExternalReference = att.IsExternalReference;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Same copy as in CopyEntity, with the new attribute taking the next ordinal in the target
        /// group.
        /// </summary>
        public override Attribute CopyAttribute(Attribute a, AttributeGroup to)
        {
            Attribute returnVal =  this.AddAttribute(to, a.AttributeName, a.Mandatory, a.IsUnique, a.DataType.DataTypeID, a.Length, a.Precision, a.Scale);
            returnVal.IsPrimary = a.IsPrimary;
            returnVal.IsIdentity = a.IsIdentity;
            returnVal.AttributeLabel = a.AttributeLabel;
            returnVal.IsExternalReference = a.IsExternalReference;
            return returnVal;
        }

        /// <summary>
        /// The entity overload puts the copy in the group named after the target entity, creating
        /// that group if it is missing.
        /// </summary>
        public override Attribute CopyAttribute(Attribute a, Entity to)
        {
            Attribute returnVal = this.AddAttribute(to, a.AttributeName, a.Mandatory, a.IsUnique, a.DataType.DataTypeID, a.Length, a.Precision, a.Scale);
            returnVal.IsPrimary = a.IsPrimary;
            returnVal.IsIdentity = a.IsIdentity;
            returnVal.AttributeLabel = a.AttributeLabel;
            returnVal.IsExternalReference = a.IsExternalReference;
            return returnVal;
        }

        /// <summary>
        /// Copies only the group name and label; its attributes are not copied and must be copied
        /// one by one.
        /// </summary>
        public override AttributeGroup CopyAttributeGroup(AttributeGroup ag, Entity to)
        {
            AttributeGroup returnVal = this.AddAttributeGroup(to, ag.AttributeGroupName);
            returnVal.AttributeGroupLabel = ag.AttributeGroupLabel;
            return returnVal;
        }

		/// <summary>
		/// New groups are made with this manager's schema types, whatever schema the entity came
		/// from.
		/// </summary>
		public override AttributeGroup AddAttributeGroup(Entity entity, string attributeGroupName)
		{
            AttributeGroup attributeGroup = _ddlObjectManager.Create<AttributeGroup>(_schema.SchemaTypes);
			attributeGroup.AttributeGroupName = attributeGroupName;
			// Ordinal is the 1-based position at the end: an entity with 2 groups gives the new
			// group ordinal 3.
			attributeGroup.Ordinal = entity.AttributeGroups.Count + 1;
            attributeGroup.Enabled = true;
			entity.AttributeGroups.Add(attributeGroup);
			return attributeGroup;
		}

        public override Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName)
		{
			// Default attribute: optional, not unique, text, with no length, precision or scale.
			return AddAttribute(attributeGroup, attributeName, false, false, DataTypeEnum.Text, null, null, null);
		}

        /// <summary>
        /// Routes the attribute into the group named after the entity, creating that group first so
        /// the indexer below finds it.
        /// </summary>
        public virtual Attribute AddAttribute(Entity entity, string attributeName, bool mandatory, bool isUnique,
            DataTypeEnum dataTypeID, long? length, long? precision, long? scale)
        {
            // if attribute group for entity name doesn't exist, create it.
			if(!entity.AttributeGroups.Contains(entity.EntityName))
			{
				AddAttributeGroup(entity, entity.EntityName);
			}
			AttributeGroup attributeGroup = entity.AttributeGroups[entity.EntityName];
            return AddAttribute(attributeGroup, attributeName, mandatory, isUnique, dataTypeID, length, precision, scale);
        }

		/// <summary>
		/// Core attribute factory that every other Add and Copy overload ends in; it only builds
		/// metadata and touches no database object.
		/// </summary>
		public override Attribute AddAttribute(AttributeGroup attributeGroup, string attributeName, bool mandatory, 
			bool isUnique, DataTypeEnum dataTypeID, long? length, long? precision, long? scale)
		{
            // time the performance of this method
            LoggingManager lm = LoggingManager.LogGalveVoPerformance();
            // try/finally disposes the performance logger even when creation or the data type
            // lookup throws.
            try
            {

                Attribute attribute = _ddlObjectManager.Create<Attribute>(_schema.SchemaTypes);


                attribute.AttributeName = attributeName;
                attribute.Mandatory = mandatory;
                // Ordinal is the next 1-based position in the group: a group holding 4 attributes
                // gives 5.
                attribute.Ordinal = attributeGroup.Attributes.Count + 1;
                attribute.IsUnique = isUnique;
                attribute.Length = length;
                attribute.Precision = precision;
                attribute.Scale = scale;
                // The data type is looked up by the enum member's name, so DataTypeEnum.Text looks
                // up "Text"; each enum value used here needs a data type of the same name in
                // _ddlObjectManager.DataTypes.
                attribute.DataType = _ddlObjectManager.DataTypes[Enum.GetName(typeof(DataTypeEnum), dataTypeID)];
                attribute.Enabled = true;
                attributeGroup.Attributes.Add(attribute);

                return attribute;
            }
            finally
            {
                // The logger may come back null, so it is disposed only when present.
                if (lm != null)
                {
                    ((IDisposable)lm).Dispose();
                }
            }
		}

        /// <summary>
        /// Adds a child key column shaped like the parent's key and links it to the parent; the
        /// child group is created first if the named group does not exist.
        /// </summary>
        public virtual Relationship AddRelationship(Entity parent, Entity child, string childAttributeGroupName, 
            string childAttributeName, bool mandatory)
        {
            if (!child.AttributeGroups.Contains(childAttributeGroupName))
			{
				AddAttributeGroup(child, childAttributeGroupName);
			}
            //determine how to create the child key type column
            DataTypeEnum dataTypeID;
            long? length;
            long? scale;
            long? precision;

            Attribute parentAtt = null;
            // A parent's external reference attribute wins over its key; otherwise the first
            // primary key attribute is used, so a parent with neither cannot be a parent here.
            if (parent.ExternalReferenceAttribute != null)
            {
                parentAtt = parent.ExternalReferenceAttribute;
            }
            else
            {
                parentAtt = parent.PrimaryKeyAttributes[0];
            }
            // Type, length, scale and precision are all copied so the child column can hold any
            // value of the parent column.
            dataTypeID = parentAtt.DataType.DataTypeID;
            length = parentAtt.Length;
            scale = parentAtt.Scale;
            precision = parentAtt.Precision;

            // The child key is never unique here, since many children may point to one parent;
            // CreateRelationshipMetaData can set IsUnique afterwards.
            Attribute childkey = this.AddAttribute(child.AttributeGroups[childAttributeGroupName], childAttributeName, mandatory,
                false, dataTypeID, length, precision, scale);

            return this.AddRelationship(parent, childkey);
        }

        public override Relationship CopyRelationship(Relationship relationship, Schema toSchema)
        {
            // The copy is matched by entity and attribute names in the target schema, which must
            // already contain them.
            Entity child = relationship.ChildEntity;
            Entity parentNew = toSchema.Entities[relationship.ParentEntity.Name];
            Entity childNew = toSchema.Entities[child.Name];
            Attribute childAttNew = childNew.Attributes[relationship.ChildAttribute.Name];
            Relationship returnValue = AddRelationship(parentNew, childAttNew);
            // The associate link is carried over only when a relationship with that name already
            // exists in the target schema; otherwise it stays unset on the copy.
            if (relationship.AssociateRelationship != null)
            {
                if (toSchema.Relationships.Contains(relationship.AssociateRelationship.Name))
                {
                    returnValue.AssociateRelationship = toSchema.Relationships[relationship.AssociateRelationship.Name];
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the relationship metadata and links it from both ends; the name reads child then
        /// parent, so an Order attribute pointing to Customer gives "Order &lt;=&gt; Customer".
        /// </summary>
        public override Relationship AddRelationship(Entity parent, Attribute child)
		{
			Relationship r = _ddlObjectManager.Create<Relationship>(_schema.SchemaTypes);
			r.RelationshipName = string.Format("{0} <=> {1}", child.AttributeGroup.Entity.EntityName, parent.EntityName);
			r.ParentEntity = parent;
			r.ChildAttribute = child;

			// set reverse properties
			parent.ChildRelationships.Add(r);
			// The child entity is reached through the attribute's group, so the attribute must
			// already belong to a group of an entity.
			child.AttributeGroup.Entity.ParentRelationships.Add(r);

			return r;
		}

        /// <summary>
        /// Removing then adding the logical entity in _pdmManager clears any earlier physical
        /// mapping before the tables are created again. The view and procedures come last because
        /// they read the physical entities this step sets up.
        /// </summary>
        public override Entity CreateEntity(Entity entity)
        {
            _pdmManager.RemoveLogicalEntity(entity);
            _pdmManager.AddLogicalEntity(entity);
            _pdmManager.CreateLogicalEntity(entity);

            // Create View
            CreateView(entity);

            // Create Commands
            CreateCommands(entity);

            return entity;
        }

        /// <summary>
        /// The procedure names are stored on the entity; DropCommands and the parent-level
        /// procedures of other entities read these names.
        /// </summary>
        public virtual void CreateCommands(Entity entity)
        {
            entity.InsertCommandName = CreateInsertCommand(entity).Name;
            entity.DeleteCommandName = CreateDeleteCommand(entity).Name;
            entity.UpdateCommandName = CreateUpdateCommand(entity).Name;
        }

        /// <summary>
        /// Only names already recorded by CreateCommands are dropped, so an entity whose commands
        /// were never created drops nothing; the result is always true.
        /// </summary>
        protected bool DropCommands(Entity entity)
        {
            if (entity.InsertCommandName != null)
            {
                DropCommand(entity.InsertCommandName);
            } 
            if (entity.UpdateCommandName != null)
            {
                DropCommand(entity.UpdateCommandName);
            }
            if (entity.DeleteCommandName != null)
            {
                DropCommand(entity.DeleteCommandName);
            }
            return true;
        }

        /// <summary>
        /// Drops the physical tables, then the view, which shares the entity's DatabaseObjectName,
        /// then the three procedures.
        /// </summary>
        public override bool DropEntity(Entity entity)
        {
            _pdmManager.DropLogicalEntity(entity);

            // delete the view
            DropView(entity.DatabaseObjectName);

            // Remove Commands
            DropCommands(entity);

            return true;
        }

        /// <summary>
        /// When the group has no physical entity yet, the whole group's physical entity is created,
        /// not a single column; otherwise only this column is added.
        /// </summary>
        public override Attribute CreateAttribute(Attribute attribute)
        {
            if (attribute.AttributeGroup.PhysicalEntity == null)
            {
                // create the logical attribute group first
                _pdmManager.AddLogicalAttributeGroup(attribute.AttributeGroup, attribute.AttributeGroup.Entity.FactEntity);
                _pdmManager.CreateLogicalAttributeGroup(attribute.AttributeGroup);
            }
            else
            {
                // add and create the physical attribute
                _pdmManager.AddLogicalAttribute(attribute);
                _pdmManager.CreateLogicalAttribute(attribute);
            }
            // create the view and stored procedures
            Entity entity = attribute.AttributeGroup.Entity;
            // The view and procedures list every attribute of the entity, so both are regenerated
            // after any column change to take in the new column.
            CreateView(entity);
            CreateCommands(entity);
            // refresh the attributes
            entity.RefreshAttributes();
            return attribute;
        }

        /// <summary>
        /// All attributes are taken to belong to one entity: the view, procedures and refresh use
        /// the entity of the first attribute only.
        /// </summary>
        public override void CreateAttributes(List<Attribute> attributes)
        {
            // Null or empty input does nothing, which also keeps attributes[0] below from failing.
            if (attributes == null || attributes.Count ==  0)
            { return; }

            // first create any attribute groups and then create the attributes
            foreach (Attribute attribute in attributes)
            {
                if (attribute.AttributeGroup.PhysicalEntity == null)
                {
                    // create the logical attribute group first
                    _pdmManager.AddLogicalAttributeGroup(attribute.AttributeGroup, attribute.AttributeGroup.Entity.FactEntity);
                    _pdmManager.CreateLogicalAttributeGroup(attribute.AttributeGroup);
                }
                else
                {
                    // add and create the physical attribute
                    _pdmManager.AddLogicalAttribute(attribute);
                    _pdmManager.CreateLogicalAttribute(attribute);
                }
            }

            // create the view and stored procedures
            Entity entity = attributes[0].AttributeGroup.Entity;
            CreateView(entity);
            CreateCommands(entity);
            // refresh the attributes
            entity.RefreshAttributes();
        }

        /// <summary>
        /// Differs from CreateAttributes by creating each new group once: with three attributes,
        /// two of them in a group G that has no physical entity, G is created once and only the
        /// third attribute is added as a single column.
        /// </summary>
        public override void CreateAttributeList(List<Attribute> attributes)
        {
            if (attributes == null || attributes.Count == 0)
            { return; }

            // split the attributes from the attribute groups that still need to be created
            List<Attribute> logicalAttributes = attributes.Where(a => a.AttributeGroup.PhysicalEntity != null).Select(a => a).ToList();
            List<AttributeGroup> logicalAttributeGroups = attributes.Where(a => a.AttributeGroup.PhysicalEntity == null).Select(a => a.AttributeGroup).Distinct().ToList();

            // now create the logical attribute groups
            foreach(AttributeGroup ag in logicalAttributeGroups)
            {
                _pdmManager.AddLogicalAttributeGroup(ag, ag.Entity.FactEntity);
                _pdmManager.CreateLogicalAttributeGroup(ag);
            }

            // now create the logical attributes
            foreach (Attribute attribute in logicalAttributes)
            {
                _pdmManager.AddLogicalAttribute(attribute);
                _pdmManager.CreateLogicalAttribute(attribute);
            }

            // create the view and stored procedures
            Entity entity = attributes[0].AttributeGroup.Entity;
            CreateView(entity);
            CreateCommands(entity);
            // refresh the attributes
            entity.RefreshAttributes();
        }

        /// <summary>
        /// Unlike the attribute paths, the group is added without passing the fact entity.
        /// </summary>
        public override AttributeGroup CreateAttributeGroup(AttributeGroup attributeGroup)
        {
            // create the attribute group
            _pdmManager.AddLogicalAttributeGroup(attributeGroup);
            _pdmManager.CreateLogicalAttributeGroup(attributeGroup);
            // create the view and stored procedures
            Entity entity = attributeGroup.Entity;
            CreateView(entity);
            CreateCommands(entity);
            // return the newly created group
            return attributeGroup;
        }

        /// <summary>
        /// Only the physical column is dropped; the metadata attribute, view and procedures are
        /// left as they are, and the result is always true.
        /// </summary>
        public override bool DropAttribute(Attribute attribute)
        {
            _pdmManager.DropLogicalAttribute(attribute);
            return true;
        }

        /// <summary>
        /// Each column is dropped physically, then the entity's view and procedures are regenerated
        /// after all the drops.
        /// </summary>
        public override bool DropAttributeGroup(AttributeGroup attributeGroup)
        {
            // drop the attributes
            foreach(Attribute att in attributeGroup.Attributes)
            {
                _pdmManager.DropLogicalAttribute(att);
            }
            // recreate the view and stored procedures
            Entity entity = attributeGroup.Entity;
            CreateView(entity);
            CreateCommands(entity);

            return true;
        }

        /// <summary>
        /// creates a flattened view from the attribute groups.  All attribute groups except the root entity are assumed to be child (1:1)
        /// </summary>
        public Microsoft.SqlServer.Management.Smo.View CreateView(Entity entity)
        {
            string viewName = entity.DatabaseObjectName;
			if (_database.Views[viewName, _databaseSchema.Name] != null)
            {
				_database.Views[viewName, _databaseSchema.Name].Drop();
            }

			Microsoft.SqlServer.Management.Smo.View view = 
				new Microsoft.SqlServer.Management.Smo.View(_database, viewName, _databaseSchema.Name);
            view.TextMode = false;
			view.TextBody = GetViewSQL(entity);
            view.Create();
            return view;
        }

        /// <summary>
        /// SingleOrDefault throws when more than one attribute is an identity; with none, the row
        /// id field name converted to a database object name is returned.
        /// </summary>
        public static string GetIdentityAttributeName(TALLENEX.TM.Framework.DDL.Entity entity)
        {
            TALLENEX.TM.Framework.DDL.Attribute ret = entity.Attributes.SingleOrDefault(a => a.IsIdentity);
            return ret == null ? LogicalDataModelManager.ROW_ID_FIELD_NAME.ToDatabaseObjectName() : ret.DatabaseObjectName;
        }

        /// <summary>
        /// For a fact table F holding attribute X and one extra group table G holding Y, the result
        /// is "select F.[x] [X],", "G.[y] [Y]", "from F", "left outer join G on F.r = G.r", with r
        /// the physical row id field. The left join keeps fact rows that have no row in a group
        /// table, giving nulls.
        /// </summary>
        private static string GetViewSQL(Entity entity)
        {
            string sql = @"select ";
            List<string> cols = new List<string>();
            List<string> tables = new List<string>();
            Entity factEntity = entity.FactEntity;
            string factName = factEntity.FullyQualifiedDatabaseObjectName;
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                foreach (Attribute a in ag.Attributes)
                {
					string fullCol;
					// Groups are matched to the fact table by EntityID, not by name.
					if (ag.PhysicalEntity.EntityID == factEntity.EntityID)
					{
						// Fact-table columns take their alias from a.Name, while group-table
						// columns below use a.AttributeName.
						fullCol = string.Format("{0}.[{1}] [{2}]", factName, a.PhysicalAttribute.DatabaseObjectName, a.Name);
                        cols.Add(fullCol);
                    }
					else
                    {
                        string agName = ag.PhysicalEntity.FullyQualifiedDatabaseObjectName;
						cols.Add(string.Format("{0}.[{1}] [{2}]", agName, a.PhysicalAttribute.DatabaseObjectName, a.AttributeName));
                        // Each group table is joined once, however many of its columns are
                        // selected.
                        if (!tables.Contains(agName))
                        {
                            tables.Add(agName);
                        }
                    }
                }
            }
            // Columns are joined with a comma and a newline, so an entity with no attributes gives
            // a select with an empty column list.
            sql += string.Join(string.Format(",{0}", Environment.NewLine), cols.ToArray());

            string fromTable = string.Empty;
            fromTable = factEntity.FullyQualifiedDatabaseObjectName;
            sql += string.Format(@"{0}from {1} {0}", Environment.NewLine, fromTable, factName);
            foreach (string s in tables)
            {
                // The row id field name is inserted without brackets on both sides of the join
                // condition.
                sql += string.Format("left outer join {0} on {1}.{3} = {0}.{3}{2}", s, factName, Environment.NewLine, PhysicalDataModelManager.ROW_ID_FIELD_NAME);
            }
            return sql;
        }

        #region command creation

        /// <summary>
        /// Creates "{DatabaseObjectName}_insert" in the manager's database schema, replacing any
        /// procedure of that name. It takes one parameter per attribute and, inside one
        /// transaction, runs the fact entity's insert procedure and then each other group's insert
        /// procedure, checking each call through GetExecStatement.
        /// </summary>
        private Microsoft.SqlServer.Management.Smo.StoredProcedure CreateInsertCommand(Entity entity)
        {
            string sp_insname = string.Format("{0}_insert", entity.DatabaseObjectName);

            // drop first if exists
            Microsoft.SqlServer.Management.Smo.StoredProcedure sp_ins = _database.StoredProcedures[sp_insname, _databaseSchema.Name];
            if(sp_ins != null)
            { 
                sp_ins.Drop();
            }
            // create the stored procedure...
            sp_ins = new Microsoft.SqlServer.Management.Smo.StoredProcedure(_database, sp_insname, _databaseSchema.Name);
            sp_ins.AnsiNullsStatus = false;                   // set ANSI_NULLS: off
            sp_ins.QuotedIdentifierStatus = false;      // set QUOTED_IDENTIFIER: off
            sp_ins.TextMode = false;

            // create the parameters
            Dictionary<long, List<string>> entityParameters = new Dictionary<long, List<string>>();
            List<string> execs = new List<string>();
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // create the parameters
                foreach (Attribute att in ag.Attributes)
                {
                    StoredProcedureParameter param = new StoredProcedureParameter(sp_ins, string.Format("@{0}", att.DatabaseObjectName));
                    param.DataType = mr._attribute.GetSQLDataType(att.Data);
                    // Only a primary key that is also an identity becomes an output parameter, so
                    // the generated key can be returned to the caller.
                    if (att.IsPrimary)
                    {
                        param.IsOutputParameter = att.IsIdentity;
                    }
                    // Every parameter defaults to NULL, so callers can leave any column out of the
                    // call.
                    param.DefaultValue = "NULL";
                    sp_ins.Parameters.Add(param);
                }
            }
            // create the command text
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                List<string> paramNames = new List<string>();
                foreach (Attribute att in ag.Attributes)
                {
                    string n = string.Format("@{0}", att.DatabaseObjectName);
                    // The call text marks an identity argument as output so the value produced by
                    // the inner procedure flows back into the outer parameter.
                    if (att.IsIdentity) { n += " output"; }
                    paramNames.Add(n);
                }
                // Argument lists are keyed by physical entity so the calls below can pick the list
                // of the table they insert into.
                entityParameters.Add(ag.PhysicalEntity.EntityID, paramNames);
            }

            // write out the fact table command first...
            Entity fact = entity.FactEntity;
            string factCmd = null;
            if (fact != null)
            {
                // Gives a call such as "S.P @A output, @B": schema name, the fact entity's insert
                // procedure name, then its arguments.
                factCmd = string.Format("{0}.{1} ", fact.Schema.SchemaName, fact.InsertCommandName);
                factCmd += string.Join(", ", entityParameters[fact.EntityID].ToArray());
                factCmd = GetExecStatement(factCmd);
            }
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // skip the root entity as its already been written
                if (ag.PhysicalEntity.EntityID != fact.EntityID)
                {
                    Entity e = ag.PhysicalEntity;
                    string cmd = string.Format("{0}.{1} ", e.Schema.SchemaName, e.InsertCommandName);
                    cmd += string.Join(", ", entityParameters[ag.PhysicalEntity.EntityID].ToArray());
                    execs.Add(GetExecStatement(cmd));
                }
            }
            // write out the sql...
            string commandText = string.Format("begin{0}", Environment.NewLine);
            // @tran_count records the transaction depth before this procedure opens its own, which
            // GetExecStatement uses to decide on rollback.
            commandText += string.Format("declare @err int,{0}@tran_count int{0}", Environment.NewLine);
            commandText += string.Format("select @tran_count = @@trancount{0}", Environment.NewLine);
            commandText += string.Format("begin tran{0}", Environment.NewLine);
            // The fact insert runs before the group inserts, so an identity output it sets is
            // filled before they are called.
            if (factCmd != null) { commandText += string.Format("{0}{1}", factCmd, Environment.NewLine); }
            commandText += string.Join(Environment.NewLine, execs.ToArray());
            commandText += string.Format("commit tran{0}", Environment.NewLine);

            commandText += "end";
            sp_ins.TextBody = commandText;
            sp_ins.Create();

            return sp_ins;
        }

        private static string GetExecStatement(string cmd)
        {
            string execs = string.Format("exec @err = {0}{1}", cmd, Environment.NewLine);
            execs += string.Format("select @err = coalesce(nullif(@err, 0), @@error){0}", Environment.NewLine);
            // The generated procedure returns the error either way, rolling back only when it
            // opened the outermost transaction (@tran_count was 0); when called inside an outer
            // transaction it leaves the rollback decision to the caller.
            execs += string.Format("if @err <> 0 begin if @tran_count = 0 rollback transaction return @err end{0}", Environment.NewLine);
            return execs;
        }

        /// <summary>
        /// Same shape as the insert procedure under the "_update" suffix, but with no defaults and
        /// no output parameters, so every column must be passed in each call.
        /// </summary>
        private Microsoft.SqlServer.Management.Smo.StoredProcedure CreateUpdateCommand(Entity entity)
        {
            string sp_upname = string.Format("{0}_update", entity.DatabaseObjectName);
            // drop the sp if it exists
            Microsoft.SqlServer.Management.Smo.StoredProcedure sp_up = _database.StoredProcedures[sp_upname, _databaseSchema.Name];
            if (sp_up != null)
            {
                sp_up.Drop();
            }
            // create the stored procedure...
            sp_up = new Microsoft.SqlServer.Management.Smo.StoredProcedure(_database, sp_upname, _databaseSchema.Name);
            sp_up.AnsiNullsStatus = false;                   // set ANSI_NULLS: off
            sp_up.QuotedIdentifierStatus = false;      // set QUOTED_IDENTIFIER: off
            sp_up.TextMode = false;

            // create the parameters
            Dictionary<long, List<string>> entityParameters = new Dictionary<long, List<string>>();
            List<string> execs = new List<string>();
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // create the parameters
                foreach (Attribute att in ag.Attributes)
                {
                    StoredProcedureParameter param = new StoredProcedureParameter(sp_up, string.Format("@{0}", att.DatabaseObjectName));
                    param.DataType = mr._attribute.GetSQLDataType(att.Data);
                    sp_up.Parameters.Add(param);
                }
            }
            // create the command text
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                List<string> paramNames = new List<string>();
                foreach (Attribute att in ag.Attributes)
                {
                    string n = string.Format("@{0}", att.DatabaseObjectName);
                    paramNames.Add(n);
                }
                entityParameters.Add(ag.PhysicalEntity.EntityID, paramNames);
            }
            // write out the fact table command first...
            Entity fact = entity.FactEntity;
            string factCmd = null;
            if (fact != null)
            {
                // The fact update runs first, then the group updates below, each checked by
                // GetExecStatement.
                factCmd = string.Format("{0}.{1} ", fact.Schema.SchemaName, fact.UpdateCommandName);
                factCmd += string.Join(", ", entityParameters[fact.EntityID].ToArray());
                factCmd = GetExecStatement(factCmd);
            }

            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // skip the root entity as its already been written
                if (ag.PhysicalEntity.EntityID != fact.EntityID)
                {
                    Entity e = ag.PhysicalEntity;
                    string cmd = string.Format("{0}.{1} ", e.Schema.SchemaName, e.UpdateCommandName);
                    cmd += string.Join(", ", entityParameters[ag.PhysicalEntity.EntityID].ToArray());
                    execs.Add(GetExecStatement(cmd));
                }
            }
            // write out the sql...
            string commandText = string.Format("begin{0}", Environment.NewLine);
            commandText += string.Format("declare @err int,{0}@tran_count int{0}", Environment.NewLine);
            commandText += string.Format("select @tran_count = @@trancount{0}", Environment.NewLine);
            commandText += string.Format("begin tran{0}", Environment.NewLine);
            if (factCmd != null) { commandText += string.Format("{0}{1}", factCmd, Environment.NewLine); }
            commandText += string.Join(Environment.NewLine, execs.ToArray());
            commandText += string.Format("commit tran{0}", Environment.NewLine);
            commandText += "end";
            sp_up.TextBody = commandText;
            sp_up.Create();
            return sp_up;
        }

        /// <summary>
        /// Only primary key attributes become parameters, and paramName keeps the last one found;
        /// that single argument is passed to every physical entity's delete procedure.
        /// </summary>
        private Microsoft.SqlServer.Management.Smo.StoredProcedure CreateDeleteCommand(Entity entity)
        {
            string sp_delname = string.Format("{0}_delete", entity.DatabaseObjectName);
            // drop the sp if it exists
            Microsoft.SqlServer.Management.Smo.StoredProcedure sp_del = _database.StoredProcedures[sp_delname, _databaseSchema.Name];
            if (sp_del != null)
            {
                sp_del.Drop();
            }
            // create the stored procedure...
            sp_del = new Microsoft.SqlServer.Management.Smo.StoredProcedure(_database, sp_delname, _databaseSchema.Name);
            sp_del.AnsiNullsStatus = false;                   // set ANSI_NULLS: off
            sp_del.QuotedIdentifierStatus = false;      // set QUOTED_IDENTIFIER: off
            sp_del.TextMode = false;

            // create the parameters
            string paramName = null;
            List<string> execs = new List<string>();
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // create the parameters
                foreach (Attribute att in ag.Attributes)
                {
                    StoredProcedureParameter param = new StoredProcedureParameter(sp_del, string.Format("@{0}", att.DatabaseObjectName));
                    param.DataType = mr._attribute.GetSQLDataType(att.Data);
                    // Non-key attributes still get a parameter object built, but it is never added
                    // to the procedure.
                    if (att.IsPrimary)
                    {
                        paramName = param.Name;
                        sp_del.Parameters.Add(param);
                    }
                }
            }

            // write out the fact table command first...
            Entity fact = entity.FactEntity;
            string factCmd = null;
            if (fact != null)
            {
                // The fact call takes only the key argument, e.g. "S.P @K".
                factCmd = string.Format("{0}.{1} {2}", fact.Schema.SchemaName, fact.DeleteCommandName, paramName);
                factCmd = GetExecStatement(factCmd);
            }
            foreach (AttributeGroup ag in entity.AttributeGroups)
            {
                // skip the root entity as its already been written
                if (ag.PhysicalEntity.EntityID != fact.EntityID)
                {
                    // Each group table is deleted through its own delete procedure with the same
                    // key argument.
                    Entity e = ag.PhysicalEntity;
                    string cmd = string.Format("{0}.{1} {2}", e.Schema.SchemaName, e.DeleteCommandName, paramName);
                    execs.Add(GetExecStatement(cmd));
                }
            }
            // write out the sql...
            string commandText = string.Format("begin{0}", Environment.NewLine);
            commandText += string.Format("declare @err int,{0}@tran_count int{0}", Environment.NewLine);
            commandText += string.Format("select @tran_count = @@trancount{0}", Environment.NewLine);
            commandText += string.Format("begin tran{0}", Environment.NewLine);
            // The order is the reverse of insert: group rows are deleted first and the fact row
            // last, so the fact row is still present while the rows joined to it are removed.
            commandText += string.Join(Environment.NewLine, execs.ToArray());
            // The fact call is wrapped in newlines on both sides so it starts on its own line
            // after the group calls.
            if (factCmd != null) { commandText += string.Format("{1}{0}{1}", factCmd, Environment.NewLine); }
            commandText += string.Format("commit tran{0}", Environment.NewLine);
            commandText += "end";
            sp_del.TextBody = commandText;
            sp_del.Create();
            return sp_del;
        }

        #endregion


        /// <summary>
        /// removes a schema but leaves ddl metadata intact
        /// </summary>
        public override bool DropSchema()
        {
            // Resolves the manager's own schema by name through the repository.
            return DropSchema(_schema.SchemaName);
        }

		public override bool DropSchema(Schema s)
		{
			// Another schema than the manager's is opened first, so its physical schema, views and
			// procedures are the ones dropped.
			if (_pdmManager == null || _schema != s)
			{
				OpenSchema(s.SchemaName);
			}

			// The physical schema is dropped first, then each entity's view and procedures, then
			// the base drop; the metadata is kept.
			_pdmManager.DropSchema();

			foreach (Entity e in s.Entities)
			{
				DropEntity(e);
			}

			return base.DropSchema(s);
		}

        public override bool DropSchema(string schemaName)
        {
			// The name is resolved through the repository's schema collection.
			return DropSchema(_repository.Schemas[schemaName]);
        }

        /// <summary>
        /// removes both the schema and all metadata associated with it
        /// </summary>
		public override bool RemoveSchema()
		{
			return RemoveSchema(_schema.SchemaName);
		}

        /// <summary>
        /// Deletes the database objects and the metadata; a physical manager is built over the
        /// schema's PhysicalSchema when none exists yet.
        /// </summary>
        public override bool RemoveSchema(string schemaName)
        {
            Schema schema = _repository.Schemas[schemaName];
            if (_pdmManager == null)
			{
				_pdmManager = new PhysicalDataModelManager(schema.PhysicalSchema);
			}

			// The physical schema is removed before the logical one, using the name stored on the
			// paired physical schema.
			_pdmManager.RemoveSchema(schema.PhysicalSchema.SchemaName);
			return base.RemoveSchema(schemaName);
        }

        /// <summary>
        /// Moves an attribute and its data: reassigning the group and calling CreateAttribute adds
        /// the column to the target table and regenerates the view and procedures. The UPDATE then
        /// copies values across, and the source column is dropped last so no data is lost before
        /// the copy. The result is always true.
        /// </summary>
        public bool MoveAttribute(Attribute a, AttributeGroup toAttributeGroup)
        {
            AttributeGroup fromAttributeGroup = a.AttributeGroup;
            a.AttributeGroup = toAttributeGroup;

            // create the new attribute
            this.CreateAttribute(a);

            // copy the old data into the new attribute
            string cmd = @"UPDATE {0}
                        SET [{2}] = {1}.[{2}]
                        FROM {1}
                        WHERE {3} = {4}";
            // The UPDATE joins the two tables on their first primary key columns and copies the
            // column of the same physical name, e.g. "UPDATE T SET [c] = S.[c] FROM S WHERE T.k =
            // S.k".
            cmd = string.Format(cmd, toAttributeGroup.PhysicalEntity.FullyQualifiedDatabaseObjectName,
                fromAttributeGroup.PhysicalEntity.FullyQualifiedDatabaseObjectName,
                a.PhysicalAttribute.DatabaseObjectName, 
                toAttributeGroup.PhysicalEntity.PrimaryKeyAttributes[0].FullyQualifiedDatabaseObjectName,
                fromAttributeGroup.PhysicalEntity.PrimaryKeyAttributes[0].FullyQualifiedDatabaseObjectName);

            toAttributeGroup.Entity.Schema.Repository.ExecuteStatement(cmd, 0);

            //drop the column in the original database...
            _pdmManager.DropColumn(fromAttributeGroup.PhysicalEntity.DatabaseObjectName, a.DatabaseObjectName);

            return true;
        }


		/// <summary>
		/// True when the column is in any unique index other than the primary key index, so a
		/// column that is only the primary key gives false.
		/// </summary>
		protected static bool IsColumnInUniqueKey(Column column)
		{
			TableViewBase t = (TableViewBase)column.Parent;
			foreach (Index index in t.Indexes)
			{
				if (index.IndexedColumns.Contains(column.Name) && index.IsUnique && index.IndexKeyType != IndexKeyType.DriPrimaryKey)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first column that is both in the primary key and a foreign key, which marks
		/// a table keyed by another table's key; null when there is none.
		/// </summary>
		protected static Column GetPrimaryForeignKey(Table table)
		{
			Column primaryForeignKeyColumn = null;
			foreach (Column c in table.Columns)
			{
				if (c.InPrimaryKey && c.IsForeignKey)
				{
					primaryForeignKeyColumn = c;
					break;
				}
			}
			return primaryForeignKeyColumn;
		}

		/// <summary>
		/// Returns the first identity column, or null.
		/// </summary>
		protected static Column GetIdentityColumn(Table table)
		{
			Column identityColumn = null;
			foreach (Column c in table.Columns)
			{
				if (c.Identity)
				{
					identityColumn = c;
					break;
				}
			}
			return identityColumn;
		}

        /// <summary>
        /// Returns the first primary key column found; for a composite key the other key columns
        /// are ignored.
        /// </summary>
        protected static Column GetPrimaryKeyColumn(Table table)
        {
            Column primaryKeyColumn = null;
            foreach (Column c in table.Columns)
            {
                if (c.InPrimaryKey)
                {
                    primaryKeyColumn = c;
                    break;
                }
            }
            return primaryKeyColumn;
        }

		/// <summary>
		/// A table counts as an entity when it has no primary key or its first key column is not a
		/// foreign key; tables keyed by a foreign key are read as attribute groups of another
		/// table.
		/// </summary>
		protected static bool IsTableEntity(Table table)
		{
			Column primaryKeyColumn = GetPrimaryKeyColumn(table);
			return primaryKeyColumn == null || !primaryKeyColumn.IsForeignKey;
		}

		/// <summary>
		/// Collects tables in the same schema whose key-and-foreign-key column references
		/// parentTable, and recurses into each, so a chain A &lt;- B &lt;- C under A returns [B,
		/// C], flattening every level into A's groups.
		/// </summary>
		protected static List<Table> GetChildAttributeGroupTables(Table parentTable)
		{
			List<Table> childTables = new List<Table>();
			Database database = parentTable.Parent;
			foreach (Table childTable in database.Tables)
			{
				if (childTable.Schema == parentTable.Schema)
				{
					Column fkColumn = GetPrimaryForeignKey(childTable);

					if (fkColumn != null)
					{
						foreach (ForeignKey fk in childTable.ForeignKeys)
						{
							// Only the first column of each foreign key is compared, and it must
							// be the child's key column and point to parentTable in the same
							// schema.
							if (fk.Columns[0].Name == fkColumn.Name &&
								fk.ReferencedTable == parentTable.Name &&
								fk.ReferencedTableSchema == parentTable.Schema)
							{
								childTables.Add(childTable);
								childTables.AddRange(GetChildAttributeGroupTables(childTable));
							}
						}
					}
				}
			}

			return childTables;
		}

		/// <summary>
		/// Two passes over the schema's entity tables: all entities are built first, then
		/// relationships, because a relationship finds its parent entity by name and would miss a
		/// parent built later in the same pass.
		/// </summary>
		public void CreateMetaData()
		{
			foreach(Table table in _database.Tables)
			{
				if (table.Schema == _databaseSchema.Name && IsTableEntity(table))
				{
					CreateMetaData(table, false);
				}
			}

			foreach(Table table in _database.Tables)
			{
				if (table.Schema == _databaseSchema.Name && IsTableEntity(table))
				{
					CreateRelationshipMetaData(table);
				}
			}
		}
		public Entity CreateMetaData(Table table)
		{
			return CreateMetaData(table, true);
		}
		/// <summary>
		/// Builds the entity from a table. With no primary key, the default row id and reference
		/// columns are added. With a key, the key column becomes a numeric primary attribute and a
		/// "source_" copy keeps its real type as the external reference: key CustomerId gives
		/// "CustomerId" and "source_CustomerId".
		/// </summary>
		public Entity CreateMetaData(Table table, bool withRelationships)
		{
            var primaryKeyColumn = GetPrimaryKeyColumn(table);

            // The default key and reference columns are created only when the table has no primary
            // key, since otherwise the table's own key takes their place.
            var entity = AddEntity(table.Name.ToDatabaseObjectName(), primaryKeyColumn == null, false, primaryKeyColumn == null);

			int? columnLength = null;
			int? precision = null;
			int? scale = null;
            foreach (Column c in table.Columns)
			{
				// Foreign key columns are skipped here; CreateRelationshipMetaData adds them as
				// child key attributes.
				if (!c.IsForeignKey)
				{
					var name = c.Name;
					if (c.InPrimaryKey)
					{
						Attribute rowIdAttribute = AddAttribute(entity, c.Name, false, false, DataTypeEnum.Number, null, null, null);
						rowIdAttribute.IsIdentity = c.Identity;
						rowIdAttribute.IsPrimary = true;

						name = "source_" + name;
					}
					mr._attribute.GetDataTypeProperties(c.DataType, ref columnLength, ref precision, ref scale);
                    // Mandatory follows not-nullable, uniqueness follows the table's unique
                    // indexes, and the DataTypeEnum member is parsed case-insensitively from the
                    // SQL type name; Enum.Parse throws when no member has that name.
                    var attribute = AddAttribute(entity, name, !c.Nullable, IsColumnInUniqueKey(c), (DataTypeEnum)Enum.Parse(typeof(DataTypeEnum), mr._data_type.GetDataTypeName(c.DataType.SqlDataType), true), columnLength, precision, scale);
					// True only for the "source_" copy of a key column, whose own type is used,
					// while the primary attribute made above is always numeric.
					attribute.IsExternalReference = c.InPrimaryKey;
				}
			}

			if (withRelationships)
			{
				CreateRelationshipMetaData(table, entity);
			}

			int? childColumnLength = null;
			int? childPrecision = null;
			int? childScale = null;
			// Each table keyed by this table's key, at any depth, becomes one attribute group
			// named after that table.
			foreach (Table childAttributeGroupTable in GetChildAttributeGroupTables(table))
			{
                var attributeGroup = AddAttributeGroup(entity, childAttributeGroupTable.Name.ToDatabaseObjectName());
				Column fk = GetPrimaryForeignKey(childAttributeGroupTable);
				foreach (Column c in childAttributeGroupTable.Columns)
				{
					// All columns but the shared key column become attributes, none marked unique.
					if (fk != c)
					{
						mr._attribute.GetDataTypeProperties(c.DataType, ref childColumnLength, ref childPrecision, ref childScale);
						AddAttribute(attributeGroup, c.Name, !c.Nullable, false, (DataTypeEnum)Enum.Parse(typeof(DataTypeEnum), mr._data_type.GetDataTypeName(c.DataType.SqlDataType), true), childColumnLength, childPrecision, childScale);
					}
				}
			}

			return entity;
		}

		/// <summary>
		/// For each foreign key, the parent entity is found by database object name in the
		/// manager's schema. A found parent gets a child key attribute in the entity-named group,
		/// mandatory when the column is not nullable. Foreign keys whose parent is not found are
		/// skipped. Returns the last relationship made, or null when none was made.
		/// </summary>
		public Relationship CreateRelationshipMetaData(Table table, Entity entity)
		{
			// create relationships...
			Relationship relationship = null;
			foreach (ForeignKey fk in table.ForeignKeys)
			{
				// get the entities associated with the fk
				ForeignKeyColumn fkc = fk.Columns[0];
				string parentEntityName = fk.ReferencedTable.ToDatabaseObjectName();
				Column column = table.Columns[fkc.Name];

				Entity parent = _repository.Schemas[_schema.SchemaName].Entities.SingleOrDefault(e => e.DatabaseObjectName == parentEntityName);
				if(parent != null)
				{
					relationship = AddRelationship(parent, entity, entity.EntityName, column.Name, !column.Nullable);
					Attribute child = relationship.ChildAttribute;
					// Relationship creation always makes a non-unique key, so uniqueness is set
					// afterwards from the table's own unique indexes.
					child.IsUnique = LogicalDataModelManager.IsColumnInUniqueKey(column);
				}
			}
			return relationship;
		}

        public Relationship CreateRelationshipMetaData(Table table)
        {
            // The entity is found by the table's converted name; SingleOrDefault gives null when
            // no entity has that name and throws on duplicates.
            string entityName = table.Name.ToDatabaseObjectName();
            // create relationships...
            Entity entity = _repository.Schemas[_schema.SchemaName].Entities.SingleOrDefault(e => e.DatabaseObjectName == entityName);
            return CreateRelationshipMetaData(table, entity);
        }

        /// <summary>
        /// Builds the physical tables, views and procedures of every entity in the manager's
        /// schema, in collection order.
        /// </summary>
        public void CreateModel()
        {
            // create all of the entities
            foreach (Entity entity in _schema.Entities)
            {
                this.CreateEntity(entity);
            }
        }
    }
}
