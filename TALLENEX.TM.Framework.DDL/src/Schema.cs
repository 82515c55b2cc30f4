/*
 * Wraps a _schema metadata row as a DDL object that works in one of two modes. When connected,
 * properties read and write the row held in _data; when disconnected, they use private fields
 * filled by LoadDisconnected. Create picks the repository and schema-type collection for the mode,
 * and Clone builds a new Schema through the manager and copies names, types, repository, extended
 * properties, entities and relationships into it. Child collections are built lazily, and entities
 * and relationships are dropped by RefreshReferencedCollections so the next access rebuilds them.
 * Extended properties hold the IDs of related schemas and an entity, which the typed properties
 * resolve through DDLObjectManager.Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// A database schema (grouping of entities) within a repository.
    /// </summary>
    public class Schema : DDLExtendedObject<_schema>
    {
        /// <summary>
        /// Backing values read and written only when the object is disconnected; in connected mode
        /// the matching properties go straight to _data instead.
        /// </summary>
        private long _schemaID;
        private string _schemaName;
        private string _schemaLabel;
        /// <summary>
        /// Cached repository, set in Create or resolved lazily by the Repository getter from
        /// _data._repository.
        /// </summary>
        private Repository _repository;
        /// <summary>
        /// Built on first access; RefreshReferencedCollections resets this and _relationships but
        /// leaves _attributeLookups in place.
        /// </summary>
        private EntityCollection _entities;
        private RelationshipCollection _relationships;
        private AttributeLookupCollection _attributeLookups;

        /// <summary>
        /// Always null, so a schema is the top of the Schema.Entity.AttributeGroup.Attribute path
        /// that DDLObjectManager.Get(fullName) walks.
        /// </summary>
        public override IDDLObject Parent
        {
            get { return null; }
        }

        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            // base.Create runs first because it sets _data, _isDisconnected and _ddl, which
            // everything below reads.
            base.Create(data, ddl, schemaTypes, isDisconnected);

            if (_data != null)
            {
                _propertyObject = data._object;

                if (_data._repository != null)
                {
                    // A disconnected schema gets its own cloned repository, while a connected one
                    // shares the manager's instance found by repository name.
                    if (_isDisconnected)
                    {
                        _repository = (Repository)this.DDLObjectManager.Repositories[_data._repository.repository_name].Clone(_isDisconnected);
                    }
                    else
                    {
                        _repository = this.DDLObjectManager.Repositories[_data._repository.repository_name];
                    }
                }
                // A disconnected schema starts with an empty schema-type collection; a connected
                // one gets a collection bound to this schema and the manager.
                if (_isDisconnected)
                {
                    _schemaTypes = new SchemaTypeCollection();
                }
                else
                {
                    _schemaTypes = new SchemaTypeCollection(this, _ddl, false);
                }
            }
        }

        /// <summary>
        /// Delete the current object.
        /// </summary>
        public override void Delete()
        {
            // Only connected objects touch the data context. The schema-type link rows, entities
            // and relationships are cleared and the schema row is queued with DeleteOnSubmit, so
            // the database changes only when the context submits, as DDLObjectManager.Commit does.
            // base.Delete runs in both modes.
            if (!_isDisconnected)
            {
                foreach (_schema_schema_type sst in this.Data._schema_schema_types)
                {
                    _ddl.DataContext._schema_schema_types.DeleteOnSubmit(sst);
                }
                this.Entities.Clear();
                this.Relationships.Clear();
                this.DDLObjectManager.DataContext._schemas.DeleteOnSubmit(_data);
            }
            base.Delete();
        }

        #region Schema Specific Extended Properties
        /// <summary>
        /// Stored as the text of the extended property physical_schema_id. If SchemaID is 42, the
        /// setter writes "42" and the getter parses it back and returns Get&lt;Schema&gt;(42). A
        /// missing property, a null value or text such as "abc" all make the getter return null.
        /// </summary>
        public Schema PhysicalSchema
        {
            get
            {
                if (this.ExtendedProperties.Contains("physical_schema_id"))
                {
                    long value;
                    if (long.TryParse(this.ExtendedProperties["physical_schema_id"].PropertyValue, out value))
                    {
                        return this.DDLObjectManager.Get<Schema>(value);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            // Writes only when the extended property already exists; otherwise the assignment is
            // silently ignored. Null is stored as null, which TryParse rejects, so the getter then
            // returns null.
            set
            {
                if (this.ExtendedProperties.Contains("physical_schema_id"))
                {
                    if (value == null)
                    {
                        this.ExtendedProperties["physical_schema_id"].PropertyValue = null;
                    }
                    else
                    {
                        this.ExtendedProperties["physical_schema_id"].PropertyValue = value.SchemaID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as PhysicalSchema, keyed on history_schema_id.
        /// </summary>
        public Schema HistorySchema
        {
            get
            {
                if (this.ExtendedProperties.Contains("history_schema_id"))
                {
                    long value;
                    if (long.TryParse(this.ExtendedProperties["history_schema_id"].PropertyValue, out value))
                    {
                        return this.DDLObjectManager.Get<Schema>(value);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.ExtendedProperties.Contains("history_schema_id"))
                {
                    if (value == null)
                    {
                        this.ExtendedProperties["history_schema_id"].PropertyValue = null;
                    }
                    else
                    {
                        this.ExtendedProperties["history_schema_id"].PropertyValue = value.SchemaID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as PhysicalSchema, keyed on source_schema_id.
        /// </summary>
        public Schema SourceSchema
        {
            get
            {
                if (this.ExtendedProperties.Contains("source_schema_id"))
                {
                    long value;
                    if (long.TryParse(this.ExtendedProperties["source_schema_id"].PropertyValue, out value))
                    {
                        return this.DDLObjectManager.Get<Schema>(value);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.ExtendedProperties.Contains("source_schema_id"))
                {
                    if (value == null)
                    {
                        this.ExtendedProperties["source_schema_id"].PropertyValue = null;
                    }
                    else
                    {
                        this.ExtendedProperties["source_schema_id"].PropertyValue = value.SchemaID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as PhysicalSchema, keyed on staging_schema_id.
        /// </summary>
        public Schema StagingSchema
        {
            get
            {
                if (this.ExtendedProperties.Contains("staging_schema_id"))
                {
                    long value;
                    if (long.TryParse(this.ExtendedProperties["staging_schema_id"].PropertyValue, out value))
                    {
                        return this.DDLObjectManager.Get<Schema>(value);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.ExtendedProperties.Contains("staging_schema_id"))
                {
                    if (value == null)
                    {
                        this.ExtendedProperties["staging_schema_id"].PropertyValue = null;
                    }
                    else
                    {
                        this.ExtendedProperties["staging_schema_id"].PropertyValue = value.SchemaID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as PhysicalSchema, but it stores an EntityID under history_log_entity_id
        /// and resolves it with Get&lt;Entity&gt;.
        /// </summary>
        public Entity HistoryLogEntity
        {
            get
            {
                if (this.ExtendedProperties.Contains("history_log_entity_id"))
                {
                    long value;
                    if (long.TryParse(this.ExtendedProperties["history_log_entity_id"].PropertyValue, out value))
                    {
                        return this.DDLObjectManager.Get<Entity>(value);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.ExtendedProperties.Contains("history_log_entity_id"))
                {
                    if (value == null)
                    {
                        this.ExtendedProperties["history_log_entity_id"].PropertyValue = null;
                    }
                    else
                    {
                        this.ExtendedProperties["history_log_entity_id"].PropertyValue = value.EntityID.ToString();
                    }
                }
            }
        }

        #endregion Schema Specific Extended Properties

        /// <summary>
        /// Supplies the empty row that DDLObjectManager.Create passes into Create for a new Schema.
        /// </summary>
        public override TALLENEX.TM.Framework.Metadata.Repository.IMetadataObject CreateData()
        {
            return new _schema();
        }

        public override DDLObject<_schema> Clone(bool isDisconnected)
        {
            // Reuses this schema's own schema-type collection as the one passed down to the cloned
            // entities and relationships.
            return this.Clone(this._schemaTypes, isDisconnected);
        }

        public override DDLExtendedObject<_schema> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            // The copy comes from the manager's Create, which also adds it to ObjectCache when its
            // ID is not there yet.
            Schema schema = _ddl.Create<Schema>(schemaTypes, isDisconnected);
            schema.SchemaName = this.SchemaName;
            schema.SchemaLabel = this.SchemaLabel;

            if (this.SchemaTypes != null)
            {
                // A disconnected copy deep-clones the schema types, while a connected copy gets a
                // fresh manager-level collection instead of this schema's.
                if (isDisconnected)
                {
                    schema.SchemaTypes = (SchemaTypeCollection)this.SchemaTypes.Clone(true);
                }
                else
                {
                    schema.SchemaTypes = new SchemaTypeCollection(_ddl, false);
                }
            }
            if (isDisconnected && this.Repository != null)
            {
                schema.Repository = (Repository)this.Repository.Clone(isDisconnected);
            }
            else if (this.Repository != null)
            {
                // A connected copy must point at the manager's shared repository so the row
                // association refers to a tracked record.
                schema.Repository = this.DDLObjectManager.Repositories[this.Repository.RepositoryName]; //don't reference the cloned copy if connected
            }
            // Extended properties are copied before the child collections, and entities and
            // relationships are cloned with the caller's schemaTypes rather than this schema's.
            schema.CopyExtendedProperties(this);
            schema.Entities = (EntityCollection)this.Entities.Clone(schemaTypes, isDisconnected);
            schema.Relationships = (RelationshipCollection)this.Relationships.Clone(schemaTypes, isDisconnected);
            return schema;
        }

        /// <summary>
        /// Loads a disconnected object with the data information.
        /// </summary>
        public override void LoadDisconnected(IMetadataObject data)
        {
            // The cast throws InvalidCastException if the row is not a _schema.
            this.LoadDisconnected((_schema)data);
        }

        /// <summary>
        /// Loads a disconnected object with the data information.
        /// </summary>
        public void LoadDisconnected(_schema data)
        {
            // These fields are what SchemaID, SchemaName and SchemaLabel return once
            // _isDisconnected is true.
            this._schemaID = data.schema_id;
            this._schemaName = data.schema_name;
            this._schemaLabel = data.schema_label;
        }

        /// <summary>
        /// ID of this schema.
        /// </summary>
        public override long ID
        {
            // Goes through SchemaID, so the mode rule applies; this value is the key used in the
            // manager's ObjectCache.
            get { return this.SchemaID; }
        }
        
        /// <summary>
        /// Name of this schema.
        /// </summary>
        public override string Name
        {
            get { return this.SchemaName; }
        }

        /// <summary>
        /// Display label of this schema.
        /// </summary>
        public override string Label
        {
            get { return this.SchemaLabel; }
        }

        /// <summary>
        /// ID of the schema.
        /// </summary>
        public long SchemaID
        {
            // Every scalar property below follows this split: the disconnected path uses the
            // private field, and the connected path uses the _data row.
            get 
            {
                if (_isDisconnected)
                {
                    return _schemaID;
                }
                return _data.schema_id;
            }
            set 
            {
                if (_isDisconnected)
                {
                    _schemaID = value;
                }
                else
                {
                    _data.schema_id = value;
                }
            }
        }
        
        /// <summary>
        /// Name of the schema.
        /// </summary>
        public string SchemaName
        {
            get 
            {
                if (_isDisconnected)
                {
                    return _schemaName;
                }
                return _data.schema_name;
            }
            set 
            {
                if (_isDisconnected)
                {
                    _schemaName = value;
                }
                else
                {
                    _data.schema_name = value;
                }
            }
        }

        /// <summary>
        /// Display label of the schema.
        /// </summary>
        public string SchemaLabel
        {
            get 
            {
                if (_isDisconnected)
                {
                    // Falls back to the name only when the label is null. A label of null with
                    // name "Sales" gives "Sales", but an empty label stays empty.
                    return _schemaLabel ?? _schemaName;
                }
                return _data.schema_label ?? _data.schema_name;
            }
            set 
            {
                if (_isDisconnected)
                {
                    _schemaLabel = value;
                }
                else
                {
                    _data.schema_label = value;
                }
            }
        }
        
        /// <summary>
        /// Full name of the schema (for DBA use).
        /// </summary>
        public string FullyQualifiedDatabaseObjectName
        {
            // A schema has no enclosing object, so its fully qualified form is just
            // DatabaseObjectName.
            get { return this.DatabaseObjectName; }
        }

        public string DatabaseObjectName
        {
            get 
            {
                if (_isDisconnected)
                {
                    return DBUtils.ToDatabaseObjectName(_schemaName);
                }
                return DBUtils.ToDatabaseObjectName(_data.schema_name);
            }
        }

        /// <summary>
        /// Valid schema types as specified by this schema.
        /// </summary>
        public override SchemaTypeCollection SchemaTypes
        {
            get 
            {
                // Create normally sets this; the lazy path only covers objects where it was never
                // set or was assigned null.
                if (_schemaTypes == null)
                {
                    _schemaTypes = new SchemaTypeCollection(this, _ddl, _isDisconnected);
                }
                return _schemaTypes;
            }
            set { _schemaTypes = value; }
        }

        /// <summary>
        /// Refreshes all the referenced collections held in the current object.
        /// </summary>
        /// <remarks>
        /// This should be used after performing a submit on a database connected object.
        /// </remarks>
        public override void RefreshReferencedCollections()
        {
            // DDLObjectManager.Commit calls this on every cached object after SubmitChanges, so
            // the collections rebuild from the submitted state.
            base.RefreshReferencedCollections();

            _entities = null;
            _relationships = null;
        }

        /// <summary>
        /// Entities that reside in this schema.
        /// </summary>
        public EntityCollection Entities
        {
            get
            {
                if (_entities == null)
                {
                    _entities = new EntityCollection(this, DDLObjectManager, this._isDisconnected);
                }
                return _entities;
            }
            set { _entities = value; }
        }

        
        /// <summary>
        /// Referenced data that come from this schema.
        /// </summary>
        public RelationshipCollection Relationships
        {
            get
            {
                if (_relationships == null)
                {
                    _relationships = new RelationshipCollection(this, DDLObjectManager, _isDisconnected);
                }
                return _relationships;
            }
            set { _relationships = value; }
        }

        /// <summary>
        /// Repository where the schema resides.
        /// </summary>
        public Repository Repository
        {
            get
            {
                // Repeats the resolution done in Create, for the case where the cache is empty but
                // the row already links a repository.
                if (_repository == null && _data != null && _data._repository != null)
                {
                    if (_isDisconnected)
                    {
                        _repository = (Repository)DDLObjectManager.Repositories[_data._repository.repository_name].Clone(_isDisconnected);
                    }
                    else
                    {
                        _repository = DDLObjectManager.Repositories[_data._repository.repository_name];
                    }
                }
                return _repository;
            }
            set
            {
                // In connected mode the row's association is also set so the link is saved. A null
                // value clears only the cached object and leaves the row's link, so the next get
                // resolves the repository again from _data._repository.
                _repository = value;
                if (!_isDisconnected && value != null)
                {
                    _data._repository = value.Data;
                }
            }
        }

        public AttributeLookupCollection AttributeLookups
        {
            get
            {
                if (_attributeLookups == null)
                {
                    _attributeLookups = new AttributeLookupCollection(this, DDLObjectManager, this._isDisconnected);
                }
                return _attributeLookups;
            }
            set { _attributeLookups = value; }
        }

        /// <summary>
        /// Compares labels with case-sensitive equality across every entity except the one with
        /// entityId. Renaming entity 7 to "Customer" throws if entity 9 already has that label, but
        /// not if only entity 7 has it. Passing an ID that no entity has checks the label against
        /// all of them.
        /// </summary>
        public void ThrowIfDuplicateEntityLabel(long entityId, string newLabel)
        {
            // Do not allow entity names to overlap within the same schema
            if (new List<Entity>(Entities).Exists
                (a => a.ID != entityId && a.EntityLabel == newLabel))
            {
                // Reported as an ApplicationException, so callers must catch it to keep the rename
                // or create from failing.
                throw new ApplicationException("The entity name specified already exists.");
            }
        }
    }
}
