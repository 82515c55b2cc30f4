/*
 * Maps one row of mdm.[_attribute_group] for LINQ to SQL: a named, ordered group of attributes
 * that belongs to an _entity, may belong to a _data_class and shares its primary key with an
 * _object row. The _attributes set and each attribute's _attribute_group property are kept in step
 * through the attach and detach callbacks, so adding an attribute to the set also sets its group
 * and its attribute_group_id. Column setters raise PropertyChanging and PropertyChanged only when
 * a value really changes. Each foreign-key id becomes read-only once its association has been
 * loaded or assigned.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_attribute_group]")]
	public class _attribute_group : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		private long _attribute_group_id;
		
		private string _attribute_group_name;

        private string _attribute_group_label;
		
		private long _entity_id;
		
		private int _ordinal;
		
		private System.Nullable<long> _data_class_id;
		
		private bool _enabled;
		
		/// <summary>
		/// Attributes whose attribute_group_id equals this group's key.
		/// </summary>
		private EntitySet<_attribute> __attributes;

		private EntityRef<_data_class> __data_class;
		
		private EntityRef<_entity> __entity;
		
		private EntityRef<_object> __object;

        /// <summary>
        /// Runs when an attribute is added to _attributes. For a group with attribute_group_id 7,
        /// setting entity._attribute_group goes through that attribute's setter, which stores this
        /// group and copies 7 into its attribute_group_id.
        /// </summary>
        private void attach__attributes(_attribute entity)
		{
			this.SendPropertyChanging();
			entity._attribute_group = this;
		}
		
		/// <summary>
		/// Runs on removal. Setting the attribute's group to null resets its attribute_group_id to
		/// 0. When the removal came from that attribute's own setter, its reference is already
		/// null, so this assignment changes nothing.
		/// </summary>
		private void detach__attributes(_attribute entity)
		{
			this.SendPropertyChanging();
			entity._attribute_group = null;
		}
		
		/// <summary>
		/// References start unloaded, so the id setters stay writable until a row is loaded or an
		/// association is assigned.
		/// </summary>
		public _attribute_group()
		{
			this.__attributes = new EntitySet<_attribute>(new Action<_attribute>(this.attach__attributes), new Action<_attribute>(this.detach__attributes));
			this.__data_class = default(EntityRef<_data_class>);
			this.__entity = default(EntityRef<_entity>);
			this.__object = default(EntityRef<_object>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attribute_group_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long attribute_group_id
		{
			get
			{
				return this._attribute_group_id;
			}
			set
			{
				if ((this._attribute_group_id != value))
				{
					// The group's id is its _object's object_id; once that link is loaded or set,
					// change it through _object, which copies the id across.
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._attribute_group_id = value;
					this.SendPropertyChanged("attribute_group_id");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_attribute_group_name", DbType = "nvarchar(256) NOT NULL", CanBeNull = false)]
        public string attribute_group_name
        {
            get
            {
                return this._attribute_group_name;
            }
            set
            {
                if ((this._attribute_group_name != value))
                {
                    this.SendPropertyChanging();
                    this._attribute_group_name = value;
                    this.SendPropertyChanged("attribute_group_name");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_attribute_group_label", DbType = "nvarchar(256)")]
        public string attribute_group_label
        {
            get
            {
                return this._attribute_group_label;
            }
            set
            {
                if ((this._attribute_group_label != value))
                {
                    this.SendPropertyChanging();
                    this._attribute_group_label = value;
                    this.SendPropertyChanged("attribute_group_label");
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_id", DbType="BigInt NOT NULL")]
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
					// entity_id is locked the same way once _entity is loaded or assigned.
					if (this.__entity.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._entity_id = value;
					this.SendPropertyChanged("entity_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ordinal", DbType="Int NOT NULL")]
		public int ordinal
		{
			get
			{
				return this._ordinal;
			}
			set
			{
				if ((this._ordinal != value))
				{
					this.SendPropertyChanging();
					this._ordinal = value;
					this.SendPropertyChanged("ordinal");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_class_id", DbType="BigInt")]
		public System.Nullable<long> data_class_id
		{
			get
			{
				return this._data_class_id;
			}
			set
			{
				if ((this._data_class_id != value))
				{
					// Locked once _data_class is loaded or assigned; change the class through that
					// property.
					if (this.__data_class.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._data_class_id = value;
					this.SendPropertyChanged("data_class_id");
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute_group__attribute", Storage="__attributes", ThisKey="attribute_group_id", OtherKey="attribute_group_id")]
		public EntitySet<_attribute> _attributes
		{
			get
			{
				return this.__attributes;
			}
			set
			{
				this.__attributes.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_class__attribute_group", Storage="__data_class", ThisKey="data_class_id", OtherKey="data_class_id", IsForeignKey=true)]
		public _data_class _data_class
		{
			get
			{
				return this.__data_class.Entity;
			}
			set
			{
				_data_class previousValue = this.__data_class.Entity;
				// Also entered on a first assignment of null, which marks the unloaded reference
				// as explicitly set.
				if (((previousValue != value) 
							|| (this.__data_class.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// This side is cleared first, so a callback from the old class's
						// collection removal that assigns null here finds nothing to change.
						this.__data_class.Entity = null;
						previousValue._attribute_groups.Remove(this);
					}
					this.__data_class.Entity = value;
					if ((value != null))
					{
						value._attribute_groups.Add(this);
						this._data_class_id = value.data_class_id;
					}
					else
					{
						// The data class is optional, so clearing it resets data_class_id to null.
						this._data_class_id = default(Nullable<long>);
					}
					this.SendPropertyChanged("_data_class");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity__attribute_group", Storage="__entity", ThisKey="entity_id", OtherKey="entity_id", IsForeignKey=true)]
		public _entity _entity
		{
			get
			{
				return this.__entity.Entity;
			}
			set
			{
				_entity previousValue = this.__entity.Entity;
				if (((previousValue != value) 
							|| (this.__entity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__entity.Entity = null;
						previousValue._attribute_groups.Remove(this);
					}
					this.__entity.Entity = value;
					if ((value != null))
					{
						value._attribute_groups.Add(this);
						this._entity_id = value.entity_id;
					}
					else
					{
						// entity_id is NOT NULL, so clearing the entity leaves 0 in it rather than
						// null.
						this._entity_id = default(long);
					}
					this.SendPropertyChanged("_entity");
				}
			}
		}
		
		/// <summary>
		/// DeleteOnNull means setting _object to null marks this group for deletion at the next
		/// SubmitChanges. DeleteRule CASCADE is the rule LINQ to SQL writes when it creates the
		/// schema.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__attribute_group", Storage="__object", ThisKey="attribute_group_id", OtherKey="object_id", IsForeignKey=true, DeleteOnNull=true, DeleteRule="CASCADE")]
		public _object _object
		{
			get
			{
				return this.__object.Entity;
			}
			set
			{
				_object previousValue = this.__object.Entity;
				if (((previousValue != value) 
							|| (this.__object.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__object.Entity = null;
						// The _object holds a single group reference, so the old object's
						// reference is cleared rather than removed from a set.
						previousValue._attribute_group = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._attribute_group = this;
						// Copying object_id gives the group the same key as its object; for
						// object_id 15, attribute_group_id becomes 15.
						this._attribute_group_id = value.object_id;
					}
					else
					{
						this._attribute_group_id = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}

        /// <summary>
        /// Shared empty-name args: PropertyChanging never names the property, while
        /// SendPropertyChanged below does.
        /// </summary>
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);		

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((PropertyChanging != null))
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((PropertyChanged != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
