/*
 * Pairs each value of a vendor lookup with the system lookup value it is mapped to, and passes
 * mapping edits on to LookupManager. Select builds the pairs by following each vendor value's
 * LookupDomain to its SystemLookupValue, and a value with no domain pairs with null. Select also
 * replaces SessionCommon.DdlService, which Update, DeleteMapping, DeleteAllVendorDomains,
 * GetLookupDomain and GetAttributeLookup then use, so those calls rely on a service stored earlier
 * in the session. Ids assigned through SystemLookupValueId are resolved against
 * SessionCommon.DdlManagerInstance instead.
 */
using System;
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.GalveVo.Utilities.Lookups;


namespace TALLENEX.GalveVo.UI
{
    public class GuiLookupMapping
    {
        #region Properties

        public TALLENEX.TM.Framework.DDL.LookupValue VendorLookupValue { get; private set; }

        public long VendorLookupValueId
        {
            get { return VendorLookupValue.ID; }
        }

        public string VendorLookupValueCaption
        {
            // The caption comes from the lookup value's ToString, so VendorLookupValue must be set
            // or both this and VendorLookupValueId throw.
            get { return VendorLookupValue.ToString(); }
        }

        public TALLENEX.TM.Framework.DDL.LookupValue SystemLookupValue { get; private set; }

        private string __systemLookupValueCaption;

        public string SystemLookupValueCaption
        {
            get { return SystemLookupValue == null ? null : SystemLookupValue.ToString(); }
            set { __systemLookupValueCaption = value; }
        }

        public long? SystemLookupValueId
        {
            get 
            {
                // Unmapped rows report null.
                return SystemLookupValue != null ? SystemLookupValue.ID : (long?)null;            
            }
            set 
            {
                // Setting a value resolves it through GetLookupValueFromNullableId, and null
                // clears the mapping on this row only.
                SystemLookupValue = GetLookupValueFromNullableId(value);
            }
        }

        #endregion

        #region Construction and Initialization

        public GuiLookupMapping(TALLENEX.TM.Framework.DDL.LookupValue vendorLookupValue, TALLENEX.TM.Framework.DDL.LookupValue systemLookupValue)
        {
            this.VendorLookupValue = vendorLookupValue;
            this.SystemLookupValue = systemLookupValue;
        }

        private static TALLENEX.TM.Framework.DDL.LookupValue GetLookupValueFromNullableId(long? id)
        {
            return id.HasValue ? SessionCommon.DdlManagerInstance.Get<TALLENEX.TM.Framework.DDL.LookupValue>(id.Value) : null;
        }

        public static List<GuiLookupMapping> Select(long vendorAttributeLookupId)
        {
            TALLENEX.TM.Framework.DDL.AttributeLookup systemAttributeLookup = null;
            List<GuiLookupMapping> list = new List<GuiLookupMapping>(); 

            // Get a list of vendor lookup values for selected lookup group
            SessionCommon.DdlService = new DDLService();
            // A new DDLService is stored in SessionCommon before use, so the other static methods
            // of this class share it afterwards.
            LookupManager lookupManager = new LookupManager(SessionCommon.DdlService);
            TALLENEX.TM.Framework.DDL.AttributeLookup vendorAttributeLookup = lookupManager.GetAttributeLookup(vendorAttributeLookupId);

            // Convert to a list of mapped lookups
            foreach (TALLENEX.TM.Framework.DDL.LookupValue vendorLookupValue in vendorAttributeLookup.LookupValues)
            {
                // Get the lookup value of system->vendor
                TALLENEX.TM.Framework.DDL.LookupValue systemLookupValue = 
                    vendorLookupValue.LookupDomain == null ? null : vendorLookupValue.LookupDomain.SystemLookupValue;
                
                // Update the lookup group
                if (systemAttributeLookup == null && systemLookupValue != null)
                {
                    systemAttributeLookup = systemLookupValue.AttributeLookup;
                }

                // One pair is added per vendor value, in the order that LookupValues yields them.
                list.Add(new GuiLookupMapping(vendorLookupValue, systemLookupValue));
            }

            // Return the list
            return list;
        }

        public static int Update(long vendorLookupValueId, long systemLookupValueId)
        {
            // Ids of 0 or below are ignored, which leaves the stored mapping unchanged; the method
            // returns 1 either way.
            if (systemLookupValueId > 0)
            {
                // Update the mapping
                LookupManager lookupManager = new LookupManager(SessionCommon.DdlService);
                lookupManager.UpsertLookupDomain(vendorLookupValueId, systemLookupValueId);
            }

            return 1;
        }

        public static void DeleteMapping(long vendorLookupValueId)
        {
            LookupManager lookupManager = new LookupManager(SessionCommon.DdlService);
            // Removes the domain of a single vendor value, while DeleteAllVendorDomains does the
            // same for a whole vendor lookup.
            lookupManager.DeleteLookupDomainByValueId(vendorLookupValueId);
        }

        public static void DeleteAllVendorDomains(long vendorAttributeLookupId)
        {
            LookupManager lookupManager = new LookupManager(SessionCommon.DdlService);
            lookupManager.DeleteLookupDomains(vendorAttributeLookupId);
        }

        public static LookupDomain GetLookupDomain(long vendorAttributeLookupId)
        {
            LookupManager lookupManager = new LookupManager(SessionCommon.DdlService);
            return lookupManager.GetLookupDomain(vendorAttributeLookupId);
        }

        public static AttributeLookup GetAttributeLookup(long vendorAttributeLookupId)
        {
            LookupManager lookupManager = new LookupManager(SessionCommon.DdlService);
            LookupDomain domain = lookupManager.GetLookupDomain(vendorAttributeLookupId);
            // Returns the system-side lookup that the vendor lookup is mapped into, or null when
            // there is no domain or no system value.
            if (domain != null && domain.SystemLookupValue!= null)
            {
                return domain.SystemLookupValue.AttributeLookup;
            }
            return null;
        }

        #endregion
    }
}
