/*
 * Maps one row of mdm.[_attribute_lookup] for LINQ to SQL. The row holds a lookup name and a
 * schema id, a one-to-one link to the _object row whose object_id equals this row's key, and the
 * _attribute and _lookup_value rows that point at it. Every setter raises PropertyChanging before
 * it writes and PropertyChanged after, so a listener sees the old value first. Setting either end
 * of a relationship updates the other end, through the reference setter or through the
 * collections' attach and detach callbacks.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	/// <summary>
	/// A named list of lookup values in one schema that attributes can point at; shares its key with
	/// an _object row.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_attribute_lookup]")]
	public class _attribute_lookup : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		private long _attributeLookupId;
		
		private string _lookupName;
		
		private long _schema_Id;
		
		private EntityRef<_object> __object;
		
		private EntitySet<_attribute> __attributes;
		
		private EntitySet<_lookup_value> __lookup_values;
		
		public _attribute_lookup()
		{
			// The collections are given attach and detach callbacks, so adding an _attribute or
			// _lookup_value sets its _attribute_lookup reference to this row, and removing one
			// clears that reference.
			this.__attributes = new EntitySet<_attribute>(new Action<_attribute>(this.attach__attributes), new Action<_attribute>(this.detach__attributes));
			this.__lookup_values = new EntitySet<_lookup_value>(new Action<_lookup_value>(this.attach__lookup_values), new Action<_lookup_value>(this.detach__lookup_values));
			this.__object = default(EntityRef<_object>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attributeLookupId", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long attributeLookupId
		{
			get
			{
				return this._attributeLookupId;
			}
			set
			{
				// The key doubles as the foreign key to _object. Once _object has been loaded or
				// assigned, the key changes only through that property, and a direct change throws
				// ForeignKeyReferenceAlreadyHasValueException.
				if ((this._attributeLookupId != value))
				{
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._attributeLookupId = value;
					this.SendPropertyChanged("attributeLookupId");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false marks the column as not nullable in the mapping; the setter itself does
		/// not check for null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lookupName", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string lookupName
		{
			get
			{
				return this._lookupName;
			}
			set
			{
				if ((this._lookupName != value))
				{
					this.SendPropertyChanging();
					this._lookupName = value;
					this.SendPropertyChanged("lookupName");
				}
			}
		}
		
		/// <summary>
		/// schema_Id has no association in this class, so unlike the key it is not locked by any
		/// reference.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_Id", DbType="BigInt NOT NULL")]
		public long schema_Id
		{
			get
			{
				return this._schema_Id;
			}
			set
			{
				if ((this._schema_Id != value))
				{
					this.SendPropertyChanging();
					this._schema_Id = value;
					this.SendPropertyChanged("schema_Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__attribute_lookup", Storage="__object", ThisKey="attributeLookupId", OtherKey="object_id", IsForeignKey=true)]
		public _object _object
		{
			get
			{
				return this.__object.Entity;
			}
			set
			{
				_object previousValue = this.__object.Entity;
				// The body also runs when the same entity is assigned before the reference has
				// loaded, so the link and the key are still recorded.
				if (((previousValue != value) 
							|| (this.__object.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__object.Entity = null;
						// Clears the old object's side of the one-to-one link before the new
						// object takes its place.
						previousValue._attribute_lookup = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._attribute_lookup = this;
						// Copies the object's object_id into this row's key; when the object is
						// set to null, the key is reset to 0 below.
						this._attributeLookupId = value.object_id;
					}
					else
					{
						this._attributeLookupId = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute_lookup__attribute", Storage="__attributes", ThisKey="attributeLookupId", OtherKey="attributeLookupId")]
		public EntitySet<_attribute> _attributes
		{
			get
			{
				return this.__attributes;
			}
			set
			{
				// Assign replaces the collection's contents with those of value, and each entity
				// added or removed goes through the attach or detach callback.
				this.__attributes.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute_lookup__lookup_value", Storage="__lookup_values", ThisKey="attributeLookupId", OtherKey="attributeLookupId")]
		public EntitySet<_lookup_value> _lookup_values
		{
			get
			{
				return this.__lookup_values;
			}
			set
			{
				this.__lookup_values.Assign(value);
			}
		}
		
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// event, so that event never names the property that changes.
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
		
		private void attach__attributes(_attribute entity)
		{
			this.SendPropertyChanging();
			entity._attribute_lookup = this;
		}
		
		private void detach__attributes(_attribute entity)
		{
			this.SendPropertyChanging();
			entity._attribute_lookup = null;
		}
		
		private void attach__lookup_values(_lookup_value entity)
		{
			this.SendPropertyChanging();
			entity._attribute_lookup = this;
		}
		
		private void detach__lookup_values(_lookup_value entity)
		{
			this.SendPropertyChanging();
			entity._attribute_lookup = null;
		}
	}
}
