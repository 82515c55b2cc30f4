/*
 * Maps one row of mdm.[_entity] for LINQ to SQL and keeps both ends of its associations in step.
 * Each scalar property raises PropertyChanging before and PropertyChanged after a real change,
 * which LINQ to SQL change tracking listens to. entity_id is both the primary key and the key
 * shared with an _object row, while schema_id and entity_class_id point at a parent schema and an
 * optional entity class. Assigning a reference property copies the parent's key into the
 * foreign-key field and updates the parent's side; the two child sets fix each child's
 * back-reference through attach and detach callbacks.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	/// <summary>
	/// An entity (table) of a schema; shares its key with an _object row, owns attribute groups and is
	/// the parent end of relationships.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_entity]")]
	public class _entity : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		private long _entity_id;
		
		private string _entity_name;
		
		private string _entity_label;
		
		private System.Nullable<long> _entity_class_id;
		
		private long _schema_id;
		
		private bool _enabled;
		
		/// <summary>
		/// These EntityRef fields hold the referenced parent rows. A default EntityRef holds
		/// nothing until a value is loaded or assigned, and the key setters test that state through
		/// HasLoadedOrAssignedValue.
		/// </summary>
		private EntityRef<_object> __object;
		
		private EntityRef<_schema> __schema;
		
		private EntityRef<_entity_class> __entity_class;
		
		private EntitySet<_attribute_group> __attribute_groups;
		
		private EntitySet<_relationship> __relationships;
		
		public _entity()
		{
			// Each set is given this entity's attach and detach methods, so adding a group or
			// relationship points it back here and removing one clears that link.
			this.__attribute_groups = new EntitySet<_attribute_group>(new Action<_attribute_group>(this.attach__attribute_groups), new Action<_attribute_group>(this.detach__attribute_groups));
			this.__relationships = new EntitySet<_relationship>(new Action<_relationship>(this.attach__relationships), new Action<_relationship>(this.detach__relationships));
			this.__object = default(EntityRef<_object>);
			this.__schema = default(EntityRef<_schema>);
			this.__entity_class = default(EntityRef<_entity_class>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long entity_id
		{
			get
			{
				return this._entity_id;
			}
			set
			{
				if ((this._entity_id != value))
				{
					// Once the _object reference is loaded or assigned, the key must follow that
					// object, so changing the number directly throws; change it by assigning
					// _object instead.
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._entity_id = value;
					this.SendPropertyChanged("entity_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string entity_name
		{
			get
			{
				return this._entity_name;
			}
			set
			{
				if ((this._entity_name != value))
				{
					this.SendPropertyChanging();
					this._entity_name = value;
					this.SendPropertyChanged("entity_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_label", DbType="nvarchar(256)")]
		public string entity_label
		{
			get
			{
				return this._entity_label;
			}
			set
			{
				if ((this._entity_label != value))
				{
					this.SendPropertyChanging();
					this._entity_label = value;
					this.SendPropertyChanged("entity_label");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_class_id", DbType="BigInt")]
		public System.Nullable<long> entity_class_id
		{
			get
			{
				return this._entity_class_id;
			}
			set
			{
				if ((this._entity_class_id != value))
				{
					// Same rule as entity_id: once _entity_class is loaded or assigned, this
					// nullable key changes only by assigning that reference.
					if (this.__entity_class.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._entity_class_id = value;
					this.SendPropertyChanged("entity_class_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_id", DbType="BigInt NOT NULL")]
		public long schema_id
		{
			get
			{
				return this._schema_id;
			}
			set
			{
				if ((this._schema_id != value))
				{
					if (this.__schema.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._schema_id = value;
					this.SendPropertyChanged("schema_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_enabled", DbType="Bit NOT NULL")]
		public bool enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				if ((this._enabled != value))
				{
					this.SendPropertyChanging();
					this._enabled = value;
					this.SendPropertyChanged("enabled");
				}
			}
		}
		
		/// <summary>
		/// One-to-one link: entity_id equals the object_id of the _object row, and that row's
		/// _entity points back here.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__entity", Storage="__object", ThisKey="entity_id", OtherKey="object_id", IsForeignKey=true)]
		public _object _object
		{
			get
			{
				return this.__object.Entity;
			}
			set
			{
				_object previousValue = this.__object.Entity;
				// The body also runs when the same value is set on a reference never loaded or
				// assigned, which marks it as assigned; setting null on a fresh entity still
				// stores null and sets entity_id to 0.
				if (((previousValue != value) 
							|| (this.__object.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The old object is unlinked on both sides before the new one is linked,
						// so it no longer points at this entity.
						this.__object.Entity = null;
						previousValue._entity = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._entity = this;
						// The key is written to the field rather than through entity_id, whose
						// setter would throw now that the reference holds a value; no separate
						// entity_id change event is raised.
						this._entity_id = value.object_id;
					}
					else
					{
						this._entity_id = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		/// <summary>
		/// Many-to-one link: the schema keeps this entity in its _entities set, and schema_id
		/// copies that schema's key.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_schema__entity", Storage="__schema", ThisKey="schema_id", OtherKey="schema_id", IsForeignKey=true)]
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
						// Removing from the old parent's _entities and adding to the new one's
						// keeps the parent's collection matching this reference.
						previousValue._entities.Remove(this);
					}
					this.__schema.Entity = value;
					if ((value != null))
					{
						value._entities.Add(this);
						this._schema_id = value.schema_id;
					}
					else
					{
						this._schema_id = default(long);
					}
					this.SendPropertyChanged("_schema");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity_class__entity", Storage="__entity_class", ThisKey="entity_class_id", OtherKey="entity_class_id", IsForeignKey=true)]
		public _entity_class _entity_class
		{
			get
			{
				return this.__entity_class.Entity;
			}
			set
			{
				_entity_class previousValue = this.__entity_class.Entity;
				if (((previousValue != value) 
							|| (this.__entity_class.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__entity_class.Entity = null;
						previousValue._entities.Remove(this);
					}
					this.__entity_class.Entity = value;
					if ((value != null))
					{
						value._entities.Add(this);
						this._entity_class_id = value.entity_class_id;
					}
					else
					{
						// No class means a null key, since entity_class_id is nullable.
						this._entity_class_id = default(Nullable<long>);
					}
					this.SendPropertyChanged("_entity_class");
				}
			}
		}
		
		/// <summary>
		/// Groups whose entity_id equals this entity_id; Assign in the setter replaces the set's
		/// contents, and the set's detach and attach callbacks run for the removed and added
		/// groups.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity__attribute_group", Storage="__attribute_groups", ThisKey="entity_id", OtherKey="entity_id")]
		public EntitySet<_attribute_group> _attribute_groups
		{
			get
			{
				return this.__attribute_groups;
			}
			set
			{
				this.__attribute_groups.Assign(value);
			}
		}
		
		/// <summary>
		/// Relationships whose parent_entity_id equals this entity_id; this entity is always the
		/// parent end.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity__relationship", Storage="__relationships", ThisKey="entity_id", OtherKey="parent_entity_id")]
		public EntitySet<_relationship> _relationships
		{
			get
			{
				return this.__relationships;
			}
			set
			{
				this.__relationships.Assign(value);
			}
		}
		
		/// <summary>
		/// One shared args object with an empty name serves every PropertyChanging call, so
		/// listeners learn that a change is coming but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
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
		
		private void attach__attribute_groups(_attribute_group entity)
		{
			this.SendPropertyChanging();
			entity._entity = this;
		}
		
		private void detach__attribute_groups(_attribute_group entity)
		{
			this.SendPropertyChanging();
			entity._entity = null;
		}
		
		private void attach__relationships(_relationship entity)
		{
			this.SendPropertyChanging();
			entity._parent_entity = this;
		}
		
		private void detach__relationships(_relationship entity)
		{
			this.SendPropertyChanging();
			entity._parent_entity = null;
		}
	}
}
