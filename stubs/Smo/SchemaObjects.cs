// Stands in for SQL Server Management Objects (SMO): schema-scoped objects (schemas, views,
// stored procedures, user-defined functions) whose Create/Drop send T-SQL over the connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.SqlServer.Management.Smo
{
    /// <summary>
    /// An object that lives in one schema of a database. Objects made with a constructor do not
    /// exist yet; Create sends the CREATE statement, Drop the DROP statement.
    /// </summary>
    public abstract class ScriptSchemaObjectBase
    {
        private readonly Database _parent;

        protected ScriptSchemaObjectBase(Database parent, string name, string schema, bool exists)
        {
            _parent = parent;
            Name = name;
            Schema = schema ?? "dbo";
            Exists = exists;
        }

        public string Name { get; set; }

        public string Schema { get; set; }

        public Database Parent
        {
            get { return _parent; }
        }

        internal bool Exists { get; set; }

        internal string QuotedName
        {
            get { return Sql.Quote(Schema, Name); }
        }

        protected abstract string ObjectKeyword { get; }

        public virtual void Drop()
        {
            _parent.Execute(string.Format("DROP {0} {1}", ObjectKeyword, QuotedName));
            Exists = false;
        }
    }

    /// <summary>
    /// A view; with TextMode false TextBody is the SELECT after "CREATE VIEW ... AS".
    /// </summary>
    public class View : ScriptSchemaObjectBase
    {
        public View(Database parent, string name, string schema) : this(parent, name, schema, false) { }

        internal View(Database parent, string name, string schema, bool exists) : base(parent, name, schema, exists) { }

        public bool TextMode { get; set; }

        public string TextBody { get; set; }

        protected override string ObjectKeyword
        {
            get { return "VIEW"; }
        }

        public void Create()
        {
            Parent.Execute(TextMode ? TextBody : string.Format("CREATE VIEW {0} AS\r\n{1}", QuotedName, TextBody));
            Exists = true;
        }
    }

    public class StoredProcedureParameter
    {
        public StoredProcedureParameter(StoredProcedure storedProcedure, string name)
        {
            Parent = storedProcedure;
            Name = name;
        }

        public StoredProcedureParameter(StoredProcedure storedProcedure, string name, DataType dataType) : this(storedProcedure, name)
        {
            DataType = dataType;
        }

        public StoredProcedure Parent { get; private set; }

        public string Name { get; set; }

        public DataType DataType { get; set; }

        public bool IsOutputParameter { get; set; }

        /// <summary>
        /// Default value text (e.g. "NULL"); null for none.
        /// </summary>
        public string DefaultValue { get; set; }

        internal string Definition
        {
            get
            {
                StringBuilder text = new StringBuilder(Name + " " + DataType);
                if (DefaultValue != null)
                {
                    text.Append(" = " + DefaultValue);
                }
                if (IsOutputParameter)
                {
                    text.Append(" OUTPUT");
                }
                return text.ToString();
            }
        }
    }

    /// <summary>
    /// A stored procedure; with TextMode false the CREATE PROCEDURE header is written from Name,
    /// Schema and Parameters, and TextBody follows AS. The ANSI_NULLS and QUOTED_IDENTIFIER settings
    /// the procedure keeps are those in force when it is created.
    /// </summary>
    public class StoredProcedure : ScriptSchemaObjectBase
    {
        private readonly List<StoredProcedureParameter> _parameters = new List<StoredProcedureParameter>();

        public StoredProcedure(Database parent, string name, string schema) : this(parent, name, schema, false) { }

        internal StoredProcedure(Database parent, string name, string schema, bool exists) : base(parent, name, schema, exists)
        {
            AnsiNullsStatus = true;
            QuotedIdentifierStatus = true;
        }

        public bool AnsiNullsStatus { get; set; }

        public bool QuotedIdentifierStatus { get; set; }

        public bool TextMode { get; set; }

        public string TextBody { get; set; }

        public List<StoredProcedureParameter> Parameters
        {
            get { return _parameters; }
        }

        protected override string ObjectKeyword
        {
            get { return "PROCEDURE"; }
        }

        public void Create()
        {
            string text = TextMode
                ? TextBody
                : string.Format("CREATE PROCEDURE {0}\r\n{1}AS\r\n{2}",
                    QuotedName,
                    _parameters.Count == 0 ? string.Empty : string.Join(",\r\n", _parameters.Select(p => "    " + p.Definition).ToArray()) + "\r\n",
                    TextBody);
            Parent.Execute(string.Format("SET ANSI_NULLS {0}; SET QUOTED_IDENTIFIER {1};", AnsiNullsStatus ? "ON" : "OFF", QuotedIdentifierStatus ? "ON" : "OFF"));
            try
            {
                Parent.Execute(text);
            }
            finally
            {
                Parent.Execute("SET ANSI_NULLS ON; SET QUOTED_IDENTIFIER ON;");
            }
            Exists = true;
        }
    }

    public enum UserDefinedFunctionType
    {
        Unknown,
        Scalar,
        Table,
        Inline
    }

    public class UserDefinedFunctionParameter
    {
        public UserDefinedFunctionParameter(UserDefinedFunction userDefinedFunction, string name, DataType dataType)
        {
            Parent = userDefinedFunction;
            Name = name;
            DataType = dataType;
        }

        public UserDefinedFunction Parent { get; private set; }

        public string Name { get; set; }

        public DataType DataType { get; set; }
    }

    /// <summary>
    /// A user-defined function; with TextMode false an inline function is written as
    /// "CREATE FUNCTION name(parameters) RETURNS TABLE AS" followed by TextBody (its RETURN).
    /// </summary>
    public class UserDefinedFunction : ScriptSchemaObjectBase
    {
        private readonly List<UserDefinedFunctionParameter> _parameters = new List<UserDefinedFunctionParameter>();

        public UserDefinedFunction(Database parent, string name, string schema) : this(parent, name, schema, false) { }

        internal UserDefinedFunction(Database parent, string name, string schema, bool exists) : base(parent, name, schema, exists) { }

        public bool TextMode { get; set; }

        public string TextBody { get; set; }

        public UserDefinedFunctionType FunctionType { get; set; }

        public List<UserDefinedFunctionParameter> Parameters
        {
            get { return _parameters; }
        }

        protected override string ObjectKeyword
        {
            get { return "FUNCTION"; }
        }

        public void Create()
        {
            if (!TextMode && FunctionType != UserDefinedFunctionType.Inline)
            {
                throw new NotSupportedException("Only inline functions can be created from a generated header.");
            }
            Parent.Execute(TextMode
                ? TextBody
                : string.Format("CREATE FUNCTION {0}({1})\r\nRETURNS TABLE\r\nAS\r\n{2}",
                    QuotedName,
                    string.Join(", ", _parameters.Select(p => p.Name + " " + p.DataType).ToArray()),
                    TextBody));
            Exists = true;
        }
    }

    /// <summary>
    /// A database schema, created with its owner.
    /// </summary>
    public class Schema
    {
        private readonly Database _parent;

        public Schema(Database database, string name) : this(database, name, false) { }

        internal Schema(Database database, string name, bool exists)
        {
            _parent = database;
            Name = name;
        }

        public string Name { get; set; }

        public string Owner { get; set; }

        public Database Parent
        {
            get { return _parent; }
        }

        public void Create()
        {
            // CREATE SCHEMA has to be alone in its batch.
            _parent.Execute(string.IsNullOrEmpty(Owner)
                ? string.Format("CREATE SCHEMA {0}", Sql.Quote(Name))
                : string.Format("CREATE SCHEMA {0} AUTHORIZATION {1}", Sql.Quote(Name), Sql.Quote(Owner)));
        }

        public void Drop()
        {
            _parent.Execute(string.Format("DROP SCHEMA {0}", Sql.Quote(Name)));
        }
    }
}
