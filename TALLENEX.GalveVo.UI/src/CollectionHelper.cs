using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.UI
{
    public static class CollectionHelper
    {
        /// <summary>
        /// One row per item, one column per public readable property of T (named as the property); a property whose
        /// getter fails for an item (e.g. a link the object does not have, such as an entity's history) is left out.
        /// </summary>
        public static DataTable ConvertTo<T>(IList<T> list)
        {
            string[] propertyNames = typeof(T).GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && list.All(item => CanRead(p, item)))
                .Select(p => p.Name)
                .ToArray();
            return ConvertObjHelper.ConvertToDataTable(list, propertyNames);
        }

        private static bool CanRead(PropertyInfo property, object item)
        {
            try
            {
                property.GetValue(item, null);
                return true;
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }
    }
}
