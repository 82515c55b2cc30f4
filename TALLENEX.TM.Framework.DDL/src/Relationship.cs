/*
 * Models one relationship record that links a parent entity to a child attribute. The ID, name and
 * label come from the record in connected mode and from private fields in disconnected mode.
 * Create resolves both ends through the manager, the getters resolve them lazily from the record's
 * foreign-key IDs, and LoadDisconnected builds disconnected copies of them. Clone copies the name,
 * the label, both ends and the extended properties. An associated relationship is kept as an ID
 * string in the extended property "associate_relationship_id". The child entity, which also serves
 * as this object's parent, is reached through the child attribute's attribute group.
 */
namespace TALLENEX.TM.Framework.DDL
{
    using TALLENEX.TM.Framework.Metadata.Repository;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Relationship : DDLExtendedObject<_relationship>
    {
        private long _relationshipID;
        private string _relationshipName;
        private string _relationshipLabel;
        private Entity _parentEntity;
        private Attribute _childAttribute;

        public override IDDLObject Parent
        {
            // The parent in the object tree is the child entity, so this depends on ChildAttribute
            // and its AttributeGroup being set.
            get { return ChildEntity; }
        }

        public Relationship AssociateRelationship
        {
            get
            {
                // Returns null when the property is missing or its value is not a valid Int64,
                // such as "" or "abc". A value of "42" fetches relationship 42 through the
                // manager.
                if (!this.ExtendedProperties.Contains("associate_relationship_id"))
                {
                    return null;
                }

                long relationshipID;
                if (Int64.TryParse(this.ExtendedProperties["associate_relationship_id"].PropertyValue, out relationshipID))
                {
                    return this.DDLObjectManager.Get<Relationship>(relationshipID);
                }
                return null;
            }
            set
            {
                // The setter only updates an existing property; when the property is absent, the
                // assignment is silently ignored.
                if (!this.ExtendedProperties.Contains("associate_relationship_id"))
                {
                    return;
                }

                if (value == null)
                {
                    this.ExtendedProperties["associate_relationship_id"].PropertyValue = null;
                }
                else
                {
                    // For example, a relationship with ID 17 is stored as "17"; assigning null
                    // stores a null value.
                    this.ExtendedProperties["associate_relationship_id"].PropertyValue = value.RelationshipID.ToString();
                }
            }
        }

        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            base.Create(data, ddl, schemaTypes, isDisconnected);

            if (this._data != null)
            {
                this._propertyObject = data._object;
                // Each end is fetched by its own ID in the same mode as this relationship.
                if (_data._parent_entity != null)
                {
                    _parentEntity = ddl.Get<Entity>(_data._parent_entity.entity_id, isDisconnected);
                }
                if (_data._child_attribute != null)
                {
                    _childAttribute = ddl.Get<Attribute>(_data._child_attribute.attribute_id, isDisconnected);
                }
            }
        }

        public override void Delete()
        {
            if (!_isDisconnected)
            {
                // Only connected instances queue the record for deletion; both modes then run the
                // base Delete.
                this.DDLObjectManager.DataContext._relationships.DeleteOnSubmit(_data);
            }
            base.Delete();
        }

        public override DDLObject<_relationship> Clone(bool isDisconnected)
        {
            return Clone(_schemaTypes, isDisconnected);
        }

        public override DDLExtendedObject<_relationship> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            Relationship r = this._ddl.Create<Relationship>(schemaTypes, isDisconnected);
            r.RelationshipName = this.RelationshipName;
            r.RelationshipLabel = this.RelationshipLabel;
            // Disconnected clones deep-copy both ends with the given schema types, while connected
            // clones share the same Entity and Attribute objects.
            if (isDisconnected && ParentEntity != null)
            {
                r.ParentEntity = (Entity)ParentEntity.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                r.ParentEntity = ParentEntity;
            }
            if (isDisconnected && ChildAttribute != null)
            {
                r.ChildAttribute = (Attribute)ChildAttribute.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                r.ChildAttribute = ChildAttribute;
            }

