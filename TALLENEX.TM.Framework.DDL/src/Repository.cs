/*
 * Represents one repository record, with its ID, name and connection string, together with its
 * schemas, and runs SQL against that database. Connection lazily creates one SqlConnection, or
 * uses the data context's connection when no connection string is available. It reopens the
 * connection whenever it is closed or broken, and every Execute method runs through it. Schemas is
 * built on first access, and RefreshReferencedCollections discards it so that the next access
 * rebuilds it. In connected mode, Delete clears the schemas before queuing the repository record
 * for deletion.
 */
namespace TALLENEX.TM.Framework.DDL
{
    using TALLENEX.TM.Framework.DDL.QueryBuilder;
    using TALLENEX.TM.Framework.Metadata.Repository;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    public class Repository : DDLObject<_repository>
    {
        /// <summary>
        /// Together with the next two fields, backs the properties only in disconnected mode.
        /// </summary>
        private long _repositoryID;
        private string _repositoryName;
        private SchemaCollection _schemas;
        private string _connectionString;
        /// <summary>
        /// A single cached connection shared by every Execute method on this instance.
        /// </summary>
        private System.Data.SqlClient.SqlConnection _connection;

        public override void Delete()
        {
            if (!_isDisconnected)
            {
                // The schemas are cleared before the repository record itself is queued for
                // deletion.
                this.Schemas.Clear();
                this.DDLObjectManager.DataContext._repositories.DeleteOnSubmit(_data);
            }
        }

        public override IMetadataObject CreateData()
        {
            return new _repository();
        }

        public override DDLObject<_repository> Clone(bool isDisconnected)
        {
            var repo = this._ddl.Create<Repository>(isDisconnected);
            repo.RepositoryName = this.RepositoryName;
            // Reads the raw field or record value rather than the ConnectionString getter, so a
            // null record value stays null instead of taking the manager's default.
            repo.ConnectionString = _isDisconnected ? _connectionString : _data.connection_string;
            // The schemas are cloned in the requested mode and replace the new repository's
            // collection.
            repo.Schemas = (SchemaCollection)this.Schemas.Clone(isDisconnected);
            return repo;
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            LoadDisconnected((_repository)data);
        }

        public void LoadDisconnected(_repository data)
        {
            this._repositoryID = data.repository_id;
            this._repositoryName = data.repository_name;
            // Schemas are not loaded here; they are built on first access.
            this._connectionString = data.connection_string;
        }

        public override long ID
        {
            get { return this.RepositoryID; }
        }
        public override string Name
        {
            get { return this.RepositoryName; }
        }
        public override string Label
        {
            get { return Name; }
        }

        public long RepositoryID
        {
            get
            {
                return _isDisconnected ? _repositoryID : _data.repository_id;
            }
            set
            {
                if (_isDisconnected)
                {
                    this._repositoryID = value;
                }
                else
                {
                    _data.repository_id = value;
                }
            }
        }
        public string RepositoryName
        {
            get
            {
                return _isDisconnected ? _repositoryName : _data.repository_name;
            }
            set
            {
                if (_isDisconnected)
                {
                    this._repositoryName = value;
                }
                else
                {
                    _data.repository_name = value;
                }
            }
        }
        public string ConnectionString
        {
            get
            {
                // Because ?: binds looser than ??, the manager fallback applies only in connected
                // mode. A disconnected instance returns its field as is, which may be null.
                return _isDisconnected ? _connectionString : _data.connection_string ?? this._ddl.ConnectionString;
            }
            set
            {
                if (_isDisconnected)
                {
                    _connectionString = value;
                }
                else
                {
                    _data.connection_string = value;
                }
            }
        }

        public override void RefreshReferencedCollections()
        {
            base.RefreshReferencedCollections();
            // Dropping the cached collection makes the next Schemas access rebuild it in the
            // current mode.
            _schemas = null;
        }

        public SchemaCollection Schemas
        {
            get
            {
                if (this._schemas == null)
                {
                    this._schemas = new SchemaCollection(this, this.DDLObjectManager, _isDisconnected);
                }
                return this._schemas;
            }
            set
            {
                this._schemas = value;
            }
        }

        public System.Data.SqlClient.SqlConnection Connection
        {
            get
            {
                if (this._connection == null)
                {
                    // A null connection string means the data context's connection is used; the
                    // cast throws if that connection is not a SqlConnection.
                    if (ConnectionString == null)
                    {
                        _connection = (System.Data.SqlClient.SqlConnection)_ddl.DataContext.Connection;
                    }
                    else
                    {
                        this._connection = new System.Data.SqlClient.SqlConnection(ConnectionString);
                    }
                }

                // Checked on every access, so callers get an open connection even after it was
                // closed.
                if (this._connection.State == ConnectionState.Broken || this._connection.State == ConnectionState.Closed)
                {
                    this._connection.Open();
                }

                return this._connection;
            }

        }

        public DataTable ExecuteQuery(SelectQueryExpression query)
        {
            return ExecuteQuery(query.ToString());
        }
        public DataTable ExecuteQuery(string query)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter sda = new SqlDataAdapter(query, this.Connection))
            {
                // A timeout of 0 removes the command time limit in SqlClient.
                sda.SelectCommand.CommandTimeout = 0;
                sda.Fill(dt);
            }
            return dt;
        }
        public DbCommand ExecuteStatement(string statement, int timeout)
        {
            var cmd = new SqlCommand(statement, this.Connection);
            cmd.CommandTimeout = timeout;
            // Returns the command rather than the affected-row count, so callers can inspect it
            // after execution.
            var ret = cmd.ExecuteNonQuery();
            return cmd;
        }
        public object ExecuteScalarQuery(SqlCommand sqlCommand)
        {
            sqlCommand.Connection = Connection;
            return sqlCommand.ExecuteScalar();
        }
        public DbDataReader ExecuteReaderQuery(string statement)
        {
            // Uses a timeout of 0, meaning no time limit.
            return ExecuteReaderQuery(statement, 0);
        }
        public DbDataReader ExecuteReaderQuery(string statement, int timeout)
        {
            var cmd = new SqlCommand(statement, this.Connection);
            cmd.CommandTimeout = timeout;
            // The reader holds the shared connection, so another command on it may fail while the
            // reader is still open.
            return cmd.ExecuteReader();
        }
        public SqlDataReader ExecuteReaderQuery(SqlCommand sqlCommand)
        {
            sqlCommand.CommandTimeout = 0;
            sqlCommand.Connection = Connection;
            // Uses the caller's command but overrides its connection and sets no time limit.
            return sqlCommand.ExecuteReader();
        }
        public DbCommand ExecuteStatement(StatementExpression statement)
        {
            var cmd = new SqlCommand(statement.Statement, this.Connection);
            foreach (Attribute outputParm in statement.OutputParameters)
            {
                // Each output attribute becomes a BigInt output parameter named "@" plus its
                // DatabaseObjectName, for example "@OrderId". Its value can be read from the
                // returned command after execution.
                var parm = cmd.Parameters.Add(String.Format("@{0}", outputParm.DatabaseObjectName), System.Data.SqlDbType.BigInt);
                parm.Direction = ParameterDirection.Output;
            }
            var ret = cmd.ExecuteNonQuery();
            return cmd;
        }

    }
}
