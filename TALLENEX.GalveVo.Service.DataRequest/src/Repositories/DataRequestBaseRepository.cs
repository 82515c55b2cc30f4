using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.DataRequest.Repositories
{
    /// <summary>
    /// DataRequestBaseRepository
    /// </summary>
    internal class DataRequestBaseRepository
    {
        private SqlConnection _connection;
        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequestBaseRepository"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public DataRequestBaseRepository(SqlConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequestBaseRepository"/> class.
        /// </summary>
        public DataRequestBaseRepository()
        {
            // Opens a separate connection from the default connection string, which this
            // repository owns.
            _connection = new SqlConnection(DDLService.GetDefaultConnectionString());
        }

        /// <summary>
        /// Return a single object to access object properties.
        /// </summary>
        /// <typeparam name="T">Simple object</typeparam>
        /// <param name="dr">Data reader from stored procedure result</param>
        /// <returns>Generic object</returns>
        protected virtual T UniqueResult<T>(IDataReader dr) where T : DataRequestBase
        {
            var result = MapDataToObject<T>(dr);

            // Gives the first mapped row, or null when there are no rows.
            return result.Count > 0 ? result[0] : default(T);
        }
        /// <summary>
        /// Maps data to list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr">The dr.</param>
        /// <returns></returns>
        protected virtual IList<T> ToList<T>(IDataReader dr) where T : DataRequestBase
        {
            return MapDataToObject<T>(dr); 
        }

        protected string ToCSV(IDataReader dr)
        {
            var result = new StringBuilder();
            while (dr.Read())
            {
                for (var i = 0; i < dr.FieldCount; i++)
                {
                    result.Append(dr.GetValue(i).ToString());
                    // A comma goes between values but not after the last one in a row; for values
                    // 1, 2, 3 this gives "1,2,3".
                    if (i < dr.FieldCount && i != dr.FieldCount - 1)
                    {
                        result.Append(',');
                    }
                }
                result.AppendLine();// new line
            }

            return result.ToString();
        }

        /// <summary>
        /// The commandType argument is ignored, so every command runs as plain text.
        /// </summary>
        protected virtual object ExecuteScalarQuery(string cmdtext, CommandType commandType, params SqlParameter[] queryParams)
        {
            // The connection is opened on demand and never closed here; the connection's owner has
            // to close it.
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            var cmd = new SqlCommand(cmdtext, _connection);            
            cmd.Parameters.AddRange(queryParams);
            return cmd.ExecuteScalar();
        }

        protected virtual IDataReader ExecuteReader(string cmdtext, CommandType commandType, params SqlParameter[] queryParams)
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            var cmd = new SqlCommand(cmdtext, _connection);
            cmd.Parameters.AddRange(queryParams);
            // Only one reader can be open on a connection unless multiple active result sets are
            // enabled, so callers must dispose this reader before the next query.
            return cmd.ExecuteReader();
        }
        
        /// <summary>
        /// Maps data to object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr">The dr.</param>
        /// <returns></returns>
        protected virtual IList<T> MapDataToObject<T>(IDataReader dr) where T : DataRequestBase
        {
            var result = new List<T>();

            while (dr.Read())
            {
                // T needs a public parameterless constructor.
                var rowItem = Activator.CreateInstance<T>();
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    string col = dr.GetName(i);
                    object value = dr.GetValue(i);

                    rowItem = MapDataRow(rowItem, col, value);
                }

                result.Add(rowItem);
            }

            return result;
        }

        /// <summary>
        /// Maps data column to property
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rowItem"></param>
        /// <param name="col"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual T MapDataRow<T>(T rowItem, string col, object value) where T : DataRequestBase
        {
            // Columns are matched to properties by exact name; columns with no matching property
            // are skipped. A DBNull value or a type that does not match throws in SetValue.
            PropertyInfo propInfo = typeof(T).GetProperty(col);
            if (propInfo != null)
            {
                propInfo.SetValue(rowItem, value, null);
            }
            return rowItem;
        }
    }
}
