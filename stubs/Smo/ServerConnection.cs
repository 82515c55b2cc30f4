// Stands in for SQL Server Management Objects (SMO): Microsoft.SqlServer.Management.Common, the
// connection SMO objects send their T-SQL over.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common
{
    /// <summary>
    /// Wraps an open (or openable) SqlConnection; every statement runs on it in the database the
    /// calling object belongs to.
    /// </summary>
    public class ServerConnection
    {
        private readonly SqlConnection _connection;

        public ServerConnection(SqlConnection sqlConnection)
        {
            if (sqlConnection == null)
            {
                throw new ArgumentNullException("sqlConnection");
            }
            _connection = sqlConnection;
        }

        public SqlConnection SqlConnectionObject
        {
            get { return _connection; }
        }

        public string DatabaseName
        {
            get { return _connection.Database; }
        }

        private void Prepare(string database)
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            if (!string.IsNullOrEmpty(database) && !string.Equals(_connection.Database, database, StringComparison.OrdinalIgnoreCase))
            {
                _connection.ChangeDatabase(database);
            }
        }

        /// <summary>
        /// Runs one batch in the database; the name/value pairs are bound as parameters.
        /// </summary>
        public void ExecuteNonQuery(string sql, string database, params KeyValuePair<string, object>[] parameters)
        {
            Prepare(database);
            using (SqlCommand command = new SqlCommand(sql, _connection))
            {
                command.CommandTimeout = 0;
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        public void ExecuteNonQuery(string sql)
        {
            ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// Runs a query in the database and hands each row to read.
        /// </summary>
        public void ExecuteReader(string sql, string database, Action<IDataRecord> read, params KeyValuePair<string, object>[] parameters)
        {
            Prepare(database);
            using (SqlCommand command = new SqlCommand(sql, _connection))
            {
                command.CommandTimeout = 0;
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        read(reader);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Thrown for an argument an SMO call cannot take.
    /// </summary>
    public class InvalidArgumentException : Exception
    {
        public InvalidArgumentException() { }

        public InvalidArgumentException(string message) : base(message) { }

        public InvalidArgumentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
