using System;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// The lookup functions of the rule engine (Lookup, IsInLookup, LookupGetMappedCode,
    /// LookupDecode, IsInLdmDomain). They read the metadata lookups through the DDLService: an
    /// AttributeLookup is a named code list, unique per schema; its LookupValues hold a code and a
    /// text; a LookupDomain maps a vendor value onto a system (LDM) value.
    /// </summary>
    public static class LookupCalculationHelper
    {
        /// <summary>
        /// Maps a vendor code onto its system code. The vendor lookup is the one named table in the
        /// source entity's schema, or the target attribute's lookup when table is empty. Returns
        /// null when the code is not in the lookup or is not mapped.
        /// </summary>
        public static object LookUp(string value, DDLService ddlService, string table, long sourceEntityId, long targetAttributeId)
        {
            LookupValue lookupValue = GetLookupValue(GetSourceLookup(ddlService, table, sourceEntityId, targetAttributeId), value);
            if (lookupValue == null || lookupValue.LookupDomain == null || lookupValue.LookupDomain.SystemLookupValue == null)
            {
                return null;
            }
            return lookupValue.LookupDomain.SystemLookupValue.LookupCode;
        }

        /// <summary>
        /// Tells whether value is a code of the lookup chosen as in LookUp.
        /// </summary>
        public static bool IsInLookup(string value, DDLService ddlService, string table, long sourceEntityId, long targetAttributeId)
        {
            return GetLookupValue(GetSourceLookup(ddlService, table, sourceEntityId, targetAttributeId), value) != null;
        }

        /// <summary>
        /// Finds primaryCode in the lookup named primaryCodeType and returns the code at the other
        /// end of its lookup domain, taken from the lookup named mappedCodeType. The domain row says
        /// which end is the vendor and which the system value, so both directions are found; a
        /// system value mapped from several vendor values gives the one in mappedCodeType. Returns
        /// null when there is no such mapping.
        /// </summary>
        public static object LookupGetMappedCode(string primaryCode, string primaryCodeType, string mappedCodeType, string mappingType, DDLService ddlService)
        {
            LookupValue primaryValue = GetLookupValue(FindLookup(ddlService, null, primaryCodeType), primaryCode);
            AttributeLookup mappedLookup = FindLookup(ddlService, null, mappedCodeType);
            if (primaryValue == null || mappedLookup == null)
            {
                return null;
            }

            foreach (LookupValue mappedValue in mappedLookup.LookupValues)
            {
                if (IsMappedPair(primaryValue.LookupDomain, primaryValue, mappedValue) ||
                    IsMappedPair(mappedValue.LookupDomain, primaryValue, mappedValue))
                {
                    return mappedValue.LookupCode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text of code in the lookup named lookupName. lookupVersion names the schema
        /// that holds the lookup; when empty, the first schema with a lookup of that name is used.
        /// Returns null when the code is not found.
        /// </summary>
        public static object LookupDecode(string lookupName, string lookupVersion, string code, DDLService ddlService)
        {
            LookupValue lookupValue = GetLookupValue(FindLookup(ddlService, lookupVersion, lookupName), code);
            return lookupValue == null ? null : lookupValue.LookupValueText;
        }

        /// <summary>
        /// Tells whether sourceValue is a code of the LDM lookup named ldmDomainName.
        /// </summary>
        public static bool IsInDomain(string sourceValue, DDLService ddlService, string ldmDomainName)
        {
            Schema ldm = ddlService.LDM;
            if (ldm == null || string.IsNullOrEmpty(ldmDomainName) || !ldm.AttributeLookups.Contains(ldmDomainName))
            {
                return false;
            }
            return GetLookupValue(ldm.AttributeLookups[ldmDomainName], sourceValue) != null;
        }

        private static AttributeLookup GetSourceLookup(DDLService ddlService, string table, long sourceEntityId, long targetAttributeId)
        {
            if (string.IsNullOrEmpty(table))
            {
                Attribute targetAttribute = ddlService.Get<Attribute>(targetAttributeId);
                return targetAttribute == null ? null : targetAttribute.AttributeLookup;
            }

            Entity sourceEntity = ddlService.Get<Entity>(sourceEntityId);
            if (sourceEntity == null)
            {
                return null;
            }
            return FindLookup(ddlService, sourceEntity.Schema.Name, table);
        }

        private static AttributeLookup FindLookup(DDLService ddlService, string schemaName, string lookupName)
        {
            if (string.IsNullOrEmpty(lookupName))
            {
                return null;
            }

            Schema schema = ddlService.Schemas.FirstOrDefault(s =>
                (string.IsNullOrEmpty(schemaName) || string.Equals(s.Name, schemaName, StringComparison.OrdinalIgnoreCase)) &&
                s.AttributeLookups.Contains(lookupName));
            return schema == null ? null : schema.AttributeLookups[lookupName];
        }

        private static LookupValue GetLookupValue(AttributeLookup lookup, string code)
        {
            if (lookup == null || code == null || !lookup.LookupValues.Contains(code))
            {
                return null;
            }
            return lookup.LookupValues[code];
        }

        private static bool IsMappedPair(LookupDomain domain, LookupValue first, LookupValue second)
        {
            if (domain == null || domain.VendorLookupValue == null || domain.SystemLookupValue == null)
            {
                return false;
            }
            return (domain.VendorLookupValue.ID == first.ID && domain.SystemLookupValue.ID == second.ID) ||
                   (domain.VendorLookupValue.ID == second.ID && domain.SystemLookupValue.ID == first.ID);
        }
    }
}
