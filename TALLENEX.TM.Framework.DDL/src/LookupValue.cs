/*
 * Wraps one lookup value record, holding its ID, code and display text, and links it to an
 * AttributeLookup and a LookupDomain. Connected instances read and write the record, while
 * disconnected ones use private fields that LoadDisconnected fills. Create resolves both links
 * eagerly through the object manager, and the getters resolve them lazily when nothing is cached.
 * The domain can come from a vendor collection or a system collection on the record, and each path
 * uses only the first element. Delete removes the record and the first vendor and system domains
 * it finds, then calls the base Delete.
 */
namespace TALLENEX.TM.Framework.DDL
{
    using TALLENEX.TM.Framework.Metadata.Repository;
    using System.Linq;

    public class LookupValue : DDLExtendedObject<_lookup_value>
    {
        /// <summary>
        /// Schema name compared in Create: the system domain is resolved there only when the
        /// attribute lookup's schema has a different name.
        /// </summary>
        private const string _ldmSchemaName = "ldm";
        private const int LookupValueObjectTypeId = 9;
        /// <summary>
        /// Together with the next two fields, backs the ID, code and text only in disconnected
        /// mode.
        /// </summary>
        private long _lookupValueId;
        private string _lookupCode;
        private string _lookupValueText;
        private AttributeLookup _attributeLookup;
        private LookupDomain _lookupDomain;

        public string LookupCode
        {
            get
            {
                return _isDisconnected ? _lookupCode : _data.lookupCode;
            }
            set
            {
                if (_isDisconnected)
                {
                    _lookupCode = value;
                }
                else
                {
                    _data.lookupCode = value;
                }
            }
        }
        public long LookupValueID
        {
            get
            {
                return _isDisconnected ? _lookupValueId : _data.lookupValueId;
            }
            set
            {
                if (_isDisconnected)
                {
                    _lookupValueId = value;
                }
                else
                {
                    _data.lookupValueId = value;
                }
            }
        }
        public string LookupValueText
        {
            get
            {
                return _isDisconnected ? _lookupValueText : _data.lookupValue;
            }
            set
            {
                if (_isDisconnected)
                {
                    _lookupValueText = value;
                }
                else
                {
                    _data.lookupValue = value;
                }
            }
        }

        public override IDDLObject Parent
        {
            // A lookup value always reports no parent object.
            get { return null; }
        }

        public override string ToString()
        {
            // For example, code "A" with text "Active" gives "A - Active".
            return string.Format("{0} - {1}", LookupCode, LookupValueText);
        }

        public override DDLExtendedObject<_lookup_value> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            var lv = this._ddl.Create<LookupValue>(schemaTypes, isDisconnected);
            lv.LookupCode = this.LookupCode;
            lv.LookupValueText = this.LookupValueText;
            // Only disconnected clones get their own AttributeLookup copy. Connected clones share
            // this instance's object, and the setter then points the new record at the same data.
            if (isDisconnected && this.AttributeLookup != null)
            {
                lv.AttributeLookup = (AttributeLookup)this.AttributeLookup.Clone(isDisconnected);
            }
            else
            {
                lv.AttributeLookup = this.AttributeLookup;
            }
            return lv;
        }

        public AttributeLookup AttributeLookup
        {
            get
            {
                // Fetched by ID through the manager in this instance's mode, and only while
                // nothing is cached.
                if (this._attributeLookup == null && this._data != null && this._data._attribute_lookup != null)
                {
                    this._attributeLookup = this.DDLObjectManager.Get<AttributeLookup>(this._data._attribute_lookup.attributeLookupId, this._isDisconnected);
                }
                return this._attributeLookup;
            }
            set
            {
                this._attributeLookup = value;

                if (!this._isDisconnected && value != null)
                {
                    _data._attribute_lookup = value.Data;
                }
            }
        }
        public LookupDomain LookupDomain
        {
            get
            {
                if (this._lookupDomain == null && this._data != null)
                {
                    // The vendor collection takes precedence whenever it is non-null. If it is
                    // empty, the domain stays null and the system collection is not consulted.
                    if (this._data._lookup_domain_vendor != null)
                    {
                        if (this._data._lookup_domain_vendor.FirstOrDefault() != null)
                        {
                            this._lookupDomain = this.DDLObjectManager.Get<LookupDomain>(this._data._lookup_domain_vendor.FirstOrDefault().LookupDomainId, this._isDisconnected);
                        }
                    }
                    else if (this._data._lookup_domain_system != null && this._data._lookup_domain_system.FirstOrDefault() != null)
                    {
                        this._lookupDomain = this.DDLObjectManager.Get<LookupDomain>(this._data._lookup_domain_system.FirstOrDefault().LookupDomainId, this._isDisconnected);
                    }
                }

                return this._lookupDomain;
            }
        }

