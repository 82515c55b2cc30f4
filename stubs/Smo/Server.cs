// Stands in for SQL Server Management Objects (SMO): Server, Database and the database's object
// collections, read from the SQL Server catalog views over the given connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    internal static class Sql
    {
        public static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public static string Quote(string schema, string name)
        {
            return string.IsNullOrEmpty(schema) ? Quote(name) : Quote(schema) + "." + Quote(name);
        }

        public static KeyValuePair<string, object> Parameter(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }
    }

    public class Server
    {
        private readonly ServerConnection _connectionContext;
        private readonly DatabaseCollection _databases;

        public Server(ServerConnection serverConnection)
        {
            _connectionContext = serverConnection;
            _databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext
        {
            get { return _connectionContext; }
        }

        public DatabaseCollection Databases
        {
            get { return _databases; }
        }
    }

    public class DatabaseCollection
    {
        private readonly Server _server;
        private readonly Dictionary<string, Database> _databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        internal DatabaseCollection(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// The database of this name on the server the connection reaches.
        /// </summary>
        public Database this[string name]
        {
            // Any name gives a Database, kept per name, even when the server has no database of
            // that name; SMO's DatabaseCollection gives null for a name it cannot find.
            get
            {
                Database database;
                if (!_databases.TryGetValue(name, out database))
                {
                    database = new Database(_server, name);
                    _databases.Add(name, database);
                }
                return database;
            }
        }
    }

    public class Database
    {
        private readonly Server _parent;
        private readonly string _name;
        private readonly TableCollection _tables;

        public Database(Server server, string name)
        {
            _parent = server;
            _name = name;
            _tables = new TableCollection(this);
            Views = new SchemaObjectCollection<View>(this, "V", (name2, schema) => new View(this, name2, schema, true));
            StoredProcedures = new SchemaObjectCollection<StoredProcedure>(this, "P", (name2, schema) => new StoredProcedure(this, name2, schema, true));
            UserDefinedFunctions = new SchemaObjectCollection<UserDefinedFunction>(this, "FN','IF','TF", (name2, schema) => new UserDefinedFunction(this, name2, schema, true));
            Schemas = new SchemaCollection(this);
        }

        public string Name
        {
            get { return _name; }
        }

        public Server Parent
        {
            get { return _parent; }
        }

        public TableCollection Tables
        {
            get { return _tables; }
        }

        public SchemaObjectCollection<View> Views { get; private set; }

        public SchemaObjectCollection<StoredProcedure> StoredProcedures { get; private set; }

        public SchemaObjectCollection<UserDefinedFunction> UserDefinedFunctions { get; private set; }

        public SchemaCollection Schemas { get; private set; }

        internal void Execute(string sql, params KeyValuePair<string, object>[] parameters)
        {
            _parent.ConnectionContext.ExecuteNonQuery(sql, _name, parameters);
        }

        internal void Query(string sql, Action<IDataRecord> read, params KeyValuePair<string, object>[] parameters)
        {
            _parent.ConnectionContext.ExecuteReader(sql, _name, read, parameters);
        }

        /// <summary>
        /// Runs one T-SQL batch in this database.
        /// </summary>
        public void ExecuteNonQuery(string sql)
        {
            Execute(sql);
        }
    }

    /// <summary>
    /// The user tables of a database, read from sys.tables on first use.
    /// </summary>
    public class TableCollection : IEnumerable<Table>
    {
        private readonly Database _database;
        private List<Table> _tables;

        internal TableCollection(Database database)
        {
            _database = database;
        }

        private List<Table> Tables
        {
            get
            {
                if (_tables == null)
                {
                    List<Table> tables = new List<Table>();
                    _database.Query(
                        "SELECT t.name, s.name FROM sys.tables t JOIN sys.schemas s ON s.schema_id = t.schema_id ORDER BY s.name, t.name",
                        r => tables.Add(new Table(_database, r.GetString(0), r.GetString(1), true)));
                    _tables = tables;
                }
                return _tables;
            }
        }

        /// <summary>
        /// The table of this name in schema dbo, or null.
        /// </summary>
        public Table this[string name]
        {
            // Always looks in schema dbo here; SMO's single-name indexer looks in the database's
            // default schema instead.
            get { return this[name, "dbo"]; }
        }

        /// <summary>
        /// The table of this name and schema, or null.
        /// </summary>
        public Table this[string name, string schema]
        {
            get
            {
                // Names compare ignoring case whatever the database collation; SMO compares by the
                // collation, so in a case-sensitive database it can tell apart names that this
                // stub treats as one.
                return Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(t.Schema, schema, StringComparison.OrdinalIgnoreCase));
            }
        }

        public int Count
        {
            get { return Tables.Count; }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public bool Contains(string name, string schema)
        {
            return this[name, schema] != null;
        }

        internal void Created(Table table)
        {
            if (_tables != null && !_tables.Contains(table))
            {
                _tables.Add(table);
            }
        }

        internal void Dropped(Table table)
        {
            if (_tables != null)
            {
                _tables.Remove(table);
            }
        }

        public IEnumerator<Table> GetEnumerator()
        {
            return Tables.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Views, procedures or functions of a database, looked up in sys.objects by name and schema (in any case, as
    /// SQL Server's default collation compares names).
    /// </summary>
    public class SchemaObjectCollection<T> where T : ScriptSchemaObjectBase
    {
        private readonly Database _database;
        private readonly string _types;
        private readonly Func<string, string, T> _create;

        internal SchemaObjectCollection(Database database, string types, Func<string, string, T> create)
        {
            _database = database;
            _types = types;
            _create = create;
        }

        /// <summary>
        /// The object of this name and schema, or null when the database has none.
        /// </summary>
        public T this[string name, string schema]
        {
            get
            {
                // Queries sys.objects on every lookup and builds a new object each time, so two
                // lookups never give the same instance; SMO's collections hand back one kept
                // object per name.
                bool exists = false;
                _database.Query(
                    "SELECT 1 FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE LOWER(o.name) = LOWER(@name) AND LOWER(s.name) = LOWER(@schema) AND o.type IN ('" + _types + "')",
                    r => exists = true,
                    Sql.Parameter("@name", name), Sql.Parameter("@schema", schema));
                return exists ? _create(name, schema) : null;
            }
        }

        public T this[string name]
        {
            get { return this[name, "dbo"]; }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public bool Contains(string name, string schema)
        {
            return this[name, schema] != null;
        }
    }

    public class SchemaCollection
    {
        private readonly Database _database;

        internal SchemaCollection(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// The schema of this name, or null when the database has none.
        /// </summary>
        public Schema this[string name]
        {
            get
            {
                bool exists = false;
                _database.Query("SELECT 1 FROM sys.schemas WHERE LOWER(name) = LOWER(@name)", r => exists = true, Sql.Parameter("@name", name));
                return exists ? new Schema(_database, name, true) : null;
            }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }
    }
}
