/*
 * Creates, renames and deletes attribute lookups and their coded values, and maps vendor lookup
 * values to system lookup values through lookup domains. Most mutating methods follow the same
 * order: load the object through the DDLService, validate it, change the object graph, then call
 * Objects.Commit once to persist everything. Id-based overloads resolve the object and hand it to
 * the object-based overload. Domain creation uses a separate DDLObjectManager built from the
 * default connection string. When the system value already has a domain, it instead inserts rows
 * into mdm._object and mdm._lookup_domain directly, using an identifier taken from the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Framework;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Utilities.Lookups
{
    /// <summary>
    /// Holds no state besides the injected service, and most reads, creations and commits go
    /// through it.
    /// </summary>
    public class LookupManager
    {
        #region Data Members

        /// <summary>
        /// Set once by the constructor and not checked for null, so a null service fails on the
        /// first call that uses it.
        /// </summary>
        private DDLService _ddlService;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Utility class for handling lookups upon an existing attribute.
        /// </summary>
        /// <param name="ddlService">Active DDLService Instance</param>
        public LookupManager(DDLService ddlService)
        {
            _ddlService = ddlService;
        }

        #endregion

        /// <summary>
        /// Returns whatever the service's Get yields for the id, with no not-found check, unlike
        /// most other id-based members here.
        /// </summary>
        public AttributeLookup GetAttributeLookup(long attributeLookupId)
        {
            return _ddlService.Get<AttributeLookup>(attributeLookupId);
        }
        /// <summary>
        /// Throws only when the attribute id does not resolve; an attribute that exists but has no
        /// lookup yields null.
        /// </summary>
        public AttributeLookup GetAttributeLookupForAttribute(long attributeId)
        {
            Attribute _attribute = _ddlService.Get<Attribute>(attributeId);
            if (_attribute == null)
            {
                throw new ArgumentException("The Attribute requested could not be found.", "attributeId");
            }
            return _attribute.AttributeLookup;
        }
        /// <summary>
        /// Shared by both AddAtributeLookup overloads. It rejects a null or empty name and any name
        /// already in the schema's AttributeLookups. It then creates the lookup with the schema's
        /// SchemaTypes and adds it to the schema without committing, so each caller must commit
        /// afterwards.
        /// </summary>
        private AttributeLookup InstantiateAttributeLookup(string lookupName, Schema schema)
        {
            if (string.IsNullOrEmpty(lookupName))
            {
                throw new ArgumentNullException("lookupName");
            }
            if (schema.AttributeLookups.Contains(lookupName))
            {
                throw new ArgumentException("Attribute lookup name already exists in schema.", "lookupName");
            }

            AttributeLookup attributeLookup = _ddlService.Objects.Create<AttributeLookup>(schema.SchemaTypes);
            attributeLookup.LookupName = lookupName;
            schema.AttributeLookups.Add(attributeLookup);

            return attributeLookup;
        }
        /// <summary>
        /// Creates the lookup in the schema reached through the attribute's group and entity. A
        /// single Commit persists both the new lookup and the attribute's reference to it.
        /// </summary>
        public AttributeLookup AddAtributeLookup(long attributeId, string lookupName)
        {
            Attribute _attribute = _ddlService.Get<Attribute>(attributeId);

            if (_attribute == null)
            {
                throw new ArgumentException("The Attribute requested could not be found.", "attributeId");
            }

            // An attribute holds a single lookup reference, so an existing one must be deleted
            // before another can be added.
            if (_attribute.AttributeLookup != null)
            {
                throw new ArgumentException("Attribute already has a lookup associated.", "attributeId");
            }

            AttributeLookup createdLookup = InstantiateAttributeLookup(lookupName, _attribute.AttributeGroup.Entity.Schema);
            _attribute.AttributeLookup = createdLookup;
            _ddlService.Objects.Commit();

            return createdLookup;
        }

        /// <summary>
        /// Creates a free-standing lookup in a schema without binding it to any attribute; the name
        /// comes first here, the reverse of the attribute overload.
        /// </summary>
        public AttributeLookup AddAtributeLookup(string lookupName, long schemaId)
        {
            Schema schema = _ddlService.Get<Schema>(schemaId);

            if (schema == null)
            {
                throw new ArgumentException("The Schema requested could not be found.", "schemaId");
            }

            AttributeLookup createdLookup = InstantiateAttributeLookup(lookupName, schema);
            _ddlService.Objects.Commit();

            return createdLookup;
        }

        /// <summary>
        /// The duplicate check runs only when the lookup's Name differs from the requested name, so
        /// resubmitting the current name commits without error. For example, renaming to 'Size'
        /// throws if another lookup in the schema already uses 'Size'.
        /// </summary>
        public AttributeLookup UpdateAttributeLookup(long attributeLookupId, string attributeLookupName)
        {
            if (string.IsNullOrEmpty(attributeLookupName))
            {
                throw new ArgumentNullException("attributeLookupName");
            }

            AttributeLookup attributeLookup = _ddlService.Get<AttributeLookup>(attributeLookupId);

            if (attributeLookup == null)
            {
                throw new ArgumentException("The AttributeLookup requested could not be found.", "attributeLookupId");
            }

            // The owning schema is loaded by SchemaId so the requested name can be checked against
            // every lookup in it.
            Schema schema = _ddlService.Get<Schema>(attributeLookup.SchemaId);

            if (attributeLookup.Name != attributeLookupName && schema.AttributeLookups.Contains(attributeLookupName))
            {
                throw new ArgumentException("Attribute Lookup Name already exists in schema.", "attributeLookupName");
            }

            attributeLookup.LookupName = attributeLookupName;
            _ddlService.Objects.Commit();

            return attributeLookup;
        }

        /// <summary>
        /// Object-based delete that both id-based overloads end in; it rejects null, marks the
        /// lookup deleted and commits once.
        /// </summary>
        public void DeleteAttributeLookup(AttributeLookup attributeLookup)
        {
            if (attributeLookup == null)
            {
             throw new ArgumentNullException("attributeLookup");   
            }

            _ddlService.Schemas.GetByID(attributeLookup.SchemaId).AttributeLookups = null;
            attributeLookup.Delete();
            _ddlService.Objects.Commit();
        }

        /// <summary>
        /// If the attribute exists but has no lookup, the null passes into the object overload and
        /// raises ArgumentNullException there.
        /// </summary>
        public void DeleteAttributeLookup(long attributeId)
        {
            Attribute _attribute = _ddlService.Get<Attribute>(attributeId);

            if (_attribute == null)
            {
                throw new ArgumentException("The Attribute requested could not be found.", "attributeId");
            }

            DeleteAttributeLookup(_attribute.AttributeLookup);
        }

        /// <summary>
        /// Resolves the lookup directly by its own id, throwing ArgumentException when the id is
        /// unknown, then deletes through the object overload.
        /// </summary>
        public void DeleteAttributeLookupById(long attributeLookupId)
        {
            AttributeLookup attributeLookup = _ddlService.Get<AttributeLookup>(attributeLookupId);

            if (attributeLookup == null)
            {
                throw new ArgumentException("The AttributeLookup requested could not be found.", "attributeLookupId");
            }

            DeleteAttributeLookup(attributeLookup);
        }

        /// <summary>
        /// Empties a lookup of all its values and commits; the lookup itself is kept.
        /// </summary>
        public void DeleteLookupValues(long attributeLookupId)
        {
            AttributeLookup attributeLookup = _ddlService.Get<AttributeLookup>(attributeLookupId);
            
            if (attributeLookup == null)
            {
                throw new ArgumentNullException("attributeLookupId", "The requested AttributeLookup could not be found.");
            }
            if (attributeLookup.LookupValues == null)
            {
                throw new ArgumentNullException("attributeLookupId", "The requested AttributeLookup does not contain any codes.");
            }

            // ToList takes a snapshot first, so removing items from LookupValues inside ForEach
            // does not change the collection being enumerated.
            attributeLookup.LookupValues.ToList().ForEach(v => attributeLookup.LookupValues.Remove(v));
            _ddlService.Objects.Commit();
        }

        /// <summary>
        /// Object overload of the same clearing logic, with the same checks and exception parameter
        /// name as the id overload.
        /// </summary>
        public void DeleteLookupValues(AttributeLookup attributeLookup)
        {
            if (attributeLookup == null)
            {
                throw new ArgumentNullException("attributeLookupId", "The requested AttributeLookup could not be found.");
            }
            if (attributeLookup.LookupValues == null)
            {
                throw new ArgumentNullException("attributeLookupId", "The requested AttributeLookup does not contain any codes.");
            }

            attributeLookup.LookupValues.ToList().ForEach(v => attributeLookup.LookupValues.Remove(v));
            _ddlService.Objects.Commit();
        }

        /// <summary>
        /// Adds a new lookup value to the attribute lookup.
        /// </summary>
        public LookupValue AddLookupValue(AttributeLookup attributeLookup, string lookupValueCode, string lookupValueName)
        {
            // Validates the lookup, the name and the code before anything is looked up or created.
            if (attributeLookup == null)
            {
                throw new ArgumentNullException("attributeLookup");
            }
            if (string.IsNullOrEmpty(lookupValueName))
            {
                throw new ArgumentNullException("lookupValueName");
            }
            if (string.IsNullOrEmpty(lookupValueCode))
            {
                throw new ArgumentNullException("lookupValueCode");
            }
            // An existing code is not an error here: the stored value is returned and its text is
            // not updated. Calling twice with code 'R' and two different names returns the first
            // value both times.
            if (attributeLookup.LookupValues.Contains(lookupValueCode))
            {
                return attributeLookup.LookupValues[lookupValueCode];
            }

            // Values are created with the lookup's SchemaTypes. When these are not loaded, they
            // are copied from the schema whose ID matches SchemaId, and an unmatched schema aborts
            // before anything is created.
            if (attributeLookup.SchemaTypes == null)
            {
                var schema = _ddlService.Schemas.Where(s => s.ID == attributeLookup.SchemaId).FirstOrDefault();
                if(schema==null)
                    throw new Exception("attributeLookup without schema");
                attributeLookup.SchemaTypes = schema.SchemaTypes;
            }
            LookupValue lookupValue = _ddlService.Objects.Create<LookupValue>(attributeLookup.SchemaTypes);

            // The value is linked both ways, through its AttributeLookup reference and the
            // lookup's collection, before the single Commit.
            lookupValue.LookupCode = lookupValueCode;
            lookupValue.LookupValueText = lookupValueName;
            lookupValue.AttributeLookup = attributeLookup;
            attributeLookup.LookupValues.Add(lookupValue);
            _ddlService.Objects.Commit();

            return lookupValue;
        }

        /// <summary>
        /// Stricter than the object overload: a code already in the lookup throws instead of
        /// returning the existing value. Zero is treated as a missing id.
        /// </summary>
        public LookupValue AddLookupValue(long attributeLookupId, string lookupValueCode, string lookupValueName)
        {
            if (attributeLookupId == 0)
            {
                throw new ArgumentNullException("attributeLookupId");
            }
            if (string.IsNullOrEmpty(lookupValueName))
            {
                throw new ArgumentNullException("lookupValueName");
            }
            if (string.IsNullOrEmpty(lookupValueCode))
            {
                throw new ArgumentNullException("lookupValueCode");
            }

            AttributeLookup attributeLookup = _ddlService.Get<AttributeLookup>(attributeLookupId);

            if (attributeLookup.LookupValues.Contains(lookupValueCode))
            {
                throw new ArgumentException("Lookup Value code already exists for this attribute lookup", "lookupValueCode");
            }

            return AddLookupValue(attributeLookup, lookupValueCode, lookupValueName);
        }

        /// <summary>
        /// Reaches the owning lookup through the value's own AttributeLookup reference, removes the
        /// value from that collection and commits.
        /// </summary>
        public void DeleteLookupValue(LookupValue lookupValue)
        {
            if (lookupValue == null)
            {
                throw new ArgumentNullException("lookupValue");
            }

            lookupValue.AttributeLookup.LookupValues.Remove(lookupValue);
            _ddlService.Objects.Commit();
        }

        /// <summary>
        /// Zero is rejected; the loaded value is passed on unchecked, so an id that loads as null
        /// is caught by the object overload's null guard.
        /// </summary>
        public void DeleteLookupValue(long lookupValueId)
        {
            if (lookupValueId == 0)
            {
                throw new ArgumentNullException("lookupValueId");
            }

            LookupValue lookupValue = _ddlService.Get<LookupValue>(lookupValueId);

            DeleteLookupValue(lookupValue);
        }

        /// <summary>
        /// Returns null rather than throwing when the id does not resolve.
        /// </summary>
        public LookupValue UpdateLookupValue(long lookupValueId, string lookupValueCode, string lookupValueText)
        {
            if (lookupValueId == 0)
            {
                throw new ArgumentNullException("lookupValueId");
            }
            if (string.IsNullOrEmpty(lookupValueText))
            {
                throw new ArgumentNullException("lookupValueText");
            }
            if (string.IsNullOrEmpty(lookupValueCode))
            {
                throw new ArgumentNullException("lookupValueCode");
            }

            LookupValue lookupValue = _ddlService.Get<LookupValue>(lookupValueId);

            if (lookupValue == null)
            {
                return null;
            }

            // A code change is refused only when another value in the same lookup already uses
            // that code. Keeping the current code passes, so a value coded 'A' can be updated to
            // 'A' but not to an existing 'B'.
            if (lookupValue.AttributeLookup.LookupValues.Contains(lookupValueCode) && lookupValue.LookupCode != lookupValueCode)
            {
                throw new ArgumentException("Lookup Value code already exists in the attribute lookup", "lookupValueCode");
            }

            lookupValue.LookupCode = lookupValueCode;
            lookupValue.LookupValueText = lookupValueText;
            _ddlService.Objects.Commit();

            return lookupValue;
        }

        /// <summary>
        /// Throws if the vendor value already has a domain. If the system value has no domain yet,
        /// a new one is created and committed through a fresh DDLObjectManager. Otherwise the
        /// mapping is written as raw rows, so several vendor values can end up pointing at one
        /// system value.
        /// </summary>
        public LookupDomain CreateLookupDomain(long fromVendorValueId, long toSystemValueId)
        {
            if (fromVendorValueId == 0)
                throw new ArgumentNullException("fromVendorValueId");
            if (toSystemValueId == 0)
                throw new ArgumentNullException("toSystemValueId");

            // SimpleDataAccess wraps the service's own connection, cast to SqlConnection; the raw
            // inserts below run on it, and the using block disposes the wrapper on every exit
            // path.
            using (var sda = new SimpleDataAccess((System.Data.SqlClient.SqlConnection)_ddlService.DataContext.Connection))
            {
                // SchemaTypes is filled from the owning schema when missing, because the new
                // domain is created with the vendor value's SchemaTypes.
                var fromVendorValue = _ddlService.Objects.Get<LookupValue>(fromVendorValueId, false);
                if (fromVendorValue.SchemaTypes == null)
                {
                    var schema = _ddlService.Schemas.Where(s => s.ID == fromVendorValue.AttributeLookup.SchemaId).FirstOrDefault();
                    if (schema == null)
                        throw new Exception("vendor attributeLookup without schema");
                    fromVendorValue.SchemaTypes = schema.SchemaTypes;
                }
                // A vendor value may carry only one domain; the message names the system value it
                // is already mapped to.
                if (fromVendorValue.LookupDomain != null)
                {
                    throw new Exception(String.Format("Vendor Lookup Value already mapped to: {0} - {1}"
                        , fromVendorValue.LookupDomain.SystemLookupValue.LookupCode
                        , fromVendorValue.LookupDomain.SystemLookupValue.LookupValueText));
                }

                //following action aimed to proper fill of SchemaTypes for future domain objects
                var dom =  new DDLObjectManager(DDLService.GetDefaultConnectionString());
                // The system value is loaded through dom rather than the service, so the domain
                // created below and both values it links belong to the manager that commits them.
                var toSystemValue = dom.Get<LookupValue>(toSystemValueId, false);
                if (toSystemValue.SchemaTypes == null)
                {
                    var schema = dom.Schemas.Where(s => s.ID == toSystemValue.AttributeLookup.SchemaId).FirstOrDefault();
                    if (schema == null)
                        throw new Exception("system attributeLookup without schema");
                    toSystemValue.SchemaTypes = schema.SchemaTypes;
                }

                if (toSystemValue.LookupDomain == null)
                {
                    // Both ends are reloaded through dom by id instead of reusing fromVendorValue,
                    // which came from the service's manager.
                    var lkd = dom.Create<LookupDomain>(fromVendorValue.SchemaTypes);
                    lkd.VendorLookupValue = dom.Get<LookupValue>(fromVendorValueId, false);
                    lkd.SystemLookupValue = dom.Get<LookupValue>(toSystemValueId, false);
                    dom.Commit();
                    return lkd;
                }


                // One batch inserts the base object row and the domain row, both keyed by
                // @lookupDomainId; the type comes from LookupDomain.LookupDomainObjectTypeId.
                var query = @" INSERT INTO mdm._object ([object_id],object_type_id) 
                                        VALUES (@lookupDomainId,@objectTypeId);
                                    INSERT INTO mdm._lookup_domain (LookupDomainId,VendorLookupValueId,SystemLookupValueId) 
                                        VALUES (@lookupDomainId,@vendorValueId,@systemValueId);";

                // The identifier is reserved before the insert so the same id can be used to read
                // the domain back afterwards.
                long lookupDomainId = _ddlService.GetNextIdentifier();
                using (var cmd = new System.Data.SqlClient.SqlCommand(query, sda.Connection))
                {
                    cmd.Parameters.Add("@lookupDomainId", System.Data.SqlDbType.BigInt).Value = lookupDomainId;
                    cmd.Parameters.Add("@objectTypeId", System.Data.SqlDbType.BigInt).Value = LookupDomain.LookupDomainObjectTypeId;
                    cmd.Parameters.Add("@vendorValueId", System.Data.SqlDbType.BigInt).Value = fromVendorValueId;
                    cmd.Parameters.Add("@systemValueId", System.Data.SqlDbType.BigInt).Value = toSystemValueId;
                    // ExecuteScalar runs both inserts; its return value is not used.
                    cmd.ExecuteScalar();
                }
                // The domain is returned by loading it back through the service by the reserved
                // id.
                return _ddlService.Get<LookupDomain>(lookupDomainId);
            }
        }

        /// <summary>
        /// Works like CreateLookupDomain, with two differences. An existing vendor domain is
        /// deleted and committed first instead of causing a throw. The SQL path also opens its own
        /// connection from the default connection string rather than wrapping the service's.
        /// </summary>
        public LookupDomain UpsertLookupDomain(long fromVendorValueId, long toSystemValueId)
        {
            if (fromVendorValueId == 0)
                throw new ArgumentNullException("fromVendorValueId");
            if (toSystemValueId == 0)
                throw new ArgumentNullException("toSystemValueId");

            using (var sda = new SimpleDataAccess(DDLService.GetDefaultConnectionString()))
            {
                var fromVendorValue = _ddlService.Objects.Get<LookupValue>(fromVendorValueId, false);
                if (fromVendorValue.SchemaTypes == null)
                {
                    var schema = _ddlService.Schemas.Where(s => s.ID == fromVendorValue.AttributeLookup.SchemaId).FirstOrDefault();
                    if (schema == null)
                        throw new Exception("vendor attributeLookup without schema");
                    fromVendorValue.SchemaTypes = schema.SchemaTypes;
                }

                // Deleting and committing before the new domain is built leaves the vendor value
                // with at most one domain.
                if (fromVendorValue.LookupDomain != null)
                {
                    fromVendorValue.LookupDomain.Delete();
                    _ddlService.Objects.Commit();
                }

                var dom = new DDLObjectManager(DDLService.GetDefaultConnectionString());
                var toSystemValue = dom.Get<LookupValue>(toSystemValueId, false);
                if (toSystemValue.SchemaTypes == null)
                {
                    var schema = dom.Schemas.Where(s => s.ID == toSystemValue.AttributeLookup.SchemaId).FirstOrDefault();
                    if (schema == null)
                        throw new Exception("system attributeLookup without schema");
                    toSystemValue.SchemaTypes = schema.SchemaTypes;
                }

                if (toSystemValue.LookupDomain == null)
                {
                    var lkd = dom.Create<LookupDomain>(fromVendorValue.SchemaTypes);
                    lkd.VendorLookupValue = dom.Get<LookupValue>(fromVendorValueId, false);
                    lkd.SystemLookupValue = dom.Get<LookupValue>(toSystemValueId, false);
                    dom.Commit();
                    return lkd;
                }
                                
                var query = @" INSERT INTO mdm._object ([object_id],object_type_id) 
                                        VALUES (@lookupDomainId,@objectTypeId);
                                    INSERT INTO mdm._lookup_domain (LookupDomainId,VendorLookupValueId,SystemLookupValueId) 
                                        VALUES (@lookupDomainId,@vendorValueId,@systemValueId);";

                long lookupDomainId = _ddlService.GetNextIdentifier();
                using (var cmd = new System.Data.SqlClient.SqlCommand(query, sda.Connection))
                {
                    cmd.Parameters.Add("@lookupDomainId", System.Data.SqlDbType.BigInt).Value = lookupDomainId;
                    cmd.Parameters.Add("@objectTypeId", System.Data.SqlDbType.BigInt).Value = LookupDomain.LookupDomainObjectTypeId;
                    cmd.Parameters.Add("@vendorValueId", System.Data.SqlDbType.BigInt).Value = fromVendorValueId;
                    cmd.Parameters.Add("@systemValueId", System.Data.SqlDbType.BigInt).Value = toSystemValueId;
                    cmd.ExecuteScalar();
                }
                return _ddlService.Get<LookupDomain>(lookupDomainId);
            }
        }

        /// <summary>
        /// Commits through the manager the domain carries rather than the service's, so the
        /// deletion is persisted by whichever manager loaded it.
        /// </summary>
        public void DeleteLookupDomain(LookupDomain lookupDomain)
        {
            if (lookupDomain == null)
            {
                throw new ArgumentNullException("lookupDomain");
            }
            
            lookupDomain.Delete();
            lookupDomain.DDLObjectManager.Commit();
        }

        public void DeleteLookupDomain(long lookupDomainId)
        {
            if (lookupDomainId == 0)
            {
                throw new ArgumentNullException("lookupDomainId");
            }
          
            // Zero is rejected; the loaded domain goes straight to the object overload, whose null
            // guard catches an id that loads as null.
            LookupDomain lookupDomain = _ddlService.Objects.Get<LookupDomain>(lookupDomainId,false);
            DeleteLookupDomain(lookupDomain);
        }

        
        /// <summary>
        /// Deletes the vendor value's domain and then the vendor value itself. When the value has
        /// no domain, nothing is deleted, not even the value.
        /// </summary>
        public void DeleteLookupDomainByValueId(long fromVendorValueId)
        {
            if (fromVendorValueId == 0)
            {
                throw new ArgumentNullException("fromVendorValueId");
            }

            LookupValue sourceValue = _ddlService.Objects.Get<LookupValue>(fromVendorValueId,false);
            if (sourceValue.LookupDomain != null)
            {
                sourceValue.LookupDomain.Delete();
                _ddlService.Objects.Commit();

                // The value is deleted by its own id, so it is reloaded through the service and
                // removed from its lookup with a second Commit.
                DeleteLookupValue(sourceValue.LookupValueID);
            }
        }

        /// <summary>
        /// Returns the domain of the first value in the lookup that has one, or null when none do;
        /// any further domains on the lookup are ignored. Throws for an unknown lookup id.
        /// </summary>
        public LookupDomain GetLookupDomain(long attributeLookupId)
        {
                AttributeLookup attributeLookup = _ddlService.Get<AttributeLookup>(attributeLookupId);
                if (attributeLookup != null)
                {
                    LookupValue lookupValue = attributeLookup.LookupValues.Where(v => v.LookupDomain != null).FirstOrDefault();
                    return lookupValue != null ? lookupValue.LookupDomain : null;
                }
                throw new ArgumentException("The requested AttributeLookup could not be found.", "attributeLookupId");
        }
        
        /// <summary>
        /// This method will attempt to delete all lookup domains upon this lookup.
        /// </summary>
        public void DeleteLookupDomains(long attributeLookupId)
        {
                // Lookup-level counterpart of DeleteLookupDomain: it clears the domain of each
                // value but keeps the values and the lookup.
                AttributeLookup attributeLookup = _ddlService.Get<AttributeLookup>(attributeLookupId);

                if (attributeLookup == null)
                {
                    throw new ArgumentNullException("attributeLookupId", "The requested AttributeLookup could not be found.");
                }
                if (attributeLookup.LookupValues == null)
                {
                    throw new ArgumentNullException("attributeLookupId", "The requested AttributeLookup does not contain any codes.");
                }

                // All is used only to iterate. The predicate always returns true, so every value
                // is visited and each existing domain is marked deleted, then a single Commit
                // persists them together.
                attributeLookup.LookupValues.All(v =>
                    {
                        if (v.LookupDomain != null)
                        {
                            v.LookupDomain.Delete();
                        }
                        return true;
                    });

                _ddlService.Objects.Commit();
        }


    }
}
