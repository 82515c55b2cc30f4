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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_lookup_domain]")]
	public class _lookup_domain : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _LookupDomainId;
		
		private long _VendorLookupValueId;
		
		private long _SystemLookupValueId;
		
		private EntityRef<_lookup_value> __lookup_value_system;
		
		private EntityRef<_lookup_value> __lookup_value_vendor;
		
		private EntityRef<_object> __object;
	
		public _lookup_domain()
		{
			this.__lookup_value_system = default(EntityRef<_lookup_value>);
			this.__lookup_value_vendor = default(EntityRef<_lookup_value>);
			this.__object = default(EntityRef<_object>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LookupDomainId", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long LookupDomainId
		{
			get
			{
				return this._LookupDomainId;
			}
			set
			{
				if ((this._LookupDomainId != value))
				{
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._LookupDomainId = value;
					this.SendPropertyChanged("LookupDomainId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VendorLookupValueId", DbType="BigInt")]
		public long VendorLookupValueId
		{
			get
			{
				return this._VendorLookupValueId;
			}
			set
			{
				if ((this._VendorLookupValueId != value))
				{
					if (this.__lookup_value_vendor.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._VendorLookupValueId = value;
					this.SendPropertyChanged("VendorLookupValueId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SystemLookupValueId", DbType="BigInt")]
		public long SystemLookupValueId
		{
			get
			{
				return this._SystemLookupValueId;
			}
			set
			{
				if ((this._SystemLookupValueId != value))
				{
					if (this.__lookup_value_system.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SystemLookupValueId = value;
					this.SendPropertyChanged("SystemLookupValueId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_lookup_value__lookup_domain", Storage="__lookup_value_system", ThisKey="SystemLookupValueId", OtherKey="lookupValueId", IsForeignKey=true)]
		public _lookup_value _lookup_value_system
		{
			get
			{
				return this.__lookup_value_system.Entity;
			}
			set
			{
				_lookup_value previousValue = this.__lookup_value_system.Entity;
				if (((previousValue != value) 
							|| (this.__lookup_value_system.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__lookup_value_system.Entity = null;
						previousValue._lookup_domain_system.Remove(this);
					}
					this.__lookup_value_system.Entity = value;
					if ((value != null))
					{
						value._lookup_domain_system.Add(this);
						this._SystemLookupValueId = value.lookupValueId;
					}
					else
					{
						this._SystemLookupValueId = default(long);
					}
					this.SendPropertyChanged("_lookup_value_system");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_lookup_value__lookup_domain1", Storage="__lookup_value_vendor", ThisKey="VendorLookupValueId", OtherKey="lookupValueId", IsForeignKey=true)]
		public _lookup_value _lookup_value_vendor
		{
			get
			{
				return this.__lookup_value_vendor.Entity;
			}
			set
			{
				_lookup_value previousValue = this.__lookup_value_vendor.Entity;
				if (((previousValue != value) 
							|| (this.__lookup_value_vendor.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__lookup_value_vendor.Entity = null;
						previousValue._lookup_domain_vendor.Remove(this);
					}
					this.__lookup_value_vendor.Entity = value;
					if ((value != null))
					{
						value._lookup_domain_vendor.Add(this);
						this._VendorLookupValueId = value.lookupValueId;
					}
					else
					{
						this._VendorLookupValueId = default(long);
					}
					this.SendPropertyChanged("_lookup_value_vendor");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__lookup_domain", Storage="__object", ThisKey="LookupDomainId", OtherKey="object_id", IsForeignKey=true)]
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
						previousValue._lookup_domain = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._lookup_domain = this;
						this._LookupDomainId = value.object_id;
					}
					else
					{
						this._LookupDomainId = default(long);
					}
					this.SendPropertyChanged("_object");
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_repository]")]
	public class _repository : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _repository_id;
		
		private string _repository_name;
		
		private string _connection_string;
		
		private EntitySet<_schema> __schemas;
		
		public _object _object { get; set; }
	
		public _repository()
		{
			this.__schemas = new EntitySet<_schema>(new Action<_schema>(this.attach__schemas), new Action<_schema>(this.detach__schemas));
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_repository_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long repository_id
		{
			get
			{
				return this._repository_id;
			}
			set
			{
				if ((this._repository_id != value))
				{
					this.SendPropertyChanging();
					this._repository_id = value;
					this.SendPropertyChanged("repository_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_repository_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string repository_name
		{
			get
			{
				return this._repository_name;
			}
			set
			{
				if ((this._repository_name != value))
				{
					this.SendPropertyChanging();
					this._repository_name = value;
					this.SendPropertyChanged("repository_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_connection_string", DbType="nvarchar(MAX) NOT NULL", CanBeNull=false)]
		public string connection_string
		{
			get
			{
				return this._connection_string;
			}
			set
			{
				if ((this._connection_string != value))
				{
					this.SendPropertyChanging();
					this._connection_string = value;
					this.SendPropertyChanged("connection_string");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_repository__schema", Storage="__schemas", ThisKey="repository_id", OtherKey="repository_id")]
		public EntitySet<_schema> _schemas
		{
			get
			{
				return this.__schemas;
			}
			set
			{
				this.__schemas.Assign(value);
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
		
		private void attach__schemas(_schema entity)
		{
			this.SendPropertyChanging();
			entity._repository = this;
		}
		
		private void detach__schemas(_schema entity)
		{
			this.SendPropertyChanging();
			entity._repository = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_schema_type]")]
	public class _schema_type : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _schema_type_id;
		
		private string _schema_type_name;
		
		private EntitySet<_schema_type_object_type_property> __schema_type_object_type_properties;
		
		private EntitySet<_schema_schema_type> __schema_schema_types;
		
		public _object _object { get; set; }
	
		public _schema_type()
		{
			this.__schema_type_object_type_properties = new EntitySet<_schema_type_object_type_property>(new Action<_schema_type_object_type_property>(this.attach__schema_type_object_type_properties), new Action<_schema_type_object_type_property>(this.detach__schema_type_object_type_properties));
			this.__schema_schema_types = new EntitySet<_schema_schema_type>(new Action<_schema_schema_type>(this.attach__schema_schema_types), new Action<_schema_schema_type>(this.detach__schema_schema_types));
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_type_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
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
					this.SendPropertyChanging();
					this._schema_type_id = value;
					this.SendPropertyChanged("schema_type_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_type_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string schema_type_name
		{
			get
			{
				return this._schema_type_name;
			}
			set
			{
				if ((this._schema_type_name != value))
				{
					this.SendPropertyChanging();
					this._schema_type_name = value;
					this.SendPropertyChanged("schema_type_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_schema_type__schema_type_object_type_property", Storage="__schema_type_object_type_properties", ThisKey="schema_type_id", OtherKey="schema_type_id")]
		public EntitySet<_schema_type_object_type_property> _schema_type_object_type_properties
		{
			get
			{
				return this.__schema_type_object_type_properties;
			}
			set
			{
				this.__schema_type_object_type_properties.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_schema_type__schema_schema_type", Storage="__schema_schema_types", ThisKey="schema_type_id", OtherKey="schema_type_id")]
		public EntitySet<_schema_schema_type> _schema_schema_types
		{
			get
			{
				return this.__schema_schema_types;
			}
			set
			{
				this.__schema_schema_types.Assign(value);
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
		
		private void attach__schema_type_object_type_properties(_schema_type_object_type_property entity)
		{
			this.SendPropertyChanging();
			entity._schema_type = this;
		}
		
		private void detach__schema_type_object_type_properties(_schema_type_object_type_property entity)
		{
			this.SendPropertyChanging();
			entity._schema_type = null;
		}
		
		private void attach__schema_schema_types(_schema_schema_type entity)
		{
			this.SendPropertyChanging();
			entity._schema_type = this;
		}
		
		private void detach__schema_schema_types(_schema_schema_type entity)
		{
			this.SendPropertyChanging();
			entity._schema_type = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_data_type]")]
	public class _data_type : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _data_type_id;
		
		private string _data_type_name;
		
		private EntitySet<_property> __properties;
		
		private EntitySet<_attribute> __attributes;
		
		public _object _object { get; set; }
	
		public _data_type()
		{
			this.__properties = new EntitySet<_property>(new Action<_property>(this.attach__properties), new Action<_property>(this.detach__properties));
			this.__attributes = new EntitySet<_attribute>(new Action<_attribute>(this.attach__attributes), new Action<_attribute>(this.detach__attributes));
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_type_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long data_type_id
		{
			get
			{
				return this._data_type_id;
			}
			set
			{
				if ((this._data_type_id != value))
				{
					this.SendPropertyChanging();
					this._data_type_id = value;
					this.SendPropertyChanged("data_type_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_type_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string data_type_name
		{
			get
			{
				return this._data_type_name;
			}
			set
			{
				if ((this._data_type_name != value))
				{
					this.SendPropertyChanging();
					this._data_type_name = value;
					this.SendPropertyChanged("data_type_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_type__property", Storage="__properties", ThisKey="data_type_id", OtherKey="data_type_id")]
		public EntitySet<_property> _properties
		{
			get
			{
				return this.__properties;
			}
			set
			{
				this.__properties.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_type__attribute", Storage="__attributes", ThisKey="data_type_id", OtherKey="data_type_id")]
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
		
		private void attach__properties(_property entity)
		{
			this.SendPropertyChanging();
			entity._data_type = this;
		}
		
		private void detach__properties(_property entity)
		{
			this.SendPropertyChanging();
			entity._data_type = null;
		}
		
		private void attach__attributes(_attribute entity)
		{
			this.SendPropertyChanging();
			entity._data_type = this;
		}
		
		private void detach__attributes(_attribute entity)
		{
			this.SendPropertyChanging();
			entity._data_type = null;
		}
		
		public static string GetDataTypeName(Microsoft.SqlServer.Management.Smo.SqlDataType sqlDataType)
		{
			string _dataType = null;
			switch (sqlDataType)
			{
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Decimal:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Float:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Money:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Real:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.SmallMoney:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Numeric:
					_dataType = "Decimal";
					break;
				case Microsoft.SqlServer.Management.Smo.SqlDataType.BigInt:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Int:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.SmallInt:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.TinyInt:
					_dataType = "Number";
					break;
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Binary:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Image:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.NText:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Text:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Timestamp:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.VarBinary:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.VarBinaryMax:
					_dataType = "Stream";
					break;
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Bit:
					_dataType = "Boolean";
					break;
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Char:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.NChar:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.NVarChar:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.NVarCharMax:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.VarChar:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.VarCharMax:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.Xml:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.SysName:
					_dataType = "Text";
					break;
				case Microsoft.SqlServer.Management.Smo.SqlDataType.DateTime:
				case Microsoft.SqlServer.Management.Smo.SqlDataType.SmallDateTime:
					_dataType = "Date";
					break;
				default:
					_dataType = sqlDataType.ToString();
					break;
			}
			return _dataType;
		}
	}
}
#pragma warning restore 1591
