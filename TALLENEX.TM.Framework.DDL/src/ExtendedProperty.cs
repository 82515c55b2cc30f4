/*
 * Wraps one object-property record and exposes its ID, name, value and data type. In connected
 * mode these are read from and written to the record itself; in disconnected mode they use private
 * copies, which LoadDisconnected fills. Create and the DataType getter both resolve the data type
 * by name through the manager's DataTypes collection, and in disconnected mode they store a clone
 * instead of the manager's instance. Clone builds a new instance through the manager and copies
 * the name, the value and the data type in the requested mode.
 */
namespace TALLENEX.TM.Framework.DDL
{
    using TALLENEX.TM.Framework.Metadata.Repository;

    public class ExtendedProperty : DDLObject<_object_property>
    {
        /// <summary>
        /// Together with the next two fields, backs the properties only while _isDisconnected is
        /// true; in connected mode the properties read and write _data instead.
        /// </summary>
        private long _propertyID;
        private string _propertyName;
        private string _propertyValue;
        /// <summary>
        /// Cached data type used in both modes; Create, LoadDisconnected, the DataType getter or
        /// its setter fill it.
        /// </summary>
        private DataType _dataType;

        public override IMetadataObject CreateData()
        {
            return new _object_property();
        }

        public override void Create(IMetadataObject data, DDLObjectManager ddl, bool isDisconnected)
        {
            base.Create(data, ddl, isDisconnected);

            // The type is matched by its name against the manager's DataTypes; disconnected
            // instances get a clone rather than the manager's shared object.
            if (this._data != null && this._data._property._data_type != null)
            {
                if (isDisconnected)
                {
                    this._dataType = (DataType)this.DDLObjectManager.DataTypes[this._data._property._data_type.data_type_name].Clone(isDisconnected);
                }
                else
                {
                    this._dataType = this.DDLObjectManager.DataTypes[this._data._property._data_type.data_type_name];
                }
            }
        }

        public override void Delete()
        {
            // Queues the record for deletion on the data context without checking the mode.
            this.DDLObjectManager.DataContext._object_properties.DeleteOnSubmit(_data);
        }

        public override DDLObject<_object_property> Clone(bool isDisconnected)
        {
            // The new instance takes its mode from the argument, not from this instance, so a
            // connected property can be cloned into a disconnected one.
            var ext = this._ddl.Create<ExtendedProperty>(isDisconnected);
            ext.PropertyName = this.PropertyName;
            ext.PropertyValue = this.PropertyValue;
            if (this.DataType != null)
            {
                if (isDisconnected)
                {
                    ext.DataType = (DataType)this.DataType.Clone(true);
                }
                else
                {
                    // Connected clones are matched by name against the manager's own DataTypes
                    // entry instead of reusing this instance's object.
                    ext.DataType = this.DDLObjectManager.DataTypes[this.DataType.DataTypeName];
                }
            }
            return ext;
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            // The cast throws InvalidCastException when given any other record type.
            LoadDisconnected((_object_property)data);
        }

        public void LoadDisconnected(_object_property data)
        {
            this._propertyID = data.property_id;
            this._propertyName = data._property.property_name;
            this._propertyValue = data.property_value;

            // An existing data type object is reused, so repeated loads update it in place.
            if (this._dataType == null)
            {
                this._dataType = this._ddl.Create<DataType>(true);
            }
            if (data._property != null && data._property._data_type != null)
            {
                this._dataType.LoadDisconnected(data._property._data_type);
            }
        }

        public override long ID
        {
            get { return this.PropertyID; }
        }

        public override string Name
        {
            get { return this.PropertyName; }
        }

        public override string Label
        {
            get { return this.PropertyName; }
        }

        public long PropertyID
        {
            get
            {
                // The ID and name come from the linked _property record, while PropertyValue reads
                // the object-property record itself.
                return _isDisconnected ? _propertyID : _data._property.property_id;
            }
            set
            {
                if (_isDisconnected)
                {
                    _propertyID = value;
                }
                else
                {
                    _data._property.property_id = value;
                }
            }
        }
        public string PropertyName
        {
            get
            {
                return _isDisconnected ? _propertyName : _data._property.property_name;
            }
            set
            {
                if (_isDisconnected)
                {
                    _propertyName = value;
                }
                else
                {
                    _data._property.property_name = value;
                }
            }
        }
        public string PropertyValue
        {
            get
            {
                return _isDisconnected ? _propertyValue : _data.property_value;
            }

            set
            {
                if (_isDisconnected)
                {
                    _propertyValue = value;
                }
                else
                {
                    _data.property_value = value;
                }
            }
        }
        public DataType DataType
        {
            get
            {
                // Lazy resolution that mirrors Create; it runs only while nothing is cached and a
                // record with a data type is present.
                if (this._dataType == null && this._data != null && this._data._property._data_type != null)
                {
                    if (this._isDisconnected)
                    {
                        this._dataType = (DataType)this.DDLObjectManager.DataTypes[this._data._property._data_type.data_type_name].Clone(this._isDisconnected);
                    }
                    else
                    {
                        this._dataType = this.DDLObjectManager.DataTypes[this._data._property._data_type.data_type_name];
                    }
                }
                return this._dataType;
            }
            set
            {
                this._dataType = value;

                // Assigning null clears the cache but leaves the record's data type unchanged;
                // disconnected instances never touch _data.
                if (!this._isDisconnected && value != null)
                {
                    this._data._property._data_type = value.Data;
                }
            }
        }

    }
}
