/*
 * Maps rows of tables in the mdm schema onto LINQ to SQL entity classes: a link row that ties a
 * schema type, an object type and a property together, and two self-referencing hierarchies of
 * data classes and entity classes. Every column setter follows one order: skip an equal value, run
 * the partial Changing hook, raise PropertyChanging, store the field, raise PropertyChanged, then
 * run the Changed hook, so a change tracker can capture the old state first. Each relationship is
 * kept consistent from both ends. A reference setter moves the object between the parents'
 * EntitySets and copies the parent's key into the foreign-key field, while each EntitySet's attach
 * and detach callbacks set the child's reference back. Once a reference is loaded or assigned, its
 * foreign-key scalar can no longer be changed directly.
 */
#pragma warning disable 1591

namespace TALLENEX.TM.Framework.Metadata.Repository
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Represents an associative object that is responsible for matching things of schema types with things of object types and with properties assigned to schema type.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_schema_type_object_type_property]")]
	public partial class _schema_type_object_type_property : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name, so every PropertyChanging raise in this
		/// class carries no name and allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _schema_type_object_property_id;
		
		private long _schema_type_id;
		
		private long _object_type_id;
		
		private long _property_id;
		
		/// <summary>
		/// Starts in its default state, neither loaded nor assigned, until the DataContext loads it
		/// or the reference property is set; its HasLoadedOrAssignedValue decides whether the
		/// matching id setter may still run.
		/// </summary>
		private EntityRef<_object_type> __object_type;
		
		private EntityRef<_property> __property;
		
		private EntityRef<_schema_type> __schema_type;

		#region Extensibility Method Definitions
		/// <summary>
		/// Partial hooks cost nothing unless another part of this partial class implements them;
		/// OnCreated runs at the end of the constructor, after the reference fields are
		/// initialised.
		/// </summary>
		partial void OnCreated();
		partial void OnSchema_type_object_property_idChanging(long value);
		partial void OnSchema_type_object_property_idChanged();
		partial void Onschema_type_idChanging(long value);
		partial void Onschema_type_idChanged();
		partial void Onobject_type_idChanging(long value);
		partial void Onobject_type_idChanged();
		partial void Onproperty_idChanging(long value);
		partial void Onproperty_idChanged();
		#endregion
	
		public _schema_type_object_type_property()
		{
			__object_type = default(EntityRef<_object_type>);
			__property = default(EntityRef<_property>);
			__schema_type = default(EntityRef<_schema_type>);
			OnCreated();
		}
		
		/// <summary>
		/// IsDbGenerated is not set, so the key value comes from the caller and must be assigned
		/// before insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_type_object_property_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long schema_type_object_property_id
		{
			get
			{
				return this._schema_type_object_property_id;
			}
			set
			{
				// Setting an equal value does nothing: no hooks run and no events are raised.
				if ((this._schema_type_object_property_id != value))
				{
					this.OnSchema_type_object_property_idChanging(value);
					this.SendPropertyChanging();
					this._schema_type_object_property_id = value;
					this.SendPropertyChanged("schema_type_object_property_id");
					this.OnSchema_type_object_property_idChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_type_id", DbType="BigInt NOT NULL")]
		public long schema_type_id
		{
			get
			{
				return this._schema_type_id;
			}
			set
			{
				if ((this._schema_type_id != value))
				{
					// Once the schema type reference is loaded or assigned, the id can only change
					// through the _schema_type property, which keeps the reference and the id in
					// step; setting the id here would throw instead.
					if (this.__schema_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// The Changing hook and PropertyChanging run before the field is written, so
					// listeners still see the old value.
					this.Onschema_type_idChanging(value);
					this.SendPropertyChanging();
					this._schema_type_id = value;
					this.SendPropertyChanged("schema_type_id");
					this.Onschema_type_idChanged();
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
					if (this.__object_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Onobject_type_idChanging(value);
					this.SendPropertyChanging();
					this._object_type_id = value;
					this.SendPropertyChanged("object_type_id");
					this.Onobject_type_idChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_property_id", DbType="BigInt NOT NULL")]
		public long property_id
		{
			get
			{
				return this._property_id;
			}
			set
			{
				if ((this._property_id != value))
				{
					if (this.__property.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Onproperty_idChanging(value);
					this.SendPropertyChanging();
					this._property_id = value;
					this.SendPropertyChanged("property_id");
					this.Onproperty_idChanged();
				}
			}
		}
		
		/// <summary>
		/// IsForeignKey marks this side as the one that holds the key: object_type_id here is
		/// matched against object_type_id on _object_type.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object_type__schema_type_object_type_property", Storage="__object_type", ThisKey="object_type_id", OtherKey="object_type_id", IsForeignKey=true)]
		public _object_type _object_type
		{
			get
			{
				return this.__object_type.Entity;
			}
			set
			{
				_object_type previousValue = this.__object_type.Entity;
				// The second condition lets the first assignment through even when the value
				// equals the current null Entity. Example: setting null on a fresh row still marks
				// the reference as assigned and resets object_type_id to 0.
				if (((previousValue != value) 
							|| (this.__object_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old Entity is cleared before removing this row from the old parent's
					// collection. Any call back into this setter during Remove then finds null
					// already stored and an assigned reference, so the guard stops it.
					if ((previousValue != null))
					{
						this.__object_type.Entity = null;
						previousValue._schema_type_object_type_properties.Remove(this);
					}
					// Entity is stored before the new parent's collection is updated. Any call
					// back into this setter from Add then finds the same value and an assigned
					// reference, and returns at once.
					this.__object_type.Entity = value;
					if ((value != null))
					{
						value._schema_type_object_type_properties.Add(this);
						// The backing field is written directly, not through object_type_id, so
						// the foreign-key exception is bypassed and no id hooks or id change
						// events fire; only "_object_type" is reported as changed.
						this._object_type_id = value.object_type_id;
					}
					else
					{
						// Clearing the reference leaves the non-null column at 0 rather than null.
						this._object_type_id = default(long);
					}
					this.SendPropertyChanged("_object_type");
				}
			}
		}
		
		/// <summary>
		/// Same protocol as _object_type, keeping property_id equal to the assigned property's key,
		/// or 0 when cleared.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_property__schema_type_object_type_property", Storage="__property", ThisKey="property_id", OtherKey="property_id", IsForeignKey=true)]
		public _property _property
		{
			get
			{
				return this.__property.Entity;
			}
			set
			{
				_property previousValue = this.__property.Entity;
				if (((previousValue != value) 
							|| (this.__property.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__property.Entity = null;
						previousValue._schema_type_object_type_properties.Remove(this);
					}
					this.__property.Entity = value;
					if ((value != null))
					{
						value._schema_type_object_type_properties.Add(this);
						this._property_id = value.property_id;
					}
					else
					{
						this._property_id = default(long);
					}
					this.SendPropertyChanged("_property");
				}
			}
		}
		
		/// <summary>
		/// Same protocol as _object_type, keeping schema_type_id equal to the assigned schema
		/// type's key, or 0 when cleared.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_schema_type__schema_type_object_type_property", Storage="__schema_type", ThisKey="schema_type_id", OtherKey="schema_type_id", IsForeignKey=true)]
		public _schema_type _schema_type
		{
			get
			{
				return this.__schema_type.Entity;
			}
			set
			{
				_schema_type previousValue = this.__schema_type.Entity;
				if (((previousValue != value) 
							|| (this.__schema_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__schema_type.Entity = null;
						previousValue._schema_type_object_type_properties.Remove(this);
					}
					this.__schema_type.Entity = value;
					if ((value != null))
					{
						value._schema_type_object_type_properties.Add(this);
						this._schema_type_id = value.schema_type_id;
					}
					else
					{
						this._schema_type_id = default(long);
					}
					this.SendPropertyChanged("_schema_type");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised with no property name before any column or reference changes. Virtual so a
		/// subclass can change how notification happens.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates new arguments for each call, carrying the name of the property or reference
		/// that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// Represents the type of data such as number and text item.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_data_class]")]
	public partial class _data_class : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _data_class_id;
		
		private string _data_class_name;
		
		/// <summary>
		/// Null when the class has no parent; clearing _data_class1 also sets it back to null.
		/// </summary>
		private System.Nullable<long> _parent_data_class_id;
		
		/// <summary>
		/// Child data classes whose parent_data_class_id equals this data_class_id, the reverse
		/// side of _data_class1.
		/// </summary>
		private EntitySet<_data_class> __data_classes;
		
		private EntitySet<_attribute_group> __attribute_groups;
		
		/// <summary>
		/// The parent data class, located through parent_data_class_id.
		/// </summary>
		private EntityRef<_data_class> __data_class1;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void Ondata_class_idChanging(long value);
		partial void Ondata_class_idChanged();
		partial void Ondata_class_nameChanging(string value);
		partial void Ondata_class_nameChanged();
		partial void Onparent_data_class_idChanging(System.Nullable<long> value);
		partial void Onparent_data_class_idChanged();
		#endregion
	
		public _data_class()
		{
			// Each EntitySet gets attach and detach callbacks, so adding or removing an item also
			// sets or clears that item's reference to this object.
			this.__data_classes = new EntitySet<_data_class>(new Action<_data_class>(this.attach__data_classes), new Action<_data_class>(this.detach__data_classes));
			this.__attribute_groups = new EntitySet<_attribute_group>(new Action<_attribute_group>(this.attach__attribute_groups), new Action<_attribute_group>(this.detach__attribute_groups));
			this.__data_class1 = default(EntityRef<_data_class>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_class_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long data_class_id
		{
			get
			{
				return this._data_class_id;
			}
			set
			{
				if ((this._data_class_id != value))
				{
					this.Ondata_class_idChanging(value);
					this.SendPropertyChanging();
					this._data_class_id = value;
					this.SendPropertyChanged("data_class_id");
					this.Ondata_class_idChanged();
				}
			}
		}
		
		/// <summary>
		/// The column allows at most 256 characters and no null. The setter checks neither, so only
		/// the database enforces them.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_class_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string data_class_name
		{
			get
			{
				return this._data_class_name;
			}
			set
			{
				if ((this._data_class_name != value))
				{
					this.Ondata_class_nameChanging(value);
					this.SendPropertyChanging();
					this._data_class_name = value;
					this.SendPropertyChanged("data_class_name");
					this.Ondata_class_nameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parent_data_class_id", DbType="BigInt")]
		public System.Nullable<long> parent_data_class_id
		{
			get
			{
				return this._parent_data_class_id;
			}
			set
			{
				if ((this._parent_data_class_id != value))
				{
					// A loaded or assigned parent reference blocks direct id changes; reparent
					// through _data_class1 instead.
					if (this.__data_class1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Onparent_data_class_idChanging(value);
					this.SendPropertyChanging();
					this._parent_data_class_id = value;
					this.SendPropertyChanged("parent_data_class_id");
					this.Onparent_data_class_idChanged();
				}
			}
		}
		
		/// <summary>
		/// Shares its association Name with _data_class1, which pairs the two as opposite ends of
		/// one parent–child relationship with ThisKey and OtherKey swapped.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_class__data_class", Storage="__data_classes", ThisKey="data_class_id", OtherKey="parent_data_class_id")]
		public EntitySet<_data_class> _data_classes
		{
			get
			{
				return this.__data_classes;
			}
			set
			{
				// Assign replaces the set's contents rather than the field, so the set instance
				// and its attach and detach callbacks stay in place.
				this.__data_classes.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_class__attribute_group", Storage="__attribute_groups", ThisKey="data_class_id", OtherKey="data_class_id")]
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
		/// The child end of the self-relationship: parent_data_class_id on this row is matched to
		/// data_class_id on the parent.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_class__data_class", Storage="__data_class1", ThisKey="parent_data_class_id", OtherKey="data_class_id", IsForeignKey=true)]
		public _data_class _data_class1
		{
			get
			{
				return this.__data_class1.Entity;
			}
			set
			{
				_data_class previousValue = this.__data_class1.Entity;
				// The guard ends the mutual recursion with attach__data_classes and
				// detach__data_classes, which call back into this setter.
				if (((previousValue != value) 
							|| (this.__data_class1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__data_class1.Entity = null;
						previousValue._data_classes.Remove(this);
					}
					this.__data_class1.Entity = value;
					if ((value != null))
					{
						// Trace: child c, parent p with data_class_id 5. Setting c._data_class1 =
						// p stores p first, then p._data_classes.Add(c) runs attach__data_classes,
						// which sets c._data_class1 = p again. That call meets the guard and
						// returns. The outer call then sets c.parent_data_class_id to 5.
						value._data_classes.Add(this);
						this._parent_data_class_id = value.data_class_id;
					}
					else
					{
						// Detaching from a parent makes the row a root with a null parent id.
						this._parent_data_class_id = default(Nullable<long>);
					}
					this.SendPropertyChanged("_data_class1");
				}
			}
		}
		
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
		
		/// <summary>
		/// Runs when a child is added to _data_classes. Routes through the child's reference
		/// setter, which sets its parent id and returns early at the guard if the reference is
		/// already this object.
		/// </summary>
		private void attach__data_classes(_data_class entity)
		{
			this.SendPropertyChanging();
			entity._data_class1 = this;
		}
		
		/// <summary>
		/// Runs when a child is removed from _data_classes. Clearing the child's reference also
		/// nulls its parent_data_class_id.
		/// </summary>
		private void detach__data_classes(_data_class entity)
		{
			this.SendPropertyChanging();
			entity._data_class1 = null;
		}
		
		/// <summary>
		/// Runs when a group is added to _attribute_groups and points the group's _data_class
		/// reference at this object.
		/// </summary>
		private void attach__attribute_groups(_attribute_group entity)
		{
			this.SendPropertyChanging();
			entity._data_class = this;
		}
		
		/// <summary>
		/// Runs when a group is removed from _attribute_groups and clears that group's _data_class
		/// reference.
		/// </summary>
		private void detach__attribute_groups(_attribute_group entity)
		{
			this.SendPropertyChanging();
			entity._data_class = null;
		}
	}

	/// <summary>
	/// Represents the type of object in the MDM application area such as customer and employee.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_entity_class]")]
	public partial class _entity_class : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _entity_class_id;
		
		private string _entity_class_name;
		
		/// <summary>
		/// Null for a root entity class; set from the parent's key whenever _entity_class1 is
		/// assigned.
		/// </summary>
		private System.Nullable<long> _parent_entity_class_id;
		
		/// <summary>
		/// Entities whose entity_class_id equals this class's key, kept in step through
		/// attach__entities and detach__entities.
		/// </summary>
		private EntitySet<_entity> __entities;
		
		private EntitySet<_entity_class> __entity_classes;
		
		private EntityRef<_entity_class> __entity_class1;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void Onentity_class_idChanging(long value);
		partial void Onentity_class_idChanged();
		partial void Onentity_class_nameChanging(string value);
		partial void Onentity_class_nameChanged();
		partial void Onparent_entity_class_idChanging(System.Nullable<long> value);
		partial void Onparent_entity_class_idChanged();
		#endregion
	
		public _entity_class()
		{
			// Built the same way as in _data_class, pairing each EntitySet with callbacks that
			// keep the child's reference in step.
			this.__entities = new EntitySet<_entity>(new Action<_entity>(this.attach__entities), new Action<_entity>(this.detach__entities));
			this.__entity_classes = new EntitySet<_entity_class>(new Action<_entity_class>(this.attach__entity_classes), new Action<_entity_class>(this.detach__entity_classes));
			this.__entity_class1 = default(EntityRef<_entity_class>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_class_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long entity_class_id
		{
			get
			{
				return this._entity_class_id;
			}
			set
			{
				if ((this._entity_class_id != value))
				{
					this.Onentity_class_idChanging(value);
					this.SendPropertyChanging();
					this._entity_class_id = value;
					this.SendPropertyChanged("entity_class_id");
					this.Onentity_class_idChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_class_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string entity_class_name
		{
			get
			{
				return this._entity_class_name;
			}
			set
			{
				if ((this._entity_class_name != value))
				{
					this.Onentity_class_nameChanging(value);
					this.SendPropertyChanging();
					this._entity_class_name = value;
					this.SendPropertyChanged("entity_class_name");
					this.Onentity_class_nameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parent_entity_class_id", DbType="BigInt")]
		public System.Nullable<long> parent_entity_class_id
		{
			get
			{
				return this._parent_entity_class_id;
			}
			set
			{
				if ((this._parent_entity_class_id != value))
				{
					// Once the parent reference is loaded or assigned, reparent through
					// _entity_class1; changing the id here throws.
					if (this.__entity_class1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Onparent_entity_class_idChanging(value);
					this.SendPropertyChanging();
					this._parent_entity_class_id = value;
					this.SendPropertyChanged("parent_entity_class_id");
					this.Onparent_entity_class_idChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity_class__entity", Storage="__entities", ThisKey="entity_class_id", OtherKey="entity_class_id")]
		public EntitySet<_entity> _entities
		{
			get
			{
				return this.__entities;
			}
			set
			{
				// Replaces the set's contents through Assign, and each added or removed entity
				// passes through the attach or detach callback.
				this.__entities.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity_class__entity_class", Storage="__entity_classes", ThisKey="entity_class_id", OtherKey="parent_entity_class_id")]
		public EntitySet<_entity_class> _entity_classes
		{
			get
			{
				return this.__entity_classes;
			}
			set
			{
				this.__entity_classes.Assign(value);
			}
		}
		
		/// <summary>
		/// Parent end lookup for the entity class hierarchy, paired by name with _entity_classes.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity_class__entity_class", Storage="__entity_class1", ThisKey="parent_entity_class_id", OtherKey="entity_class_id", IsForeignKey=true)]
		public _entity_class _entity_class1
		{
			get
			{
				return this.__entity_class1.Entity;
			}
			set
			{
				_entity_class previousValue = this.__entity_class1.Entity;
				// As in _data_class1, this guard stops the recursive call that
				// attach__entity_classes and detach__entity_classes make back into this setter.
				if (((previousValue != value) 
							|| (this.__entity_class1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__entity_class1.Entity = null;
						previousValue._entity_classes.Remove(this);
					}
					this.__entity_class1.Entity = value;
					if ((value != null))
					{
						value._entity_classes.Add(this);
						// The parent's current entity_class_id is copied at assignment time. If
						// the parent's key changes later, this field does not follow.
						this._parent_entity_class_id = value.entity_class_id;
					}
					else
					{
						this._parent_entity_class_id = default(Nullable<long>);
					}
					this.SendPropertyChanged("_entity_class1");
				}
			}
		}
		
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
		
		/// <summary>
		/// Runs when an entity is added to _entities and sets that entity's _entity_class reference
		/// to this class.
		/// </summary>
		private void attach__entities(_entity entity)
		{
			this.SendPropertyChanging();
			entity._entity_class = this;
		}
		
		/// <summary>
		/// Runs when an entity is removed from _entities and clears that entity's _entity_class
		/// reference.
		/// </summary>
		private void detach__entities(_entity entity)
		{
			this.SendPropertyChanging();
			entity._entity_class = null;
		}
		
		/// <summary>
		/// Runs when a child class is added to _entity_classes, so the child's parent reference and
		/// parent id point to this class.
		/// </summary>
		private void attach__entity_classes(_entity_class entity)
		{
			this.SendPropertyChanging();
			entity._entity_class1 = this;
		}
		
		/// <summary>
		/// Runs when a child class is removed from _entity_classes, making the child a root with a
		/// null parent id.
		/// </summary>
		private void detach__entity_classes(_entity_class entity)
		{
			this.SendPropertyChanging();
			entity._entity_class1 = null;
		}
	}
}
#pragma warning restore 1591
