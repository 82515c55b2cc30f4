// Stands in for SQL Server: one client connection's state on the PostgreSQL side — the database in use, the open
// transaction, SET NOCOUNT, @@ROWCOUNT — and the running of translated statements, with PostgreSQL errors reported
// under SQL Server's error numbers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Npgsql;
using Npgsql.TypeHandlers;
using Npgsql.TypeMapping;

namespace SqlServerStandIn
{
    /// <summary>
    /// Maps each SQL Server database to its own lower-cased PostgreSQL database, which is prepared
    /// once per process with a setup script and an index of names in their original case; result
    /// columns are renamed from that index. Statements arrive already translated. Execute and Query
    /// run them on the session's one connection, and every PostgreSQL error passes through
    /// Translate, which also marks an open transaction as failed. Begin, Commit and Rollback keep a
    /// nesting count over a single PostgreSQL transaction and report its start and end to the
    /// client through the writer.
    /// </summary>
    public class Variable
    {
        public string Name;
        public SqlType Type;
        public object Value = DBNull.Value;
        /// <summary>For a table variable: the PostgreSQL temporary table that holds its rows.</summary>
        public string TableName;
        /// <summary>For a parameter of a function being created: the PostgreSQL text that stands for it.</summary>
        public string Reference;
    }

    /// <summary>The variables of one batch or procedure call.</summary>
    public class Frame
    {
        public readonly Dictionary<string, Variable> Variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> TempTables = new List<string>();
        public SqlError CaughtError;
        public int ReturnValue;
        public string ProcedureName = string.Empty;
        public int Depth;

        public Variable Find(string name)
        {
            Variable v;
            return this.Variables.TryGetValue(name, out v) ? v : null;
        }
    }

    public class Session
    {
        public const string ServerName = "GALVEVO-SQL";
        public static string PgConnectionString = "Host=127.0.0.1;Port=5432;Username=sqlserver;Password=sqlserver";

        private static readonly object SetupLock = new object();
        private static readonly HashSet<string> Prepared = new HashSet<string>();
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> NameMaps = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
        // Per database: per table (its name without schema, lower case) its columns as its definition wrote them.
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, string>>> ColumnMaps = new ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, string>>>();
        private static readonly ConcurrentDictionary<string, ProcedureDefinition> ParsedProcedures = new ConcurrentDictionary<string, ProcedureDefinition>();
        private static long transactionCounter;

        public string Database;
        public string LoginDatabase;
        public NpgsqlConnection Pg;
        public int TranCount;
        public bool TranFailed;
        public bool NoCount;
        public long RowCount;
        public int Spid;
        public string Login = string.Empty;
        public TdsWriter Writer;
        private long transactionId;

        static Session()
        {
            // PgSetup's sql_variant is read as text: SqlType.FromVariant finds the base type in it.
            NpgsqlConnection.GlobalTypeMapper.AddMapping(new NpgsqlTypeMappingBuilder { PgTypeName = "sql_variant", TypeHandlerFactory = new TextHandlerFactory() }.Build());
        }

        public Session(int spid)
        {
            this.Spid = spid;
        }

        private static string PgName(string database)
        {
            return database.ToLowerInvariant();
        }

        private static NpgsqlConnection Open(string pgDatabase)
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder(PgConnectionString);
            b.Database = pgDatabase;
            b.Pooling = false;
            b.Enlist = false;
            b.SearchPath = "dbo,public";
            b.CommandTimeout = 0;
            NpgsqlConnection c = new NpgsqlConnection(b.ConnectionString);
            c.Open();
            return c;
        }

