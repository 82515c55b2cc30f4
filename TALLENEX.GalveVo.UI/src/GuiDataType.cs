/*
 * Read-only lists of the data types held by the session DDL manager, each call copying the
 * collection into a new list.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public class GuiDataType
    {
        #region Public Methods
        /// <summary>
        /// select all
        /// </summary>
        /// <returns></returns>
        public static List<DataType> Select()
        {
            return new List<DataType>(SessionCommon.DdlManagerInstance.DataTypes);
        }

        public static List<DataType> SelectForExtensibility()
        {
            // Filters the full copy, leaving out the GRADE and RATING types.
            return Select().FindAll(a => a.DataTypeID != DataTypeEnum.GRADE && a.DataTypeID != DataTypeEnum.RATING);
        }

        public static DataType GetDataType(long id)
        {
            // Searches a fresh copy by ID; when nothing matches, Find returns the default value
            // for DataType.
            return Select().Find(a => a.ID == id);
        }
        #endregion
    }
}
