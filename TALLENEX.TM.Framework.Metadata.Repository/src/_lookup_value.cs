/*
 * Maps one row of mdm.[_lookup_value] for LINQ to SQL: a value and a code, both nullable,
 * belonging to one _attribute_lookup through attributeLookupId. The row also has a one-to-one link
 * to the _object whose object_id equals lookupValueId. Two collections list the _lookup_domain
 * rows that refer to this value, one through SystemLookupValueId and one through
 * VendorLookupValueId. Each foreign key is locked once its reference is loaded or assigned, after
 * which it changes only through the reference property, which also keeps the other side of the
 * relationship in step.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	/// <summary>
	/// One code/text pair of an attribute lookup; shares its key with an _object row and may be the
	/// system or vendor side of lookup domains.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_lookup_value]")]
	public class _lookup_value : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		private long _lookupValueId;
		
		private string _lookupValue;
		
		private string _lookupCode;
		
		private long _attributeLookupId;
		
		private EntityRef<_object> __object;
		
		private EntityRef<_attribute_lookup> __attribute_lookup;
		
		private EntitySet<_lookup_domain> __lookup_domain_system;
		
		private EntitySet<_lookup_domain> __lookup_domain_vendor;
		
		public _lookup_value()
		{
			// There are two separate sets over the same _lookup_domain type, one per foreign-key
			// column. Each has its own callbacks, which set the matching reference on the domain
			// row.
			this.__lookup_domain_system = new EntitySet<_lookup_domain>(new Action<_lookup_domain>(this.attach__lookup_domain_system), new Action<_lookup_domain>(this.detach__lookup_domain_system));
			this.__lookup_domain_vendor = new EntitySet<_lookup_domain>(new Action<_lookup_domain>(this.attach__lookup_domain_vendor), new Action<_lookup_domain>(this.detach__lookup_domain_vendor));
			this.__object = default(EntityRef<_object>);
			this.__attribute_lookup = default(EntityRef<_attribute_lookup>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lookupValueId", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long lookupValueId
		{
			get
			{
				return this._lookupValueId;
			}
			set
			{
				if ((this._lookupValueId != value))
				{
					// lookupValueId is both the primary key and the foreign key to _object, so it
					// is locked once _object has a loaded or assigned value.
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._lookupValueId = value;
					this.SendPropertyChanged("lookupValueId");
				}
			}
		}
		
		/// <summary>
		/// Neither lookupValue nor lookupCode is marked NOT NULL or CanBeNull=false, so both may be
		/// null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lookupValue", DbType="nvarchar(256)")]
		public string lookupValue
		{
			get
			{
				return this._lookupValue;
			}
			set
			{
				if ((this._lookupValue != value))
				{
					this.SendPropertyChanging();
					this._lookupValue = value;
					this.SendPropertyChanged("lookupValue");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lookupCode", DbType="nvarchar(256)")]
		public string lookupCode
		{
			get
			{
				return this._lookupCode;
			}
			set
			{
				if ((this._lookupCode != value))
				{
					this.SendPropertyChanging();
					this._lookupCode = value;
					this.SendPropertyChanged("lookupCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attributeLookupId", DbType="BigInt NOT NULL")]
		public long attributeLookupId
		{
			get
			{
				return this._attributeLookupId;
			}
			set
			{
				if ((this._attributeLookupId != value))
				{
					// attributeLookupId is locked the same way once _attribute_lookup has been
					// loaded or assigned; to move the row, set the reference instead.
					if (this.__attribute_lookup.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._attributeLookupId = value;
					this.SendPropertyChanged("attributeLookupId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__lookup_value", Storage="__object", ThisKey="lookupValueId", OtherKey="object_id", IsForeignKey=true)]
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
						// Breaks the old object's link back to this row before the new object is
						// set.
						previousValue._lookup_value = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._lookup_value = this;
						// The key follows the object's object_id, and falls back to 0 when the
						// object is cleared.
						this._lookupValueId = value.object_id;
					}
					else
					{
						this._lookupValueId = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute_lookup__lookup_value", Storage="__attribute_lookup", ThisKey="attributeLookupId", OtherKey="attributeLookupId", IsForeignKey=true)]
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
						// The reference is cleared before Remove and set before Add below, because
						// Remove and Add call the lookup's detach and attach callbacks, which
						// assign this property again. With Entity already matching, that nested
						// call finds nothing to change and returns.
						this.__attribute_lookup.Entity = null;
						previousValue._lookup_values.Remove(this);
					}
					this.__attribute_lookup.Entity = value;
					if ((value != null))
					{
						value._lookup_values.Add(this);
						// Takes the lookup's key; a lookup with attributeLookupId 12 sets this
						// row's attributeLookupId to 12.
						this._attributeLookupId = value.attributeLookupId;
					}
					else
					{
						this._attributeLookupId = default(long);
					}
					this.SendPropertyChanged("_attribute_lookup");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_lookup_value__lookup_domain", Storage="__lookup_domain_system", ThisKey="lookupValueId", OtherKey="SystemLookupValueId")]
		public EntitySet<_lookup_domain> _lookup_domain_system
		{
			get
			{
				return this.__lookup_domain_system;
			}
			set
			{
				this.__lookup_domain_system.Assign(value);
			}
		}
		
		/// <summary>
		/// Uses the same key, lookupValueId, but against VendorLookupValueId. The vendor set is
		/// independent of the system set, so one value can be listed in either set or in both.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_lookup_value__lookup_domain1", Storage="__lookup_domain_vendor", ThisKey="lookupValueId", OtherKey="VendorLookupValueId")]
		public EntitySet<_lookup_domain> _lookup_domain_vendor
		{
			get
			{
				return this.__lookup_domain_vendor;
			}
			set
			{
				this.__lookup_domain_vendor.Assign(value);
			}
		}
		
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
		
		/// <summary>
		/// Adding a domain to the system set points its _lookup_value_system at this row, and
		/// removing it clears that reference.
		/// </summary>
		private void attach__lookup_domain_system(_lookup_domain entity)
		{
			this.SendPropertyChanging();
			entity._lookup_value_system = this;
		}
		
		private void detach__lookup_domain_system(_lookup_domain entity)
		{
			this.SendPropertyChanging();
			entity._lookup_value_system = null;
		}
		
		/// <summary>
		/// Same as the system callbacks, but for _lookup_value_vendor, so the two sides never touch
		/// each other's reference.
		/// </summary>
		private void attach__lookup_domain_vendor(_lookup_domain entity)
		{
			this.SendPropertyChanging();
			entity._lookup_value_vendor = this;
		}
		
		private void detach__lookup_domain_vendor(_lookup_domain entity)
		{
			this.SendPropertyChanging();
			entity._lookup_value_vendor = null;
		}
	}
}