        private static void RunScript(NpgsqlConnection c, string sql)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Opens the PostgreSQL database standing for a SQL Server database; master and tempdb always exist.</summary>
        public void Connect(string database)
        {
            if (string.IsNullOrEmpty(database))
                database = "master";
            NpgsqlConnection c;
            try
            {
                c = Open(PgName(database));
            }
            catch (PostgresException e) when (e.SqlState == "3D000")
            {
                if (!database.Equals("master", StringComparison.OrdinalIgnoreCase) && !database.Equals("tempdb", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11, 1);
                CreatePgDatabase(database);
                c = Open(PgName(database));
            }
            Prepare(c, PgName(database));
            if (this.Pg != null)
                this.Pg.Dispose();
            this.Pg = c;
            this.Database = database;
        }

        private static void CreatePgDatabase(string database)
        {
            using (NpgsqlConnection admin = Open("postgres"))
            {
                try
                {
                    RunScript(admin, "CREATE DATABASE \"" + PgName(database).Replace("\"", "\"\"") + "\"");
                }
                catch (PostgresException e) when (e.SqlState == "42P04")
                {
                    throw new SqlError(1801, "Database '" + database + "' already exists. Choose a different database name.");
                }
            }
        }

        /// <summary>Once per database and process: the schemas, views and functions through which PostgreSQL answers T-SQL.</summary>
        private static void Prepare(NpgsqlConnection c, string pgDatabase)
        {
            lock (SetupLock)
            {
                if (Prepared.Contains(pgDatabase))
                    return;
                RunScript(c, PgSetup.Script);
                c.ReloadTypes();
                ConcurrentDictionary<string, string> names = NameMaps.GetOrAdd(pgDatabase, k => new ConcurrentDictionary<string, string>());
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT lower_name, name FROM standin.names", c))
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        names[r.GetString(0)] = r.GetString(1);
                        AddColumn(pgDatabase, r.GetString(0), r.GetString(1));
                    }
                }
                Prepared.Add(pgDatabase);
            }
        }

        public void CreateDatabase(string name)
        {
            CreatePgDatabase(name);
            using (NpgsqlConnection c = Open(PgName(name)))
                Prepare(c, PgName(name));
        }

        public void DropDatabase(string name)
        {
            // Only this session's own database is refused here, and DROP DATABASE WITH (FORCE)
            // then ends any other connections to it. SQL Server instead refuses with error 3702
            // while any connection is using the database.
            if (string.Equals(name, this.Database, StringComparison.OrdinalIgnoreCase))
                throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
            using (NpgsqlConnection admin = Open("postgres"))
            {
                try
                {
                    RunScript(admin, "DROP DATABASE \"" + PgName(name).Replace("\"", "\"\"") + "\" WITH (FORCE)");
                }
                catch (PostgresException e) when (e.SqlState == "3D000")
                {
                    throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.", 11, 1);
                }
            }
            lock (SetupLock)
            {
                Prepared.Remove(PgName(name));
                ConcurrentDictionary<string, string> names;
                ConcurrentDictionary<string, ConcurrentDictionary<string, string>> columns;
                NameMaps.TryRemove(PgName(name), out names);
                ColumnMaps.TryRemove(PgName(name), out columns);
            }
        }

        public void Use(string name)
        {
            string old = this.Database;
            if (this.TranCount > 0)
                this.Rollback();
            this.Connect(name);
            this.Writer.EnvChange(1, this.Database, old);
            this.Writer.Message(new SqlError(5701, "Changed database context to '" + this.Database + "'.", 0, 1), true, ServerName);
        }

        /// <summary>sp_reset_connection: what a pooled connection forgets before its next user.</summary>
        public void Reset()
        {
            if (this.TranCount > 0)
            {
                RunScript(this.Pg, "ROLLBACK");
                this.TranCount = 0;
                this.TranFailed = false;
            }
            RunScript(this.Pg, "DISCARD TEMP");
            this.NoCount = false;
            if (!string.Equals(this.Database, this.LoginDatabase, StringComparison.OrdinalIgnoreCase))
                this.Connect(this.LoginDatabase);
        }

        // ------------------------------------------------------------------ names

        public void RememberName(string name)
        {
            this.RememberName(name, name.ToLowerInvariant());
        }

        /// <summary>A column as its table's CREATE TABLE spelled it, kept under "schema.table.column" (lower case): SQL Server
        /// gives a table's columns in their own case (SqlBulkCopy matches its column mappings to them exactly).</summary>
        public void RememberColumn(string table, string column)
        {
            string[] n = SplitProcedureName(table);
            this.RememberName(column, n[0] + "." + n[1] + "." + column.ToLowerInvariant());
            AddColumn(PgName(this.Database), n[0] + "." + n[1] + "." + column.ToLowerInvariant(), column);
        }

        /// <summary>A column of the table as its CREATE TABLE spelled it, else as ColumnName gives it.</summary>
        public string TableColumnName(string table, string pgName)
        {
            string[] n = SplitProcedureName(table);
            ConcurrentDictionary<string, string> names;
            string name;
            if (NameMaps.TryGetValue(PgName(this.Database), out names) && names.TryGetValue(n[0] + "." + n[1] + "." + pgName, out name))
                return name;
            return this.ColumnName(pgName, null);
        }

        private void RememberName(string name, string lower)
        {
            ConcurrentDictionary<string, string> names = NameMaps.GetOrAdd(PgName(this.Database), k => new ConcurrentDictionary<string, string>());
            string known;
            if (names.TryGetValue(lower, out known) && known == name)
                return;
            names[lower] = name;
            using (NpgsqlCommand cmd = new NpgsqlCommand("INSERT INTO standin.names (lower_name, name) VALUES (@l, @n) ON CONFLICT (lower_name) DO UPDATE SET name = excluded.name", this.Pg))
            {
                cmd.Parameters.AddWithValue("l", lower);
                cmd.Parameters.AddWithValue("n", name);
                cmd.ExecuteNonQuery();
            }
        }

        // Indexes a column remembered under "schema.table.column" by its table's name (without schema).
        private static void AddColumn(string pgDatabase, string key, string column)
        {
            string[] parts = key.Split('.');
            if (parts.Length != 3)
                return;
            ColumnMaps.GetOrAdd(pgDatabase, k => new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>())
                .GetOrAdd(parts[1], k => new ConcurrentDictionary<string, string>())[parts[2]] = column;
        }

        /// <summary>The columns of the table (named without schema) as its definition wrote them, by their lower-case names; null for
        /// a table not made through the stand-in.</summary>
        public IDictionary<string, string> TableColumns(string table)
        {
            ConcurrentDictionary<string, ConcurrentDictionary<string, string>> tables;
            ConcurrentDictionary<string, string> columns;
            return ColumnMaps.TryGetValue(PgName(this.Database), out tables) && tables.TryGetValue(table.ToLowerInvariant(), out columns) ? columns : null;
        }

        /// <summary>A result column's name as the statement (or the table's definition) wrote it.</summary>
        public string ColumnName(string pgName, Dictionary<string, string> statementNames)
        {
            if (pgName == "?column?")
                return string.Empty;
            string name;
            if (statementNames != null && statementNames.TryGetValue(pgName, out name))
                return name;
            ConcurrentDictionary<string, string> names;
            if (NameMaps.TryGetValue(PgName(this.Database), out names) && names.TryGetValue(pgName, out name))
                return name;
            return pgName;
        }

        // ------------------------------------------------------------------ procedures

        private static string[] SplitProcedureName(string name)
        {
            List<Token> tokens = Lexer.Tokenize(name);
            List<string> parts = new List<string>();
            foreach (Token t in tokens)
            {
                if (t.IsName)
                    parts.Add(t.Value);
                else if (t.IsOp(".") && parts.Count > 0 && tokens.IndexOf(t) > 0 && tokens[tokens.IndexOf(t) - 1].IsOp("."))
                    parts.Add("dbo");
            }
            string proc = parts[parts.Count - 1];
            string schema = parts.Count > 1 ? parts[parts.Count - 2] : "dbo";
            return new[] { schema.ToLowerInvariant(), proc.ToLowerInvariant() };
        }

        public void CreateProcedure(CreateProcedureStmt s)
        {
            string schema = (s.Schema ?? "dbo").ToLowerInvariant();
            string name = s.Name.ToLowerInvariant();
            using (NpgsqlCommand check = new NpgsqlCommand("SELECT count(*) FROM pg_namespace WHERE nspname = @s", this.Pg))
            {
                check.Parameters.AddWithValue("s", schema);
                if (Convert.ToInt64(check.ExecuteScalar()) == 0)
                    throw new SqlError(2760, "The specified schema name \"" + schema + "\" either does not exist or you do not have permission to use it.");
            }
            string sql;
            if (s.Mode == "CREATE")
                sql = "INSERT INTO standin.procedures (schema_name, name, definition) VALUES (@s, @n, @d)";
            else if (s.Mode == "ALTER")
                sql = "UPDATE standin.procedures SET definition = @d WHERE schema_name = @s AND name = @n";
            else
                sql = "INSERT INTO standin.procedures (schema_name, name, definition) VALUES (@s, @n, @d) ON CONFLICT (schema_name, name) DO UPDATE SET definition = excluded.definition";
            if (s.Mode == "CREATE" && this.ObjectExists(schema, name))
                throw new SqlError(2714, "There is already an object named '" + s.Name + "' in the database.");
            int n = this.RunAdmin(sql, schema, name, s.Definition);
            if (n == 0)
                throw new SqlError(208, "Invalid object name '" + s.Name + "'.");
        }

        /// <summary>
        /// An inline table-valued function becomes a PostgreSQL SQL function of its translated query; the columns it
        /// returns and their types are those PostgreSQL gives the query with its parameters as typed NULLs. A scalar
        /// function becomes a PostgreSQL SQL function returning its query's value.
        /// </summary>
        public void CreateFunction(CreateFunctionStmt s)
        {
            string schema = (s.Schema ?? "dbo").ToLowerInvariant();
            string name = s.Name.ToLowerInvariant();
            if (s.Mode == "CREATE" && this.ObjectExists(schema, name))
                throw new SqlError(2714, "There is already an object named '" + s.Name + "' in the database.");
            Frame probe = new Frame();
            Frame body = new Frame();
            List<string> parameters = new List<string>();
            foreach (ProcedureParameter p in s.Parameters)
            {
                string pgName = "\"" + p.Name.ToLowerInvariant() + "\"";
                probe.Variables[p.Name] = new Variable { Name = p.Name, Type = p.Type, Reference = "CAST(NULL AS " + p.Type.PgType + ")" };
                body.Variables[p.Name] = new Variable { Name = p.Name, Type = p.Type, Reference = pgName };
                parameters.Add(pgName + " " + p.Type.PgType);
            }
            Translation query = new Translator(this, body).Translate(s.Select);
            List<string> columns = new List<string>();
            try
            {
                if (s.ReturnType != null)
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(string.Format("CREATE {0} FUNCTION \"{1}\".\"{2}\"({3}) RETURNS {4} LANGUAGE sql STABLE AS $standin$ SELECT ({5}) $standin$",
                        s.Mode == "CREATE" ? string.Empty : "OR REPLACE", schema, name, string.Join(", ", parameters), s.ReturnType.PgType, query.Sql), this.Pg))
                        cmd.ExecuteNonQuery();
                    return;
                }
                string probeSql = new Translator(this, probe).Translate(s.Select).Sql;
                using (NpgsqlCommand cmd = new NpgsqlCommand("CREATE TEMP VIEW \"#standin_function\" AS " + probeSql, this.Pg))
                    cmd.ExecuteNonQuery();
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT quote_ident(attname) || ' ' || format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = '\"#standin_function\"'::regclass AND attnum > 0 ORDER BY attnum", this.Pg))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(reader.GetString(0));
                }
                using (NpgsqlCommand cmd = new NpgsqlCommand("DROP VIEW \"#standin_function\"", this.Pg))
                    cmd.ExecuteNonQuery();
                string sql = string.Format(
                    "CREATE {0} FUNCTION \"{1}\".\"{2}\"({3}) RETURNS TABLE ({4}) LANGUAGE sql STABLE AS $standin$ {5} $standin$",
                    s.Mode == "CREATE" ? string.Empty : "OR REPLACE", schema, name, string.Join(", ", parameters), string.Join(", ", columns), query.Sql);
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, this.Pg))
                    cmd.ExecuteNonQuery();
            }
            catch (PostgresException e)
            {
                throw this.Translate(e);
            }
        }

        private bool ObjectExists(string schema, string name)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT count(*) FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE s.name = @s AND o.name = @n", this.Pg))
            {
                cmd.Parameters.AddWithValue("s", schema);
                cmd.Parameters.AddWithValue("n", name);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        private int RunAdmin(string sql, string schema, string name, string definition)
        {
            try
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, this.Pg))
                {
                    cmd.Parameters.AddWithValue("s", schema);
                    cmd.Parameters.AddWithValue("n", name);
                    if (definition != null)
                        cmd.Parameters.AddWithValue("d", definition);
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (PostgresException e)
            {
                throw this.Translate(e);
            }
        }

        public void DropProcedure(DropProcedureStmt s)
        {
            foreach (string[] n in s.Names)
            {
                int count = this.RunAdmin("DELETE FROM standin.procedures WHERE schema_name = @s AND name = @n", (n[0] ?? "dbo").ToLowerInvariant(), n[1].ToLowerInvariant(), null);
                if (count == 0 && !s.IfExists)
                    throw new SqlError(3701, "Cannot drop the procedure '" + n[1] + "', because it does not exist or you do not have permission.", 11, 1);
            }
        }

        /// <summary>The stored procedure of that (one- to three-part) name, or null.</summary>
        public ProcedureDefinition FindProcedure(string name)
        {
            string[] parts = SplitProcedureName(name);
            string definition;
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT definition FROM standin.procedures WHERE schema_name = @s AND name = @n", this.Pg))
            {
                cmd.Parameters.AddWithValue("s", parts[0]);
                cmd.Parameters.AddWithValue("n", parts[1]);
                try
                {
                    definition = cmd.ExecuteScalar() as string;
                }
                catch (PostgresException e)
                {
                    throw this.Translate(e);
                }
            }
            if (definition == null)
                return null;
            return ParsedProcedures.GetOrAdd(definition, Parser.ParseProcedure);
        }

        // ------------------------------------------------------------------ transactions

        private byte[] TransactionDescriptor
        {
            get { return BitConverter.GetBytes(this.transactionId); }
        }

        public byte[] CurrentDescriptor
        {
            get { return this.TranCount > 0 ? this.TransactionDescriptor : new byte[8]; }
        }

        public void Begin()
        {
            if (this.TranCount == 0)
            {
                RunScript(this.Pg, "BEGIN");
                this.TranFailed = false;
                this.transactionId = System.Threading.Interlocked.Increment(ref transactionCounter);
                this.Writer.EnvChangeBinary(8, this.TransactionDescriptor, new byte[0]);
            }
            this.TranCount++;
        }

        public void Commit()
        {
            if (this.TranCount == 0)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (this.TranCount == 1 && this.TranFailed)
            {
                this.Rollback();
                throw new SqlError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
            }
            if (this.TranCount == 1)
            {
                try
                {
                    RunScript(this.Pg, "COMMIT");
                }
                catch (PostgresException e)
                {
                    this.TranCount = 0;
                    this.Writer.EnvChangeBinary(10, new byte[0], this.TransactionDescriptor);
                    throw this.Translate(e);
                }
                this.Writer.EnvChangeBinary(9, new byte[0], this.TransactionDescriptor);
            }
            this.TranCount--;
        }

        public void Rollback()
        {
            if (this.TranCount == 0)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            RunScript(this.Pg, "ROLLBACK");
            this.TranCount = 0;
            this.TranFailed = false;
            this.Writer.EnvChangeBinary(10, new byte[0], this.TransactionDescriptor);
        }

        // ------------------------------------------------------------------ running statements

        public object SystemVariable(string name, out SqlType type)
        {
            type = SqlType.Of("int");
            switch (name)
            {
                case "@@ROWCOUNT": return (int)this.RowCount;
                // @@ERROR is always 0 here, whereas SQL Server gives the error number of the last
                // statement, or 0 when that statement succeeded.
                case "@@ERROR": return 0;
                case "@@TRANCOUNT": return this.TranCount;
                case "@@SPID": type = SqlType.Of("smallint"); return (short)this.Spid;
                // @@FETCH_STATUS is always -1 here, whereas SQL Server gives the status of the
                // session's last cursor FETCH, which is 0 when it returned a row.
                case "@@FETCH_STATUS": return -1;
                // @@NESTLEVEL is always 0 here, whereas SQL Server gives the nesting level of the
                // running stored procedure, which is 1 inside a procedure called from a batch.
                case "@@NESTLEVEL": return 0;
                case "@@SERVERNAME": type = new SqlType("nvarchar", 128, 0, 0); return ServerName;
                case "@@VERSION": type = new SqlType("nvarchar", 300, 0, 0); return "Microsoft SQL Server 2012 - 11.0.2100.60 (stand-in on PostgreSQL)";
                case "@@LANGID": return 0;
                case "@@LANGUAGE": type = new SqlType("nvarchar", 128, 0, 0); return "us_english";
            }
            throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15, 2);
        }

        public NpgsqlCommand Command(Translation t)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(t.Sql, this.Pg);
            cmd.CommandTimeout = 0;
            foreach (NpgsqlParameter p in t.Parameters)
                cmd.Parameters.Add(p);
            return cmd;
        }

        /// <summary>Runs a translated statement and sends its rows (if any) and DONE to the client.</summary>
        public void Execute(Translation t, Dictionary<string, string> names, byte doneToken)
        {
            try
            {
                using (NpgsqlCommand cmd = this.Command(t))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0)
                    {
                        List<object[]> rows = ReadAll(reader);
                        List<Column> columns = new List<Column>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            columns.Add(new Column
                            {
                                Name = this.ColumnName(reader.GetName(i), names),
                                Type = TdsType.ForColumn(reader.GetDataTypeName(i), reader.GetFieldType(i), rows, i)
                            });
                        }
                        this.Writer.ColumnMetadata(columns);
                        foreach (object[] row in rows)
                            this.Writer.Row(columns, row);
                        this.RowCount = rows.Count;
                        this.Writer.Done(doneToken, this.NoCount ? (ushort)0 : TdsWriter.DoneCount, Command(t.Kind, TdsWriter.CmdSelect), rows.Count);
                        return;
                    }
                    reader.Close();
                    int affected = reader.RecordsAffected;
                    this.RowCount = Math.Max(affected, 0);
                    ushort command = Command(t.Kind, 0);
                    bool counted = command != 0 && !this.NoCount;
                    this.Writer.Done(doneToken, counted ? TdsWriter.DoneCount : (ushort)0, command, counted ? affected : 0);
                }
            }
            catch (PostgresException e)
            {
                throw this.Translate(e);
            }
        }

        private static ushort Command(string kind, ushort otherwise)
        {
            return kind == "INSERT" ? TdsWriter.CmdInsert : kind == "UPDATE" ? TdsWriter.CmdUpdate : kind == "DELETE" ? TdsWriter.CmdDelete : otherwise;
        }

        /// <summary>Runs a translated statement and returns its rows without sending them.</summary>
        public List<object[]> Query(Translation t, bool setRowCount)
        {
            try
            {
                using (NpgsqlCommand cmd = this.Command(t))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    List<object[]> rows = ReadAll(reader);
                    bool hasColumns = reader.FieldCount > 0;
                    reader.Close();
                    if (setRowCount)
                        this.RowCount = hasColumns ? rows.Count : Math.Max(reader.RecordsAffected, 0);
                    return rows;
                }
            }
            catch (PostgresException e)
            {
                throw this.Translate(e);
            }
        }

        public void ExecuteRaw(string sql)
        {
            try
            {
                RunScript(this.Pg, sql);
            }
            catch (PostgresException e)
            {
                throw this.Translate(e);
            }
        }

        private static List<object[]> ReadAll(NpgsqlDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            bool[] variant = new bool[reader.FieldCount];
            for (int i = 0; i < variant.Length; i++)
                variant[i] = reader.GetDataTypeName(i).EndsWith("sql_variant", StringComparison.Ordinal);
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    try
                    {
                        row[i] = reader.GetValue(i);
                        if (variant[i] && row[i] is string)
                            row[i] = SqlType.FromVariant((string)row[i]);
                    }
                    catch (InvalidCastException)
                    {
                        row[i] = reader.GetFieldValue<string>(i);
                    }
                    catch (NotSupportedException)
                    {
                        row[i] = reader.GetFieldValue<string>(i);
                    }
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>PostgreSQL's error as SQL Server would have reported it (number, message).</summary>
        public SqlError Translate(PostgresException e)
        {
            // Any error inside a transaction dooms it, so the outermost COMMIT rolls back and
            // raises 3930. PostgreSQL itself refuses further commands in a transaction after an
            // error. In SQL Server without XACT_ABORT, most statement errors, such as a key
            // violation, end only the statement and leave the transaction committable.
            if (this.TranCount > 0)
                this.TranFailed = true;
            string quoted = Quoted(e.MessageText);
            switch (e.SqlState)
            {
                case "42P01": return new SqlError(208, "Invalid object name '" + quoted + "'.");
                case "42703": return new SqlError(207, "Invalid column name '" + LastPart(quoted) + "'.");
                case "23505": return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint '" + e.ConstraintName + "'. Cannot insert duplicate key in object '" + e.SchemaName + "." + e.TableName + "'. " + e.Detail, 14, 1);
                case "23503": return new SqlError(547, "The statement conflicted with the FOREIGN KEY constraint \"" + e.ConstraintName + "\". The conflict occurred in table \"" + e.SchemaName + "." + e.TableName + "\". " + e.Detail);
                case "23514": return new SqlError(547, "The statement conflicted with the CHECK constraint \"" + e.ConstraintName + "\".");
                case "23502": return new SqlError(515, "Cannot insert the value NULL into column '" + e.ColumnName + "', table '" + e.SchemaName + "." + e.TableName + "'; column does not allow nulls. INSERT fails.");
                case "42P07": return new SqlError(2714, "There is already an object named '" + quoted + "' in the database.");
                case "42P06": return new SqlError(2714, "There is already an object named '" + quoted + "' in the database.");
                case "3F000": return new SqlError(2760, "The specified schema name \"" + quoted + "\" either does not exist or you do not have permission to use it.");
                case "42883": return new SqlError(195, e.MessageText + " (" + e.Hint + ")", 15, 10);
                case "42601": return new SqlError(102, "Incorrect syntax: " + e.MessageText + " [PostgreSQL: " + e.Statement?.SQL + "]", 15, 1);
                case "22012": return new SqlError(8134, "Divide by zero error encountered.");
                case "22003": return new SqlError(8115, "Arithmetic overflow error: " + e.MessageText);
                case "22001": return new SqlError(8152, "String or binary data would be truncated.");
                case "22P02":
                case "22007":
                case "22008": return new SqlError(245, "Conversion failed: " + e.MessageText);
                case "40P01": return new SqlError(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13, 51);
                case "25P02": return new SqlError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
                case "57014": return new SqlError(3980, "The request failed to run because the batch is aborted.");
            }
            return new SqlError(50000, e.MessageText + " (PostgreSQL " + e.SqlState + ")");
        }

        private static string Quoted(string message)
        {
            int a = message.IndexOf('"');
            int b = a >= 0 ? message.IndexOf('"', a + 1) : -1;
            return b > a ? message.Substring(a + 1, b - a - 1) : message;
        }

        private static string LastPart(string name)
        {
            int dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : name;
        }
    }
}
