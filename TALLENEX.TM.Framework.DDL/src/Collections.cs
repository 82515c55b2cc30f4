/*
 * Concrete DDLObjectCollection types for each kind of metadata object. A collection built with
 * only a manager loads every row of its table from the manager's DataContext. One built with an
 * owner loads only that owner's children through the owner's Data, and is empty while the owner
 * has no Data. Loaded rows are passed through the base class's Wrap. Where present, OnAdd points
 * an added item at the owner so both sides of the relation agree. SchemaTypeCollection
 * additionally queues link rows for the many-to-many between schemas and types; those rows are
 * written only when the DataContext submits.
 */
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    public class RepositoryCollection : DDLObjectCollection<Repository>
    {
        public RepositoryCollection() { }

        public RepositoryCollection(DDLObjectManager ddl) : this(ddl, false) { }

        public RepositoryCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        protected override IEnumerable<Repository> Load()
        {
            // ToList runs the query immediately, so the result is a fixed snapshot rather than a
            // live query.
            return Wrap(_ddl.DataContext._repositories.ToList());
        }
    }

    public class SchemaTypeCollection : DDLObjectCollection<SchemaType>
    {
        /// <summary>
        /// When null, the collection spans every schema type. When set, it scopes Load, and
        /// OnAdd/OnRemove edit link rows.
        /// </summary>
        private readonly Schema _schema;

        public SchemaTypeCollection() { }

        /// <summary>
        /// Builds the collection from given items; CloneItems uses this to share the same schema
        /// type objects.
        /// </summary>
        public SchemaTypeCollection(IEnumerable<SchemaType> schemaTypes, DDLObjectManager ddl, bool isDisconnected) : base(schemaTypes, ddl, isDisconnected) { }

        /// <summary>
        /// Every schema type of the repository.
        /// </summary>
        public SchemaTypeCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        /// <summary>
        /// The schema types of one schema; adding or removing one links or unlinks it.
        /// </summary>
        public SchemaTypeCollection(Schema schema, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _schema = schema;
        }

        public bool Contains(SchemaTypeEnum schemaType)
        {
            // Compares SchemaTypeID against the enum value across the loaded items.
            // SchemaCollection.OnAdd uses this to avoid adding a type twice.
            return Items.Any(st => st.SchemaTypeID == schemaType);
        }

        protected override IEnumerable<SchemaType> Load()
        {
            if (_schema == null)
            {
                return Wrap(_ddl.DataContext._schema_types.ToList());
            }
            // A schema without Data has no link rows to follow, so it loads as empty instead of
            // throwing.
            if (_schema.Data == null)
            {
                return Enumerable.Empty<SchemaType>();
            }
            // Follows each link row of the schema to its schema type.
            return Wrap(_schema.Data._schema_schema_types.Select(sst => sst._schema_type).ToList());
        }

        protected override void OnAdd(SchemaType item)
        {
            // A link row is queued only when the schema and the type both have Data. Otherwise no
            // link is recorded.
            if (_schema != null && _schema.Data != null && item.Data != null)
            {
                _schema_schema_type link = new _schema_schema_type();
                // The link id comes from the manager's GetNextIdentifier. InsertOnSubmit only
                // queues the row; it is written when the DataContext submits.
                link.schema_schema_type_id = _ddl.GetNextIdentifier();
                link._schema = _schema.Data;
                link._schema_type = item.Data;
                _ddl.DataContext._schema_schema_types.InsertOnSubmit(link);
            }
        }

        /// <summary>
        /// Removing a type from a schema deletes the link only, never the schema type.
        /// </summary>
        protected override void OnRemove(SchemaType item)
        {
            if (_schema != null && _schema.Data != null)
            {
                // Every link of this schema whose schema_type_id equals item.ID is queued for
                // deletion. The list is materialised first, and nothing is written until submit.
                _ddl.DataContext._schema_schema_types.DeleteAllOnSubmit(
                    _schema.Data._schema_schema_types.Where(sst => sst.schema_type_id == item.ID).ToList());
            }
        }

        /// <summary>
        /// Schema types are shared reference data: a clone holds the same types.
        /// </summary>
        protected override DDLObjectCollection<SchemaType> CloneItems(System.Func<SchemaType, IDDLObject> clone, bool isDisconnected)
        {
            // The clone delegate is never called. The new collection holds the same SchemaType
            // objects under this manager, with the given isDisconnected.
            return new SchemaTypeCollection(Items, _ddl, isDisconnected);
        }
    }

    public class DataTypeCollection : DDLObjectCollection<DataType>
    {
        public DataTypeCollection() { }

        public DataTypeCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        protected override IEnumerable<DataType> Load()
        {
            return Wrap(_ddl.DataContext._data_types.ToList());
        }
    }

    public class SchemaCollection : DDLObjectCollection<Schema>
    {
        private readonly Repository _repository;
        private readonly SchemaType _schemaType;
        /// <summary>
        /// Separates the all-schemas case from a scoped one. A scoped collection whose owner is
        /// missing or has no Data loads nothing, rather than everything.
        /// </summary>
        private readonly bool _isFiltered;

        public SchemaCollection() { }

        public SchemaCollection(DDLObjectManager ddl) : this(ddl, false) { }

        /// <summary>
        /// Every schema of the repository.
        /// </summary>
        public SchemaCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        /// <summary>
        /// The schemas of one repository.
        /// </summary>
        public SchemaCollection(Repository repository, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _repository = repository;
            _isFiltered = true;
        }

        /// <summary>
        /// The schemas of one schema type; none when schemaType is null.
        /// </summary>
        public SchemaCollection(SchemaType schemaType, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _schemaType = schemaType;
            _isFiltered = true;
        }

        protected override IEnumerable<Schema> Load()
        {
            if (!_isFiltered)
            {
                return Wrap(_ddl.DataContext._schemas.ToList());
            }
            // Repository scope is checked before schema-type scope. An owner without Data falls
            // through to the empty result.
            if (_repository != null && _repository.Data != null)
            {
                return Wrap(_repository.Data._schemas.ToList());
            }
            if (_schemaType != null && _schemaType.Data != null)
            {
                // Follows the type's link rows to the schemas that carry it.
                return Wrap(_schemaType.Data._schema_schema_types.Select(sst => sst._schema).ToList());
            }
            return Enumerable.Empty<Schema>();
        }

        protected override void OnAdd(Schema item)
        {
            if (_repository != null)
            {
                // Adding to a repository's collection reassigns the schema to that repository,
                // replacing any previous one.
                item.Repository = _repository;
            }
            // Contains checks the type's enum id, so a schema that already carries this type is
            // not given a second one.
            if (_schemaType != null && !item.SchemaTypes.Contains(_schemaType.SchemaTypeID))
            {
                item.SchemaTypes.Add(_schemaType);
            }
        }
    }

    public class EntityCollection : DDLObjectCollection<Entity>
    {
        private readonly Schema _schema;

        public EntityCollection() { }

        public EntityCollection(IEnumerable<Entity> entities, DDLObjectManager ddl, bool isDisconnected) : base(entities, ddl, isDisconnected) { }

        public EntityCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        public EntityCollection(Schema schema, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _schema = schema;
        }

        protected override IEnumerable<Entity> Load()
        {
            if (_schema == null)
            {
                return Wrap(_ddl.DataContext._entities.ToList());
            }
            // With a schema, only that schema's entities are loaded; a schema without Data yields
            // none.
            return _schema.Data == null ? Enumerable.Empty<Entity>() : Wrap(_schema.Data._entities.ToList());
        }

        protected override void OnAdd(Entity item)
        {
            // Schema is assigned only when it differs, so adding an entity that is already in this
            // schema sets nothing.
            if (_schema != null && item.Schema != _schema)
            {
                item.Schema = _schema;
            }
        }
    }

    public class AttributeGroupCollection : DDLObjectCollection<AttributeGroup>
    {
        private readonly Entity _entity;

        public AttributeGroupCollection() { }

        public AttributeGroupCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        public AttributeGroupCollection(Entity entity, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _entity = entity;
        }

        protected override IEnumerable<AttributeGroup> Load()
        {
            if (_entity == null)
            {
                return Wrap(_ddl.DataContext._attribute_groups.ToList());
            }
            // With an entity, only that entity's attribute groups are loaded; an entity without
            // Data yields none.
            return _entity.Data == null ? Enumerable.Empty<AttributeGroup>() : Wrap(_entity.Data._attribute_groups.ToList());
        }

        protected override void OnAdd(AttributeGroup item)
        {
            if (_entity != null && item.Entity != _entity)
            {
                // Adding a group through an entity's collection moves it to that entity if it
                // pointed elsewhere.
                item.Entity = _entity;
            }
        }
    }

    public class AttributeCollection : DDLObjectCollection<Attribute>
    {
        private readonly AttributeGroup _attributeGroup;

        public AttributeCollection() { }

        public AttributeCollection(IEnumerable<Attribute> attributes, DDLObjectManager ddl, bool isDisconnected) : base(attributes, ddl, isDisconnected) { }

        public AttributeCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        public AttributeCollection(AttributeGroup attributeGroup, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _attributeGroup = attributeGroup;
        }

        protected override IEnumerable<Attribute> Load()
        {
            if (_attributeGroup == null)
            {
                return Wrap(_ddl.DataContext._attributes.ToList());
            }
            // With a group, only that group's attributes are loaded; a group without Data yields
            // none.
            return _attributeGroup.Data == null ? Enumerable.Empty<Attribute>() : Wrap(_attributeGroup.Data._attributes.ToList());
        }

        protected override void OnAdd(Attribute item)
        {
            if (_attributeGroup != null && item.AttributeGroup != _attributeGroup)
            {
                item.AttributeGroup = _attributeGroup;
            }
        }

        /// <summary>
        /// One query attribute of queryEntity per attribute; with fullyQualifyColumnNames each is
        /// aliased by its full name instead of its label.
        /// </summary>
        public List<QueryAttribute> ToQueryAttributeList(QueryEntity queryEntity, bool fullyQualifyColumnNames)
        {
            // A new list is built on each call, in the order of Items, with one QueryAttribute per
            // attribute and nothing filtered out.
            return Items.Select(a => fullyQualifyColumnNames
                ? new QueryAttribute(queryEntity, a, a.ToString())
                : new QueryAttribute(queryEntity, a)).ToList();
        }

        public List<QueryAttribute> ToQueryAttributeList(QueryEntity queryEntity)
        {
            return ToQueryAttributeList(queryEntity, false);
        }
    }

    public class RelationshipCollection : DDLObjectCollection<Relationship>
    {
        private readonly Schema _schema;
        private readonly Entity _entity;
        /// <summary>
        /// Read only when _entity is set. True loads relationships owned by the entity as parent;
        /// false loads those whose child attribute lies in one of the entity's groups.
        /// </summary>
        private readonly bool _isParent;

        public RelationshipCollection() { }

        public RelationshipCollection(IEnumerable<Relationship> relationships, DDLObjectManager ddl, bool isDisconnected) : base(relationships, ddl, isDisconnected) { }

        public RelationshipCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        /// <summary>
        /// The relationships whose child attribute belongs to an entity of the schema.
        /// </summary>
        public RelationshipCollection(Schema schema, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _schema = schema;
        }

        /// <summary>
        /// The relationships in which entity is the parent (isParent) or the child.
        /// </summary>
        public RelationshipCollection(Entity entity, bool isParent, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _entity = entity;
            _isParent = isParent;
        }

        /// <summary>
        /// The relationship whose child attribute is attribute, or null. Setting replaces it (null
        /// removes it).
        /// </summary>
        public Relationship this[Attribute attribute]
        {
            // Matches by attribute ID rather than by reference and skips relationships with no
            // child attribute. If several match, the first one wins.
            get { return Items.FirstOrDefault(r => r.ChildAttribute != null && r.ChildAttribute.ID == attribute.ID); }
            set
            {
                Relationship current = this[attribute];
                // Setting the relationship that is already there, or setting null when there is
                // none, returns without touching the collection.
                if (current == value)
                {
                    return;
                }
                if (current != null)
                {
                    // The old relationship is removed before the new one is added, so this indexer
                    // keeps at most one relationship per child attribute.
                    Remove(current);
                }
                if (value != null)
                {
                    // The child attribute is set before Add so that the getter finds the new
                    // relationship afterwards.
                    value.ChildAttribute = attribute;
                    Add(value);
                }
            }
        }

        protected override IEnumerable<Relationship> Load()
        {
            MetadataRepositoryDataContext dc = _ddl.DataContext;
            if (_schema != null)
            {
                if (_schema.Data == null)
                {
                    return Enumerable.Empty<Relationship>();
                }
                // The filter follows the child attribute to its group, the group to its entity,
                // and the entity to its schema, comparing against this schema's id.
                long schemaId = _schema.SchemaID;
                return Wrap(dc._relationships.Where(r => r._child_attribute._attribute_group._entity.schema_id == schemaId).ToList());
            }
            if (_entity != null)
            {
                if (_entity.Data == null)
                {
                    return Enumerable.Empty<Relationship>();
                }
                if (_isParent)
                {
                    // As parent, the entity's own relationship rows are used. As child, the whole
                    // table is filtered through each child attribute's group to this entity.
                    return Wrap(_entity.Data._relationships.ToList());
                }
                long entityId = _entity.EntityID;
                return Wrap(dc._relationships.Where(r => r._child_attribute._attribute_group.entity_id == entityId).ToList());
            }
            // Reached when there is neither a schema nor an entity scope: every relationship is
            // loaded.
            return Wrap(dc._relationships.ToList());
        }
    }

    public class AttributeLookupCollection : DDLObjectCollection<AttributeLookup>
    {
        private readonly Schema _schema;

        public AttributeLookupCollection() { }

        public AttributeLookupCollection(DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected) { }

        public AttributeLookupCollection(Schema schema, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _schema = schema;
        }

        protected override IEnumerable<AttributeLookup> Load()
        {
            if (_schema == null)
            {
                return Wrap(_ddl.DataContext._attribute_lookups.ToList());
            }
            if (_schema.Data == null)
            {
                return Enumerable.Empty<AttributeLookup>();
            }
            long schemaId = _schema.SchemaID;
            // Lookups are tied to a schema through their schema_Id column and are queried from the
            // table, not through the schema's Data.
            return Wrap(_ddl.DataContext._attribute_lookups.Where(l => l.schema_Id == schemaId).ToList());
        }

        protected override void OnAdd(AttributeLookup item)
        {
            if (_schema != null)
            {
                // Adding stamps this schema's id on the lookup, overwriting any id it carried.
                item.SchemaId = _schema.SchemaID;
            }
        }
    }

    public class LookupValueCollection : DDLObjectCollection<LookupValue>
    {
        private readonly AttributeLookup _attributeLookup;

        public LookupValueCollection() { }

        public LookupValueCollection(AttributeLookup attributeLookup, DDLObjectManager ddl, bool isDisconnected) : base(ddl, isDisconnected)
        {
            _attributeLookup = attributeLookup;
        }

        protected override IEnumerable<LookupValue> Load()
        {
            // Without a lookup, or a lookup without Data, there are no values. Unlike the other
            // collections, there is no all-rows case.
            if (_attributeLookup == null || _attributeLookup.Data == null)
            {
                return Enumerable.Empty<LookupValue>();
            }
            return Wrap(_attributeLookup.Data._lookup_values.ToList());
        }

        protected override void OnAdd(LookupValue item)
        {
            if (_attributeLookup != null && item.AttributeLookup != _attributeLookup)
            {
                // Adding a value through a lookup's collection moves it to that lookup if it
                // pointed elsewhere.
                item.AttributeLookup = _attributeLookup;
            }
        }
    }
}
