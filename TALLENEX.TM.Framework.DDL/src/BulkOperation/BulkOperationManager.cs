using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.TM.Utilities;

namespace TALLENEX.TM.Framework.DDL.BulkOperation
{
    /// <summary>
    /// Bulk copy of a DataTable into a database table.
    /// </summary>
    public static class BulkOperationManager
    {
        /// <summary>
        /// Copies every row of data into tableName, matching columns by name; the table is created
        /// from the DataTable's shape first when it does not exist (e.g. a new temporary table).
        /// </summary>
        public static void BulkInsert(DataTable data, string tableName, SqlConnection connection, SqlTransaction transaction)
        {
            BulkInsert(data, tableName, connection, transaction, SqlBulkCopyOptions.Default);
        }

        public static void BulkInsert(DataTable data, string tableName, SqlConnection connection, SqlTransaction transaction, SqlBulkCopyOptions options)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            using (SqlCommand exists = new SqlCommand("SELECT OBJECT_ID(@name)", connection, transaction))
            {
                exists.Parameters.AddWithValue("@name", tableName.StartsWith("#") ? "tempdb.." + tableName : tableName);
                if (exists.ExecuteScalar() is DBNull)
                {
                    new TableCreator(connection, transaction) { DestinationTableName = tableName }.CreateFromDataTable(data);
                }
            }

            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection, options, transaction))
            {
                bulkCopy.DestinationTableName = tableName;
                bulkCopy.BulkCopyTimeout = 0;
                foreach (DataColumn column in data.Columns)
                {
                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                }
                bulkCopy.WriteToServer(data);
            }
        }
    }

    /// <summary>
    /// Shared part of the bulk managers: rows queued in a table shaped like the entity.
    /// </summary>
    public abstract class BulkEntityManager : IBulkOperationManager
    {
        protected readonly Entity _entity;
        protected DataTable _rows;

        protected BulkEntityManager(Entity entity)
        {
            _entity = entity;
        }

        public Entity Entity
        {
            get { return _entity; }
        }

        public abstract BulkOperationType BulkOperationType { get; }

        /// <summary>
        /// Rows queued so far, with one column per entity attribute.
        /// </summary>
        public DataTable QueuedRows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = _entity.ToDataTable();
                }
                return _rows;
            }
        }

        /// <summary>
        /// Queues one row; values go to the attributes of the same name, converted to their data
        /// types, and names the entity does not have are ignored.
        /// </summary>
        public void QueueRow(Dictionary<string, string> row)
        {
            DataRow newRow = QueuedRows.NewRow();
            foreach (KeyValuePair<string, string> value in row)
            {
                if (QueuedRows.Columns.Contains(value.Key))
                {
                    Attribute attribute = _entity.Attributes[value.Key];
                    object converted = value.Value == null || attribute == null || attribute.DataType == null
                        ? (object)value.Value
                        : attribute.DataType.ConvertToDataType(value.Value);
                    newRow[value.Key] = converted ?? DBNull.Value;
                }
            }
            QueuedRows.Rows.Add(newRow);
        }

        /// <summary>
        /// Queues every row of table; columns the entity does not have are ignored.
        /// </summary>
        public void QueueTable(DataTable table)
        {
            List<DataColumn> common = table.Columns.Cast<DataColumn>().Where(c => QueuedRows.Columns.Contains(c.ColumnName)).ToList();
            foreach (DataRow row in table.Rows)
            {
                DataRow newRow = QueuedRows.NewRow();
                foreach (DataColumn column in common)
                {
                    newRow[column.ColumnName] = row[column];
                }
                QueuedRows.Rows.Add(newRow);
            }
        }

        public bool Commit()
        {
            return Commit(true);
        }

        /// <summary>
        /// Writes the queued rows and empties the queue; with generateIdentity false the key values
        /// the rows carry are written into identity columns as they are.
        /// </summary>
        public bool Commit(bool generateIdentity)
        {
            if (_rows == null || _rows.Rows.Count == 0)
            {
                return true;
            }
            Write(_entity.Schema.Repository.Connection, generateIdentity ? SqlBulkCopyOptions.Default : SqlBulkCopyOptions.KeepIdentity);
            _rows = null;
            return true;
        }

        protected abstract void Write(SqlConnection connection, SqlBulkCopyOptions options);
    }

    /// <summary>
    /// Inserts queued rows into the entity's table.
    /// </summary>
    public class BulkInsertManager : BulkEntityManager
    {
        public BulkInsertManager(Entity entity) : base(entity) { }

        public override BulkOperationType BulkOperationType
        {
            get { return BulkOperationType.Insert; }
        }

        protected override void Write(SqlConnection connection, SqlBulkCopyOptions options)
        {
            BulkOperationManager.BulkInsert(_rows, _entity.FullyQualifiedDatabaseObjectName, connection, null, options);
        }
    }

    /// <summary>
    /// Updates the entity's rows from queued rows, matched on the primary key.
    /// </summary>
    public class BulkUpdateManager : BulkEntityManager
    {
        public BulkUpdateManager(Entity entity) : base(entity) { }

        public override BulkOperationType BulkOperationType
        {
            get { return BulkOperationType.Update; }
        }

        /// <summary>
        /// The rows go to a temporary table first, then one UPDATE ... FROM sets every non-key
        /// column of the matching rows.
        /// </summary>
        protected override void Write(SqlConnection connection, SqlBulkCopyOptions options)
        {
            string key = _entity.PrimaryKeyAttributes[0].Name;
            string tmpTableName = DBUtils.GetUniqueTempTableName();
            BulkOperationManager.BulkInsert(_rows, tmpTableName, connection, null);

            string assignments = string.Join(", ", _rows.Columns.Cast<DataColumn>()
                .Where(c => c.ColumnName != key)
                .Select(c => string.Format("e.[{0}] = t.[{0}]", c.ColumnName.Replace("]", "]]")))
                .ToArray());
            string sql = string.Format("UPDATE e SET {0} FROM {1} e INNER JOIN {2} t ON e.[{3}] = t.[{3}]; DROP TABLE {2};",
                assignments, _entity.FullyQualifiedDatabaseObjectName, tmpTableName, key.Replace("]", "]]"));
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when the table has a row_versioning_flag column, the mark of a row-versioned table.
        /// </summary>
        public static bool ShouldUseRowVersioning(string tableName, SqlConnection connection, SqlTransaction transaction)
        {
            bool close = connection.State != ConnectionState.Open;
            if (close)
            {
                connection.Open();
            }
            try
            {
                using (SqlCommand command = new SqlCommand(
                    "SELECT COUNT(*) FROM sys.columns WHERE object_id = OBJECT_ID(@table) AND name = 'row_versioning_flag'",
                    connection, transaction))
                {
                    command.Parameters.AddWithValue("@table", tableName);
                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
            finally
            {
                if (close)
                {
                    connection.Close();
                }
            }
        }
    }
}
