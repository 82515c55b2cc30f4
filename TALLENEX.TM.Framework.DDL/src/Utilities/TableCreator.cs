using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TALLENEX.TM.Utilities
{
    /// <summary>
    /// Creates a database table shaped like a DataTable (column names, SQL types for the column
    /// types, primary key).
    /// </summary>
    public class TableCreator
    {
        private readonly SqlConnection _connection;
        private readonly SqlTransaction _transaction;

        public TableCreator(SqlConnection connection, SqlTransaction transaction)
        {
            _connection = connection;
            _transaction = transaction;
        }

        /// <summary>
        /// Name of the table to create, as it goes into the statement (e.g. "#tmp", "dbo.x").
        /// </summary>
        public string DestinationTableName { get; set; }

        public void CreateFromDataTable(DataTable table)
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            using (SqlCommand command = new SqlCommand(GetCreateTableSQL(DestinationTableName, table), _connection, _transaction))
            {
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CREATE TABLE statement for the table's columns and primary key.
        /// </summary>
        public static string GetCreateTableSQL(string tableName, DataTable table)
        {
            List<string> definitions = table.Columns.Cast<DataColumn>()
                .Select(c => string.Format("[{0}] {1} {2}", c.ColumnName.Replace("]", "]]"), SQLGetType(c), c.AllowDBNull ? "NULL" : "NOT NULL"))
                .ToList();
            if (table.PrimaryKey.Length > 0)
            {
                definitions.Add(string.Format("PRIMARY KEY ({0})",
                    string.Join(", ", table.PrimaryKey.Select(c => "[" + c.ColumnName.Replace("]", "]]") + "]").ToArray())));
            }
            return string.Format("CREATE TABLE {0} ({1})", tableName, string.Join(", ", definitions.ToArray()));
        }

        /// <summary>
        /// SQL Server type for a column's CLR type; text gets nvarchar of the column's MaxLength,
        /// or nvarchar(max) when it has none.
        /// </summary>
        public static string SQLGetType(DataColumn column)
        {
            Type type = column.DataType;
            if (type == typeof(long)) return "bigint";
            if (type == typeof(int)) return "int";
            if (type == typeof(short)) return "smallint";
            if (type == typeof(byte)) return "tinyint";
            if (type == typeof(bool)) return "bit";
            if (type == typeof(decimal)) return "decimal(38, 10)";
            if (type == typeof(double)) return "float";
            if (type == typeof(float)) return "real";
            if (type == typeof(DateTime)) return "datetime";
            if (type == typeof(Guid)) return "uniqueidentifier";
            if (type == typeof(byte[])) return "varbinary(max)";
            return column.MaxLength > 0 && column.MaxLength <= 4000
                ? string.Format("nvarchar({0})", column.MaxLength)
                : "nvarchar(max)";
        }
    }
}
