using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// A database schema type (grouping of schemas).
    /// </summary>
    public class SchemaType : DDLObject<_schema_type>
    {
        private SchemaTypeEnum _schemaTypeID;
        private string _schemaTypeName;
        private SchemaCollection _schemas;

        /// <summary>
        /// Schemas are cloned along with the type, so a deep clone copies every schema that belongs
        /// to it.
        /// </summary>
        public override DDLObject<_schema_type> Clone(bool isDisconnected)
        {
            SchemaType schemaType = _ddl.Create<SchemaType>(isDisconnected);
            schemaType.SchemaTypeID = this.SchemaTypeID;
            schemaType.SchemaTypeName = this.SchemaTypeName;

            schemaType.Schemas = (SchemaCollection)this.Schemas.Clone(isDisconnected);

            return schemaType;
        }

        public override TALLENEX.TM.Framework.Metadata.Repository.IMetadataObject CreateData()
        {
            return new _schema_type();
        }

        /// <summary>
        /// Loads a disconnected object with the data information.
        /// </summary>
        public override void LoadDisconnected(IMetadataObject data)
        {
            this.LoadDisconnected((_schema_type)data);
        }

        /// <summary>
        /// Loads a disconnected object with the data information.
        /// </summary>
        public void LoadDisconnected(_schema_type data)
        {
            // The stored integer is cast straight to SchemaTypeEnum. A value with no matching
            // member is kept as it is and raises no error.
            this._schemaTypeID = (SchemaTypeEnum)data.schema_type_id;
            this._schemaTypeName = data.schema_type_name;
        }

        /// <summary>
        /// ID of the schema type.
        /// </summary>
        public override long ID
        {
            // The enum value doubles as the object ID, for example a type whose ID is 3 reports ID
            // 3.
            get { return (int)this.SchemaTypeID; }
        }

        /// <summary>
        /// Name of the schema type.
        /// </summary>
        public override string Name
        {
            get { return this.SchemaTypeName; }
        }

        /// <summary>
        /// Display label of the schema type.
        /// </summary>
        public override string Label
        {
            get { return this.SchemaTypeName; }
        }

        /// <summary>
        /// ID of the schema type.
        /// </summary>
        public SchemaTypeEnum SchemaTypeID
        {
            get 
            {
                if (_isDisconnected)
                {
                    return _schemaTypeID;
                }
                return (SchemaTypeEnum)_data.schema_type_id;
            }
            set 
            {
                if (_isDisconnected)
                {
                    _schemaTypeID = value;
                }
                else
                {
                    _data.schema_type_id = (int)value;
                }
            }
        }

        /// <summary>
        /// Name of the schema type.
        /// </summary>
        public string SchemaTypeName
        {
            get 
            {
                if (_isDisconnected)
                {
                    return _schemaTypeName;
                }
                return _data.schema_type_name;
            }
            set 
            {
                if (_isDisconnected)
                {
                    _schemaTypeName = value;
                }
                else
                {
                    _data.schema_type_name = value;
                }
            }
        }

        /// <summary>
        /// Schemas that belong to this schema type.
        /// </summary>
        public SchemaCollection Schemas
        {
            get
            {
                if (_schemas == null)
                {
                    _schemas = new SchemaCollection(this, DDLObjectManager, this._isDisconnected);
                }
                return _schemas;
            }
            set { _schemas = value; }
        }
    }
}
