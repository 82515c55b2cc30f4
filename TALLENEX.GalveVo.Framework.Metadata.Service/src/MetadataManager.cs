/*
 * Static entry points for converting attribute and entity names between dotted name and label
 * forms, and for looking up entities. Label conversions and the date check are handed straight to
 * SchemaHelper. The entity-name methods split their input on '.' and pick parts by position. An
 * input with fewer parts than an index being read throws IndexOutOfRangeException.
 */
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Repository;

namespace TALLENEX.GalveVo.Framework.Metadata.Service
{
    public class MetadataManager
    {
        #region attribute

        public static string GetAttributeNameFromFourPartsName(string attributeFourPartsName)
        {
            return SchemaHelper.GetAttributeNameFromFourPartsName(attributeFourPartsName);
        }

        public static string GetAttributeFourPartsNameFromFourPartsLabel(string attributeFourPartsLabel)
        {
            return SchemaHelper.GetAttributeFourPartsNameFromFourPartsLabel(attributeFourPartsLabel);
        }

        public static string GetAttributeThreePartsLabelFromFourPartsName(string attributeFourPartsName)
        {
            // Passes false to the same SchemaHelper method that
            // GetAttributeFourPartsLabelFromFourPartsName calls with true, and that flag is the
            // only difference between the two.
            return SchemaHelper.GetAttributeFullLabelFromFourPartsName(attributeFourPartsName, false);
        }

        public static string GetAttributeThreePartsLabelFromFourPartsName(string attributeFourPartsName,
                                                                          DDLService ddlService)
        {
            // Same as the one-argument overload but hands the supplied DDLService to SchemaHelper.
            return SchemaHelper.GetAttributeFullLabelFromFourPartsName(attributeFourPartsName, ddlService, false);
        }

        #endregion

        #region entity

        public static string GetEntityThreePartsNameFromThreePartsLabel(string entityThreePartsLabel)
        {
            return SchemaHelper.GetEntityThreePartsNameFromThreePartsLabel(entityThreePartsLabel);
        }

        public static string GetEntityTwoPartsLabelFromThreePartsName(string entityThreePartsName)
        {
            return SchemaHelper.GetEntityTwoPartsLabelFromThreePartsName(entityThreePartsName);
        }

        public static string GetEntityTwoPartsLabelFromThreePartsName(string entityThreePartsName, DDLService ddlService)
        {
            return SchemaHelper.GetEntityTwoPartsLabelFromThreePartsName(entityThreePartsName, ddlService);
        }

        /// <summary>
        /// Returns each entity's FullName in schema.Entities order with no Enabled filter, unlike
        /// the tree view helper.
        /// </summary>
        public static System.Collections.Generic.List<string> GetEntityFullNamesForSchema(Schema schema)
        {
            System.Collections.Generic.List<string> ret = new System.Collections.Generic.List<string>();

            foreach (Entity entity in schema.Entities)
            {
                ret.Add(entity.FullName);
            }

            return ret;
        }

        public static string GetEntityFullNameFromAttributeFourPartsName(string attributeFourPartsName)
        {
            string ret;
            // Takes parts 0 and 2 and drops parts 1 and 3, so "a.b.c.d" gives "a.c".
            string[] parts = attributeFourPartsName.Split('.');
            ret = string.Format("{0}.{1}",
                                parts[0],
                                parts[2]);
            return ret;
        }

        public static string GetEntityThreePartsNameFromAttributeFourPartsName(string attributeFourPartsName)
        {
            string ret;
            // Keeps the first three parts, so "a.b.c.d" gives "a.b.c"; a name with fewer than
            // three parts throws.
            string[] parts = attributeFourPartsName.Split('.');
            ret = string.Format("{0}.{1}.{2}",
                                parts[0],
                                parts[1],
                                parts[2]);
            return ret;
        }

        public static Entity GetEntityByFullName(string entityFullName, DDLService ddl)
        {
            // Expects "schema.entity": part 0 indexes ddl.Schemas and part 1 indexes that schema's
            // Entities.
            string[] parts = entityFullName.Split('.');
            string s = parts[0];
            string e = parts[1];
            return ddl.Schemas[s].Entities[e];
        }

        public static Entity GetEntityByThreePartsName(string entityThreePartsName, DDLService ddl)
        {
            // Part 1 of the three-part name is ignored, so "a.b.c" looks up schema "a" and entity
            // "c". This matches the two-part form that GetEntityFullNameFromAttributeFourPartsName
            // produces.
            string[] parts = entityThreePartsName.Split('.');
            string s = parts[0];
            string e = parts[2];
            return ddl.Schemas[s].Entities[e];
        }

        #endregion

        # region misc

        public static bool AttributeIsDate(string attributeFourPartsName)
        {
            return SchemaHelper.AttributeIsDate(attributeFourPartsName);
        }

        public static string GetAttributeFourPartsLabelFromFourPartsName(string attributeFourPartsName)
        {
            return SchemaHelper.GetAttributeFullLabelFromFourPartsName(attributeFourPartsName, true);
        }

        #endregion
    }
}
