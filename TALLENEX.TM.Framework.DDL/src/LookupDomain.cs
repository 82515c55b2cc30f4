/*
 * Wraps a lookup_domain row that pairs a vendor lookup value with a system lookup value. Both
 * values are cached LookupValue objects: Create resolves them by id through the manager, the
 * getters resolve them lazily if still null, and LoadDisconnected builds detached copies from the
 * row's related rows. Setters store the object in the cache and, when connected and given a
 * non-null value, point the row's association at that value's Data. Clone deep-copies the values
 * only for disconnected clones and otherwise shares them; Delete only queues the row.
 */
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.TM.Framework.DDL
{
    public class LookupDomain : DDLExtendedObject<_lookup_domain>
    {
        public static readonly int LookupDomainObjectTypeId = 10;

        #region DDLObject Overriden Members
        public override long ID
        {
            get { return LookupDomainId; }
        }
        #endregion

        /// <summary>
        /// Backing field used only while disconnected; connected access goes to
        /// _data.LookupDomainId.
        /// </summary>
        private long _lookupDomainId;
        /// <summary>
        /// data access for the LookupDomainID column in the lookup_domain table
        /// </summary>
        public long LookupDomainId
        {
            get
            {
                if (_isDisconnected)
                {
                    return _lookupDomainId;
                }
                return _data.LookupDomainId;
            }
            set
            {
                if (_isDisconnected)
                {
                    _lookupDomainId = value;
                    return;
                }
                _data.LookupDomainId = value;
            }
        }

        private LookupValue _vendorLookupValue;
        /// <summary>
        /// the vendor lookup value for this entityand attribute
        /// </summary>
        public LookupValue VendorLookupValue
        {
            get
            {
                // Resolved only when the cache is empty and the row has a vendor association,
                // using the object's current mode.
                if (_vendorLookupValue == null)
                {
                    if (_data != null)
                    {
                        if (_data._lookup_value_vendor != null)
                        {
                            _vendorLookupValue = DDLObjectManager.Get<LookupValue>(_data._lookup_value_vendor.lookupValueId, _isDisconnected);
                        }
                    }
                }
                return _vendorLookupValue;
            }
            set
            {
                _vendorLookupValue = value;
                // Assigning null clears the cache but leaves the row's association unchanged, so
                // in connected mode the next read resolves the old vendor value from the row
                // again.
                if (!_isDisconnected)
                {
                    if (value != null)
                    {
                        _data._lookup_value_vendor = value.Data;
                    }
                }
            }
        }

        private LookupValue _systemLookupValue;
        /// <summary>
        /// the system lookup value for this entityand attribute
        /// </summary>
        public LookupValue SystemLookupValue
        {
            get
            {
                // Same lazy rule as VendorLookupValue: resolved by id only when the row has a
                // system association.
                if (_systemLookupValue == null)
                {
                    if (_data != null)
                    {
                        if (_data._lookup_value_system != null)
                        {
                            _systemLookupValue = DDLObjectManager.Get<LookupValue>(_data._lookup_value_system.lookupValueId, _isDisconnected);
                        }
                    }
                }
                return _systemLookupValue;
            }
            set
            {
                _systemLookupValue = value;
                // As with the vendor value, null clears only the cache, and the row keeps its
                // existing system association.
                if (!_isDisconnected)
                {
                    if (value != null)
                    {
                        _data._lookup_value_system = value.Data;
                    }
                }
            }
        }

        #region IDDLObject Members

        public override string Name
        {
            // Always empty, so Label is empty as well.
            get { return ""; }
        }

        public override string Label
        {
            get { return Name; }
        }

        #endregion
        #region TDO stuff
        public override void Create(IMetadataObject data, DDLObjectManager ddl, SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            base.Create(data, ddl, schemaTypes, isDisconnected);

            // Both values are resolved eagerly using the isDisconnected argument; a missing
            // association leaves that cache null.
            if (_data != null)
            {
                _propertyObject = data._object;

                if (_data._lookup_value_system != null)
                {
                    _systemLookupValue = DDLObjectManager.Get<LookupValue>(_data._lookup_value_system.lookupValueId, isDisconnected);
                }

                if (_data._lookup_value_vendor != null)
                {
                    _vendorLookupValue = DDLObjectManager.Get<LookupValue>(_data._lookup_value_vendor.lookupValueId, isDisconnected);
                }
            }
        }

        public override IMetadataObject CreateData()
        {
            return new _lookup_domain();
        }
        // no parent. Lockups are tied to entity_attributes

        public override IDDLObject Parent
        {
            get { return null; }
        }

        public override DDLExtendedObject<_lookup_domain> Clone(SchemaTypeCollection schemaTypes, bool isDisconnected)
        {
            LookupDomain l = _ddl.Create<LookupDomain>(schemaTypes, isDisconnected);

            if (isDisconnected && VendorLookupValue != null)
            {
                // If the object is to be cloned as disconnected, we need to clone the value also
                l.VendorLookupValue = (LookupValue)VendorLookupValue.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                // A connected clone shares the same LookupValue objects; a null value passes
                // through without touching the clone's row.
                l.VendorLookupValue = VendorLookupValue;
            }

            if (isDisconnected && SystemLookupValue != null)
            {
                l.SystemLookupValue = (LookupValue)SystemLookupValue.Clone(schemaTypes, isDisconnected);
            }
            else
            {
                l.SystemLookupValue = SystemLookupValue;
            }

            return l;
        }

        public override void Delete()
        {
            // This queues the row for deletion without calling the base delete; in disconnected
            // mode there is no attached row, so nothing is queued.
            if (_isDisconnected || _data == null)
            {
                return;
            }
            // Only this row is queued; the referenced lookup values stay in place.
            DDLObjectManager.DataContext._lookup_domains.DeleteOnSubmit(_data);
        }

        public override DDLObject<_lookup_domain> Clone(bool isDisconnected)
        {
            // Uses the schema types held since creation.
            return Clone(_schemaTypes, isDisconnected);
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            LoadDisconnected((_lookup_domain)data);
        }

        public void LoadDisconnected(_lookup_domain data)
        {
            // An existing cached value object is reloaded rather than replaced, and a new
            // disconnected LookupValue is created only when the cache is empty.
            _lookupDomainId = data.LookupDomainId;
            // When the row has no related vendor row, any cached vendor value is kept as it was.
            if (data._lookup_value_vendor != null)
            {
                if (_vendorLookupValue == null)
                {
                    _vendorLookupValue = _ddl.Create<LookupValue>(true);
                }

                _vendorLookupValue.LoadDisconnected(data._lookup_value_vendor);
            }

            // When the row has no related system row, any cached system value is kept as it was.
            if (data._lookup_value_system != null)
            {
                if (_systemLookupValue == null)
                {
                    _systemLookupValue = _ddl.Create<LookupValue>(true);
                }

                _systemLookupValue.LoadDisconnected(data._lookup_value_system);
            }

        }
        #endregion
    }
}
