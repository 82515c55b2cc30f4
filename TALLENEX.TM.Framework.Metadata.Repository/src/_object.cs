/*
 * Maps one row of mdm._object to a LINQ to SQL entity that serves as the shared base record for
 * metadata items. Its object_id is the key that the one-to-one associations to _entity, _schema,
 * _attribute, _relationship, _lookup_value, _lookup_domain, _attribute_lookup and _attribute_group
 * match on, and it owns a set of _object_property rows. GetNewObject builds a new object in a
 * fixed order. It resolves the object type by name, takes a key from
 * _identifier.GetNextIdentifier, then adds one empty property row for each property the given
 * schema types define for that type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;

namespace TALLENEX.TM.Framework.Metadata.Repository
{
	/// <summary>
	/// There are no comments for mdm._object in the schema.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_object]")]
	public class _object : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private long _object_id;
		
		private long _object_type_id;

		/// <summary>
		/// Each one-to-one reference starts as default(EntityRef) and is filled either by loading
		/// or by its matching setter.
		/// </summary>
		private EntityRef<_entity> __entity;
		
		/// <summary>
		/// These are the child property rows; membership in this set decides each row's
		/// back-reference.
		/// </summary>
		private EntitySet<_object_property> __object_properties;
		
		private EntityRef<_schema> __schema;
		
		private EntityRef<_attribute> __attribute;

        private EntityRef<_relationship> __relationship;

        private EntityRef<_lookup_value> __lookup_value;

        private EntityRef<_lookup_domain> __lookup_domain;

        private EntityRef<_attribute_lookup> __attribute_lookup;

        private EntityRef<_attribute_group> __attribute_group;

        private EntityRef<_object_type> __object_type;

		public _object()
		{
			this.__entity = default(EntityRef<_entity>);
			// The attach and detach delegates run whenever a row enters or leaves the set,
			// including through Assign, which keeps each row's _object in step.
			this.__object_properties = new EntitySet<_object_property>(new Action<_object_property>(this.attach__object_properties), new Action<_object_property>(this.detach__object_properties));
			this.__schema = default(EntityRef<_schema>);
			this.__attribute = default(EntityRef<_attribute>);
            this.__relationship = default(EntityRef<_relationship>);
            this.__lookup_value = default(EntityRef<_lookup_value>);
            this.__lookup_domain = default(EntityRef<_lookup_domain>);
            this.__attribute_lookup = default(EntityRef<_attribute_lookup>);
            this.__attribute_group = default(EntityRef<_attribute_group>);
            this.__object_type = default(EntityRef<_object_type>);
		}

		/// <summary>
		/// This one shared instance has an empty name, so the changing event never says which
		/// property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_object_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long object_id
		{
			get
			{
				return this._object_id;
			}
			set
			{
				// An equal value returns early, so reassigning the key raises no events.
				if ((this._object_id != value))
				{
					this.SendPropertyChanging();
					this._object_id = value;
					this.SendPropertyChanged("object_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_object_type_id", DbType="BigInt NOT NULL")]
		public long object_type_id
		{
			get
			{
				return this._object_type_id;
			}
			set
			{
				if ((this._object_type_id != value))
				{
					// After _object_type has been loaded or assigned, the type can only change
					// through that reference. Writing the id here would split the two, so the LINQ
					// to SQL exception is thrown.
					if (this.__object_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._object_type_id = value;
					this.SendPropertyChanged("object_type_id");
				}
			}
		}
		
		/// <summary>
		/// This is a one-to-one association that is not a foreign key on this side: the _entity row
		/// whose entity_id equals this object_id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__entity", Storage="__entity", ThisKey="object_id", OtherKey="entity_id", IsUnique=true, IsForeignKey=false)]
		public _entity _entity
		{
			get
			{
                return this.__entity.Entity;
			}
			set
			{
                _entity previousValue = this.__entity.Entity;
				// The block is also entered when the reference was never loaded or assigned, so
				// the first assignment marks it as assigned even if the value is unchanged.
				if (((previousValue != value) 
							|| (this.__entity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// This side is emptied before the old entity's back-reference is cleared, so
					// both ends stop pointing at each other before the new link is made.
					if ((previousValue != null))
					{
                        this.__entity.Entity = null;
						previousValue._object = null;
					}
                    this.__entity.Entity = value;
					if ((value != null))
					{
						// The new entity's _object is set to this object, so the link is visible
						// from both sides.
						value._object = this;
					}
					this.SendPropertyChanged("_entity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__object_property", Storage="__object_properties", ThisKey="object_id", OtherKey="object_id")]
		public EntitySet<_object_property> _object_properties
		{
			get
			{
				return this.__object_properties;
			}
			set
			{
				// Assign replaces the set's contents with the given rows instead of swapping the
				// EntitySet instance, so the attach and detach callbacks still run.
				this.__object_properties.Assign(value);
			}
		}
		
		/// <summary>
		/// This follows the same one-to-one pattern as _entity, matched on schema_id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__schema", Storage="__schema", ThisKey="object_id", OtherKey="schema_id", IsUnique=true, IsForeignKey=false)]
		public _schema _schema
		{
			get
			{
                return this.__schema.Entity;
			}
			set
			{
                _schema previousValue = this.__schema.Entity;
				if (((previousValue != value) 
							|| (this.__schema.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
                        this.__schema.Entity = null;
						previousValue._object = null;
					}
                    this.__schema.Entity = value;
					if ((value != null))
					{
						value._object = this;
					}
					this.SendPropertyChanged("_schema");
				}
			}
		}
		
		
		/// <summary>
		/// Same pattern, matched on attribute_id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__attribute", Storage="__attribute", ThisKey="object_id", OtherKey="attribute_id", IsUnique=true, IsForeignKey=false)]
		public _attribute _attribute
		{
			get
			{
                return this.__attribute.Entity;
			}
			set
			{
                _attribute previousValue = this.__attribute.Entity;
				if (((previousValue != value) 
							|| (this.__attribute.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
                        this.__attribute.Entity = null;
						previousValue._object = null;
					}
                    this.__attribute.Entity = value;
					if ((value != null))
					{
						value._object = this;
					}
					this.SendPropertyChanged("_attribute");
				}
			}
		}

        /// <summary>
        /// Same pattern, matched on relationship_id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "_object__relationship", Storage = "__relationship", ThisKey = "object_id", OtherKey = "relationship_id", IsUnique = true, IsForeignKey = false)]
        public _relationship _relationship
        {
            get
            {
                return this.__relationship.Entity;
            }
            set
            {
                _relationship previousValue = this.__relationship.Entity;
                if (((previousValue != value)
                            || (this.__relationship.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.__relationship.Entity = null;
                        previousValue._object = null;
                    }
                    this.__relationship.Entity = value;
                    if ((value != null))
                    {
                        value._object = this;
                    }
                    this.SendPropertyChanged("_relationship");
                }
            }
        }

        /// <summary>
        /// Same pattern, but here the other key is lookupValueId.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "_object__lookup_value", Storage = "__lookup_value", ThisKey = "object_id", OtherKey = "lookupValueId", IsUnique = true, IsForeignKey = false)]
        public _lookup_value _lookup_value
        {
            get
            {
                return this.__lookup_value.Entity;
            }
            set
            {
                _lookup_value previousValue = this.__lookup_value.Entity;
                if (((previousValue != value)
                            || (this.__lookup_value.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.__lookup_value.Entity = null;
                        previousValue._object = null;
                    }
                    this.__lookup_value.Entity = value;
                    if ((value != null))
                    {
                        value._object = this;
                    }
                    this.SendPropertyChanged("_lookup_value");
                }
            }
        }

        /// <summary>
        /// Same pattern, matched on LookupDomainId.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__lookup_domain", Storage="__lookup_domain", ThisKey="object_id", OtherKey="LookupDomainId", IsUnique=true, IsForeignKey=false)]
        public _lookup_domain _lookup_domain
        {
            get
            {
                return this.__lookup_domain.Entity;
            }
            set
            {
                _lookup_domain previousValue = this.__lookup_domain.Entity;
                if (((previousValue != value) 
                            || (this.__lookup_domain.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.__lookup_domain.Entity = null;
                        previousValue._object = null;
                    }
                    this.__lookup_domain.Entity = value;
                    if ((value != null))
                    {
                        value._object = this;
                    }
                    this.SendPropertyChanged("_lookup_domain");
                }
            }
        }

        /// <summary>
        /// Same pattern, matched on attributeLookupId.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "_object__attribute_lookup", Storage = "__attribute_lookup", ThisKey = "object_id", OtherKey = "attributeLookupId", IsUnique = true, IsForeignKey = false)]
        public _attribute_lookup _attribute_lookup
        {
            get
            {
                return this.__attribute_lookup.Entity;
            }
            set
            {
                _attribute_lookup previousValue = this.__attribute_lookup.Entity;
                if (((previousValue != value)
                            || (this.__attribute_lookup.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.__attribute_lookup.Entity = null;
                        previousValue._object = null;
                    }
                    this.__attribute_lookup.Entity = value;
                    if ((value != null))
                    {
                        value._object = this;
                    }
                    this.SendPropertyChanged("_attribute_lookup");
                }
            }
        }

        /// <summary>
        /// Same pattern, matched on attribute_group_id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__attribute_group", Storage="__attribute_group", ThisKey="object_id", OtherKey="attribute_group_id", IsUnique=true, IsForeignKey=false)]
        public _attribute_group _attribute_group
        {
            get
            {
                return this.__attribute_group.Entity;
            }
            set
            {
                _attribute_group previousValue = this.__attribute_group.Entity;
                if (((previousValue != value) 
                            || (this.__attribute_group.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.__attribute_group.Entity = null;
                        previousValue._object = null;
                    }
                    this.__attribute_group.Entity = value;
                    if ((value != null))
                    {
                        value._object = this;
                    }
                    this.SendPropertyChanged("_attribute_group");
                }
            }
        }

        /// <summary>
        /// This is the only foreign-key association in the class. object_type_id points at the
        /// _object_type row, and this object is listed in that type's _objects collection.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object_type__object", Storage="__object_type", ThisKey="object_type_id", OtherKey="object_type_id", IsForeignKey=true)]
		public _object_type _object_type
		{
			get
			{
				return this.__object_type.Entity;
			}
			set
			{
				_object_type previousValue = this.__object_type.Entity;
				if (((previousValue != value) 
							|| (this.__object_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__object_type.Entity = null;
						// This object is removed from the old type's _objects, so the old type
						// stops listing it.
						previousValue._objects.Remove(this);
					}
					this.__object_type.Entity = value;
					if ((value != null))
					{
						value._objects.Add(this);
						// The backing field is written directly, because the object_type_id setter
						// would throw now that the reference is assigned.
						this._object_type_id = value.object_type_id;
					}
					else
					{
						// The key is not nullable, so clearing the type leaves 0 in
						// object_type_id.
						this._object_type_id = default(long);
					}
					this.SendPropertyChanged("_object_type");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This is called before a field changes, so the data context can record the original
		/// values first.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// The EntitySet runs this when a row is added. It raises this object's changing event and
        /// points the row's _object back here.
        /// </summary>
        private void attach__object_properties(_object_property entity)
        {
            this.SendPropertyChanging();
            entity._object = this;
        }
		
		/// <summary>
		/// The EntitySet runs this when a row is removed. It raises the changing event and clears
		/// the row's back-reference.
		/// </summary>
		private void detach__object_properties(_object_property entity)
		{
			this.SendPropertyChanging();
			entity._object = null;
		}


        /// <summary>
        /// This is not a mapped column. It is created on the first read of ExtendedProperties and
        /// then reused for the life of this instance.
        /// </summary>
        private ExtendedPropertyCollection _objectProperties;

        public ExtendedPropertyCollection ExtendedProperties
        {
            get
            {
                if (_objectProperties == null)
                    _objectProperties = new ExtendedPropertyCollection(this);
                return _objectProperties;
            }
        }

        /// <summary>
        /// Adds an empty _object_property for every property linked to this object's type through
        /// one of the given schema types, skipping properties this object already has.
        /// object_type_id must already be set, because the query filters on it. With an empty
        /// schemaTypes nothing matches and no rows are added.
        /// </summary>
        public void CreateDefaultProperties(MetadataRepositoryDataContext rdc, IEnumerable<_schema_type> schemaTypes)
        {
            var properties =
                from p in rdc._properties
                join sop in rdc._schema_type_object_type_properties on p.property_id equals sop.property_id

                // Filter only those schema types which are included in the metadata schema.
                where
                    schemaTypes.Contains(sop._schema_type)

                // filter properties related to _object's type.
                    && sop.object_type_id == this.object_type_id

                // filter out properties already added to this object (added at another level)
                    && !_object_properties.Select(op => op.property_id).Contains(sop.property_id)
                select p;

            // Distinct collapses a property that is reached through several schema types. For
            // example, a property linked to this type in two of the given schema types would
            // otherwise be added twice.
            foreach (var _property in properties.Distinct())
            {
                // Each row takes its own key from _identifier.GetNextIdentifier, so n new
                // properties mean n separate identifier requests. property_value starts as null.
                _object_property objectProperty = new _object_property()
                {
                    _object = this,
                    object_property_id = _identifier.GetNextIdentifier(rdc),
                    _property = _property,
                    property_value = null
                };
                // Adding to the set runs attach__object_properties, which sets _object to this
                // again and raises the changing event.
                this._object_properties.Add(objectProperty);
            }
        }

        /// <summary>
        /// This writes the backing field directly, so no changing or changed events are raised for
        /// the new key, and any earlier object_id is replaced.
        /// </summary>
        public long GetNextIdentifier(MetadataRepositoryDataContext rdc)
        {
            _object_id = _identifier.GetNextIdentifier(rdc);
            return _object_id;
        }

        /// <summary>
        /// The order matters. The type is assigned first so that object_type_id is filled before
        /// CreateDefaultProperties filters on it, and the key is taken before the property rows are
        /// created. Single throws if no object type, or more than one, has the given name.
        /// </summary>
        public static _object GetNewObject(MetadataRepositoryDataContext rdc, IEnumerable<_schema_type> schemaTypes, string objectTypeName)
        {
            _object result = new _object();
            _object_type ot = rdc._object_types.Single(t => t.object_type_name == objectTypeName);

            result._object_type  = ot;
            result.GetNextIdentifier(rdc);
            result.CreateDefaultProperties(rdc, schemaTypes);
            return result;
        }

        /// <summary>
        /// This passes Type.Name, the simple name without a namespace, as the lookup name. For
        /// example, typeof(_schema) looks up "_schema".
        /// </summary>
        public static _object GetNewObject(MetadataRepositoryDataContext rdc, IEnumerable<_schema_type> schemaTypes, Type objectType)
        {
            return GetNewObject(rdc, schemaTypes, objectType.Name);
        }
	}
}
