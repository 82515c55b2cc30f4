/*
 * Models a named group of attributes inside an entity, either bound to a metadata row or detached
 * with its values in private fields, each accessor choosing by _isDisconnected. Create lets the
 * base bind the row, then resolves the owning entity through the object manager; Entity and
 * Attributes are otherwise resolved lazily on first read and cached. Flags and a physical entity
 * reference are kept as text in extended properties. Clone copies the scalars, writes the label
 * straight to storage, copies the entity, then the extended properties, and finally the
 * attributes. Delete clears the attribute collection before queuing the group row, and the label
 * setter needs Entity to be set first.
 */
using System;
using System.Linq;
using TALLENEX.TM.Framework.Metadata.Repository;


namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// Named group of attributes within an entity, bound to a metadata row or detached like
    /// Attribute.
    /// </summary>
    public class AttributeGroup : DDLExtendedObject<_attribute_group>
    {

        #region ExtendedProperties

        /// <summary>
        /// Reads true only when the "is_primary" property holds exactly the text Boolean.ToString
        /// gives for true; an absent property or any other text reads false, and the setter writes
        /// nothing when the property is absent.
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
                if (!ExtendedProperties.Contains("is_primary")) return;
                ExtendedProperties["is_primary"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// Same read and write rules as IsPrimary, under the "is_fact" key.
        /// </summary>
        public bool IsFact
        {
            get
            {
                if (!ExtendedProperties.Contains("is_fact"))
                    return false;
                return (ExtendedProperties["is_fact"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_fact")) return;
                ExtendedProperties["is_fact"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// Same read and write rules as IsPrimary, under the "is_reference" key.
        /// </summary>
        public bool IsReference
        {
            get
            {
                if (!ExtendedProperties.Contains("is_reference"))
                    return false;
                return (ExtendedProperties["is_reference"].PropertyValue == true.ToString());
            }
            set
            {
                if (!ExtendedProperties.Contains("is_reference")) return;
                ExtendedProperties["is_reference"].PropertyValue = value.ToString();
            }
        }

        /// <summary>
        /// The property holds an entity id as text, and each read resolves it through the object
        /// manager without caching; for example, text "42" gives Get&lt;Entity&gt;(42), while empty
        /// or non-numeric text gives null.
        /// </summary>
        public Entity PhysicalEntity
        {
            get
            {
                if (!ExtendedProperties.Contains("physical_entity_id"))
                    return null;
                long val;
                if (long.TryParse(ExtendedProperties["physical_entity_id"].PropertyValue, out val))
                    return base.DDLObjectManager.Get<Entity>(val);
                else
                    return null;
            }
            set
            {
                // Setting is ignored when the property does not exist; clearing stores null text,
                // read back as null.
                if (!ExtendedProperties.Contains("physical_entity_id")) return;

                if (value == null)
                {
                    ExtendedProperties["physical_entity_id"].PropertyValue = null;
                    return;
                }

                // Stored as the EntityID text, which the getter parses back into an id for its
                // lookup.
                ExtendedProperties["physical_entity_id"].PropertyValue = value.EntityID.ToString();
            }
        }



        #endregion

        #region AttributeGroup Interface

        // for ddl object
        private long _attributeGroupID;
        // for ddl object
        private string _attributeGroupName;
        // for ddl object
        private string _attributeGroupLabel;
        // for ddl object
        private int _ordinal;
        // reference object
        private Entity _entity;
        // referenced collection
        private AttributeCollection _attributes;
        // for ddl object
        private bool _enabled;

        /// <summary>
        /// Attribute.Parent returns the group, so walking Parent goes from attribute to group to
        /// entity.
        /// </summary>
        public override IDDLObject Parent
        {
            get { return Entity; }
        }

        public override IMetadataObject CreateData()
        {
            return new _attribute_group();
        }

        /// <summary>
        /// The entity is fetched with the same isDisconnected flag as this group, so a detached
        /// group is given a detached entity.
        /// </summary>
        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            base.Create(data, ddl, schemaTypes, isDisconnected);

            if (_data != null)
            {
                _propertyObject = data._object;
                
                if (_data._entity != null)
                {
                    // Resolved eagerly here; if this step is skipped, the Entity getter does the
                    // same lookup on its first read.
                    _entity = this.DDLObjectManager.Get<Entity>(_data._entity.entity_id, isDisconnected);
                }
            }
        }

        /// <summary>
        /// Clearing the collection comes first so its attributes are removed along with the group
        /// row on submit.
        /// </summary>
        public override void Delete()
        {
            if (!_isDisconnected)
            {
                // The Attributes getter builds the collection when none is cached, so Clear works
                // even if Attributes has never been read.
                Attributes.Clear();
                // This happens only when bound, because a detached group has no row in the data
                // context.
                this.DDLObjectManager.DataContext._attribute_groups.DeleteOnSubmit(_data);
            }
            // The base delete runs in both modes, after any data context work.
            base.Delete();
        }

        public override DDLObject<_attribute_group> Clone(bool isDisconnected)
        {
            return Clone(this._schemaTypes, isDisconnected);
        }

        public override DDLExtendedObject<_attribute_group> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            // The clone's mode comes from the argument, not from the source, so a bound group can
            // produce a detached copy and the reverse.
            AttributeGroup newAttributeGroup = _ddl.Create<AttributeGroup>(schemaTypes, isDisconnected);
            
            // The name setter has no duplicate check, so it can be used before the clone has an
            // entity.
            newAttributeGroup.AttributeGroupName = this.AttributeGroupName;
            // The label is copied straight into the clone's storage, as Entity.Clone does: the
            // setter's duplicate check needs an Entity, which the clone has not got yet.
            if (newAttributeGroup._isDisconnected)
            {
                newAttributeGroup._attributeGroupLabel = this.AttributeGroupLabel;
            }
            else
            {
                newAttributeGroup._data.attribute_group_label = this.AttributeGroupLabel;
            }
            newAttributeGroup.Ordinal = this.Ordinal;
            
            // Non-short-circuit & evaluates Entity either way; both sides are plain booleans so
            // the result matches &&.
            if (isDisconnected & this.Entity != null)
            {
                // A detached clone gets its own copy of the entity, while a bound clone shares the
                // source's entity object.
                newAttributeGroup.Entity = (Entity)this.Entity.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                newAttributeGroup.Entity = this.Entity;
            }

            // Extended properties are copied before the attributes so each cloned attribute sees
            // the finished group.
            newAttributeGroup.CopyExtendedProperties(this);
            
            // Attributes are cloned as a collection; when detached, each attribute clones its
            // group again rather than pointing back at this new group.
            newAttributeGroup.Attributes = (AttributeCollection)Attributes.Clone(schemaTypes, isDisconnected);

            return newAttributeGroup;
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            LoadDisconnected((_attribute_group)data);
        }

        /// <summary>
        /// Enabled and attributes are not loaded here; only scalars and the entity are.
        /// </summary>
        public void LoadDisconnected(_attribute_group data)
        {
            // Only the private fields are written, so the bound row is never touched by this load.
            this._attributeGroupID = data.attribute_group_id;
            this._attributeGroupName = data.attribute_group_name;
            this._attributeGroupLabel = data.attribute_group_label;
            this._ordinal = data.ordinal;

            if (data._entity != null)
            {
                // An existing entity is reused and reloaded in place; a detached entity with this
                // group's schema types is created only when none exists.
                if (_entity == null)
                {
                    _entity = _ddl.Create<Entity>(_schemaTypes, true);
                }
                _entity.LoadDisconnected(data._entity);
            }
        }

        public override long ID
        {
            get { return AttributeGroupID; }
        }
        public override string Name
        {
            get { return AttributeGroupName; }
        }
        public override string Label
        {
            get { return AttributeGroupLabel; }
        }
        public long AttributeGroupID
        {
            get
            {
                if (_isDisconnected)
                {
                    return _attributeGroupID;
                }
                else
                {
                    return _data.attribute_group_id;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _attributeGroupID = value;
                }
                else
                {
                    _data.attribute_group_id = value;
                }
            }
        }

        public string AttributeGroupName
        {
            get
            {
                if (_isDisconnected)
                {
                    return _attributeGroupName;
                }
                else
                {
                    return _data.attribute_group_name;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _attributeGroupName = value;
                }
                else
                {
                    _data.attribute_group_name = value;
                }
            }
        }

        public string AttributeGroupLabel
        {
            get
            {
                if (_isDisconnected)
                {
                    // With name "Core" and a null label, the label reads "Core".
                    return _attributeGroupLabel ?? _attributeGroupName;
                }
                else
                {
                    return _data.attribute_group_label ?? _data.attribute_group_name;
                }
            }
            set
            {
                // Throws on a label already used in the same entity, excluding this group's own
                // id; needs Entity set before the label.
                this.Entity.ThrowIfDuplicateAttributeGroupLabel(this.ID, value);
                // The check runs before either branch, so a duplicate label throws and the old
                // label stays in place.
                if (_isDisconnected)
                {
                    _attributeGroupLabel = value;
                }
                else
                {
                    _data.attribute_group_label = value;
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
        /// A detached group's flag starts false and changes only through this setter.
        /// </summary>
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

        public Entity Entity
        {
            get
            {
                // Once an entity is cached, later changes to the row's entity are not seen here
                // until the cache is replaced through the setter.
                if (_entity == null && _data != null && _data._entity != null)
                {
                    _entity = this.DDLObjectManager.Get<Entity>(_data._entity.entity_id, _isDisconnected);
                }
                return _entity;
            }
            set
            {
                // A null value is cached, but the row keeps its previous entity reference.
                _entity = value;
                if (!_isDisconnected && value != null)
                {
                    _data._entity = value.Data;
                }
            }
        }

        /// <summary>
        /// Same fallback order as Attribute.SchemaTypes, one level shorter.
        /// </summary>
        public override SchemaTypeCollection SchemaTypes
        {
            get
            {
                SchemaTypeCollection schemaTypes = null;
                // This object's own schema types win whenever the base has them.
                if (base.SchemaTypes != null)
                {
                    schemaTypes = base.SchemaTypes;
                }
                else if (this.Entity != null && this.Entity.Schema != null && this.Entity.Schema.SchemaTypes != null)
                {
                    schemaTypes = this.Entity.Schema.SchemaTypes;
                }
                return schemaTypes;
            }
        }

        public override void RefreshReferencedCollections()
        {
            // The base refresh runs first, and then this class's own cache is dropped.
            base.RefreshReferencedCollections();
            // Dropping the cache makes the next read of Attributes rebuild it from the manager.
            _attributes = null;
        }

        public AttributeCollection Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    // Built from the object manager for this group in the same mode, and cached
                    // until RefreshReferencedCollections runs or the setter replaces it.
                    _attributes = new AttributeCollection(this, this.DDLObjectManager, _isDisconnected);
                }
                return _attributes;
            }
            // Replaces the cached collection with no checks; Clone uses this to install the cloned
            // attributes.
            set { _attributes = value; }
        }
        #endregion
    }
}
