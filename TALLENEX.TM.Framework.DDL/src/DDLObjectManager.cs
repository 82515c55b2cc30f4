using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using System.Configuration;

using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Manages all objects created in the DDL system.
    /// </summary>
    public partial class DDLObjectManager
    {
        /// <summary>
        /// One data context is shared by every object this manager creates, so all of their changes
        /// are submitted or rolled back together.
        /// </summary>
        private MetadataRepositoryDataContext _dataContext;
        /// <summary>
        /// Keyed by object ID. Only objects that implement IDDLExtendedObject are added. The key is
        /// the ID at creation time, so two new objects with the same ID cannot both be cached.
        /// </summary>
        private Dictionary<long, IDDLObject> _objectCache;
        private SchemaTypeCollection _schemaTypes;
        private DataTypeCollection _dataTypes;
        private SchemaCollection _schemas;
        private EntityCollection _entities;
        private AttributeGroupCollection _attributeGroups;
        private AttributeCollection _attributes;
        private RelationshipCollection _relationships;
        private AttributeLookupCollection _attributeLookups;

        /// <summary>
        /// ConnectionString used for connected database operations.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// All available repositories.
        /// </summary>
        public RepositoryCollection Repositories { get; set; }

        /// <summary>
        /// All schemas in the current repository.
        /// </summary>
        public SchemaCollection Schemas
        {
            get
            {
                if (_schemas == null)
                {
                    _schemas = new SchemaCollection(this, false);
                }
                return _schemas;
            }
            set { _schemas = value; }
        }

        /// <summary>
        /// Collection of all relationships.
        /// </summary>
        public RelationshipCollection Relationships
        {
            get
            {
                if (_relationships == null)
                {
                    _relationships = new RelationshipCollection(this, false);
                }
                return _relationships;
            }
            set { _relationships = value; }
        }

        /// <summary>
        /// All entities in the current repository.
        /// </summary>
        public EntityCollection Entities
        {
            get
            {
                if (_entities == null)
                {
                    _entities = new EntityCollection(this, false);
                }
                return _entities;
            }
            set { _entities = value; }
        }

        /// <summary>
        /// All attribute groups in the current repository.
        /// </summary>
        public AttributeGroupCollection AttributeGroups
        {
            get
            {
                if (_attributeGroups == null)
                {
                    _attributeGroups = new AttributeGroupCollection(this, false);
                }
                return _attributeGroups;
            }
            set { _attributeGroups = value; }
        }

        /// <summary>
        /// All attribute lookups in the current repository.
        /// </summary>
        public AttributeLookupCollection AttributeLookups
        {
            get
            {
                if (_attributeLookups == null)
                {
                    _attributeLookups = new AttributeLookupCollection(this, false);
                }
                return _attributeLookups;
            }
            set { _attributeLookups = value; }
        }

        /// <summary>
        /// All attributes in the current repository.
        /// </summary>
        public AttributeCollection Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    _attributes = new AttributeCollection(this, false);
                }
                return _attributes;
            }
            set { _attributes = value; }
        }

        /// <summary>
        /// Reads the "DefaultConnectionString" entry from the connectionStrings configuration
        /// section, and fails if that entry is missing.
        /// </summary>
        public DDLObjectManager() :
            this(DDLService.GetDefaultConnectionString())
        {
        }

        /// <summary>
        /// Created lazily without locking. Two threads reading the first time at once could each
        /// build a separate manager.
        /// </summary>
        private static DDLObjectManager s_ddlObjectManager;

        /// <summary>
        /// Singleton
        /// </summary>
        public static DDLObjectManager Instance
        {
            get
            {
                return s_ddlObjectManager ?? (s_ddlObjectManager = new DDLObjectManager());
            }
            set
            {
                s_ddlObjectManager = value;
            }
        }

        public static string GetDefaultConnectionString
        {
            get
            {
                return DDLService.GetDefaultConnectionString();
            }
        }

        /// <summary>
        /// Logical Domain Model
        /// </summary>
        public Schema LDM
        {
            get
            {
                // Looks the schema up by the "LDMSchemaName" app setting, which is read again on
                // every access.
                return Schemas[ConfigurationManager.AppSettings["LDMSchemaName"]];
            }
        }

        /// <summary>
        /// List of all source schemas
        /// </summary>
        public SchemaCollection SourceSchemas
        {
            get
            {
                // Uses the first schema type whose ID is Source. When there is none, null is
                // passed to the collection constructor.
                return new SchemaCollection(SchemaTypes.FirstOrDefault(st => st.SchemaTypeID == SchemaTypeEnum.Source), this, false);
            }
        }

        /// <summary>
        /// Initializes the connected object manager with a valid connection string.
        /// </summary>
        /// <param name="connectionString">Valid database connection string.</param>
        public DDLObjectManager(string connectionString)
        {
            this._dataContext = new MetadataRepositoryDataContext(connectionString);
            this.ConnectionString = connectionString;
            this.Repositories = new RepositoryCollection(this);
            this.Schemas = new SchemaCollection(this);
        }

        /// <summary>
        /// Initializes the connected object manager with a valid database connection.
        /// </summary>
        /// <param name="connection">Valid database connection.</param>
        public DDLObjectManager(DbConnection connection)
        {
            this._dataContext = new MetadataRepositoryDataContext(connection);
            this.ConnectionString = connection.ConnectionString;
            this.Repositories = new RepositoryCollection(this);
            this.Schemas = new SchemaCollection(this);
        }

        /// <summary>
        /// Initializes the connected object manager with a existing data context.
        /// </summary>
        /// <param name="context">Existing data context.</param>
        public DDLObjectManager(MetadataRepositoryDataContext context)
        {
            
            this._dataContext = context;
            this.ConnectionString = context.Connection.ConnectionString;
            this.Repositories = new RepositoryCollection(this);
            this.Schemas = new SchemaCollection(this);
        }

        /// <summary>
        /// Metadata data context object.
        /// </summary>
        public MetadataRepositoryDataContext DataContext
        {
            get
            {
                return _dataContext;
            }
            set
            {
                _dataContext = value;
            }
        }

        /// <summary>
        /// Refreshes all the referenced collections held in the current object manager.
        /// </summary>
        /// <remarks>
        /// This should be used after both local operations and after performing a submit on a database connected object.
        /// </remarks>
        internal void RefreshReferencedCollections()
        {
            this._schemas = null;
            this._entities = null;
            this._attributeGroups = null;
            this._attributes = null;
            this._attributeLookups = null;
            this._relationships = null;
        }

        /// <summary>
        /// Refreshes the connected object manager.
        /// </summary>
        /// <remarks>
        /// This should be used after both local operations and after performing a submit on a database connected object.
        /// </remarks>
        public void Refresh()
        {
            this.RefreshReferencedCollections();
            this.ObjectCache.Clear();
        }

        /// <summary>
        /// Commits any changes made to the database.
        /// </summary>
        public void Commit()
        {
            // The collections are reset only after SubmitChanges returns. If the submit throws,
            // the cached collections and objects stay as they were.
            this._dataContext.SubmitChanges();

            RefreshReferencedCollections();
            foreach (IDDLObject obj in ObjectCache.Values)
            {
                obj.RefreshReferencedCollections();
            }
        }

        /// <summary>
        /// Rolls back any changes made to the database before the last write commit was done.
        /// </summary>
        public void Rollback()
        {
            // The cache is cleared before rolling back, so no object remains in it that still
            // holds changes being discarded.
            this.ObjectCache.Clear();
            DBUtils.RollbackChanges(this._dataContext);
        }

        /// <summary>
        /// All DDL created objects are cached here for lookups.
        /// </summary>
        public Dictionary<long, IDDLObject> ObjectCache
        {
            get
            {
                if (_objectCache == null)
                {
                    _objectCache = new Dictionary<long, IDDLObject>();
                }
                return _objectCache;
            }
        }

        /// <summary>
        /// Types of schemas that are defined.
        /// </summary>
        public SchemaTypeCollection SchemaTypes
        {
            get
            {
                if (_schemaTypes == null)
                {
                    _schemaTypes = new SchemaTypeCollection(this, false);
                }
                return _schemaTypes;
            }
            // The collection built here is replaced straight away by value, so the setter simply
            // assigns value.
            set
            {
                if (_schemaTypes == null)
                {
                    _schemaTypes = new SchemaTypeCollection(this, false);
                }
                _schemaTypes = value;
            }
        }

        /// <summary>
        /// Types of data that can be used.
        /// </summary>
        public DataTypeCollection DataTypes
        {
            get
            {
                if (_dataTypes == null)
                {
                    _dataTypes = new DataTypeCollection(this, false);
                }
                return _dataTypes;
            }
            // As with SchemaTypes, the collection built here is replaced straight away by value.
            set
            {
                if (_dataTypes == null)
                {
                    _dataTypes = new DataTypeCollection(this, false);
                }
                _dataTypes = value;
            }
        }

        /// <summary>
        /// Gets a next universal identifier.
        /// </summary>
        public long GetNextIdentifier()
        {
            return this.GetNextIdentifier(1);
        }

        /// <summary>
        /// The identifier comes from the shared data context, so increment lets a caller reserve a
        /// block of IDs in one call.
        /// </summary>
        public long GetNextIdentifier(long increment)
        {
            return _identifier.GetNextIdentifier(this._dataContext, increment);
        }

        public IDDLObject Delete(IDDLObject obj, bool isDisconnected)
        {
            // Only extended objects are ever cached, so the type check stops the removal of some
            // other cached object that happens to share the ID.
            if (this.ObjectCache.ContainsKey(obj.ID) && ReflectonUtils.TypeImplementsInterface<IDDLExtendedObject>(obj.GetType()))
            {
                this._objectCache.Remove(obj.ID);
            }

            obj.Delete();
            return obj;
        }

        public IDDLObject Delete(IDDLObject obj)
        {
            return Delete(obj, false);
        }

        public TObject Create<TObject>(bool isDisconnected) where TObject : IDDLObject, new()
        {
            TObject obj = new TObject();
            obj.Create(obj.CreateData(), this, isDisconnected);
            // The ID is read right after Create, and a new object may not have its final ID yet.
            // If that ID is already cached, the new object is returned but is not cached.
            if (!this.ObjectCache.ContainsKey(obj.ID) && ReflectonUtils.TypeImplementsInterface<TObject, IDDLExtendedObject>())
            {
                this._objectCache.Add(obj.ID, obj);
            }
            return obj;
        }

        public TObject Create<TObject>(SchemaTypeCollection schemaTypes) where TObject : IDDLExtendedObject, new()
        {
            return this.Create<TObject>(schemaTypes, false);
        }
        public TObject Create<TObject>(SchemaTypeCollection schemaTypes, bool isDisconnected) where TObject : IDDLExtendedObject, new()
        {
            TObject obj = new TObject();
            obj.Create(obj.CreateData(), this, schemaTypes, isDisconnected);
            if (!this.ObjectCache.ContainsKey(obj.ID) && ReflectonUtils.TypeImplementsInterface<TObject, IDDLExtendedObject>())
            {
                this._objectCache.Add(obj.ID, obj);
            }
            return obj;
        }

        public TObject Get<TObject>(long ID) where TObject : IDDLObject, new()
        {
            return this.Get<TObject>(ID, false);
        }

        /// <summary>
        /// Retrieves any object using its fully qualified name.
        /// Only Schema, Entity, AttributeGroup and Attribute objects are searchable, because those have fully qualified names
        /// </summary>
        public IDDLExtendedObject Get(string fullName)
        {
            var nameParts = fullName.Split('.');
            switch (nameParts.Length)
            {
                case 1: //Schema level
                    if (Schemas.Contains(nameParts[0]))
                        return Schemas[nameParts[0]];
                    break;
                case 2: //Entity level
                    if (Schemas.Contains(nameParts[0]) && Schemas[nameParts[0]].Entities.Contains(nameParts[1]))
                        return Schemas[nameParts[0]].Entities[nameParts[1]];
                    break;
                case 3: //AttributeGroup level
                    if (Schemas.Contains(nameParts[0]) && Schemas[nameParts[0]].Entities.Contains(nameParts[1]) && Schemas[nameParts[0]].Entities[nameParts[1]].AttributeGroups.Contains(nameParts[2]))
                        return Schemas[nameParts[0]].Entities[nameParts[1]].AttributeGroups[nameParts[2]];
                    break;
                case 4: //Attribute level
                    if (Schemas.Contains(nameParts[0]) && Schemas[nameParts[0]].Entities.Contains(nameParts[1]) && Schemas[nameParts[0]].Entities[nameParts[1]].AttributeGroups.Contains(nameParts[2]) && Schemas[nameParts[0]].Entities[nameParts[1]].AttributeGroups[nameParts[2]].Attributes.Contains(nameParts[3]))
                        return Schemas[nameParts[0]].Entities[nameParts[1]].AttributeGroups[nameParts[2]].Attributes[nameParts[3]];
                    break;
                default:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Gets a collection of objects by using a "contains" search on the name and label fields.
        /// </summary>
        public List<IDDLExtendedObject> Search(string searchString)
        {
            var objects = new List<IDDLExtendedObject>();
            var schemas = this.Schemas.Where(s => s.FullName.IndexOf(searchString) >= 0);
            var entities = this.Entities.Where(e => e.FullName.IndexOf(searchString) >= 0);
            var attrGroups = this.AttributeGroups.Where(ag => ag.FullName.IndexOf(searchString) >= 0);
            var attrs = this.Attributes.Where(a => a.FullName.IndexOf(searchString) >= 0);
            var rels = this.Relationships.Where(r => r.FullName.IndexOf(searchString) >= 0);

            foreach (Schema s in schemas)
            {
                objects.Add(s);
            }
            foreach (Entity e in entities)
            {
                objects.Add(e);
            }
            foreach (AttributeGroup ag in attrGroups)
            {
                objects.Add(ag);
            }
            foreach (Attribute a in attrs)
            {
                objects.Add(a);
            }
            foreach (Relationship r in rels)
            {
                objects.Add(r);
            }
            return objects;
        }
    }
}
