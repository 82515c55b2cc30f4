/*
 * Maps one row of mdm.[_object_property] for LINQ to SQL, tying an _object and a _property
 * together with the value as text. The row has its own key, object_property_id, and two foreign
 * keys, object_id and property_id. Each foreign key is locked once its reference is loaded or
 * assigned, and setting a reference moves this row between the _object_properties collections of
 * the old and the new parent. PropertyChanging is raised before each write and PropertyChanged
 * after it.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	/// <summary>
	/// The value of one property (see _property) on one metadata object.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_object_property]")]
	public class _object_property : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		private long _object_property_id;
		
		private long _object_id;
		
		private long _property_id;
		
		private string _property_value;
		
		private EntityRef<_object> __object;
		
		private EntityRef<_property> __property;
		
		public _object_property()
		{
			this.__object = default(EntityRef<_object>);
			this.__property = default(EntityRef<_property>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_object_property_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long object_property_id
		{
			get
			{
				return this._object_property_id;
			}
			set
			{
				// The key is not tied to any reference, so it has no lock like the one that guards
				// object_id and property_id.
				if ((this._object_property_id != value))
				{
					this.SendPropertyChanging();
					this._object_property_id = value;
					this.SendPropertyChanged("object_property_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_object_id", DbType="BigInt NOT NULL")]
		public long object_id
		{
			get
			{
				return this._object_id;
			}
			set
			{
				if ((this._object_id != value))
				{
					// Once _object is loaded or assigned, changing object_id directly throws
					// ForeignKeyReferenceAlreadyHasValueException; assign _object instead, and the
					// id follows.
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._object_id = value;
					this.SendPropertyChanged("object_id");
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
					this.SendPropertyChanging();
					this._property_id = value;
					this.SendPropertyChanged("property_id");
				}
			}
		}
		
		/// <summary>
		/// nvarchar(MAX) without NOT NULL, so the value may be null and the mapping sets no length
		/// limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_property_value", DbType="nvarchar(MAX)")]
		public string property_value
		{
			get
			{
				return this._property_value;
			}
			set
			{
				if ((this._property_value != value))
				{
					this.SendPropertyChanging();
					this._property_value = value;
					this.SendPropertyChanged("property_value");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__object_property", Storage="__object", ThisKey="object_id", OtherKey="object_id", IsForeignKey=true)]
		public _object _object
		{
			get
			{
				return this.__object.Entity;
			}
			set
			{
				_object previousValue = this.__object.Entity;
				// The body also runs when the same object is assigned before the reference has
				// loaded, so the row is still added to that object's collection and the id is
				// still copied.
				if (((previousValue != value) 
							|| (this.__object.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__object.Entity = null;
						// The row leaves the old object's _object_properties before it joins the
						// new object's, so it is never listed under two objects.
						previousValue._object_properties.Remove(this);
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._object_properties.Add(this);
						this._object_id = value.object_id;
					}
					else
					{
						// Clearing the object sets object_id to 0.
						this._object_id = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_property__object_property", Storage="__property", ThisKey="property_id", OtherKey="property_id", IsForeignKey=true)]
		public _property _property
		{
			get
			{
				return this.__property.Entity;
			}
			set
			{
				_property previousValue = this.__property.Entity;
				// Same steps as for _object: leave the old property's _object_properties, set the
				// reference, join the new property's collection and copy its property_id, or reset
				// the id to 0 on null.
				if (((previousValue != value) 
							|| (this.__property.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__property.Entity = null;
						previousValue._object_properties.Remove(this);
					}
					this.__property.Entity = value;
					if ((value != null))
					{
						value._object_properties.Add(this);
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
		/// Every PropertyChanging event carries this same argument object with an empty property
		/// name.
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
	}
}