        public override long ID
        {
            get { return this.LookupValueID; }
        }

        public override string Name
        {
            get { return this.LookupCode; }
        }

        public override string Label
        {
            get { return this.LookupCode; }        
        }

        public override IMetadataObject CreateData()
        {
            return new _lookup_value();
        }

        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            base.Create(data, ddl, schemaTypes, isDisconnected);

            if (this._data != null)
            {
                this._propertyObject = data._object;
                if (_data._attribute_lookup != null)
                {
                    this._attributeLookup = DDLObjectManager.Get<AttributeLookup>(_data._attribute_lookup.attributeLookupId, isDisconnected);
                    // Finds the attribute lookup's schema by ID among the manager's schemas and
                    // compares that schema's name with _ldmSchemaName.
                    if (ddl.Schemas.Where(s => s.ID == _attributeLookup.SchemaId).FirstOrDefault().Name != _ldmSchemaName)
                        if (_data._lookup_domain_system != null && _data._lookup_domain_system.FirstOrDefault() != null)
                        {
                            _lookupDomain = DDLObjectManager.Get<LookupDomain>(_data._lookup_domain_system.FirstOrDefault().LookupDomainId, isDisconnected);
                        }
                }
                // This runs after the system branch, so when both collections have entries the
                // vendor domain overwrites the system one.
                if (_data._lookup_domain_vendor != null && _data._lookup_domain_vendor.FirstOrDefault() != null)
                {
                    _lookupDomain = this.DDLObjectManager.Get<LookupDomain>(_data._lookup_domain_vendor.FirstOrDefault().LookupDomainId, isDisconnected);
                }
            }
        }

        public override void Delete()
        {
            // Disconnected instances skip the data context and run only the base Delete.
            if (!_isDisconnected)
            {
                this.DDLObjectManager.DataContext._lookup_values.DeleteOnSubmit(_data);
                if (this._data._lookup_domain_system != null && _data._lookup_domain_system.FirstOrDefault() != null)
                {
                    // The domains are fetched in connected mode and deleted as well, so removing a
                    // value also removes the first system and vendor domain it links to.
                    LookupDomain ld = _ddl.Get<LookupDomain>(_data._lookup_domain_system.FirstOrDefault().LookupDomainId, false);
                    ld.Delete();
                }
                if (this._data._lookup_domain_vendor != null && _data._lookup_domain_vendor.FirstOrDefault() != null)
                {
                    LookupDomain ld = _ddl.Get<LookupDomain>(_data._lookup_domain_vendor.FirstOrDefault().LookupDomainId, false);
                    ld.Delete();
                }
            }
            base.Delete();
        }

        public override DDLObject<_lookup_value> Clone(bool isDisconnected)
        {
            // Passes this instance's own schema types to the schema-aware overload.
            return Clone(_schemaTypes, isDisconnected);
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            LoadDisconnected((_lookup_value)data);
        }

        /// <summary>
        /// When both vendor and system domain collections are present, only the vendor one is
        /// loaded, as in the LookupDomain getter.
        /// </summary>
        public void LoadDisconnected(_lookup_value data)
        {
            // base properties
            this._lookupValueId = data.lookupValueId;
            this._lookupCode = data.lookupCode;
            this._lookupValueText = data.lookupValue;

            // member properties
            if (data._attribute_lookup != null)
            {
                // An existing AttributeLookup object is reloaded in place rather than replaced.
                if (this._attributeLookup == null)
                {
                    this._attributeLookup = this._ddl.Create<AttributeLookup>(true);
                }
                this._attributeLookup.LoadDisconnected(data._attribute_lookup);
            }

            // member properties
            if (data._lookup_domain_vendor != null)
            {
                if (this._lookupDomain == null)
                {
                    this._lookupDomain = this._ddl.Create<LookupDomain>(true);
                }
                // Only the first vendor entry is loaded, and the system collection is ignored
                // whenever the vendor collection is non-null.
                this._lookupDomain.LoadDisconnected(data._lookup_domain_vendor.FirstOrDefault());
            }
            else if (data._lookup_domain_system != null)
            {
                if (this._lookupDomain == null)
                {
                    this._lookupDomain = this._ddl.Create<LookupDomain>(true);
                }
                this._lookupDomain.LoadDisconnected(data._lookup_domain_system.FirstOrDefault());
            }
        }
    }
}
