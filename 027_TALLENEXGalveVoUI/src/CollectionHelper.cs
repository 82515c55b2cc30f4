using System.Collections.Generic;
using System.Data;
using System.Linq;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.UI
{
    public static class CollectionHelper
    {
        /// <summary>
        /// One row per item, one column per public readable property of T (named as the property).
        /// </summary>
        public static DataTable ConvertTo<T>(IList<T> list)
        {
            string[] propertyNames = typeof(T).GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name)
                .ToArray();
            return ConvertObjHelper.ConvertToDataTable(list, propertyNames);
        }
    }
}
