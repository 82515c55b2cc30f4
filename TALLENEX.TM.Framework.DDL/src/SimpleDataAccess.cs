/*
 * Runs SQL against SQL Server with command timeouts set to 0, either directly through one
 * SqlConnection opened when the object is built, or through a fluent builder. The builder gets its
 * connection from configuration, from an attached IDbConnection or from this instance, and returns
 * a Command holding the type, text, optional transaction and queued parameter definitions. Each
 * execution builds a fresh IDbCommand, binds the queued parameters in order, passes it to a
 * strategy delegate and then disposes it. Static strategies turn a command into a scalar, an
 * output parameter, records, a DataTable or a DataSet. SimpleDataAccessHelper adds extension
 * methods that read parameters and format records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using TALLENEX.TM.Framework.DDL.QueryBuilder;

namespace TALLENEX.TM.Framework.DDL
{
    /// <summary>
    /// A simple data access class provinding methods to access the SQL Reader collection
    /// </summary>
    public class SimpleDataAccess : IDisposable
    {
        /// <summary>
        /// Opened by either constructor and closed by Dispose, including a connection the caller
        /// passed in.
        /// </summary>
        private SqlConnection _connection;

        public System.Data.SqlClient.SqlConnection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// Multiline makes ^ and $ match at every line, so only a line holding nothing but GO in
        /// any case matches, with optional surrounding whitespace; splitting "CREATE TABLE A (X
        /// int)\nGO\nSELECT 1" on it gives two batches, while "GOTO" or "x GO" does not match.
        /// </summary>
        private static readonly Regex _sqlScriptSplitRegEx = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static Regex SqlScriptSplitRegEx
        {
            get { return _sqlScriptSplitRegEx; }
        }

        /// <summary>
        /// Create an instance of the SimpleDataAccess object and opens the connection.
        /// </summary>
        /// <param name="connectionString">The database connection string</param>
        public SimpleDataAccess(string connectionString)
        {
            _connection = new SqlConnection(connectionString);
            // Opening here means a bad connection string or an unreachable server throws from the
            // constructor.
            _connection.Open();
        }

        /// <summary>
        /// Create an instance of the SimpleDataAccess object using the supplied DB connection object
        /// </summary>
        /// <param name="connection">The databaee connection to be used by this object</param>
        public SimpleDataAccess(SqlConnection connection)
        {
            _connection = connection;
            // A connection that is already open is reused as it is; otherwise it is opened here,
            // so later calls can assume an open connection.
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        /// <summary>
        /// Executes a query against the target database based on the command text
        /// supplied
        /// </summary>
        /// <param name="query">The SQL Query to be executed</param>
        /// <returns>A <see cref="DataTable"/> object with the results of the query execution</returns>
        public DataTable ExecuteQuery(string query)
        {
            DataTable data = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(query, _connection))
            {
                // A timeout of 0 makes the command wait without limit, so long-running queries are
                // never cut off.
                adapter.SelectCommand.CommandTimeout = 0;
                // The connection is already open, so Fill leaves it open after filling the table.
                adapter.Fill(data);
            }
            return data;
        }

        /// <summary>
        /// Executes the command against the target database 
        /// </summary>
        public void ExecuteNonQuery(string query)
        {
            using (SqlCommand cmd = new SqlCommand(query, this.Connection))
            {
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
            }         
        }

        /// <summary>
        /// Runs each entry as its own command, in list order, and skips entries that are empty or
        /// only whitespace; a null or empty list does nothing. Nothing wraps the batches in a
        /// transaction, so if one throws, the batches before it have already run.
        /// </summary>
        public void ExecuteNonQueryBatches(List<string> queries)
        {
            if (queries == null || queries.Count == 0)
            {
                return;
            }

            // The first entry only seeds the command; the loop sets CommandText again for each
            // entry, including the first.
            using (SqlCommand cmd = new SqlCommand(queries.FirstOrDefault(), this.Connection))
            {
                cmd.CommandTimeout = 0;
                // All is used as a loop here: the lambda always returns true, so every entry is
                // visited.
                queries.All(a =>
                {
                    if (a.Trim().Length > 0)
                    {
                        cmd.CommandText = a;
                        cmd.ExecuteNonQuery();
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Changes the caller's command in place, clearing its timeout and moving it onto this
        /// instance's connection.
        /// </summary>
        public void ExecuteNonQuery(SqlCommand command)
        {
            command.CommandTimeout = 0;
            command.Connection = this.Connection;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes a query against the target database based on the setting of the ExecuteQueryOptions
        /// supplied
        /// </summary>
        /// <param name="query">The Query Options to use</param>
        /// <returns>A <see cref="DataTable"/> object with the results of the query execution</returns>
        public DataTable ExecuteQuery(SelectQueryExpression query)
        {
            // Runs whatever SQL text the expression's ToString produces.
            return ExecuteQuery(query.ToString());
        }

        /// <summary>
        /// To return single values
        /// </summary>
        public object ExecuteScalarQuery(SqlCommand sqlCommand)
        {
            sqlCommand.CommandTimeout = 0;
            sqlCommand.Connection = _connection;
            return sqlCommand.ExecuteScalar();
        }

        /// <summary>
        /// Executes a scalar function such as count, max, min etc against the target database based on the command text
        /// supplied
        /// </summary>
        /// <param name="sqlCommand">The SQL Scalar Query to be executed e.g. Select Count(*) From Entities</param>
        /// <returns>Type Oject to be recast into the correct type for the calling method</returns>
        public object ExecuteScalarQuery(string sqlCommand)
        {
            using (SqlCommand cmd = new SqlCommand(sqlCommand, _connection))
            {
                cmd.CommandTimeout = 0;
                return cmd.ExecuteScalar();
            }
            
        }

        public object ExecuteScalarQuery(SelectQueryExpression selectQueryExpression)
        {
            // Same as the string overload, using the expression's ToString as the SQL text.
            return ExecuteScalarQuery(selectQueryExpression.ToString());
        }

        /// <summary>
        /// Closes the SQL connection
        /// </summary>
        public void Dispose()
        {
            // Closes the connection even when it was supplied by the caller.
            _connection.Close();
        }

        /// <summary>
        /// Fluent builder contracts: a connection yields a command, parameters are added in a
        /// chain, and execution runs either as a non-query or through a strategy delegate that
        /// turns the IDbCommand into a result. Disposing a connection closes its database
        /// connection.
        /// </summary>
        public interface IConnection : IDisposable
        {
            ICommand StoredProcedure(string commandText);
            ICommand StoredProcedure(string commandText, IDbTransaction txn);
            ICommand Statement(string commandText);
            ICommand Statement(string commandTextFormat, params object[] args);
            ICommand Statement(string commandText, IDbTransaction txn);
        }
        /// <summary>
        /// Each With* call and Enlist returns the same command so calls can chain; parameters are
        /// bound in the order they were added. UsingStrategy only wraps the command, and nothing
        /// runs until Execute is called on the result.
        /// </summary>
        public interface ICommand
        {
            ICommand Enlist(IDbTransaction dbTransaction);
            ICommand WithInParameter(string name, DbType type, int size, object value);
            ICommand WithOutParameter(string name, DbType type, int size);
            ICommand WithInOutParameter(string name, DbType type, int size, object value);
            ICommand WithReturnValue(string name, DbType type, int size);
            ICommandExecution<T> UsingStrategy<T>(CommandExecutionStrategy<T> strategy);
            void Execute();
        }
        public interface ICommandExecution<T>
        {
            T Execute();
        }
        public delegate void VoidCommandExecutionStrategy(IDbCommand dbCommand);
        /// <summary>
        /// The strategy gets a fully built command with its parameters bound, and must read
        /// everything it needs before it returns, because the command is disposed right afterwards.
        /// </summary>
        public delegate T CommandExecutionStrategy<T>(IDbCommand dbCommand);
        /// <summary>
        /// Adapts an IDbConnection to IConnection; its Statement and StoredProcedure calls only
        /// build Command objects and do not touch the database.
        /// </summary>
        private class _Connection : IConnection
        {
            public IDbConnection dbConnection
            {
                get;
                set;
            }
            ICommand IConnection.StoredProcedure(string commandText)
            {
                return Command.Create(dbConnection, null, CommandType.StoredProcedure, commandText);
            }
            ICommand IConnection.StoredProcedure(string commandText, IDbTransaction txn)
            {
                return Command.Create(dbConnection, txn, CommandType.StoredProcedure, commandText);
            }
            ICommand IConnection.Statement(string commandText)
            {
                return Command.Create(dbConnection, null, CommandType.Text, commandText);
            }
            ICommand IConnection.Statement(string commandTextFormat, params object[] args)
            {
                // The arguments are formatted into the SQL text, not bound as parameters:
                // Statement("SELECT * FROM {0}", "T") runs "SELECT * FROM T".
                return (this as IConnection).Statement(string.Format(commandTextFormat, args));
            }
            ICommand IConnection.Statement(string commandText, IDbTransaction txn)
            {
                return Command.Create(dbConnection, txn, CommandType.Text, commandText);
            }
            void IDisposable.Dispose()
            {
                // Disposes the wrapped connection, including one supplied through AttachTo.
                dbConnection.Dispose();
            }
        }
        /// <summary>
        /// Holds everything needed to build an IDbCommand but builds one only when executed, so a
        /// single Command can run several times, each time on a fresh IDbCommand with the same
        /// queued parameters.
        /// </summary>
        private class Command : ICommand
        {
            public IDbConnection dbConnection
            {
                get;
                set;
            }
            public IDbTransaction dbTransaction
            {
                get;
                set;
            }
            public CommandType commandType
            {
                get;
                set;
            }
            public string commandText
            {
                get;
                set;
            }
            /// <summary>
            /// Output and ReturnValue definitions leave value at null; only the direction tells the
            /// provider how to use the slot.
            /// </summary>
            private struct ParameterDefinition
            {
                public string name;
                public DbType type;
                public ParameterDirection direction;
                public int size;
                public object value;
            }
            /// <summary>
            /// Has the shape of VoidCommandExecutionStrategy: it just runs the command.
            /// </summary>
            public static void ExecuteNonQuery(IDbCommand dbCommand)
            {
                dbCommand.ExecuteNonQuery();
            }
            public static IEnumerable<IDataRecord> ExecuteDataReader(IDbCommand dbCommand)
            {
                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    yield return reader;
                }
            }
            ICommand ICommand.Enlist(IDbTransaction dbTransaction)
            {
                // Replaces any transaction given when the command was created; the last call wins.
                this.dbTransaction = dbTransaction;
                return this;
            }
            /// <summary>
            /// Definitions are only ever enqueued and never dequeued, so they persist across
            /// executions and keep the order in which they were added.
            /// </summary>
            Queue<ParameterDefinition> parameterDefinitions = new Queue<ParameterDefinition>();
            ICommand ICommand.WithInParameter(string name, DbType type, int size, object value)
            {
                this.parameterDefinitions.Enqueue(new ParameterDefinition()
                {
                    direction = ParameterDirection.Input,
                    name = name,
                    size = size,
                    type = type,
                    value = value
                });
                return this;
            }
            ICommand ICommand.WithOutParameter(string name, DbType type, int size)
            {
                this.parameterDefinitions.Enqueue(new ParameterDefinition()
                {
                    direction = ParameterDirection.Output,
                    name = name,
                    size = size,
                    type = type,
                });
                return this;
            }
            ICommand ICommand.WithInOutParameter(string name, DbType type, int size, object value)
            {
                this.parameterDefinitions.Enqueue(new ParameterDefinition()
                {
                    name = name,
                    size = size,
                    type = type,
                    value = value,
                    direction = ParameterDirection.InputOutput
                });
                return this;
            }
            ICommand ICommand.WithReturnValue(string name, DbType type, int size)
            {
                this.parameterDefinitions.Enqueue(new ParameterDefinition()
                {
                    direction = ParameterDirection.ReturnValue,
                    name = name,
                    size = size,
                    type = type
                });
                return this;
            }
            /// <summary>
            /// Pairs this command with the strategy; each Execute on the result builds and disposes
            /// a new IDbCommand.
            /// </summary>
            ICommandExecution<T> ICommand.UsingStrategy<T>(CommandExecutionStrategy<T> executionStrategy)
            {
                CommandExecution<T> result = new CommandExecution<T>();
                result.command = this;
                result.executionStrategy = executionStrategy;
                return result;
            }
            private class CommandExecution<T> : ICommandExecution<T>
            {
                public Command command
                {
                    get;
                    set;
                }
                public CommandExecutionStrategy<T> executionStrategy
                {
                    get;
                    set;
                }
                T ICommandExecution<T>.Execute()
                {
                    // Forwards to the command's private generic Execute, which builds the
                    // IDbCommand and runs the strategy on it.
                    return command.Execute<T>(executionStrategy);
                }
            }

            void ICommand.Execute()
            {
                // Inside the class this call resolves to the private parameterless Execute, not to
                // this explicit interface member, so it does not recurse.
                this.Execute();
            }
            private T Execute<T>(CommandExecutionStrategy<T> executionStrategy)
            {
                // The command is disposed once the strategy returns, so output parameter values
                // must be read inside the strategy.
                using (IDbCommand dbCommand = this.CreateCommand())
                {
                    return executionStrategy.Invoke(dbCommand);
                }
            }
            private void Execute()
            {
                using (IDbCommand dbCommand = this.CreateCommand())
                {
                    dbCommand.ExecuteNonQuery();
                }
            }
            /// <summary>
            /// Opens the connection only when it is Closed and never closes it; the connection
            /// stays open until the owning IConnection or SimpleDataAccess is disposed.
            /// </summary>
            private IDbCommand CreateCommand()
            {
                // open the connection if it is closed
                if (dbConnection.State == ConnectionState.Closed)
                {
                    dbConnection.Open();
                }
                IDbCommand dbCommand = dbConnection.CreateCommand();
                try
                {
                    dbCommand.CommandType = this.commandType;
                    dbCommand.CommandText = this.commandText;
                    dbCommand.Transaction = this.dbTransaction;
                    // The timeout follows the same rule as the direct methods: 0 means wait
                    // without limit.
                    dbCommand.CommandTimeout = 0; // no timeout

                    Command.BindParameters(dbCommand, this.parameterDefinitions);
                    return dbCommand;
                }
                catch (Exception exception)
                {
                    // If any setup step throws, the half-built command is disposed, and the error
                    // is wrapped with the command text: a failure on "usp_Load" reports "Creating
                    // DbCommand usp_Load" with the original exception inside.
                    dbCommand.Dispose();
                    throw new Exception(string.Format("Creating DbCommand {0}", this.commandText), exception);
                }
            }
            /// <summary>
            /// Enumerates the queue without removing items, so each execution binds the same
            /// definitions again, in their original order.
            /// </summary>
            private static void BindParameters(IDbCommand dbCommand, IEnumerable<ParameterDefinition> parameterDefinitions)
            {
                IDbDataParameter param;
                foreach (ParameterDefinition definition in parameterDefinitions)
                {
                    param = dbCommand.CreateParameter();
                    param.DbType = definition.type;
                    param.ParameterName = definition.name;
                    param.Direction = definition.direction;
                    param.Size = definition.size;
                    param.Value = definition.value;

                    dbCommand.Parameters.Add(param);
                }
            }
            /// <summary>
            /// Stores the settings without opening the connection; the connection is opened later,
            /// in CreateCommand.
            /// </summary>
            public static ICommand Create(IDbConnection dbConnection, IDbTransaction dbTransaction, CommandType commandType, string commandText)
            {
                Command dbCommand = new Command() { dbConnection = dbConnection, dbTransaction = dbTransaction, commandType = commandType, commandText = commandText };

                System.Data.SqlClient.SqlConnection sqlCon = dbConnection as System.Data.SqlClient.SqlConnection;
                if (sqlCon != null)
                {
                    // Only SQL Server connections get the handler, and its body is empty, so
                    // informational messages are received and then ignored.
                    sqlCon.InfoMessage += new System.Data.SqlClient.SqlInfoMessageEventHandler(sqlConnection_InfoMessage);
                }

                return dbCommand;
            }

            private static void sqlConnection_InfoMessage(object sender, System.Data.SqlClient.SqlInfoMessageEventArgs e)
            {

            }



        }

        /// <summary>
        /// Reads the named connection string from the application config; an unknown name gives a
        /// null entry and throws. The connection is not opened here; CreateCommand opens it on
        /// first use, and disposing the returned connection closes it.
        /// </summary>
        public static IConnection ConnectWith(string connectionName)
        {
            string connString = System.Configuration.ConfigurationManager.ConnectionStrings[connectionName].ConnectionString;

            return new _Connection() { dbConnection = new SqlConnection(connString) };

        }

        /// <summary>
        /// Wraps a connection the caller already has; an open connection is used as it is, and
        /// disposing the returned IConnection also disposes this connection.
        /// </summary>
        public static IConnection AttachTo(IDbConnection dbConnection)
        {
            return new _Connection() { dbConnection = dbConnection };
        }

        /// <summary>
        /// Runs the command, then returns the first Output or InputOutput parameter in collection
        /// order; ReturnValue parameters are never picked. When there is no such parameter or its
        /// value is DBNull, it returns default(T). The cast is an unbox, so T must match the stored
        /// type exactly: an int output read as long throws InvalidCastException.
        /// </summary>
        public static T ReturnOutputParameter<T>(IDbCommand dbCommand)
        {
            dbCommand.ExecuteNonQuery();

            var idbParam = dbCommand.Parameters.Cast<IDbDataParameter>().Where(p => p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput).FirstOrDefault();
            if (idbParam != null && !(idbParam.Value is System.DBNull))
            {
                return (T)idbParam.Value;
            }
            return default(T);
        }

        /// <summary>
        /// No rows gives null and SQL NULL gives DBNull, and both return default(T); otherwise the
        /// value is unboxed, so SELECT COUNT(*) must be read as int, not long.
        /// </summary>
        public static T ReturnScalarValue<T>(IDbCommand dbCommand)
        {
            object returnVal = dbCommand.ExecuteScalar();
            if (returnVal != null && returnVal.GetType() != typeof(System.DBNull))
            {
                return (T)returnVal;
            }
            return default(T);
        }

        public static T ReturnScalarValue<T>(IDbCommand dbCommand, IEnumerable<System.Data.SqlClient.SqlParameter> parameters)
        {
            // Adds every given parameter to the command before it runs; All is used as a loop, and
            // its lambda always returns true.
            parameters.All(a =>
                {
                    dbCommand.Parameters.Add(a);
                    return true;
                });

            object returnVal = dbCommand.ExecuteScalar();
            if (returnVal != null && returnVal.GetType() != typeof(System.DBNull))
            {
                return (T)returnVal;
            }
            return default(T);
        }

        /// <summary>
        /// Lazy: the reader opens on the first MoveNext and closes when enumeration ends or the
        /// enumerator is disposed. Every yielded record is the same reader moved forward, so values
        /// must be copied before the next row is read.
        /// </summary>
        public static IEnumerable<IDataRecord> EnumerateDataReader(IDbCommand dbCommand)
        {
            using (IDataReader reader = dbCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return reader;
                }
            }
        }

        /// <summary>
        /// Builds the columns from the reader's names and field types, then copies every row by
        /// ordinal. Only the first result set is read; a query that returns no rows still gives a
        /// table with columns.
        /// </summary>
        public static DataTable ReturnDataTable(IDbCommand dbCommand)
        {
            using (IDataReader reader = dbCommand.ExecuteReader())
            {
                DataTable dataTable = new DataTable();
                dataTable.BeginInit();
                for (int ordinal = 0; ordinal < reader.FieldCount; ordinal++)
                {
                    DataColumn dataColumn = new DataColumn(reader.GetName(ordinal), reader.GetFieldType(ordinal));
                    dataTable.Columns.Add(dataColumn);
                }
                dataTable.EndInit();
                // BeginLoadData and EndLoadData wrap the row copy so notifications and constraint
                // checks are suspended while rows are added.
                dataTable.BeginLoadData();
                while (reader.Read())
                {
                    DataRow dataRow = dataTable.NewRow();
                    for (int ordinal = 0; ordinal < reader.FieldCount; ordinal++)
                    {
                        dataRow[ordinal] = reader.GetValue(ordinal);
                    }
                    dataTable.Rows.Add(dataRow);
                }
                dataTable.EndLoadData();

                return dataTable;
            }
        }

        /// <summary>
        /// The do-while adds a table for the first result set even when it has no rows, then one
        /// more table for each NextResult, so two SELECTs in a batch give two tables in order.
        /// </summary>
        public static DataSet ReturnDataSet(IDbCommand dbCommand)
        {
            using (IDataReader reader = dbCommand.ExecuteReader())
            {
                DataSet dataSet = new DataSet();
                do
                {
                    DataTable dataTable = new DataTable();
                    dataTable.BeginInit();
                    for (int ordinal = 0; ordinal < reader.FieldCount; ordinal++)
                    {
                        DataColumn dataColumn = new DataColumn(reader.GetName(ordinal), reader.GetFieldType(ordinal));
                        dataTable.Columns.Add(dataColumn);
                    }
                    dataTable.EndInit();
                    dataTable.BeginLoadData();
                    while (reader.Read())
                    {
                        DataRow dataRow = dataTable.NewRow();
                        for (int ordinal = 0; ordinal < reader.FieldCount; ordinal++)
                        {
                            dataRow[ordinal] = reader.GetValue(ordinal);
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                    dataTable.EndLoadData();
                    dataSet.Tables.Add(dataTable);
                }
                while (reader.NextResult());
                return dataSet;
            }
        }

        /// <summary>
        /// These builders share this instance's connection, which is already open, and Dispose on
        /// this object, not on any IConnection, is what closes it.
        /// </summary>
        public ICommand StoredProcedure(string commandText)
        {
            return Command.Create(this.Connection, null, CommandType.StoredProcedure, commandText);
        }
        public ICommand StoredProcedure(string commandText, IDbTransaction txn)
        {
            return Command.Create(this.Connection, txn, CommandType.StoredProcedure, commandText);
        }
        public ICommand Statement(string commandText)
        {
            return Command.Create(this.Connection, null, CommandType.Text, commandText);
        }
        public ICommand Statement(string commandTextFormat, params object[] args)
        {
            // Formats the arguments into the SQL text, as the IConnection overload does, rather
            // than binding them as parameters.
            return this.Statement(string.Format(commandTextFormat, args));
        }
        public ICommand Statement(string commandText, IDbTransaction txn)
        {
            return Command.Create(this.Connection, txn, CommandType.Text, commandText);
        }
    }

    public static class SimpleDataAccessHelper
    {
        public static T ParameterValue<T>(this IDbCommand cmd, string name)
        {
            IDbDataParameter idbParam = cmd.Parameters[name] as IDbDataParameter;
            if (!(idbParam.Value is System.DBNull))
            {
                return (T)idbParam.Value;
            }
            return default(T);
        }
        public static T Execute<T>(this SimpleDataAccess.ICommandExecution<T> execution)
        {
            // Forwards to the execution's own Execute; this is where a configured command actually
            // runs against the database.
            return execution.Execute();
        }

        /// <summary>
        /// Enumerating the records consumes them, and for EnumerateDataReader this runs the reader.
        /// Two rows (1,"a") and (2,"b") give "====&gt;", then "1:a:" and "2:b:" on their own lines,
        /// then "====&lt; 2".
        /// </summary>
        public static string Trace(this IEnumerable<IDataRecord> datarecords)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("====>");
            int iRows = 0;
            foreach (IDataRecord dataRecord in datarecords)
            {
                for (int iColumn = 0; iColumn < dataRecord.FieldCount; iColumn++)
                {
                    result.Append(dataRecord[iColumn].ToString());
                    result.Append(":");
                }
                iRows++;
                result.AppendLine();
            }
            result.Append("====< ");
            result.Append(iRows);
            result.AppendLine();
            return result.ToString();
        }

        /// <summary>
        /// A lazy projection: each item is converted only when it is enumerated, for example
        /// records.Cast(r =&gt; r.GetInt32(0)) reads each row as it goes. Because it has two type
        /// arguments, it does not clash with Enumerable.Cast&lt;T&gt;.
        /// </summary>
        public static IEnumerable<TResult> Cast<T1, TResult>(this IEnumerable<T1> lhs, Func<T1, TResult> convert)
        {
            foreach (T1 item in lhs)
            {
                yield return convert(item);
            }
        }
        /// <summary>
        /// A plain unbox cast: a type mismatch rethrows the InvalidCastException unchanged, and a
        /// null value with a non-nullable value type T throws NullReferenceException.
        /// </summary>
        public static T UnboxValue<T>(this object boxedValue)
        {
            try
            {
                return (T)boxedValue;
            }
            catch (InvalidCastException)
            {

                throw;
            }
        }
    }
}