            // Copies the extended properties from this instance after both ends are set.
            r.CopyExtendedProperties(this);
            return r;
        }

        public override IMetadataObject CreateData()
        {
            return new _relationship();
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            LoadDisconnected((_relationship)data);
        }
        public void LoadDisconnected(_relationship data)
        {
            this._relationshipID = data.relationship_id;
            this._relationshipName = data.relationship_name;
            this._relationshipLabel = data.relationship_label;

            // member objects
            if (data._parent_entity != null)
            {
                // A cached parent entity is reused and reloaded; a new one is created only when
                // none exists yet.
                if (this._parentEntity == null)
                {
                    this._parentEntity = this._ddl.Create<Entity>(this._schemaTypes, true);
                }
                this._parentEntity.LoadDisconnected(data._parent_entity);
            }
            // A cached child attribute is left as it is and not reloaded. When none is cached, a
            // new one is created even if the record has no child attribute.
            if (this._childAttribute == null)
            {
                this._childAttribute = this._ddl.Create<Attribute>(this._schemaTypes, true);
                if (data._child_attribute != null)
                {
                    this._childAttribute.LoadDisconnected(data._child_attribute);
                }
            }
        }

        public override long ID
        {
            get { return this.RelationshipID; }
        }

        public override string Name
        {
            get { return this.RelationshipName; }
        }

        public override string Label
        {
            get { return this.RelationshipLabel; }
        }

        public long RelationshipID
        {
            get
            {
                return _isDisconnected ? _relationshipID : _data.relationship_id;
            }

            set
            {
                if (_isDisconnected)
                {
                    _relationshipID = value;
                }
                else
                {
                    _data.relationship_id = value;
                }
            }
        }
        public string RelationshipName
        {
            get
            {
                return _isDisconnected ? _relationshipName : _data.relationship_name;
            }

            set
            {
                if (_isDisconnected)
                {
                    _relationshipName = value;
                }
                else
                {
                    _data.relationship_name = value;
                }
            }
        }
        public string RelationshipLabel
        {
            get
            {
                // A null label falls back to the name in both modes; for example, name "FK_Order"
                // with no label returns "FK_Order". The setter stores the raw value, so assigning
                // null restores the fallback.
                return _isDisconnected ? (_relationshipLabel == null ? _relationshipName : _relationshipLabel) : (_data.relationship_label == null ? _data.relationship_name : _data.relationship_label);
            }
            set
            {
                if (_isDisconnected)
                {
                    _relationshipLabel = value;
                }
                else
                {
                    _data.relationship_label = value;
                }
            }
        }

        public override SchemaTypeCollection SchemaTypes
        {
            get
            {
                SchemaTypeCollection schemaTypes = null;
                // Uses this object's own schema types first, then those of the parent entity's
                // schema, and otherwise returns null.
                if (base.SchemaTypes != null)
                {
                    schemaTypes = base.SchemaTypes;
                }
                else if (this.ParentEntity != null && this.ParentEntity.Schema != null && this.ParentEntity.Schema.SchemaTypes != null)
                {
                    schemaTypes = this.ParentEntity.Schema.SchemaTypes;
                }

                return schemaTypes;
            }
        }
        public Entity ParentEntity
        {
            get
            {

                if (this._parentEntity == null && this._data != null && this._data._parent_entity != null)
                {
                    // The existence check uses the navigation record, but the lookup uses the
                    // parent_entity_id foreign-key column.
                    this._parentEntity = this.DDLObjectManager.Get<Entity>(this._data.parent_entity_id, this._isDisconnected);
                }
                return this._parentEntity;
            }
            set
            {
                this._parentEntity = value;
                if (!this._isDisconnected && value != null)
                {
                    this._data._parent_entity = value.Data;
                }
            }
        }
        public Attribute ChildAttribute
        {
            get
            {
                if (this._childAttribute == null && this._data != null && this._data._child_attribute != null)
                {
                    // As with the parent, the lookup uses the child_attribute_id column and the
                    // current mode.
                    this._childAttribute = this.DDLObjectManager.Get<Attribute>(this._data.child_attribute_id, this._isDisconnected);
                }
                return this._childAttribute;
            }
            set
            {
                this._childAttribute = value;

                if (!this._isDisconnected && value != null)
                {
                    this._data._child_attribute = value.Data;
                }
            }
        }
        public Entity ChildEntity
        {
            get
            {
                // Throws when ChildAttribute or its AttributeGroup is null.
                return this.ChildAttribute.AttributeGroup.Entity;
            }
        }
        public List<Attribute> ParentAttributes
        {
            get
            {
                // The parent attributes are the parent entity's primary key attributes; a null
                // ParentEntity throws.
                return this.ParentEntity.PrimaryKeyAttributes;
            }
        }
    }
}
