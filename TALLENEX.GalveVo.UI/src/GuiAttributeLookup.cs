/*
 * Wraps the attribute lookups held by the session's DDL manager into flat objects with an id, a
 * name and a CSV of attributes. The source can be a schema chosen by id or by name, the LDM, or
 * the DataRequest list. Static Insert, Update, UpdateMappings and Delete go through a new
 * LookupManager built on SessionCommon.DdlService. They return 1 or 0 as a status instead of the
 * affected row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.SqlClient;

using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// ID and AttributesCsv can be set only through the constructor or the static selectors; Name
    /// can also be set afterwards.
    /// </summary>
    public class GuiAttributeLookup
    {
        long __id;
        string __name;
        string __attributesCsv;

        public long ID
        {
            get { return __id; }
        }

        public string Name
        {
            get { return __name; }
            set { __name = value; }
        }

        public string AttributesCsv
        {
            get { return __attributesCsv; }
        }

        public GuiAttributeLookup()
        {
        }

        public GuiAttributeLookup( long id, string name, string attrCsv)
        {
            __id = id;
            __name = name;
            __attributesCsv = attrCsv;
        }

        /// <summary>
        /// A schemaId of 0 or less returns an empty list without reading the session. Otherwise
        /// each lookup of the schema is mapped, and its CSV is built with the schema's SchemaName.
        /// </summary>
        public static List<GuiAttributeLookup> Select(long schemaId)
        {
            if (schemaId>0)
            {
                List<GuiAttributeLookup> lst = new List<GuiAttributeLookup>();

                Schema sc = SessionCommon.DdlManagerInstance.Schemas.GetByID(schemaId);
                // The object initializer writes the private fields directly, which is allowed
                // because the code is inside the class.
                lst = sc.AttributeLookups.Select(v => new GuiAttributeLookup() {
                    __id = v.AttributeLookupId, 
                    __name = v.LookupName,
                    __attributesCsv = v.GetAttributesCsv(v.AttributeLookupId,sc.SchemaName)
                }).ToList();
                return lst;
            }
            else
            {
                return new List<GuiAttributeLookup>();
            }

        }
        /// <summary>
        /// Only the empty string short-circuits to an empty list. Any other name is matched against
        /// Schema.Name with FirstOrDefault, and the name as passed is used to build each CSV.
        /// </summary>
        public static List<GuiAttributeLookup> Select(string schemaName)
        {
            if (schemaName != "")
            {
                List<GuiAttributeLookup> lst = new List<GuiAttributeLookup>();
                Schema sc = SessionCommon.DdlManagerInstance.Schemas.FirstOrDefault(v => v.Name == schemaName);

                lst = sc.AttributeLookups.Select(v => new GuiAttributeLookup()
                {
                    __id = v.AttributeLookupId,
                    __name = v.LookupName,
                    __attributesCsv = v.GetAttributesCsv(v.AttributeLookupId, schemaName)
                }).ToList();
                return lst;
            }
            else
            {
                return new List<GuiAttributeLookup>();
            }

        }

        /// <summary>
        /// Maps the LDM's lookups the same way, using "ldm" as the schema name for the CSV.
        /// </summary>
        public static List<GuiAttributeLookup> SelectFromLdm()
        {
            List<GuiAttributeLookup> lst = new List<GuiAttributeLookup>();
            lst =SessionCommon.DdlManagerInstance.LDM.AttributeLookups.Select(v => new GuiAttributeLookup()
            {
                __id = v.AttributeLookupId,
                __name = v.LookupName,
                __attributesCsv = v.GetAttributesCsv(v.AttributeLookupId, "ldm")
            }).ToList();
            return lst;
        }
        /// <summary>
        /// Returns the list from DataRequest.GetLUVList as it is, with no mapping here.
        /// </summary>
        public static List<GuiAttributeLookup> SelectFromdreq()
        {
            List<GuiAttributeLookup> LookUpList = DataRequest.GetLUVList();

            return LookUpList;
        }
        


        /// <summary>
        /// Returns 1 when AddAtributeLookup returns a row and 0 when it returns null.
        /// </summary>
        public static int Insert(long schemaId, string name)
        {
            LookupManager lm = new LookupManager(SessionCommon.DdlService);
            AttributeLookup row = lm.AddAtributeLookup(name, schemaId);

            if (row == null)
                return 0;

            return 1;
        }

        public static int Update(long id, string name)
        {
            LookupManager lm = new LookupManager(SessionCommon.DdlService);
            AttributeLookup row = lm.UpdateAttributeLookup(id, name);

            if (row == null)
                return 0;

            return 1;
        }

        /// <summary>
        /// Returns 1 when GetAttributeLookup finds a lookup for id and 0 otherwise.
        /// </summary>
        public static int UpdateMappings(long id)
        {
            LookupManager lm = new LookupManager(SessionCommon.DdlService);
            AttributeLookup row = lm.GetAttributeLookup(id);

            if (row == null)
                return 0;

            return 1;
        }

        /// <summary>
        /// Returns 1 once DeleteAttributeLookupById returns; an exception from that call propagates
        /// instead.
        /// </summary>
        public static int Delete(long id)
        {
            LookupManager lm = new LookupManager(SessionCommon.DdlService);
            lm.DeleteAttributeLookupById(id);

            return 1;
        }
    }
}
