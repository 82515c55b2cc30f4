using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace TALLENEX.TM.Utilities
{
    /// <summary>
    /// Copies chosen properties of objects into a DataTable.
    /// </summary>
    public static class ConvertObjHelper
    {
        /// <summary>
        /// One row per object, one column per property name (typed as the property, nullable types
        /// by their underlying type). A name an object has no readable property for gives DBNull.
        /// </summary>
        public static DataTable ConvertToDataTable(IEnumerable objects, string[] propertyNames)
        {
            List<object> items = objects.Cast<object>().ToList();
            DataTable table = new DataTable();
            foreach (string name in propertyNames)
            {
                PropertyInfo property = items.Select(o => o.GetType().GetProperty(name)).FirstOrDefault(p => p != null);
                Type type = property == null ? typeof(string) : (Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                table.Columns.Add(name, type);
            }
            foreach (object item in items)
            {
                DataRow row = table.NewRow();
                foreach (string name in propertyNames)
                {
                    PropertyInfo property = item.GetType().GetProperty(name);
                    object value = property == null || !property.CanRead ? null : property.GetValue(item, null);
                    row[name] = value ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        public static DataTable ConvertToDataTable(object obj, string[] propertyNames)
        {
            return ConvertToDataTable(new[] { obj }, propertyNames);
        }
    }

    public static class EnumUtils
    {
        /// <summary>
        /// The member of T named by value, ignoring case; throws for a name T does not have.
        /// </summary>
        public static T StringToEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
