/*
 * Runs a stored procedure and returns the first row of its first result set as an object array, or
 * null when no row comes back. The procedure is called with no SQL parameters: entry 0 of the list
 * must be the connection string and entry 1 the procedure name. Further entries are not sent to
 * the command.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Framework.LogicEngine {
    internal static class SqlExecute {
        internal static object ExecuteStoredProcedure(LogicRule rule, IList<object> parameters) {
            return ExecuteSql(parameters, CommandType.StoredProcedure);
        }

        internal static object ExecuteStoredProcedure(IList<object> parameters) {
            parameters[0].ToString();
            return ExecuteSql(parameters, CommandType.StoredProcedure);
        }

        private static object ExecuteSql(IList<object> parameters, CommandType commandType) {
            object ret = null;
            string connectionString = (string)parameters[0];
            // The nested using blocks dispose the reader, the command and then the connection,
            // including when an exception is thrown.
            using (SqlConnection myConnection = new SqlConnection(connectionString))
            {
                myConnection.Open();
                using (SqlCommand myCommand = new SqlCommand((string)parameters[1], myConnection))
                {
                    myCommand.CommandType = commandType;
                    using (SqlDataReader r = myCommand.ExecuteReader())
                    {
                        // Only the first row is read; the remaining rows are discarded when the
                        // reader is disposed.
                        if (r.Read())
                        {
                            // Fills the array in column order. Database NULLs arrive as
                            // DBNull.Value rather than null.
                            object[] rowValues = new object[r.FieldCount]; r.GetValues(rowValues);
                            ret = rowValues;
                        }
                    }
                }
            }
            return ret;
        }
    }
}
