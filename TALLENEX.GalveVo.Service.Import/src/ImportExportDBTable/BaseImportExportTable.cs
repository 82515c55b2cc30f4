/*
 * Copies a DataTable into a SQL Server table. DistributeTableSQL builds a connection from a
 * details string, opens it and calls TransferCompositionData. Inside one transaction, that method
 * reads the target's schema, loads the rows into it, truncates the target when asked and bulk
 * copies. The target table name and append mode come from static fields that GetSqlConnection sets
 * as a side effect, so that call must come first, and every caller of the class shares those
 * values. A failure rolls back the transaction, is logged and is rethrown to the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;
using System.Data.SqlClient;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportExportDBTable
{
    public abstract class BaseImportExportTable
    {
        /// <summary>
        /// GetSqlConnection and GetOleDbConnection set this from the parsed connection details, and
        /// the latest call wins for every user of the class.
        /// </summary>
        protected static string _tableName;

        /// <summary>
        /// A value of 0 makes a transfer replace the target's rows, and any other value appends to
        /// them.
        /// </summary>
        protected static int _appendMode;
        private static SqlConnection _cnn;

        #region OleDbConnection
        protected OleDbConnection GetOleDbConnection(string cnnDetails)
        {
            ImportDatabaseConnection _importCnn = new ImportDatabaseConnection(cnnDetails);
            string connectionString = ImportDatabaseConnection.CreateOleDbConnectionString(_importCnn);

            _tableName = _importCnn.TableName;

            OleDbConnectionStringBuilder _oleCnn = new OleDbConnectionStringBuilder();

            OleDbConnection oleDbConnection = new OleDbConnection(connectionString);

            return oleDbConnection;
        }
        #endregion

        #region SUPPORTING SQL METHODS
        /// <summary>
        /// GetSqlConnection
        /// </summary>
        protected static SqlConnection GetSqlConnection(string cnnDetails)
        {
            SqlConnectionStringBuilder _sqlCnn = new SqlConnectionStringBuilder();
            ImportDatabaseConnection _importCnn = new ImportDatabaseConnection();

            _importCnn.ExtractConnectionDetails(cnnDetails);

            // The user name and password go into the connection string only when integrated
            // security is off.
            _sqlCnn.IntegratedSecurity = _importCnn.IntegratedSecurity;
            _sqlCnn.DataSource = _importCnn.ServerName;
            _sqlCnn.InitialCatalog = _importCnn.DatabaseName;
            if (_importCnn.IntegratedSecurity != true)
            {
                _sqlCnn.UserID = _importCnn.UserName;
                _sqlCnn.Password = _importCnn.Password;

            }
            // A timeout of 0 lets the connection attempt wait without limit.
            _sqlCnn.ConnectTimeout = 0;

            _tableName = _importCnn.TableName;
            _appendMode = _importCnn.AppendMode;

            SqlConnection sqlDbConnection = new SqlConnection(_sqlCnn.ConnectionString);
            
            return sqlDbConnection;
        }

        /// <summary>
        /// SqlBulkInsert
        /// </summary>
        private static bool SqlBulkInsert(DataTable dt, String fullyQualifiedDatabaseObjectName, SqlConnection cnn, SqlTransaction txn)
        {
            SqlBulkCopy bulkCopy = new SqlBulkCopy(cnn, SqlBulkCopyOptions.Default, txn);
            bulkCopy.DestinationTableName = fullyQualifiedDatabaseObjectName;

            SqlBulkCopyColumnMapping map;

            try
            {
                // Each column maps to a destination column of the same name, so every column name
                // in the DataTable must exist in the target table.
                foreach (DataColumn col in dt.Columns)
                {
                    map = new SqlBulkCopyColumnMapping(col.ColumnName, col.ColumnName);
                    bulkCopy.ColumnMappings.Add(map);
                }
                // A timeout of 0 removes the bulk copy time limit, so large loads are not cut off.
                bulkCopy.BulkCopyTimeout = 0;
                bulkCopy.WriteToServer(dt);
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The bulk copy is disposed whether the write succeeded or threw.
                if (bulkCopy != null)
                {
                    ((IDisposable)bulkCopy).Dispose();
                    bulkCopy = null;
                }
            }
        }

        /// <summary>
        /// CreateFromDataTableSQL
        /// </summary>
        private static string CreateFromDataTableSQL(string schemaName,string tableName, DataTable table)
        {
            string sql = string.Format("CREATE TABLE [{0}].[{1}] (\n", schemaName, tableName);
            foreach (DataColumn col in table.Columns)
            {
                 string _type = TableCreator.SQLGetType(col);

                sql += String.Format("[{0}] {1},\n", col.ColumnName, " VARCHAR(max)");
            }
            sql = sql.TrimEnd(new char[] { ',', '\n' }) + "\n";

            if (table.PrimaryKey.Length > 0)
            {
                sql += String.Format("CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED (", tableName);
                foreach (DataColumn col in table.PrimaryKey)
                {
                    sql += String.Format("[{0}],", col.ColumnName);
                }
            }
            sql = sql.TrimEnd(new char[] { ',' }) + ")\n";

            return sql;
        }

        /// <summary>
        /// ExecuteTableSql
        /// </summary>
        private static object ExecuteTableSql(string SQL, SqlConnection cnn, SqlTransaction txn)
        {
            try { 

            SqlCommand cmd = new SqlCommand(SQL, cnn);
            // The command runs inside the caller's transaction, so its effect is undone if the
            // transfer rolls back.
            cmd.Transaction = txn;
            return cmd.ExecuteNonQuery();
            }
            catch (Exception x) { 
                throw x;
            }

        }
        #endregion
        /// <summary>
        /// TransferCompositionData
        /// </summary>
        private static void TransferCompositionData(SqlConnection cnn, string tableName, DataTable source)
        {
            // Everything below, the truncate included, runs in this transaction, so a failed bulk
            // copy leaves the target's old rows in place.
            SqlTransaction txn = cnn.BeginTransaction();

            try
            {
                #region Get the Schema of the target source table to align with incoming values!
                // The WHERE 1 = 0 query returns no rows but fills an empty table with the target's
                // columns and types.
                using (SqlDataAdapter ad = new SqlDataAdapter(string.Format("SELECT * FROM {0} WHERE  1 = 0", tableName), cnn))
                {
                    using (DataSet dataSet = new DataSet())
                    {
                        ad.SelectCommand.Transaction = txn;
                        ad.Fill(dataSet);

                        // Importing each source row into this empty table gives the bulk copy a
                        // table shaped like the target, so its same-name column mappings line up.
                        foreach (DataRow row in source.Rows)
                        {
                            dataSet.Tables[0].ImportRow(row);
                        }

                        //clear off data
                        if (_appendMode == 0)
                        {
                            // With append mode 0, a target holding 500 rows is emptied first and
                            // ends with only the new rows. Any other mode keeps the 500 rows and
                            // adds the new ones.
                            ExecuteTableSql("TRUNCATE TABLE " + _tableName, cnn, txn);
                        }

                        // insert data in bulk
                        SqlBulkInsert(dataSet.Tables[0], _tableName, cnn, txn);

                        // The commit runs only after the truncate and the bulk insert have both
                        // succeeded.
                        txn.Commit();
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                // Rollback undoes the truncate and any partial insert before the exception goes
                // back up.
                txn.Rollback();
                throw;
            }
        }

        #region Public Methods
        /// <summary>
        /// DistributeTableSQL
        /// </summary>
        public static void DistributeTableSQL(DataTable dt, string cnnStr, string tableName, string schemaName)
        {
            SqlConnection cnn = new SqlConnection();
            cnn = GetSqlConnection(cnnStr);

            using (cnn)
            {
                try
                {
                    cnn.Open();
                    // GetSqlConnection set _tableName just above, so it names the table given in
                    // cnnStr.
                    TransferCompositionData(cnn, _tableName, dt);
                }
                catch (Exception e)
                {
                    // Logs the failed distribution under the table name before rethrowing.
                    LoggingManager.LogGalveVoProcess("Distribution", string.Format("Distributed Table:{0}", _tableName)).ProcessFailed(null);
                    throw e;
                }
                finally
                {
                    // The connection is closed in finally and disposed by using, so it is released
                    // on both the success and failure paths.
                    cnn.Close();
                }
            }
        }
        #endregion
    }
}
