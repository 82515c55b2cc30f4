/*
 * Maps one row of mdm.[_attribute] for LINQ to SQL and adds helpers that translate an attribute's
 * data type to and from an SMO DataType. Each column setter raises PropertyChanging before and
 * PropertyChanged after storing a different value. Each foreign-key id setter refuses a change
 * once its association has been loaded or assigned. The association setters keep both ends
 * consistent: they leave the old parent, join the new one and copy the parent's key into the
 * matching id field. GetSQLDataType takes sizes from the linked _object's ExtendedProperties, and
 * GetDataTypeProperties reads them back from a DataType.
 */
namespace TALLENEX.TM.Framework.Metadata.Repository {
	using System.Data.Linq;
	using System.Collections.Generic;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using Microsoft.SqlServer.Management.Smo;
	
	
	/// <summary>
	/// An attribute represents a column on Entity, Container, Collection, 
	/// Member, Derived Hierarchy, Consolidated Hierarchy and Transaction.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_attribute]")]
	public class _attribute : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
        /// <summary>
        /// GetSQLDataType falls back to these when a Decimal attribute's object has no usable
        /// precision or scale property; 38 is the largest precision SQL Server's numeric type
        /// allows.
        /// </summary>
        public const int DEFAULT_NUMERIC_PRECISION = 38;
        public const int DEFAULT_NUMERIC_SCALE = 10;

		private long _attribute_id;
		
		private string _attribute_name;

        private string _attribute_label;
		
		private long _data_type_id;
		
		private long _attribute_group_id;
		
		private bool _mandatory;
		
		private int _ordinal;
		
		private bool _enabled;

        /// <summary>
        /// Nullable, unlike the other ids, and the key of the _attribute_lookup association.
        /// </summary>
        private System.Nullable<long> _attributeLookupId;
		
		/// <summary>
		/// Relationships whose child_attribute_id equals this attribute_id; the attach and detach
		/// callbacks below point each added or removed _relationship back at this attribute, or
		/// clear that link.
		/// </summary>
		private EntitySet<_relationship> __relationships;

		private EntityRef<_data_type> __data_type;
		
		private EntityRef<_object> __object;
		
		private EntityRef<_attribute_lookup> __attribute_lookup;
		
		private EntityRef<_attribute_group> __attribute_group;

        private void attach__relationships(_relationship entity)
		{
			// Raised before the relationship's back-reference changes, so listeners tracking this
			// attribute see the edit.
			this.SendPropertyChanging();
			entity._child_attribute = this;
		}
		
		private void detach__relationships(_relationship entity)
		{
			this.SendPropertyChanging();
			entity._child_attribute = null;
		}
		
