/*
 * Returns schema lists from the session's DDL manager as new List copies: all schemas, source
 * schemas, or logical and source schemas without history ones.
 */
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.Metadata.Manager;

namespace TALLENEX.GalveVo.UI
{
	public class GuiSchema
	{
		public static List<TALLENEX.TM.Framework.DDL.Schema> Select()
		{
			return new List<TALLENEX.TM.Framework.DDL.Schema>(SessionCommon.DdlManagerInstance.Schemas);
		}

		/// <summary>
        /// selects the source schemas
		/// </summary>
		/// <returns></returns>
		public static List<TALLENEX.TM.Framework.DDL.Schema> SelectSourceSchemas()
		{
			return new List<TALLENEX.TM.Framework.DDL.Schema>(SessionCommon.DdlManagerInstance.SourceSchemas);
        }
        /// <summary>
        /// selects the logical and source schemas, excluding history schemas
        /// </summary>
        /// <returns></returns>
        public static List<TALLENEX.TM.Framework.DDL.Schema> SelectLogicalAndSourceSchemas()
        {
            // A schema is kept when it has the Logical or Source type and lacks Historical; for
            // example, one typed both Logical and Historical is dropped.
            List<TALLENEX.TM.Framework.DDL.Schema> schemas = SessionCommon.DdlManagerInstance.Schemas.Where<Schema>(s =>
                      (s.SchemaTypes.Contains(SchemaTypeEnum.Logical)
                          || s.SchemaTypes.Contains(SchemaTypeEnum.Source))
                      && !s.SchemaTypes.Contains(SchemaTypeEnum.Historical)
               ).ToList();
            return schemas;
        }
	}
}
