/*
 * Wraps one _entity metadata record as a DDL object that works either connected, reading and
 * writing the record itself, or disconnected, holding copies in private fields. Optional settings
 * live in ExtendedProperties under fixed keys. Each accessor returns null or false when its key is
 * absent and drops writes to a key that isn't already defined. References to other entities are
 * stored there as ID text and resolved through DDLObjectManager. Schema, attribute groups,
 * attributes and relationships are built lazily and cached until RefreshReferencedCollections
 * clears them. The entity can become a DataTable whose columns come from its attributes, which
 * GetDDLEntity maps back to the entity, and GetRelationshipPath searches depth-first across
 * relationships to link two entities.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Framework.Metadata.Repository;
using _entity = TALLENEX.TM.Framework.Metadata.Repository._entity;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Most properties branch on _isDisconnected: they use private fields when disconnected and the
    /// _data record otherwise, so any new stored property needs both branches.
    /// </summary>
    public class Entity : DDLExtendedObject<_entity>
    {
        /// <summary>
        ///     Key under which this entity is stored in a DataTable's ExtendedProperties
        /// </summary>
        public static string ENTITY_EXTENDED_PROPERTY_KEY = "DDLEntity";

        /// <summary>
        /// These scalar fields are only read or written while _isDisconnected is true; in connected
        /// mode the matching _data columns are the store instead.
        /// </summary>
        private long _entityID;
        private string _entityName;
        private string _entityLabel;
        /// <summary>
        /// Cached Schema, used in both modes; the Schema getter fills it lazily from
        /// _data.schema_id when the record links a schema.
        /// </summary>
        private Schema _schema;
        /// <summary>
        /// Null here means not built yet: each collection property creates its collection on first
        /// read, and RefreshReferencedCollections resets these to null to force a rebuild.
        /// </summary>
        private AttributeGroupCollection _attributeGroups;
        private AttributeCollection _attributes;
        private RelationshipCollection _parentRelationships;
        private RelationshipCollection _childRelationships;
        private bool _enabled;

        #region Parent DDL Object

        public override IDDLObject Parent
        {
            // Returns the Schema property, so reading Parent may trigger the lazy schema lookup.
            get { return Schema; }
        }

        #endregion

        #region Extended Properties

        /// <summary>
        /// Is this entity a dimension
        /// </summary>
        public bool IsDimension
        {
            get
            {
                // A missing key reads as false rather than throwing.
                if (!ExtendedProperties.Contains("is_dimension"))
                {
                    return false;
                }
                // Flags are stored as text and count as true only when the value equals "True"
                // exactly, the form bool.ToString produces, so "true" or "1" read as false.
                return ExtendedProperties["is_dimension"].PropertyValue == true.ToString();
            }
            set
            {
                // Writes are dropped silently when the key isn't already defined on this entity;
                // the setter never creates it, and every extended-property setter in this region
                // follows the same rule.
                if (!ExtendedProperties.Contains("is_dimension"))
                {
                    return;
                }
                ExtendedProperties["is_dimension"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// The CLR format specified by the ExtendedProperty "clr_format"
        /// </summary>
        public string CLRFormat
        {
            get
            {
                // The raw text is returned unchanged, with no check that it is a usable format
                // string.
                if (!ExtendedProperties.Contains("clr_format"))
                {
                    return null;
                }
                return ExtendedProperties["clr_format"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("clr_format"))
                {
                    return;
                }
                ExtendedProperties["clr_format"].PropertyValue = value;
            }
        }

        /// <summary>
        /// Is this entity a dimension type
        /// </summary>
        public bool IsDimensionType
        {
            get
            {
                if (!ExtendedProperties.Contains("is_dimension_type"))
                {
                    return false;
                }
                // Same exact "True" comparison as IsDimension, under its own key.
                return ExtendedProperties["is_dimension_type"].PropertyValue == true.ToString();
            }
            set
            {
                if (!ExtendedProperties.Contains("is_dimension_type"))
                {
                    return;
                }
                ExtendedProperties["is_dimension_type"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// Is this entity a fact?
        /// </summary>
        public bool IsFact
        {
            get
            {
                if (!ExtendedProperties.Contains("is_fact"))
                {
                    return false;
                }
                // IsDimension, IsDimensionType and IsFact use independent keys, so nothing here
                // stops more than one of them from being true at once.
                return ExtendedProperties["is_fact"].PropertyValue == true.ToString();
            }
            set
            {
                if (!ExtendedProperties.Contains("is_fact"))
                {
                    return;
                }
                ExtendedProperties["is_fact"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// The Costume insert command that will be used to save to this entity
        /// </summary>
        public string InsertCommandName
        {
            get
            {
                // Command names pass through unchanged; a null result means either the key is
                // absent or the stored value is null.
                if (!ExtendedProperties.Contains("insert_command"))
                {
                    return null;
                }
                return ExtendedProperties["insert_command"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("insert_command"))
                {
                    return;
                }
                ExtendedProperties["insert_command"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Costume update command that will be used to save to this entity
        /// </summary>
        public string UpdateCommandName
        {
            get
            {
                if (!ExtendedProperties.Contains("update_command"))
                {
                    return null;
                }
                return ExtendedProperties["update_command"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("update_command"))
                {
                    return;
                }
                ExtendedProperties["update_command"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Costume delete command that will be used to save to this entity
        /// </summary>
        public string DeleteCommandName
        {
            get
            {
                if (!ExtendedProperties.Contains("delete_command"))
                {
                    return null;
                }
                return ExtendedProperties["delete_command"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("delete_command"))
                {
                    return;
                }
                ExtendedProperties["delete_command"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Dimension Type Entity specified by the ExtendedProperty "dim_type_entity_id"
        /// </summary>
        public Entity DimensionTypeEntity
        {
            get
            {
                // No key means no referenced entity.
                if (!ExtendedProperties.Contains("dim_type_entity_id"))
                {
                    return null;
                }
                long id;
                // The value is an entity ID stored as text; text that long.TryParse rejects gives
                // null, otherwise each read calls DDLObjectManager.Get<Entity> again rather than
                // caching the entity here.
                if (long.TryParse(ExtendedProperties["dim_type_entity_id"].PropertyValue, out id))
                {
                    return DDLObjectManager.Get<Entity>(id);
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("dim_type_entity_id"))
                {
                    return;
                }
                // Null is stored as null, which the getter's TryParse rejects, so it reads back as
                // null; a non-null entity is stored as its EntityID text, e.g. ID 42 becomes "42".
                if (value == null)
                {
                    ExtendedProperties["dim_type_entity_id"].PropertyValue = null;
                }
                else
                {
                    ExtendedProperties["dim_type_entity_id"].PropertyValue =
                        value.EntityID.ToString();
                }
            }
        }

        /// <summary>
        /// The Fact Entity specified by the ExtendedProperty "fact_entity_id"
        /// </summary>
        public Entity FactEntity
        {
            get
            {
                if (!ExtendedProperties.Contains("fact_entity_id"))
                {
                    return null;
                }
                long id;
                // Same parse-then-lookup path as DimensionTypeEntity, under "fact_entity_id".
                if (long.TryParse(ExtendedProperties["fact_entity_id"].PropertyValue, out id))
                {
                    return DDLObjectManager.Get<Entity>(id);
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("fact_entity_id"))
                {
                    return;
                }
                if (value == null)
                {
                    ExtendedProperties["fact_entity_id"].PropertyValue = null;
                }
                else
                {
                    ExtendedProperties["fact_entity_id"].PropertyValue = value.EntityID.ToString();
                }
            }
        }

        /// <summary>
        /// The History Entity specified by the ExtendedProperty "history_entity_id"
        /// </summary>
        public Entity HistoryEntity
        {
            get
            {
                if (!ExtendedProperties.Contains("history_entity_id"))
                {
                    return null;
                }
                long id;
                // Resolved the same way; this reference is separate from IsHistory, which looks at
                // schema types instead of this key.
                if (long.TryParse(ExtendedProperties["history_entity_id"].PropertyValue, out id))
                {
                    return DDLObjectManager.Get<Entity>(id);
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_entity_id"))
                {
                    return;
                }
                if (value == null)
                {
                    ExtendedProperties["history_entity_id"].PropertyValue = null;
                }
                else
                {
                    ExtendedProperties["history_entity_id"].PropertyValue =
                        value.EntityID.ToString();
                }
            }
        }

        /// <summary>
        /// The Master Entity specified by the ExtendedProperty "master_entity_id"
        /// </summary>
        public Entity MasterEntity
        {
            get
            {
                if (!ExtendedProperties.Contains("master_entity_id"))
                {
                    return null;
                }
                long id;
                if (long.TryParse(ExtendedProperties["master_entity_id"].PropertyValue, out id))
                {
                    return DDLObjectManager.Get<Entity>(id);
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("master_entity_id"))
                {
                    return;
                }
                if (value == null)
                {
                    ExtendedProperties["master_entity_id"].PropertyValue = null;
                }
                else
                {
                    ExtendedProperties["master_entity_id"].PropertyValue = value.EntityID.ToString();
                }
            }
        }

        /// <summary>
        /// The option Pivot to view.  Specified by the ExtendedProperty "pivot_view_name"..
        /// </summary>
        public string PivotViewName
        {
            get
            {
                if (!ExtendedProperties.Contains("pivot_view_name"))
                {
                    return null;
                }
                return ExtendedProperties["pivot_view_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("pivot_view_name"))
                {
                    return;
                }
                ExtendedProperties["pivot_view_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this entity belongs to a Historical schema
        /// </summary>
        public bool IsHistory
        {
            get
            {
                // Derived rather than stored, so there is no setter: true when the effective
                // SchemaTypes, this object's own or else the schema's, include Historical.
                return SchemaTypes.Contains(SchemaTypeEnum.Historical);
            }
        }

        /// <summary>
        /// The name of the function to get history by date
        /// </summary>
        public string HistoryByDateFunctionName
        {
            get
            {
                // The history view, function and command names below are plain strings kept under
                // their own keys with the same absent-key rules; none of them is checked against
                // the database.
                if (!ExtendedProperties.Contains("history_by_date_function_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_by_date_function_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_by_date_function_name"))
                {
                    return;
                }
                ExtendedProperties["history_by_date_function_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The name of the function to get history from date
        /// </summary>
        public string HistoryFromDateFunctionName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_from_date_function_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_from_date_function_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_from_date_function_name"))
                {
                    return;
                }
                ExtendedProperties["history_from_date_function_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The history log latest view
        /// </summary>
        public string HistoryLogLatestViewName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_log_latest_view_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_log_latest_view_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_log_latest_view_name"))
                {
                    return;
                }
                ExtendedProperties["history_log_latest_view_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The history latest view
        /// </summary>
        public string HistoryLatestViewName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_latest_view_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_latest_view_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_latest_view_name"))
                {
                    return;
                }
                ExtendedProperties["history_latest_view_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Delta Historical View
        /// </summary>
        public string HistoryDeltaViewName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_delta_view_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_delta_view_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_delta_view_name"))
                {
                    return;
                }
                ExtendedProperties["history_delta_view_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Costume save history command name for this entity
        /// </summary>
        public string SaveHistoryCommand
        {
            get
            {
                if (!ExtendedProperties.Contains("save_history_command"))
                {
                    return null;
                }
                return ExtendedProperties["save_history_command"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("save_history_command"))
                {
                    return;
                }
                ExtendedProperties["save_history_command"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Delta Historical Version View
        /// </summary>
        public string HistoryDeltaVersionViewName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_delta_version_view_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_delta_version_view_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_delta_version_view_name"))
                {
                    return;
                }
                ExtendedProperties["history_delta_version_view_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Costume save history version command name for this entity
        /// </summary>
        public string SaveHistoryVersionCommand
        {
            get
            {
                if (!ExtendedProperties.Contains("save_history_version_command"))
                {
                    return null;
                }
                return ExtendedProperties["save_history_version_command"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("save_history_version_command"))
                {
                    return;
                }
                ExtendedProperties["save_history_version_command"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The name of the function to get history to date
        /// </summary>
        public string HistoryToDateFunctionName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_to_date_function_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_to_date_function_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_to_date_function_name"))
                {
                    return;
                }
                ExtendedProperties["history_to_date_function_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The name of the function to get history by range
        /// </summary>
        public string HistoryByRangeFunctionName
        {
            get
            {
                if (!ExtendedProperties.Contains("history_by_range_function_name"))
                {
                    return null;
                }
                return ExtendedProperties["history_by_range_function_name"].PropertyValue;
            }
            set
            {
                if (!ExtendedProperties.Contains("history_by_range_function_name"))
                {
                    return;
                }
                ExtendedProperties["history_by_range_function_name"].PropertyValue = value;
            }
        }

        /// <summary>
        /// The Dimension Entities specified by the ExtendedProperty "{datatype}_dim_entity_id"..
        /// </summary>
        public Dictionary<DataTypeEnum, Entity> DimensionEntities
        {
            get
            {
                // A fresh dictionary is built on every read, so changing it doesn't change the
                // entity; assign it back through the setter instead.
                var result = new Dictionary<DataTypeEnum, Entity>();

                foreach (var type in _ddl.DataTypes)
                {
                    // The key is the lowercased type name plus "_dim_entity_id", e.g. a type named
                    // "Text" is looked up under "text_dim_entity_id".
                    string propertyName = string.Format("{0}_dim_entity_id", type.DataTypeName.ToLower());
                    // An absent key maps the type to null, but a present key whose value doesn't
                    // parse leaves the type out entirely, so indexing the result by that type
                    // throws KeyNotFoundException.
                    if (ExtendedProperties.Contains(propertyName))
                    {
                        long id;
                        if (long.TryParse(ExtendedProperties[propertyName].PropertyValue, out id))
                        {
                            // Dictionary.Add throws if two data types share a DataTypeID.
                            result.Add(type.DataTypeID, DDLObjectManager.Get<Entity>(id));
                        }
                    }
                    else
                    {
                        result.Add(type.DataTypeID, null);
                    }
                }
                return result;
            }
            set
            {
                // Only keys already defined are touched: a type present in value gets its entity's
                // ID text, a type missing from value has its stored ID cleared to null, and
                // entries for types with no key are ignored.
                foreach (var type in _ddl.DataTypes)
                {
                    string propertyName = string.Format("{0}_dim_entity_id", type.DataTypeName.ToLower());
                    if (ExtendedProperties.Contains(propertyName))
                    {
                        if (ExtendedProperties.Contains(propertyName) && value.ContainsKey(type.DataTypeID))
                        {
                            ExtendedProperties[propertyName].PropertyValue =
                                value[type.DataTypeID].EntityID.ToString();
                        }
                        else if (ExtendedProperties.Contains(propertyName))
                        {
                            ExtendedProperties[propertyName].PropertyValue = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The DataType specified by the ExtendedProperty "data_type_name".
        /// </summary>
        public DataType DataType
        {
            get
            {
                // The data type is stored by name and resolved against DDLObjectManager.DataTypes;
                // a missing key or an unknown name gives null.
                if (!ExtendedProperties.Contains("data_type_name"))
                {
                    return null;
                }
                string dataType = ExtendedProperties["data_type_name"].PropertyValue;
                if (DDLObjectManager.DataTypes.Contains(dataType))
                {
                    return DDLObjectManager.DataTypes[dataType];
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("data_type_name"))
                {
                    return;
                }
                // Only DataTypeName is stored, so the getter returns whatever
                // DDLObjectManager.DataTypes holds under that name.
                ExtendedProperties["data_type_name"].PropertyValue = value.DataTypeName;
            }
        }

        /// <summary>
        /// The Scale specified by the ExtendedProperty "scale".
        /// </summary>
        public long? Scale
        {
            get
            {
                if (!ExtendedProperties.Contains("scale"))
                {
                    return null;
                }
                long value;
                // Unparseable text gives null, the same as a missing key.
                if (long.TryParse(ExtendedProperties["scale"].PropertyValue, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("scale"))
                {
                    return;
                }
                // Assigning null stores text the getter can't parse, so it reads back as null.
                ExtendedProperties["scale"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// The Length specified by the ExtendedProperty "length".
        /// </summary>
        public long? Length
        {
            get
            {
                if (!ExtendedProperties.Contains("length"))
                {
                    return null;
                }
                long value;
                if (long.TryParse(ExtendedProperties["length"].PropertyValue, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("length"))
                {
                    return;
                }
                // Same null round-trip as Scale.
                ExtendedProperties["length"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// The Precision specified by the ExtendedProperty "precision".
        /// </summary>
        public long? Precision
        {
            get
            {
                if (!ExtendedProperties.Contains("precision"))
                {
                    return null;
                }
                long value;
                if (long.TryParse(ExtendedProperties["precision"].PropertyValue, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("precision"))
                {
                    return;
                }
                ExtendedProperties["precision"].PropertyValue = value.ToString();
            }
        }

        #endregion

        #region Public methods
        public DataTable ToDataTable()
        {
            // The table is named after Name, i.e. EntityName, and starts with no rows.
            var dataTable = new DataTable(Name);

            // Add DDL Entity to ExtendedProperties
            dataTable.ExtendedProperties.Add(ENTITY_EXTENDED_PROPERTY_KEY, this);

            // Add Columns
            foreach (var attribute in Attributes)
            {
                // Columns follow Attributes order, which is group by group in AttributeGroups
                // order.
                dataTable.Columns.Add(attribute.ToDataColumn());
            }

            return dataTable;
        }

        public static DataTable ToDataTable(Entity e)
        {
            // Calls the instance method on e.
            return e.ToDataTable();
        }
        #endregion

        #region "IDDLObject Members"

        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes,
                                    bool isDisconnected)
        {
            // base.Create runs first; the steps below only apply when _data is non-null
            // afterwards.
            base.Create(data, ddl, schemaTypes, isDisconnected);

            if (_data != null)
            {
                // Goes through the Enabled setter, so in connected mode _data.enabled is written
                // back to itself and in disconnected mode it is copied into _enabled.
                Enabled = _data.enabled;
                _propertyObject = data._object;

                if (_data._schema != null)
                {
                    // The schema is looked up eagerly by schema_id with the same disconnected
                    // flag; later reads of Schema return this cached object.
                    _schema = DDLObjectManager.Get<Schema>(_data.schema_id, isDisconnected);
                }
            }
        }

        /// <summary>
        /// Deletes this object
        /// </summary>
        public override void Delete()
        {
            // Only in connected mode are attribute groups and parent relationships cleared and the
            // record queued with DeleteOnSubmit; the row goes only when the data context later
            // submits changes. In disconnected mode only base.Delete runs.
            if (!_isDisconnected)
            {
                AttributeGroups.Clear();
                ParentRelationships.Clear();
                DDLObjectManager.DataContext._entities.DeleteOnSubmit(_data);
            }
            base.Delete();
        }

        public override IMetadataObject CreateData()
        {
            // Returns a new, empty _entity record.
            return new _entity();
        }

        public override DDLObject<_entity> Clone(bool isDisconnected)
        {
            // Keeps this entity's own _schemaTypes for the clone.
            return Clone(_schemaTypes, isDisconnected);
        }

        /// <summary>
        /// Name and label are copied before the schema is assigned. The label is copied straight
        /// into the clone's storage, so no duplicate check against Schema is made here.
        /// </summary>
        public override DDLExtendedObject<_entity> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            Entity entity = _ddl.Create<Entity>(schemaTypes, isDisconnected);
            entity.EntityName = EntityName;
            if (entity._isDisconnected)
            {
                entity._entityLabel = EntityLabel;
            }
            else
            {
                entity._data.entity_label = EntityLabel;
            }

            // A disconnected clone gets a cloned Schema, while a connected clone, or one made from
            // an entity with no schema, shares this entity's Schema object.
            if (isDisconnected && Schema != null)
            {
                entity.Schema = (Schema) Schema.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                entity.Schema = Schema;
            }

            // Extended properties are copied after Schema is set, and the three collections are
            // cloned last; each clone is assigned through its property setter, replacing anything
            // the lazy getter would have built.
            entity.CopyExtendedProperties(this);

            entity.AttributeGroups = (AttributeGroupCollection) AttributeGroups.Clone(schemaTypes, isDisconnected);
            entity.ParentRelationships = (RelationshipCollection) ParentRelationships.Clone(schemaTypes, isDisconnected);
            entity.ChildRelationships = (RelationshipCollection) ChildRelationships.Clone(schemaTypes, isDisconnected);

            return entity;
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            // Casts to _entity, so any other IMetadataObject type throws InvalidCastException.
            LoadDisconnected((_entity) data);
        }

        public void LoadDisconnected(_entity data)
        {
            // Copies the record's scalar values into the fields used in disconnected mode;
            // attribute groups and relationships are not loaded here and are built lazily on first
            // read.
            _entityID = data.entity_id;
            _entityName = data.entity_name;
            _entityLabel = data.entity_label;
            _enabled = data.enabled;

            if (data._schema != null)
            {
                // An already cached schema is reused and reloaded; otherwise a new disconnected
                // Schema is created first. A record with no schema leaves _schema as it was.
                if (_schema == null)
                {
                    _schema = _ddl.Create<Schema>(_schemaTypes, true);
                }
                _schema.LoadDisconnected(data._schema);
            }
        }

        public override long ID
        {
            // ID, Name and Label forward to the entity-specific properties, so base-class code
            // sees the same values.
            get { return EntityID; }
        }

        public override string Name
        {
            get { return EntityName; }
        }

        public override string Label
        {
            get { return EntityLabel; }
        }

        #endregion

        #region Properties

        public long EntityID
        {
            get
            {
                // Reads the private field when disconnected and the _data column otherwise;
                // EntityName and Enabled follow the same pattern.
                if (_isDisconnected)
                {
                    return _entityID;
                }
                return _data.entity_id;
            }
            set
            {
                if (_isDisconnected)
                {
                    _entityID = value;
                }
                else
                {
                    _data.entity_id = value;
                }
            }
        }

        public string EntityName
        {
            get
            {
                if (_isDisconnected)
                {
                    return _entityName;
                }
                return _data.entity_name;
            }
            set
            {
                if (_isDisconnected)
                {
                    _entityName = value;
                }
                else
                {
                    _data.entity_name = value;
                }
            }
        }

        public string EntityLabel
        {
            get
            {
                if (_isDisconnected)
                {
                    // Falls back to the name when no label is set, e.g. name "Customer" with a
                    // null label reads as "Customer"; connected mode applies the same fallback to
                    // the record's columns.
                    return _entityLabel ?? _entityName;
                }
                return _data.entity_label ?? _data.entity_name;
            }
            set
            {
                // The duplicate check runs before anything is stored, so a rejected label leaves
                // the old value in place; this setter needs Schema to be non-null.
                Schema.ThrowIfDuplicateEntityLabel(ID, value);
                if (_isDisconnected)
                {
                    _entityLabel = value;
                }
                else
                {
                    _data.entity_label = value;
                }
            }
        }

        public bool Enabled
        {
            get
            {
                if (_isDisconnected)
                {
                    return _enabled;
                }
                return _data.enabled;
            }
            set
            {
                if (_isDisconnected)
                {
                    _enabled = value;
                }
                else
                {
                    _data.enabled = value;
                }
            }
        }

        public string FullyQualifiedDatabaseObjectName
        {
            get
            {
                // Wraps both parts in square brackets and joins them with a dot, e.g. parts "a"
                // and "b" give "[a].[b]"; it needs Schema to be non-null.
                return string.Format("[{0}].[{1}]", Schema.FullyQualifiedDatabaseObjectName, DatabaseObjectName);
            }
        }

        public string DatabaseObjectName
        {
            get
            {
                // Derived from the entity name, not the label, through
                // DBUtils.ToDatabaseObjectName, so changing the label doesn't change the database
                // object name.
                if (_isDisconnected)
                {
                    return TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(_entityName);
                }
                return TALLENEX.TM.Utilities.DBUtils.ToDatabaseObjectName(_data.entity_name);
            }
        }

        public override SchemaTypeCollection SchemaTypes
        {
            get
            {
                SchemaTypeCollection types = null;
                // This object's own schema types win; only when they are null does it fall back to
                // the Schema's, and null is returned when neither exists.
                if (base.SchemaTypes != null)
                {
                    types = base.SchemaTypes;
                }
                else if (Schema != null && Schema.SchemaTypes != null)
                {
                    types = Schema.SchemaTypes;
                }
                return types;
            }
        }

        public Schema Schema
        {
            get
            {
                // The lazy load runs only when nothing is cached and the record links a schema;
                // the lookup uses schema_id and the current mode.
                if (_schema == null && _data != null && _data._schema != null)
                {
                    _schema = DDLObjectManager.Get<Schema>(_data.schema_id, _isDisconnected);
                }
                return _schema;
            }
            set
            {
                _schema = value;
                // In connected mode the record's _schema association is pointed at the new
                // schema's Data as well; in disconnected mode only the cached field changes.
                if (!_isDisconnected && value != null)
                {
                    _data._schema = value.Data;
                }
            }
        }

        public AttributeCollection Attributes
        {
            get
            {
                // Cached after the first read from whatever AttributeGroups held then; replacing
                // AttributeGroups doesn't reset this cache, so call RefreshAttributes or
                // RefreshReferencedCollections afterwards.
                if (_attributes == null)
                {
                    RefreshAttributes();
                }
                return _attributes;
            }
        }

        public void RefreshAttributes()
        {
            // Attributes are flattened group by group in AttributeGroups order, then in each
            // group's own order.
            _attributes = new AttributeCollection(
                                                  AttributeGroups.SelectMany(ag => ag.Attributes),
                                                  _ddl, _isDisconnected);
        }

        /// <summary>
        /// Clears any contained collections so they are reloaded on next access
        /// </summary>
        public override void RefreshReferencedCollections()
        {
            // The base class resets its collections first, then the four cached collections here
            // are nulled; the next read of each property rebuilds it.
            base.RefreshReferencedCollections();
            _attributeGroups = null;
            _attributes = null;
            _childRelationships = null;
            _parentRelationships = null;
        }

        public AttributeGroupCollection AttributeGroups
        {
            get
            {
                if (_attributeGroups == null)
                {
                    // Created on first read with this entity as owner; the setter just replaces
                    // the collection, as Clone does.
                    _attributeGroups = new AttributeGroupCollection(this, DDLObjectManager, _isDisconnected);
                }
                return _attributeGroups;
            }
            set
            {
                if (_attributeGroups == null)
                {
                    _attributeGroups = new AttributeGroupCollection(this, DDLObjectManager, _isDisconnected);
                }
                _attributeGroups = value;
            }
        }

        public RelationshipCollection ParentRelationships
        {
            get
            {
                if (_parentRelationships == null)
                {
                    // ParentRelationships and ChildRelationships differ only in the flag passed to
                    // RelationshipCollection; GetRelationshipPath treats an entry here as leading
                    // to its ChildEntity, and a ChildRelationships entry as leading to its
                    // ParentEntity.
                    _parentRelationships = new RelationshipCollection(this, true, DDLObjectManager, _isDisconnected);
                }
                return _parentRelationships;
            }
            set
            {
                if (_parentRelationships == null)
                {
                    _parentRelationships = new RelationshipCollection(this, true, DDLObjectManager, _isDisconnected);
                }
                _parentRelationships = value;
            }
        }

        public RelationshipCollection ChildRelationships
        {
            get
            {
                if (_childRelationships == null)
                {
                    _childRelationships = new RelationshipCollection(this, false, DDLObjectManager, _isDisconnected);
                }
                return _childRelationships;
            }
            set
            {
                if (_childRelationships == null)
                {
                    _childRelationships = new RelationshipCollection(this, false, DDLObjectManager, _isDisconnected);
                }
                _childRelationships = value;
            }
        }

        #endregion

        #region Public Methods

        public Relationship GetRelationshipWithChildEntity(Entity childEntity)
        {
            foreach (var r in ChildRelationships)
            {
                // Returns the first entry whose child attribute belongs to an entity with the same
                // EntityID, comparing IDs so different instances of one entity match; null if none
                // does.
                if (r.ChildAttribute.AttributeGroup.Entity.EntityID == childEntity.EntityID)
                {
                    return r;
                }
            }
            return null;
        }

        public Relationship GetRelationshipWithParentEntity(Entity parentEntity)
        {
            foreach (var r in ParentRelationships)
            {
                // Same first-match search over ParentRelationships, comparing ParentEntity by ID.
                if (r.ParentEntity.EntityID == parentEntity.EntityID)
                {
                    return r;
                }
            }
            return null;
        }

        public Attribute IdentityAttribute
        {
            // Returns only the first primary-key attribute in Attributes order; an entity with no
            // primary key makes this throw ArgumentOutOfRangeException.
            get { return PrimaryKeyAttributes[0]; }
        }

        public Attribute ExternalReferenceAttribute
        {
            // First attribute flagged as an external reference, or null when none is.
            get { return Attributes.FirstOrDefault(a => a.IsExternalReference); }
        }

        public List<Attribute> PrimaryKeyAttributes
        {
            // A new list is built on each read, so adding or removing items in it doesn't change
            // Attributes.
            get { return Attributes.Where(a => a.IsPrimary).ToList(); }
        }

        public RelationshipCollection GetRelationshipPath(Entity toEntity)
        {
            // Defaults to following only relationships within this entity's schema.
            return GetRelationshipPath(toEntity, true);
        }

        public RelationshipCollection GetRelationshipPath(Entity toEntity, bool withinSchema)
        {
            var relationshipPath = new RelationshipCollection();
            var entityList = new EntityCollection();
            // Seeding the visited list with this entity keeps the search from recursing back into
            // it.
            entityList.Add(this);

            GetRelationshipPath(toEntity, ref relationshipPath, ref entityList, withinSchema);

            // The recursion appends edges as it unwinds, so they arrive deepest first. For A to B
            // to C, the call at B adds B-C, then A adds A-B, giving [B-C, A-B], which is reversed
            // to [A-B, B-C]. With no path the collection stays empty.
            relationshipPath.Reverse();
            return relationshipPath;
        }

        /// <summary>
        /// Depth-first: at each entity it first looks for a relationship that reaches toEntity
        /// directly, then recurses into unvisited neighbours in order and stops at the first path
        /// found, which isn't necessarily the shortest.
        /// </summary>
        private bool GetRelationshipPath(Entity toEntity,
                                         ref RelationshipCollection relationshipPath,
                                         ref EntityCollection entityList,
                                         bool withinSchema)
        {
            //When requested, only evaluate relationships within the same schema
            IEnumerable<Relationship> parentRelationshipsLocal;
            IEnumerable<Relationship> childRelationshipsLocal;

            if (withinSchema)
            {
                // Each hop is kept only if the far end is in the schema of the entity being
                // expanded; since every hop is filtered this way, the whole path stays in the
                // starting entity's schema.
                parentRelationshipsLocal = ParentRelationships.Where(
                                                         r => r.ChildEntity.Schema.SchemaID == Schema.SchemaID);
                childRelationshipsLocal = ChildRelationships.Where(
                                                        r => r.ParentEntity.Schema.SchemaID == Schema.SchemaID);
            }
            else
            {
                parentRelationshipsLocal = ParentRelationships.AsEnumerable();
                childRelationshipsLocal = ChildRelationships.AsEnumerable();
            }

            //Check for direct relationship
            foreach (var r in parentRelationshipsLocal)
            {
                if (relationshipPath.FirstOrDefault(rel => rel.ChildEntity.EntityID == r.ChildEntity.EntityID) == null)
                {
                    // Direct hops in both directions are checked before any recursion, so a
                    // neighbour that is toEntity wins over deeper routes at this level; IDs are
                    // compared, not instances.
                    if (r.ChildEntity.ID == toEntity.ID)
                    {
                        relationshipPath.Add(r);
                        return true;
                    }
                }
            }

            foreach (var r in childRelationshipsLocal)
            {
                if (relationshipPath.FirstOrDefault(rel => rel.ParentEntity.EntityID == r.ParentEntity.EntityID) == null)
                {
                    if (r.ParentEntity.ID == toEntity.ID)
                    {
                        relationshipPath.Add(r);
                        return true;
                    }
                }
            }

            //Check for indirect relationship
            foreach (var r in parentRelationshipsLocal)
            {
                if (relationshipPath.FirstOrDefault(rel => rel.ChildEntity.EntityID == r.ChildEntity.EntityID) == null)
                {
                    // entityList is shared across all recursive calls and entities are never
                    // removed from it, so each entity is expanded at most once per search, which
                    // stops cycles from recursing forever; dead-end branches stay marked too.
                    if (entityList.FirstOrDefault(e => e.EntityID == r.ChildEntity.EntityID) == null)
                    {
                        entityList.Add(r.ChildEntity);
                        if (r.ChildEntity.GetRelationshipPath(toEntity, ref relationshipPath, ref entityList, withinSchema))
                        {
                            // The edge is added after the deeper call has added its own, which is
                            // why the public overload reverses the list.
                            relationshipPath.Add(r);
                            return true;
                        }
                    }
                }
            }

            foreach (var r in childRelationshipsLocal)
            {
                if (relationshipPath.FirstOrDefault(rel => rel.ParentEntity.EntityID == r.ParentEntity.EntityID) == null)
                {
                    if (entityList.FirstOrDefault(e => e.EntityID == r.ParentEntity.EntityID) == null)
                    {
                        // Same step in the other direction, moving from a child relationship to
                        // its ParentEntity.
                        entityList.Add(r.ParentEntity);
                        if (r.ParentEntity.GetRelationshipPath(toEntity, ref relationshipPath, ref entityList, withinSchema))
                        {
                            relationshipPath.Add(r);
                            return true;
                        }
                    }
                }
            }

            // False means toEntity can't be reached from here through entities not yet visited.
            return false;
        }
        #endregion

        #region Validation Methods
        public void ThrowIfDuplicateAttributeGroupLabel(long attributeGroupId, string newLabel)
        {
            // Labels are compared with case-sensitive ordinal equality, and the group whose ID is
            // attributeGroupId is skipped so it can keep its own label. Example: with groups 1
            // "Main" and 2 "Extra", relabelling group 2 to "Main" throws, relabelling group 1 to
            // "Main" passes, and "main" passes for either.
            if (AttributeGroups.Any(a => a.ID != attributeGroupId && a.AttributeGroupLabel == newLabel))
            {
                throw new System.ApplicationException("The group name specified already exists.");
            }
        }

        #endregion

        #region DDL Framework Methods

        public QueryEntity ToQueryEntity(string alias)
        {
            // All ToQueryEntity overloads construct a new QueryEntity for the entity; the
            // overloads without an alias pass null.
            return ToQueryEntity(this, alias);
        }

        public static QueryEntity ToQueryEntity(Entity entity, string alias)
        {
            return new QueryEntity(entity, alias);
        }

        public QueryEntity ToQueryEntity()
        {
            return ToQueryEntity(this, null);
        }

        public static QueryEntity ToQueryEntity(Entity entity)
        {
            return new QueryEntity(entity, null);
        }

        #endregion
    }

    public static class EntityExtensionMethods
    {
        /// <summary>
        /// Reads back the entity that ToDataTable stored, using the same
        /// ENTITY_EXTENDED_PROPERTY_KEY.
        /// </summary>
        public static Entity GetDDLEntity(this DataTable lhs)
        {
            // A table not built by ToDataTable has no such key and gives null.
            if (!(lhs.ExtendedProperties.ContainsKey(Entity.ENTITY_EXTENDED_PROPERTY_KEY)))
            {
                return null;
            }
            // The as cast also gives null when something other than an Entity is stored under the
            // key.
            return lhs.ExtendedProperties[Entity.ENTITY_EXTENDED_PROPERTY_KEY] as Entity;
        }
    }
}