		/// <summary>
		/// The EntityRef fields start unloaded, so HasLoadedOrAssignedValue is false and the id
		/// setters stay writable on a new instance until a row is loaded or a reference is
		/// assigned.
		/// </summary>
		public _attribute()
		{
			this.__relationships = new EntitySet<_relationship>(new System.Action<_relationship>(this.attach__relationships), new System.Action<_relationship>(this.detach__relationships));
			this.__data_type = default(EntityRef<_data_type>);
			this.__object = default(EntityRef<_object>);
			this.__attribute_lookup = default(EntityRef<_attribute_lookup>);
			this.__attribute_group = default(EntityRef<_attribute_group>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attribute_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long attribute_id
		{
			get
			{
				return this._attribute_id;
			}
			set
			{
				// Writes only when the value differs, so reassigning the same id raises no events
				// and skips the lock check.
				if ((this._attribute_id != value))
				{
					// attribute_id is also the key of the one-to-one _object link; once that link
					// is loaded or set, the id must change through the _object property, which
					// copies object_id into it.
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._attribute_id = value;
					this.SendPropertyChanged("attribute_id");
				}
			}
		}	
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attribute_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string attribute_name
		{
			get
			{
				return this._attribute_name;
			}
			set
			{
				if ((this._attribute_name != value))
				{
					this.SendPropertyChanging();
					this._attribute_name = value;
					this.SendPropertyChanged("attribute_name");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_attribute_label", DbType = "nvarchar(256)")]
        public string attribute_label
        {
            get
            {
                return this._attribute_label;
            }
            set
            {
                if ((this._attribute_label != value))
                {
                    this.SendPropertyChanging();
                    this._attribute_label = value;
                    this.SendPropertyChanged("attribute_label");
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_type_id", DbType="BigInt NOT NULL")]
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
					// After _data_type is loaded or assigned, the type must change through that
					// property instead of the raw id.
					if (this.__data_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._data_type_id = value;
					this.SendPropertyChanged("data_type_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attribute_group_id", DbType="BigInt NOT NULL")]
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
					// Locked the same way once _attribute_group is loaded or assigned.
					if (this.__attribute_group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._attribute_group_id = value;
					this.SendPropertyChanged("attribute_group_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_mandatory", DbType="Bit NOT NULL")]
		public bool mandatory
		{
			get
			{
				return this._mandatory;
			}
			set
			{
				if ((this._mandatory != value))
				{
					this.SendPropertyChanging();
					this._mandatory = value;
					this.SendPropertyChanged("mandatory");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attributeLookupId", DbType="BigInt")]
		public System.Nullable<long> attributeLookupId
		{
			get
			{
				return this._attributeLookupId;
			}
			set
			{
				if ((this._attributeLookupId != value))
				{
					// Locked the same way once _attribute_lookup is loaded or assigned.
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
				
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute__relationship", Storage="__relationships", ThisKey="attribute_id", OtherKey="child_attribute_id")]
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_data_type__attribute", Storage="__data_type", ThisKey="data_type_id", OtherKey="data_type_id", IsForeignKey=true)]
		public _data_type _data_type
		{
			get
			{
				return this.__data_type.Entity;
			}
			set
			{
				_data_type previousValue = this.__data_type.Entity;
				// Also entered on a first assignment, even of null, so an unloaded reference gets
				// marked as explicitly set.
				if (((previousValue != value) 
							|| (this.__data_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// This side is cleared before the old parent's Remove, so a callback that
						// sets this property back to null sees no change and stops.
						this.__data_type.Entity = null;
						previousValue._attributes.Remove(this);
					}
					this.__data_type.Entity = value;
					if ((value != null))
					{
						value._attributes.Add(this);
						this._data_type_id = value.data_type_id;
					}
					else
					{
						// data_type_id is NOT NULL, so clearing the type leaves 0 in it.
						this._data_type_id = default(long);
					}
					this.SendPropertyChanged("_data_type");
				}
			}
		}
		
		/// <summary>
		/// One-to-one link: the attribute's primary key is the object's object_id, and the _object
		/// holds a single _attribute reference rather than a collection.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__attribute", Storage="__object", ThisKey="attribute_id", OtherKey="object_id", IsForeignKey=true)]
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
						previousValue._attribute = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._attribute = this;
						// Copying object_id makes both rows share a key: for an object with
						// object_id 42, attribute_id becomes 42.
						this._attribute_id = value.object_id;
					}
					else
					{
						this._attribute_id = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute_lookup__attribute", Storage="__attribute_lookup", ThisKey="attributeLookupId", OtherKey="attributeLookupId", IsForeignKey=true)]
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
						previousValue._attributes.Remove(this);
					}
					this.__attribute_lookup.Entity = value;
					if ((value != null))
					{
						value._attributes.Add(this);
						this._attributeLookupId = value.attributeLookupId;
					}
					else
					{
						// The lookup is optional, so clearing it resets attributeLookupId to null
						// instead of 0.
						this._attributeLookupId = default(Nullable<long>);
					}
					this.SendPropertyChanged("_attribute_lookup");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute_group__attribute", Storage="__attribute_group", ThisKey="attribute_group_id", OtherKey="attribute_group_id", IsForeignKey=true)]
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
						previousValue._attributes.Remove(this);
					}
					this.__attribute_group.Entity = value;
					if ((value != null))
					{
						value._attributes.Add(this);
						this._attribute_group_id = value.attribute_group_id;
					}
					else
					{
						this._attribute_group_id = default(long);
					}
					this.SendPropertyChanged("_attribute_group");
				}
			}
		}

        /// <summary>
        /// Reads an SMO DataType back into an attribute's optional length, precision and scale. All
        /// three are reset to null first, and only the Decimal and Text branches fill any in, so
        /// every other type name returns three nulls.
        /// </summary>
        public static void GetDataTypeProperties(DataType dt, ref int? length, ref int? precision, ref int? scale)
        {
            length = null;
            scale = null;
            precision = null;

            switch (_data_type.GetDataTypeName(dt.SqlDataType))
            {
                case "Decimal":
                    // Zero counts as not set: numeric(18,0) gives precision 18 and scale null, and
                    // a Text column with MaximumLength 0 gives a null length.
                    scale = dt.NumericScale != 0 ? (int?)dt.NumericScale : (int?)null;
                    precision = dt.NumericPrecision != 0 ? (int?)dt.NumericPrecision : (int?)null;
                    break;
                case "Text":
                    length = dt.MaximumLength != 0 ? (int?)dt.MaximumLength : (int?)null;
                    break;
            }
        }

        /// <summary>
        /// Builds the SMO DataType for an attribute from its _data_type name and the scale, length
        /// and precision extended properties of its _object. Both references must be loaded and
        /// non-null. Any present, non-empty size value must parse as an Int32, or Convert.ToInt32
        /// throws.
        /// </summary>
        public static DataType GetSQLDataType(_attribute attribute)
        {
            DataType dt = new DataType();

            int? scale = null;
            // A size counts only if the property exists and is non-empty, so an empty value is
            // treated like a missing one.
            if (attribute._object.ExtendedProperties.Contains("scale") && !string.IsNullOrEmpty(attribute._object.ExtendedProperties["scale"]))
            {
                scale = Convert.ToInt32(attribute._object.ExtendedProperties["scale"]);
            }
            int? length = null;
            if (attribute._object.ExtendedProperties.Contains("length") && !string.IsNullOrEmpty(attribute._object.ExtendedProperties["length"]))
            {
                length = Convert.ToInt32(attribute._object.ExtendedProperties["length"]);
            }
            int? precision = null;
            if (attribute._object.ExtendedProperties.Contains("precision") && !string.IsNullOrEmpty(attribute._object.ExtendedProperties["precision"]))
            {
                precision = Convert.ToInt32(attribute._object.ExtendedProperties["precision"]);
            }

            // Each known type name picks a SQL type, and the sizes read above matter only for
            // Decimal and Text. An unknown name throws NotSupportedException.
            switch (attribute._data_type.data_type_name)
            {
                case "Number":    // Integer
                    dt.SqlDataType = SqlDataType.BigInt;
                    break;
                case "Decimal":   // Decimal
                    // Precision and scale fall back independently: precision "18" with no scale
                    // yields numeric(18,10), and no properties at all yield numeric(38,10).
                    dt.SqlDataType = SqlDataType.Numeric;

                    if (!precision.HasValue)
                    {
                        dt.NumericPrecision = DEFAULT_NUMERIC_PRECISION;
                    }
                    else
                    {
                        dt.NumericPrecision = precision.Value;
                    }

                    if (!scale.HasValue)
                    {
                        dt.NumericScale = DEFAULT_NUMERIC_SCALE;
                    }
                    else
                    {
                        dt.NumericScale = scale.Value;
                    }
                    break;
                case "Text":      // Text
                    // A length of 100 gives nvarchar(100). With no length, MaximumLength is -1,
                    // the value SQL Server reports for nvarchar(max).
                    if (length.HasValue)
                    {
                        dt.SqlDataType = SqlDataType.NVarChar;
                        dt.MaximumLength = length.Value;
                    }
                    else
                    {
                        dt.SqlDataType = SqlDataType.NVarChar;
                        dt.MaximumLength = -1;
                    }
                    break;
                case "Boolean":   // Boolean
                    dt.SqlDataType = SqlDataType.Bit;
                    break;
                case "Stream":    // Stream
                    dt.SqlDataType = SqlDataType.Text;
                    break;
                case "Date":      // Date
                    dt.SqlDataType = SqlDataType.DateTime;
                    break;
                // Maps to BigInt, the same as Number.
                case "Entity":    // Domain-based
                    dt.SqlDataType = SqlDataType.BigInt;
                    break;
                default:
                    throw new NotSupportedException("Data Type not found.");
            }
            return dt;
        }

        /// <summary>
        /// One shared instance with an empty property name serves every PropertyChanging call, so
        /// that event never says which property is about to change.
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
		
		/// <summary>
		/// Unlike PropertyChanging, this carries the changed property's name and allocates new args
		/// on each call.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((PropertyChanged != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
