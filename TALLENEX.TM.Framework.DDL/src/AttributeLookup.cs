/*
 * Wraps an attribute_lookup metadata row so it can be read and edited either against the live data
 * context or as a detached copy. Each scalar property checks _isDisconnected and uses either a
 * private backing field, filled by LoadDisconnected, or the attached _data row. Attributes that
 * refer to this lookup are found by scanning every schema, entity and attribute held by the
 * manager. That scan backs unlinking on delete and the comma-separated description helpers. Lookup
 * values are built lazily as a collection and dropped by RefreshReferencedCollections, so the next
 * read rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    public class AttributeLookup : DDLExtendedObject<_attribute_lookup>
    {
        private const int AttributeLookupObjectTypeId = 8;

        /// <summary>
        /// Schema id used only while disconnected; LoadDisconnected fills it and SchemaId reads and
        /// writes it in that mode.
        /// </summary>
        private long _schemaID;

        /// <summary>
        /// Backing field for disconnected mode; connected reads and writes go to
        /// _data.attributeLookupId instead.
        /// </summary>
        private long _attributeLookupID;
        /// <summary>
        /// data access for the AttributeLookupID column in the attribute_lookup table
        /// </summary>
        public long AttributeLookupId
        {
            get
            {
                // Disconnected objects read the value copied in by LoadDisconnected; connected
                // ones read the row object _data directly.
                if (_isDisconnected)
                {
                    return _attributeLookupID;
                }
                return _data.attributeLookupId;
            }
            set
            {
                if (_isDisconnected)
                {
                    _attributeLookupID = value;
                    return;
                }
                _data.attributeLookupId = value;
            }
        }

        private string _lookupName;
        /// <summary>
        /// data access for the LookupName column in the attribute_lookup table
        /// </summary>
        public string LookupName
        {
            get
            {
                if (_isDisconnected)
                {
                    return _lookupName;
                }
                return _data.lookupName;
            }
            set
            {
                if (_isDisconnected)
                {
                    _lookupName = value;
                    return;
                }
                _data.lookupName = value;
            }
        }

        /// <summary>
        /// Only _lookupValues is reset here, so the next LookupValues read builds a new collection;
        /// the cached _attributes list is left as it was after its first scan.
        /// </summary>
        public override void RefreshReferencedCollections()
        {
            base.RefreshReferencedCollections();
            _lookupValues = null;
        }

        private AttributeCollection _attributes;
        /// <summary>
        /// Built on first read from a full scan through GetAttributesForLookup and then cached, so
        /// attributes linked later are not seen until a new object is created.
        /// </summary>
        protected AttributeCollection Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    _attributes = new AttributeCollection(GetAttributesForLookup(this.ID), _ddl, false);
                }
                return _attributes;
            }
        }

        private LookupValueCollection _lookupValues;
        /// <summary>
        /// Created on first read with this lookup as owner and the object's current mode; the
        /// setter lets Clone install a copied collection.
        /// </summary>
        public LookupValueCollection LookupValues
        {
            get
            {
                if(_lookupValues == null)
                {
                    _lookupValues = new LookupValueCollection(this, this.DDLObjectManager, _isDisconnected);
                }
                return _lookupValues;
            }
            set
            {
                _lookupValues = value;
            }
        }

        public bool HasAttribute
        {
            get
            {
                // Reads the row's own _attributes association rather than the scanned Attributes
                // list, and returns false when no row is attached.
                return _data != null && _data._attributes.Count > 0;
            }
        }

        #region IDDLObject Members

        public override long ID
        {
            // Name and Label below both return the same LookupName value.
            get { return AttributeLookupId; }
        }

        public override string Name
        {
            get { return LookupName; }
        }

        public override string Label
        {
            get { return LookupName; }
        }

        #endregion

        public override IMetadataObject CreateData()
        {
            return new _attribute_lookup();
        }

        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            base.Create(data, ddl, schemaTypes, isDisconnected);

            // When a row is attached, the incoming data's _object member is kept as
            // _propertyObject.
            if (_data != null) _propertyObject = data._object;
        }


        // no parent. Lookups are tied to entity_attributes
        public override IDDLObject Parent
        {
            get { return null; }
        }

        /// <summary>
        /// The new lookup is created through the manager in the requested mode; name and schema id
        /// are copied but AttributeLookupId is not, and the lookup values are cloned as a
        /// collection in the same mode.
        /// </summary>
        public override DDLExtendedObject<_attribute_lookup> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            AttributeLookup al = _ddl.Create<AttributeLookup>(schemaTypes, isDisconnected);
            al.LookupName = LookupName;
            al.SchemaId = SchemaId;

            al.LookupValues = (LookupValueCollection)LookupValues.Clone(schemaTypes, isDisconnected);

            return al;
        }

        public override void Delete()
        {
            // Values are cleared and attributes unlinked before the row is queued, so no attribute
            // keeps this lookup's id; in disconnected mode only the base Delete runs.
            if (!_isDisconnected)
            {
                LookupValues.Clear();

                UnlinkAttributes();

                DDLObjectManager.DataContext._attribute_lookups.DeleteOnSubmit(_data);
            }
            base.Delete();
        }

        private void UnlinkAttributes()
        {
            // Sets AttributeLookupID to null on each attribute found by the cached scan.
            foreach (Attribute attr in Attributes)
            {
                attr.AttributeLookupID = null;
            }
        }

        public override DDLObject<_attribute_lookup> Clone(bool isDisconnected)
        {
            // Uses the schema types held since creation.
            return Clone(_schemaTypes, isDisconnected);
        }

        public override void LoadDisconnected(TALLENEX.TM.Framework.Metadata.Repository.IMetadataObject data)
        {
            LoadDisconnected((_attribute_lookup)data);
        }

        /// <summary>
        /// Copies id, name and schema id into the backing fields; lookup values are not loaded
        /// here.
        /// </summary>
        public void LoadDisconnected(_attribute_lookup data)
        {
            _attributeLookupID = data.attributeLookupId;
            _lookupName = data.lookupName;
            _schemaID = data.schema_Id;
        }

        public long SchemaId
        {
            get
            {
                if (_isDisconnected)
                {
                    return _schemaID;
                }
                else
                {
                    return _data.schema_Id;
                }
            }
            set
            {
                if (_isDisconnected)
                {
                    _schemaID = value;
                }
                else
                {
                    _data.schema_Id = value;
                }
            }
        }

        /// <summary>
        /// Walks schema, then entity, then attribute, and matches on the lookup's own ID; the null
        /// check excludes attributes that have no lookup.
        /// </summary>
        private IEnumerable <Attribute> GetAttributesForLookup(long attributeLookupId)
        {
            List <Attribute> attributes = new List<Attribute>();
            foreach (Schema s in _ddl.Schemas)
            {
                foreach (Entity e in s.Entities)
                {
                    foreach (Attribute attr in e.Attributes)
                    {
                        if (attr.AttributeLookupID == this.ID && attr.AttributeLookupID != null)
                        {
                            attributes.Add(attr);
                        }
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// Searches only the named schema. Each match becomes
        /// SchemaLabel.EntityLabel.AttributeGroupLabel.AttributeLabel, and two matches give
        /// "S.E.G.A1, S.E.G.A2". The result is an empty string when nothing matches.
        /// </summary>
        public string GetAttributesCsv(long attrLookupId, string schema)
        {
            List<string> attrlist = new List<string>();

            foreach (Entity e in _ddl.Schemas[schema].Entities)
            {
                foreach (Attribute attr in e.Attributes)
                {
                    if (attr.AttributeLookupID == attrLookupId && attr.AttributeLookupID != null)
                    {
                        attrlist.Add(string.Format("{0}.{1}.{2}.{3}"
                            , _ddl.Schemas[schema].SchemaLabel
                            , e.EntityLabel
                            , attr.AttributeGroup.AttributeGroupLabel
                            , attr.AttributeLabel));
                    }
                }
            }

            return string.Join(", ", attrlist.ToArray());
        }

        /// <summary>
        /// Same format as the overload above, but every schema is searched, and each entry uses the
        /// label of the schema it was found in.
        /// </summary>
        public string GetAttributesCsv(long attrLookupId)
        {
            List<string> attrlist = new List<string>();

            foreach (Schema s in _ddl.Schemas)
            {
                foreach (Entity e in s.Entities)
                {
                    foreach (Attribute attr in e.Attributes)
                    {
                        if (attr.AttributeLookupID == attrLookupId && attr.AttributeLookupID != null)
                        {
                            attrlist.Add(string.Format("{0}.{1}.{2}.{3}"
                                , s.SchemaLabel
                                , e.EntityLabel
                                , attr.AttributeGroup.AttributeGroupLabel
                                , attr.AttributeLabel));
                        }
                    }
                }
            }

            return string.Join(", ", attrlist.ToArray());
        }
    }
}
