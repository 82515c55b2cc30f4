/*
 * Models one attribute (a column-like member of an attribute group) that works in two modes: when
 * connected, every scalar property reads and writes the backing `_attribute` row, and when
 * disconnected it reads and writes private fields that `LoadDisconnected` fills. Flags and sizes
 * such as primary, identity, scale and length live in string-valued extended properties, and those
 * setters only update keys that already exist. Related objects (data type, group, lookup) are
 * resolved lazily through the `DDLObjectManager` and cached. `ToDataColumn` embeds the attribute
 * in a `DataColumn`, and the extension class reads it back from such columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Util;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// The `_isDisconnected` flag, set up by the base class, decides for every scalar property
    /// whether the private fields or the `_data` row hold the value, so the two must not be mixed
    /// on one instance.
    /// </summary>
    public class Attribute : DDLExtendedObject<_attribute>
    {
        /// <summary>
        /// `ToDataColumn` stores the attribute under this key and `GetDDLAttribute` looks it up
        /// under the same key, so both sides must see the same value for the round trip to work.
        /// </summary>
        public static string ATTRIBUTE_EXTENDED_PROPERTY_KEY = "DDLAttribute";
        /// <summary>
        /// Compares by AttributeID, which reads the private field when detached and the row when
        /// bound.
        /// </summary>
        public static readonly IEqualityComparer<Attribute> CompareByAttributeId = new GenericEqualityComparer<Attribute>()
        {
            ComparisonStrategy = (a, b) => a.AttributeID == b.AttributeID,
            HashStrategy = (a) => a.AttributeID.GetHashCode()
        };
        /// <summary>
        /// Equality and hash both ignore case, so names differing only in case compare equal and
        /// hash alike in sets and dictionaries.
        /// </summary>
        public static readonly IEqualityComparer<Attribute> CompareByAttributeName = new GenericEqualityComparer<Attribute>()
        {
            ComparisonStrategy = (a, b) => StringComparer.InvariantCultureIgnoreCase.Compare(a.AttributeName, b.AttributeName) == 0,
            HashStrategy = (a) => StringComparer.InvariantCultureIgnoreCase.GetHashCode(a.AttributeName)
        };
        /// <summary>
        /// Reading the name walks AttributeGroup.Entity, so an attribute with no group throws here;
        /// the hash ignores case like the name comparer.
        /// </summary>
        public static readonly IEqualityComparer<Attribute> CompareByFullyQualifiedDatabaseObjectName = new GenericEqualityComparer<Attribute>()
        {
            ComparisonStrategy = (a, b) => StringComparer.InvariantCultureIgnoreCase.Compare(a.FullyQualifiedDatabaseObjectName, b.FullyQualifiedDatabaseObjectName) == 0,
            HashStrategy = (a) => StringComparer.InvariantCultureIgnoreCase.GetHashCode(a.FullyQualifiedDatabaseObjectName)
        };

        #region Attribute Interface

        // for ddl object
        private long _attributeID;
        // for ddl object
        private string _attributeName;
        // for ddl object
        private string _attributeLabel;
        // for ddl object
        private bool _mandatory;
        // for ddl object
        private int _ordinal;
        // reference object
        private AttributeGroup _attributeGroup;
        // reference object
        private DataType _dataType;
        // for ddl object
        private bool _enabled;
        // referenced object
        private AttributeLookup _attributeLookup;

        /// <summary>
        /// The parent in the DDL object tree is the owning attribute group, which is resolved
        /// lazily through the `AttributeGroup` property.
        /// </summary>
        public override IDDLObject Parent
        {
            get { return AttributeGroup; }
        }

        /// <summary>
        /// Each boolean flag below follows the same pattern: a missing key reads as false, and the
        /// stored string must equal `true.ToString()`, that is "True", to read as true.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                if (!ExtendedProperties.Contains("is_primary"))
                    return false;
                return (ExtendedProperties["is_primary"].PropertyValue == true.ToString());
            }
            set
            {
                // A setter cannot create the key; if the extended property was never defined for
                // this attribute, the assignment is silently dropped and the getter keeps
                // returning false.
                if (!ExtendedProperties.Contains("is_primary")) return;
                ExtendedProperties["is_primary"].PropertyValue = value.ToString();
            }
        }

        public bool IsExternalReference
        {
            get
            {
                if (!ExtendedProperties.Contains("is_external_reference"))
                    return false;
                return (ExtendedProperties["is_external_reference"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_external_reference")) return;
                ExtendedProperties["is_external_reference"].PropertyValue = value.ToString();
            }
        }

        public bool IsIndex
        {
            get
            {
                if (!ExtendedProperties.Contains("is_index"))
                    return false;
                return (ExtendedProperties["is_index"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_index")) return;
                ExtendedProperties["is_index"].PropertyValue = value.ToString();
            }
        }
        public bool IsClustered
        {
            get
            {
                if (!ExtendedProperties.Contains("is_clustered"))
                    return false;
                return (ExtendedProperties["is_clustered"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_clustered")) return;
                ExtendedProperties["is_clustered"].PropertyValue = value.ToString();
            }
        }
        public bool IsUnique
        {
            get
            {
                if (!ExtendedProperties.Contains("is_unique"))
                    return false;
                return (ExtendedProperties["is_unique"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_unique")) return;
                ExtendedProperties["is_unique"].PropertyValue = value.ToString();
            }
        }

        public bool IsIdentity
        {
            get
            {
                if (!ExtendedProperties.Contains("is_identity"))
                    return false;
                return (ExtendedProperties["is_identity"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_identity")) return;
                ExtendedProperties["is_identity"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// Scale, `Length` and `Precision` read as null when the key is absent or its text does not
        /// parse as a long, so a malformed value is indistinguishable from an unset one.
        /// </summary>
        public long? Scale
        {
            get
            {
                if (!ExtendedProperties.Contains("scale"))
                    return null;
                long val;
                if (long.TryParse(ExtendedProperties["scale"].PropertyValue, out val))
                    return val;
                else
                    return null;
            }
            set
            {
                // As with the flags, the value is only written if the key already exists.
                if (!ExtendedProperties.Contains("scale")) return;
                ExtendedProperties["scale"].PropertyValue = value.ToString();
            }
        }

        public long? Length
        {
            get
            {
                if (!ExtendedProperties.Contains("length"))
                    return null;
                long val;
                if (long.TryParse(ExtendedProperties["length"].PropertyValue, out val))
                    return val;
                else
                    return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("length")) return;
                ExtendedProperties["length"].PropertyValue = value.ToString();
            }
        }

        public long? Precision
        {
            get
            {
                if (!ExtendedProperties.Contains("precision"))
                    return null;
                long val;
                if (long.TryParse(ExtendedProperties["precision"].PropertyValue, out val))
                    return val;
                else
                    return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("precision")) return;
                // Unlike `Scale` and `Length`, a null here is converted through
                // `StringUtils.NullableObjectToString` rather than `ToString`.
                ExtendedProperties["precision"].PropertyValue = StringUtils.NullableObjectToString(value);
            }
        }

        /// <summary>
        /// Only the entity ID is stored as text; each read parses it and fetches the entity again
        /// from the `DDLObjectManager`, so the result reflects whatever the manager holds at that
        /// moment.
        /// </summary>
        public Entity DimensionEntity
        {
            get
            {
                if (!ExtendedProperties.Contains("dim_entity_id"))
                    return null;
                long val;
                if (long.TryParse(ExtendedProperties["dim_entity_id"].PropertyValue, out val))
                    return base.DDLObjectManager.Get<Entity>(val);
                else
                    return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("dim_entity_id")) return;
                
                // Assigning null clears the stored ID, so later reads return null; the null check
                // must come first because the last line dereferences `value`.
                if (value == null)
                {
                    ExtendedProperties["dim_entity_id"].PropertyValue = null;
                    return;
                }
                
                ExtendedProperties["dim_entity_id"].PropertyValue = value.EntityID.ToString();
            }
        }

        /// <summary>
        /// Stores the referenced attribute's `ID` as text and resolves it back through the manager
        /// on each read, mirroring `DimensionEntity`.
        /// </summary>
        public Attribute PhysicalAttribute
        {
            get
            {
                if (!ExtendedProperties.Contains("physical_attribute_id"))
                    return null;
                long val;
                if (long.TryParse(ExtendedProperties["physical_attribute_id"].PropertyValue, out val))
                    return base.DDLObjectManager.Get<Attribute>(val);
                else
                    return null;
            }
            set
            {
                if (!ExtendedProperties.Contains("physical_attribute_id")) return;

                if (value == null)
                {
                    ExtendedProperties["physical_attribute_id"].PropertyValue = null;
                    return;
                }

                ExtendedProperties["physical_attribute_id"].PropertyValue = value.ID.ToString();
            }
        }

        /// <summary>
        /// Read by the `DataColumn` extension of the same name, so columns from `ToDataColumn`
        /// carry this flag into difference checks.
        /// </summary>
        public bool IsExcludedFromDifferenceChecks
        {
            get
            {
                if (!ExtendedProperties.Contains("is_excluded_from_difference_checks"))
                    return false;
                return (ExtendedProperties["is_excluded_from_difference_checks"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_excluded_from_difference_checks")) return;
                ExtendedProperties["is_excluded_from_difference_checks"].PropertyValue = value.ToString();
            }
        }
        /// <summary>
        /// Builds a column named after `AttributeName` whose CLR type comes from the data type, and
        /// embeds this attribute so `GetDDLAttribute` can recover it; this needs a non-null
        /// `DataType`.
        /// </summary>
        public DataColumn ToDataColumn()
        {
            return new DataColumn(Name, DataType.GetCLRType())
            {
                ExtendedProperties = { { ATTRIBUTE_EXTENDED_PROPERTY_KEY, this } }
            };
        }

        /// <summary>
        /// Static form, usable as a method group, for example in a LINQ `Select` over attributes.
        /// </summary>
        public static DataColumn ToDataColumn(Attribute a)
        {
            return a.ToDataColumn();
        }

        /// <summary>
        /// The base call runs first because it sets up `_data` and the mode flags that the rest of
        /// this method reads.
        /// </summary>
        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            base.Create(data, ddl, schemaTypes, isDisconnected);

            if (_data != null)
            {
                this.Enabled = _data.enabled;
                // Keeps the row's `_object` as the property object, which the extended-property
                // machinery in the base type presumably uses.
                _propertyObject = data._object;

                if (_data._data_type != null)
                {
                    // Disconnected attributes get their own clone of the shared data type so edits
                    // do not reach the manager's instance; connected ones share the instance
                    // looked up by name.
                    if (isDisconnected)
                    {
                        _dataType = (DataType)DDLObjectManager.DataTypes[_data._data_type.data_type_name].Clone(isDisconnected);
                    }
                    else
                    {
                        _dataType = DDLObjectManager.DataTypes[_data._data_type.data_type_name];
                    }
                }
                
                if (_data._attribute_group != null)
                {
                    _attributeGroup = this.DDLObjectManager.Get<AttributeGroup>(_data.attribute_group_id, isDisconnected);
                }
                // A lookup is resolved only when the row has both the navigation object and a
                // lookup ID; a navigation object without an ID leaves the lookup null.
                if (_data._attribute_lookup != null)
                {
                    if (_data.attributeLookupId.HasValue)
                         _attributeLookup = this.DDLObjectManager.Get<AttributeLookup>(_data.attributeLookupId.Value, isDisconnected);
                }
                
            }
        }

        /// <summary>
        /// In connected mode, the attribute's relationships are queued for deletion before the
        /// attribute row itself, and the base delete runs afterwards in both modes; nothing is
        /// removed until the data context submits.
        /// </summary>
        public override void Delete()
        {
            if (!_isDisconnected)
            {
                this.DDLObjectManager.DataContext._relationships.DeleteAllOnSubmit(_data._relationships);
                this.DDLObjectManager.DataContext._attributes.DeleteOnSubmit(_data);
            }
            base.Delete();
        }

        /// <summary>
        /// Supplies the empty row type the base class uses when it needs fresh data for a new
        /// attribute.
        /// </summary>
        public override IMetadataObject CreateData()
        {
            return new _attribute();
        }

        /// <summary>
        /// Clones using this attribute's own schema types.
        /// </summary>
        public override DDLObject<_attribute> Clone(bool isDisconnected)
        {
            return Clone(this._schemaTypes, isDisconnected);
        }

        public override DDLExtendedObject<_attribute> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            // The copy gets a new object from the manager; the ID is not copied, so the clone does
            // not share this attribute's identity.
            Attribute newAttribute = _ddl.Create<Attribute>(schemaTypes, isDisconnected);
            
            newAttribute.AttributeName = this.AttributeName;
            newAttribute.AttributeLabel = this.AttributeLabel;
            newAttribute.Mandatory = this.Mandatory;
            newAttribute.Ordinal = this.Ordinal;
            newAttribute.Enabled = this.Enabled;
            
            // Only a disconnected clone gets a deep copy of its group; a connected clone points at
            // the same group instance, so a change to the group through either one shows in both.
            if (isDisconnected && this.AttributeGroup != null)
            {
                newAttribute.AttributeGroup = (AttributeGroup)this.AttributeGroup.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                newAttribute.AttributeGroup = this.AttributeGroup;
            }

            // Same rule for the lookup: deep copy when disconnected, shared reference otherwise.
            if (isDisconnected && this.AttributeLookup != null)
            {
                newAttribute.AttributeLookup = (AttributeLookup)this.AttributeLookup.Clone(isDisconnected);
            }
            else
            {
                newAttribute.AttributeLookup = this.AttributeLookup;
            }

            if (this.DataType != null)
            {
                // A disconnected clone gets its own data type copy; a connected clone is given the
                // manager's registered instance of the same name rather than this attribute's
                // object.
                if (isDisconnected)
                {
                    newAttribute.DataType = (DataType)this.DataType.Clone(true);
                }
                else
                {
                    newAttribute.DataType = this.DDLObjectManager.DataTypes[this.DataType.DataTypeName];
                }
            }

            // Extended properties are copied last, after the clone already has its group and data
            // type.
            newAttribute.CopyExtendedProperties(this);

            return newAttribute;
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            // Downcasts, so passing any metadata object that is not an `_attribute` throws an
            // invalid cast.
            LoadDisconnected((_attribute)data);
        }

        public void LoadDisconnected(_attribute data)
        {
            // Only the private fields are filled, so this is useful only on a disconnected
            // instance; a connected one keeps reading from `_data`.
            this._attributeID = data.attribute_id;
            this._attributeName = data.attribute_name;
            this._attributeLabel = data.attribute_label;
            this._mandatory = data.mandatory;
            this._ordinal = data.ordinal;
            this._enabled = data.enabled;

            if (data._data_type != null)
            {
                // Child objects already present are reused and reloaded rather than replaced, so
                // repeated loads keep the same instances; missing ones are created in disconnected
                // mode.
                if (_dataType == null)
                {
                    _dataType = _ddl.Create<DataType>(true);
                }
                _dataType.LoadDisconnected(data._data_type);
            }
            if (data._attribute_group != null)
            {
                if (_attributeGroup == null)
                {
                    _attributeGroup = _ddl.Create<AttributeGroup>(_schemaTypes, true);
                }
                _attributeGroup.LoadDisconnected(data._attribute_group);
            }
            if (data._attribute_lookup != null)
            {
                if (_attributeLookup == null)
                {
                    _attributeLookup = _ddl.Create<AttributeLookup>(true);
                }
                _attributeLookup.LoadDisconnected(data._attribute_lookup);
            }
        }

        /// <summary>
        /// The generic `ID`, `Name` and `Label` used by the DDL framework map onto the
        /// attribute-specific properties.
        /// </summary>
        public override long ID
        {
            get { return this.AttributeID; }
        }

        public override string Name
        {
            get { return this.AttributeName; }
        }

        public override string Label
        {
            get { return this.AttributeLabel; }
        }

        /// <summary>
        /// Each scalar property below branches the same way: private field when disconnected, the
        /// matching row column when connected.
        /// </summary>
        public long AttributeID
        {
            get
            {
                if (_isDisconnected)
                {
                    return _attributeID;
                }
                else
                {
                    return _data.attribute_id;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _attributeID = value;
                }
                else
                {
                    _data.attribute_id = value;
                }
            }
        }

        public string AttributeName
        {
            get
            {
                if (_isDisconnected)
                {
                    return _attributeName;
                }
                else
                {
                    return _data.attribute_name;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _attributeName = value;
                }
                else
                {
                    _data.attribute_name = value;
                }
            }
        }

        /// <summary>
        /// Falls back to the name when no label is set, so a label of null on an attribute named
        /// "Amount" reads as "Amount"; an empty-string label does not fall back.
        /// </summary>
        public string AttributeLabel
        {
            get
            {
                if (_isDisconnected)
                {
                    return _attributeLabel ?? _attributeName;
                }
                else
                {
                    return _data.attribute_label ?? _data.attribute_name;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _attributeLabel = value;
                }
                else
                {
                    _data.attribute_label = value;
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
                else
                {
                    return _data.enabled;
                }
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

        /// <summary>
        /// Prefixes the entity's qualified name, so an entity name of "s.Orders" and a database
        /// name of "order_id" give "s.Orders.order_id"; it needs a group with an entity.
        /// </summary>
        public string FullyQualifiedDatabaseObjectName
        {
            get { return string.Format("{0}.{1}", this.AttributeGroup.Entity.FullyQualifiedDatabaseObjectName, this.DatabaseObjectName); }
        }

        /// <summary>
        /// Derived from the raw name through `ToDatabaseObjectName`, not from the label.
        /// </summary>
        public string DatabaseObjectName
        {
            get
            {
                if (_isDisconnected)
                {
                    return _attributeName.ToDatabaseObjectName();
                }
                else
                {
                    return _data.attribute_name.ToDatabaseObjectName();
                }
            }
        }

        public bool Mandatory
        {
            get
            {
                if (_isDisconnected)
                {
                    return _mandatory;
                }
                else
                {
                    return _data.mandatory;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _mandatory = value;
                }
                else
                {
                    _data.mandatory = value;
                }
            }
        }


        public int Ordinal
        {
            get
            {
                if (_isDisconnected)
                {
                    return _ordinal;
                }
                else
                {
                    return _data.ordinal;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _ordinal = value;
                }
                else
                {
                    _data.ordinal = value;
                }
            }
        }

        /// <summary>
        /// Resolves lazily by name from the manager when nothing is cached and the row has a type,
        /// cloning in disconnected mode as `Create` does.
        /// </summary>
        public DataType DataType
        {
            get
            {
                if (_dataType == null && _data != null && _data._data_type != null)
                {
                    if (_isDisconnected)
                    {
                        _dataType = (DataType)DDLObjectManager.DataTypes[_data._data_type.data_type_name].Clone(_isDisconnected);
                    }
                    else
                    {
                        _dataType = DDLObjectManager.DataTypes[_data._data_type.data_type_name];
                    }
                }
                return _dataType;
            }
            set
            {
                // In connected mode a non-null type is written to the row, while null clears only
                // the cached field; while the row still carries a type, the next read resolves it
                // again.
                if (!_isDisconnected && value != null)
                {
                    _data._data_type = value.Data;
                }
                _dataType = value;
            }
        }

        public AttributeGroup AttributeGroup
        {
            get
            {
                // Fetches the group from the manager by the row's group ID on first access when
                // nothing was cached by `Create`, `LoadDisconnected` or the setter.
                if (_attributeGroup == null && _data != null && _data._attribute_group != null)
                {
                    _attributeGroup = this.DDLObjectManager.Get<AttributeGroup>(_data.attribute_group_id, _isDisconnected);
                }
                return _attributeGroup;
            }
            set
            {
                _attributeGroup = value;
                // The cache is set in both modes, but only a connected attribute with a non-null
                // group writes it to the row.
                if (!_isDisconnected && value != null)
                {
                    _data._attribute_group = value.Data;
                }
            }
        }

        public AttributeLookup AttributeLookup
        {
            get
            {
                if (_attributeLookup == null && _data != null && _data._attribute_lookup != null)
                {
                    // Like `Create`, this needs a lookup ID on the row; with only the navigation
                    // object present the getter keeps returning null.
                    if (_data.attributeLookupId.HasValue)
                        _attributeLookup =
                            this.DDLObjectManager.Get<AttributeLookup>(_data.attributeLookupId.Value, _isDisconnected);
                }
                return _attributeLookup;
            }
            set
            {
                _attributeLookup = value;
                // In connected mode the row's navigation object and lookup ID are set together,
                // and both become null when the value or its `Data` is null, keeping the two
                // columns consistent.
                if (!_isDisconnected)
                {
                    _data._attribute_lookup = value == null || value.Data == null ? null : value.Data;
                    _data.attributeLookupId = (value != null && value.Data != null) ? (long?)value.Data.attributeLookupId : null;
                }
            }
        }

        public long? AttributeLookupID
        {
            get
            {
                // Goes through the `AttributeLookup` property, so reading the ID may trigger the
                // lazy lookup fetch.
                AttributeLookup al = this.AttributeLookup;
                return al != null ? (long?)al.ID : null;
            }
            set
            {
                // Resolves the ID among the owning schema's lookups, which needs the group, entity
                // and schema chain; a null ID clears the lookup.
                this.AttributeLookup = value.HasValue ? this.AttributeGroup.Entity.Schema.AttributeLookups.GetByID(value.Value) : null;
            }
        }

        public override SchemaTypeCollection SchemaTypes
        {
            get
            {
                // Prefers the schema types held by the base object; otherwise it walks group,
                // entity and schema, and returns null if any link is missing rather than throwing.
                SchemaTypeCollection schemaTypes = null;
                if (base.SchemaTypes != null)
                {
                    schemaTypes = base.SchemaTypes;
                }
                else if (this.AttributeGroup != null && this.AttributeGroup.Entity != null 
                    && this.AttributeGroup.Entity.Schema != null && this.AttributeGroup.Entity.Schema.SchemaTypes != null)
                {
                    schemaTypes = this.AttributeGroup.Entity.Schema.SchemaTypes;
                }
                return schemaTypes;
            }
        }


        public Relationship ParentRelationship
        {
            get
            {
                // The schema's relationship collection is indexed by attribute, so this gets or
                // sets the relationship for which this attribute is the key; it needs the group,
                // entity and schema chain.
                return this.AttributeGroup.Entity.Schema.Relationships[this];
            }
            set
            {
                this.AttributeGroup.Entity.Schema.Relationships[this] = value;
            }
        }

        public long? RelatedEntityID
        {
            get
            {
                // Yields the parent entity's ID of that relationship, or null when the attribute
                // has none.
                Relationship rel = this.ParentRelationship;

                return rel != null ? (long?)rel.ParentEntity.ID : null;
            }
        }

        /// <summary>
        /// Every `ToQueryAttribute` overload ends in the same `QueryAttribute` constructor, and the
        /// overloads without an alias pass null.
        /// </summary>
        public QueryAttribute ToQueryAttribute(QueryEntity queryEntity, string alias)
        {
            return ToQueryAttribute(queryEntity, this, alias);
        }

        public QueryAttribute ToQueryAttribute(QueryEntity queryEntity)
        {
            return ToQueryAttribute(queryEntity, this, null);
        }

        public static QueryAttribute ToQueryAttribute(QueryEntity queryEntity, Attribute attribute, string alias)
        {
            return new QueryAttribute(queryEntity, attribute, alias);
        }

        public static QueryAttribute ToQueryAttribute(QueryEntity queryEntity, Attribute attribute)
        {
            return new QueryAttribute(queryEntity, attribute, null);
        }
       
        #endregion
    }

    public static class AttributeExtensionMethods
    {
        /// <summary>
        /// Returns null both for columns without the key and for a value under the key that is not
        /// an `Attribute`, since `as` does not throw.
        /// </summary>
        public static Attribute GetDDLAttribute(this DataColumn lhs)
        {
            if (!lhs.ExtendedProperties.ContainsKey(Attribute.ATTRIBUTE_EXTENDED_PROPERTY_KEY))
            {
                return null;
            }
            return lhs.ExtendedProperties[Attribute.ATTRIBUTE_EXTENDED_PROPERTY_KEY] as Attribute;
        }

        /// <summary>
        /// Columns not produced by `ToDataColumn` report false rather than throwing.
        /// </summary>
        public static bool IsExcludedFromDifferenceChecks(this DataColumn lhs)
        {
            var ddlAttribute = lhs.GetDDLAttribute();

            return ddlAttribute != null && ddlAttribute.IsExcludedFromDifferenceChecks;
        }

        /// <summary>
        /// Same null-tolerant pattern for the primary flag: a column with no embedded attribute
        /// reads as not primary.
        /// </summary>
        public static bool IsPrimary(this DataColumn lhs)
        {
            var ddlAttribute = lhs.GetDDLAttribute();

            return ddlAttribute != null && ddlAttribute.IsPrimary;

        }

    }

}
