using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TALLENEX.TM.Utilities
{
    /// <summary>
    /// Helpers for writing SQL text and database object names.
    /// </summary>
    public static class DBUtils
    {
        /// <summary>
        /// COLLATE clause that makes a text comparison case (and accent) sensitive.
        /// </summary>
        public const string CaseSensitiveCollationName = "COLLATE SQL_Latin1_General_CP1_CS_AS";

        /// <summary>
        /// Turns a free name into a database object name: surrounding blanks are dropped and every
        /// character that is not a letter, digit or underscore becomes an underscore, e.g.
        /// "Sales Region" gives "Sales_Region". Null stays null.
        /// </summary>
        public static string ToDatabaseObjectName(this string name)
        {
            if (name == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder(name.Length);
            foreach (char c in name.Trim())
            {
                result.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return result.ToString();
        }

        /// <summary>
        /// Date and time as ISO 8601 text (yyyy-MM-ddTHH:mm:ss.fff), which SQL Server reads the same
        /// way whatever its language settings; not quoted.
        /// </summary>
        public static string GetISODateTimeString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Doubles single quotes so the text can stand between quotes in SQL; adds no quotes.
        /// </summary>
        public static string DBQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// DBNull becomes null; any other value is returned as it is.
        /// </summary>
        public static object GetDBNullableValue(object value)
        {
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// DBNull or null becomes null; any other value its text.
        /// </summary>
        public static string GetDBNullableValueString(object value)
        {
            return value == null || value is DBNull ? null : value.ToString();
        }

        /// <summary>
        /// A new local temporary table name, unique for each call.
        /// </summary>
        public static string GetUniqueTempTableName()
        {
            return "#tmp_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Discards the changes a data context holds and has not submitted: pending inserts are
        /// dropped, pending deletes kept, and updated rows reloaded from the database.
        /// </summary>
        public static void RollbackChanges(DataContext dataContext)
        {
            ChangeSet changes = dataContext.GetChangeSet();
            foreach (object inserted in changes.Inserts)
            {
                dataContext.GetTable(inserted.GetType()).DeleteOnSubmit(inserted);
            }
            foreach (object deleted in changes.Deletes)
            {
                dataContext.GetTable(deleted.GetType()).InsertOnSubmit(deleted);
            }
            if (changes.Updates.Count > 0)
            {
                dataContext.Refresh(RefreshMode.OverwriteCurrentValues, changes.Updates);
            }
        }

        /// <summary>
        /// Reads at most maxRows further rows of the reader into a table with the reader's columns;
        /// an exhausted reader gives an empty table.
        /// </summary>
        public static DataTable ToDataTable(this IDataReader reader, long maxRows)
        {
            DataTable table = new DataTable();
            for (int ordinal = 0; ordinal < reader.FieldCount; ordinal++)
            {
                table.Columns.Add(reader.GetName(ordinal), reader.GetFieldType(ordinal));
            }
            table.BeginLoadData();
            object[] values = new object[reader.FieldCount];
            long count = 0;
            while (count < maxRows && reader.Read())
            {
                reader.GetValues(values);
                table.LoadDataRow(values, true);
                count++;
            }
            table.EndLoadData();
            return table;
        }
    }

    /// <summary>
    /// Name checks and conversions for names users type in.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// True when the name holds a character other than a letter, digit, underscore or blank.
        /// </summary>
        public static bool HasInvalidNameCharacters(string name)
        {
            return name != null && name.Any(c => !(char.IsLetterOrDigit(c) || c == '_' || c == ' '));
        }

        /// <summary>
        /// As HasInvalidNameCharacters, and also true when the name starts with a digit.
        /// </summary>
        public static bool HasInvalidNameCharactersAndStartsFromNumber(string name)
        {
            return HasInvalidNameCharacters(name) || (!string.IsNullOrEmpty(name) && char.IsDigit(name[0]));
        }

        /// <summary>
        /// True when the text holds a character other than a letter, digit or underscore.
        /// </summary>
        public static bool HasSpecialCharacters(string text)
        {
            return text != null && text.Any(c => !(char.IsLetterOrDigit(c) || c == '_'));
        }

        public static string ReplaceSpecialCharactersWithUnderscore(string text)
        {
            if (text == null)
            {
                return null;
            }
            return new string(text.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
        }

        /// <summary>
        /// Null gives null, anything else its text.
        /// </summary>
        public static string NullableObjectToString(object value)
        {
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// The label for a database object name: underscores become blanks, e.g. "Sales_Region"
        /// gives "Sales Region". Null stays null.
        /// </summary>
        public static string ToLabel(this string name)
        {
            return name == null ? null : name.Replace('_', ' ');
        }
    }

    /// <summary>
    /// Lists written as SQL value lists for IN (...).
    /// </summary>
    public static class ListUtils
    {
        /// <summary>
        /// The values separated by ", ", each quoted (quotes doubled) when quote is true.
        /// </summary>
        public static string ToSqlList<T>(IEnumerable<T> values, bool quote)
        {
            return string.Join(", ", values.Select(v => quote
                ? "'" + DBUtils.DBQuote(Convert.ToString(v, CultureInfo.InvariantCulture)) + "'"
                : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray());
        }

        public static string ToSqlStringList(List<object> values)
        {
            return ToSqlList(values, true);
        }
    }

    public static class ReflectonUtils
    {
        public static bool TypeImplementsInterface<TInterface>(Type type)
        {
            return typeof(TInterface).IsAssignableFrom(type);
        }

        public static bool TypeImplementsInterface<TType, TInterface>()
        {
            return TypeImplementsInterface<TInterface>(typeof(TType));
        }
    }
}
