// Stands in for SQL Server: runs T-SQL batches, RPC calls (sp_executesql and stored procedures by name) and the bodies of
// procedures created with CREATE PROCEDURE. Control flow, variables, EXEC, RETURN, RAISERROR and transactions run here;
// each other statement is translated and run on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs T-SQL requests through per-call Frames that hold variables, table-variable temp tables,
    /// the caught error, the nesting depth and the return value. RunBatch and RunRpc are the entry
    /// points: they report any SqlError as an error message with a DONE token, and they always drop
    /// the frame's temp tables afterwards. Run wraps RunCore so that an error is stamped with the
    /// line and procedure where it was first raised. Flow values carry BREAK, CONTINUE and RETURN
    /// up through nested blocks until a loop or procedure consumes them. Procedures and
    /// sp_executesql get fresh frames one level deeper, and their OUTPUT values are copied back by
    /// argument position.
    /// </summary>
    public class RpcParameter
    {
        public string Name;
        public TdsType Type;
        public object Value;
        public bool Output;
        public bool IsDefault;
    }

    public class Interpreter
    {
        private enum Flow
        {
            Normal,
            Break,
            Continue,
            Return
        }

        private class Argument
        {
            public string Name;
            public object Value;
            public bool IsDefault;
            public bool Output;
        }

        private static int tableCounter;
        private readonly Session session;

        public Interpreter(Session session)
        {
            this.session = session;
        }

        private TdsWriter Writer
        {
            get { return this.session.Writer; }
        }

        /// <summary>With SQLSERVER_STANDIN_TRACE set, each request and each error is written to standard error.</summary>
        public static readonly bool Trace = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE"));

        private void Report(SqlError e)
        {
            if (Trace)
                Console.Error.WriteLine("[" + this.session.Spid + "] error " + e.Number + " (" + e.Procedure + " line " + e.LineNumber + "): " + e.Message);
            this.Writer.Message(e, false, Session.ServerName);
        }

        // ------------------------------------------------------------------ entry points

        public void RunBatch(string sql)
        {
            if (Trace)
                Console.Error.WriteLine("[" + this.session.Spid + "] batch: " + sql);
            Frame frame = new Frame();
            try
            {
                this.Run(Parser.ParseBatch(sql), frame);
            }
            catch (SqlError e)
            {
                this.Report(e);
                this.Writer.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
            }
            finally
            {
                this.Cleanup(frame);
            }
        }

        public void RunRpc(string name, List<RpcParameter> parameters)
        {
            if (Trace)
                Console.Error.WriteLine("[" + this.session.Spid + "] rpc " + name + "(" + string.Join(", ", parameters.Select(p => p.Name + "=" + p.Value)) + ")");
            Frame frame = new Frame { Depth = 1 };
            try
            {
                int status;
                Dictionary<int, object> outputs;
                if (IsExecuteSql(name))
                {
                    this.RunExecuteSql(parameters.Select(p => new Argument { Name = p.Name, Value = p.Value, Output = p.Output }).ToList(), parameters.Select(p => p.Type.SqlType).ToList(), frame, out outputs);
                    status = 0;
                }
                else
                {
                    ProcedureDefinition def = this.session.FindProcedure(name);
                    if (def == null)
                        throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                    List<Argument> args = parameters.Select(p => new Argument { Name = string.IsNullOrEmpty(p.Name) ? null : p.Name, Value = p.Value, Output = p.Output, IsDefault = p.IsDefault }).ToList();
                    status = this.CallProcedure(def, args, 0, out outputs);
                }
                this.Writer.ReturnStatus(status);
                for (int i = 0; i < parameters.Count; i++)
                {
                    RpcParameter p = parameters[i];
                    object value;
                    if (p.Output && outputs.TryGetValue(i, out value))
                        this.Writer.ReturnValue((ushort)i, p.Name, p.Type.Nullable(), value);
                }
                this.Writer.Done(TdsWriter.TokenDoneProc, 0, 0, 0);
            }
            catch (SqlError e)
            {
                this.Report(e);
                this.Writer.Done(TdsWriter.TokenDoneProc, TdsWriter.DoneError, 0, 0);
            }
            finally
            {
                this.Cleanup(frame);
            }
        }

        private static bool IsExecuteSql(string name)
        {
            string n = name.ToLowerInvariant().Replace("[", string.Empty).Replace("]", string.Empty);
            return n == "sp_executesql" || n == "sys.sp_executesql" || n == "dbo.sp_executesql";
        }

        private void Cleanup(Frame frame)
        {
            foreach (string table in frame.TempTables)
            {
                try
                {
                    this.session.ExecuteRaw("DROP TABLE IF EXISTS \"" + table + "\"");
                }
                catch (SqlError)
                {
                    // In a failed transaction the table goes with the rollback.
                }
            }
        }

        // ------------------------------------------------------------------ procedures

        /// <summary>Binds the arguments to the procedure's parameters, runs its body and returns its RETURN value.</summary>
        private int CallProcedure(ProcedureDefinition def, List<Argument> args, int depth, out Dictionary<int, object> outputs)
        {
            if (depth >= 32)
                throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
            Frame frame = new Frame { Depth = depth + 1, ProcedureName = def.Name };
            bool[] given = new bool[def.Parameters.Count];
            int position = 0;
            Dictionary<int, string> outputNames = new Dictionary<int, string>();
            foreach (ProcedureParameter p in def.Parameters)
                frame.Variables[p.Name] = new Variable { Name = p.Name, Type = p.Type };
            for (int k = 0; k < args.Count; k++)
            {
                Argument a = args[k];
                int index;
                if (a.Name == null)
                {
                    if (position >= def.Parameters.Count)
                        throw new SqlError(8144, "Procedure or function " + def.Name + " has too many arguments specified.");
                    index = position++;
                }
                else
                {
                    index = def.Parameters.FindIndex(p => string.Equals(p.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                        throw new SqlError(8145, a.Name + " is not a parameter for procedure " + def.Name + ".");
                }
                ProcedureParameter param = def.Parameters[index];
                if (a.Output && param.Output)
                    outputNames[k] = param.Name;
                if (a.IsDefault)
                    continue;
                frame.Variables[param.Name].Value = param.Type.Coerce(a.Value);
                given[index] = true;
            }
            for (int i = 0; i < def.Parameters.Count; i++)
            {
                ProcedureParameter p = def.Parameters[i];
                if (given[i])
                    continue;
                if (p.Default == null)
                    throw new SqlError(201, "Procedure or function '" + def.Name + "' expects parameter '" + p.Name + "', which was not supplied.");
                frame.Variables[p.Name].Value = this.Eval(p.Default, p.Type, frame);
            }
            bool noCount = this.session.NoCount;
            try
            {
                this.Run(def.Body, frame);
            }
            finally
            {
                // SET options made inside a procedure end with it.
                this.session.NoCount = noCount;
                this.Cleanup(frame);
            }
            outputs = new Dictionary<int, object>();
            foreach (KeyValuePair<int, string> o in outputNames)
                outputs[o.Key] = frame.Variables[o.Value].Value;
            return frame.ReturnValue;
        }

        /// <summary>sp_executesql @stmt, @params, @p1 = ..., run in its own scope.</summary>
        private void RunExecuteSql(List<Argument> args, List<SqlType> argTypes, Frame frame, out Dictionary<int, object> outputs)
        {
            outputs = new Dictionary<int, object>();
            if (args.Count == 0 || args[0].Value is DBNull)
                throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            string statement = Convert.ToString(args[0].Value, CultureInfo.InvariantCulture);
            List<ProcedureParameter> declared = new List<ProcedureParameter>();
            if (args.Count > 1 && !(args[1].Value is DBNull))
            {
                List<Token> tokens = Lexer.Tokenize(Convert.ToString(args[1].Value, CultureInfo.InvariantCulture));
                int i = 0;
                while (tokens[i].Kind == TokenKind.Variable)
                {
                    ProcedureParameter p = new ProcedureParameter { Name = tokens[i].Text };
                    i++;
                    if (tokens[i].Is("AS"))
                        i++;
                    p.Type = SqlType.Parse(tokens, ref i, 1);
                    if (tokens[i].Is("OUTPUT") || tokens[i].Is("OUT"))
                    {
                        p.Output = true;
                        i++;
                    }
                    declared.Add(p);
                    if (!tokens[i].IsOp(","))
                        break;
                    i++;
                }
            }
            foreach (ProcedureParameter p in declared)
                frame.Variables[p.Name] = new Variable { Name = p.Name, Type = p.Type };
            int position = 0;
            string[] bound = new string[args.Count];
            for (int k = 2; k < args.Count; k++)
            {
                Argument a = args[k];
                ProcedureParameter p = a.Name == null
                    ? (position < declared.Count ? declared[position++] : null)
                    : declared.Find(d => string.Equals(d.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                if (p == null)
                {
                    // A parameter the definitions left out is still visible, in the type the client gave it.
                    if (a.Name == null)
                        throw new SqlError(8144, "Procedure or function sp_executesql has too many arguments specified.");
                    frame.Variables[a.Name] = new Variable { Name = a.Name, Type = argTypes[k], Value = argTypes[k].Coerce(a.Value) };
                    bound[k] = a.Name;
                    continue;
                }
                frame.Variables[p.Name].Value = p.Type.Coerce(a.Value);
                bound[k] = p.Name;
            }
            bool noCount = this.session.NoCount;
            try
            {
                this.Run(Parser.ParseBatch(statement), frame);
            }
            finally
            {
                this.session.NoCount = noCount;
            }
            for (int k = 2; k < args.Count; k++)
            {
                if (args[k].Output && bound[k] != null)
                    outputs[k] = frame.Find(bound[k]).Value;
            }
        }

        // ------------------------------------------------------------------ statements

        private byte DoneToken(Frame frame)
        {
            return frame.Depth > 0 ? TdsWriter.TokenDoneInProc : TdsWriter.TokenDone;
        }

        private Flow Run(Stmt statement, Frame frame)
        {
            try
            {
                return this.RunCore(statement, frame);
            }
            catch (SqlError e)
            {
                if (!e.Located)
                {
                    e.Located = true;
                    e.LineNumber = statement.Line;
                    e.Procedure = frame.ProcedureName;
                }
                throw;
            }
        }

        private Flow RunCore(Stmt statement, Frame frame)
        {
            BlockStmt block = statement as BlockStmt;
            if (block != null)
            {
                foreach (Stmt s in block.Body)
                {
                    Flow flow = this.Run(s, frame);
                    if (flow != Flow.Normal)
                        return flow;
                }
                return Flow.Normal;
            }
            SqlStmt sql = statement as SqlStmt;
            if (sql != null)
            {
                this.RunSql(sql, frame);
                return Flow.Normal;
            }
            IfStmt ifs = statement as IfStmt;
            if (ifs != null)
            {
                if (this.Condition(ifs.Condition, frame))
                    return this.Run(ifs.Then, frame);
                return ifs.Else != null ? this.Run(ifs.Else, frame) : Flow.Normal;
            }
            WhileStmt loop = statement as WhileStmt;
            if (loop != null)
            {
                while (this.Condition(loop.Condition, frame))
                {
                    Flow flow = this.Run(loop.Body, frame);
                    if (flow == Flow.Break)
                        break;
                    if (flow == Flow.Return)
                        return flow;
                }
                return Flow.Normal;
            }
            TryStmt tryStmt = statement as TryStmt;
            if (tryStmt != null)
            {
                try
                {
                    return this.Run(tryStmt.Try, frame);
                }
                catch (SqlError e) when (e.Class > 10 && e.Class < 20)
                {
                    SqlError outer = frame.CaughtError;
                    frame.CaughtError = e;
                    try
                    {
                        return this.Run(tryStmt.Catch, frame);
                    }
                    finally
                    {
                        frame.CaughtError = outer;
                    }
                }
            }
            DeclareStmt declare = statement as DeclareStmt;
            if (declare != null)
            {
                foreach (DeclareItem item in declare.Items)
                    this.Declare(item, frame);
                return Flow.Normal;
            }
            SetVariableStmt set = statement as SetVariableStmt;
            if (set != null)
            {
                Variable v = Find(frame, set.Name);
                List<Token> expression = set.Expression;
                if (set.Operator != "=")
                {
                    expression = new List<Token> { Translator.Synthetic(TokenKind.Variable, set.Name), Translator.Synthetic(TokenKind.Operator, set.Operator.Substring(0, 1)), Translator.Synthetic(TokenKind.Operator, "(") };
                    expression.AddRange(set.Expression);
                    expression.Add(Translator.Synthetic(TokenKind.Operator, ")"));
                }
                v.Value = this.Eval(expression, v.Type, frame);
                return Flow.Normal;
            }
            SetOptionStmt option = statement as SetOptionStmt;
            if (option != null)
            {
                // Only NOCOUNT and IDENTITY_INSERT ... OFF have an effect here; every other SET
                // option, including IDENTITY_INSERT ON, is accepted and ignored.
                if (option.Tokens.Count >= 2 && option.Tokens[0].Is("NOCOUNT"))
                    this.session.NoCount = option.Tokens[1].Is("ON");
                // SET IDENTITY_INSERT t OFF: as in SQL Server, t's next identity follows the highest id inserted.
                if (option.Tokens.Count >= 3 && option.Tokens[0].Is("IDENTITY_INSERT") && option.Tokens[option.Tokens.Count - 1].Is("OFF"))
                {
                    string table = string.Concat(option.Tokens.GetRange(1, option.Tokens.Count - 2).Select(t => t.Value)).ToLowerInvariant().Replace("'", "''");
                    this.session.ExecuteRaw("DO $$DECLARE c text; BEGIN SELECT attname INTO c FROM pg_attribute WHERE attrelid = '" + table + "'::regclass AND attidentity <> ''; " +
                        "EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), max(%I)) FROM %s', '" + table + "', c, c, '" + table + "'); END$$");
                }
                return Flow.Normal;
            }
            ExecStmt exec = statement as ExecStmt;
            if (exec != null)
            {
                this.Exec(exec, frame);
                return Flow.Normal;
            }
            ReturnStmt ret = statement as ReturnStmt;
            if (ret != null)
            {
                object r = ret.Expression == null ? 0 : this.Eval(ret.Expression, SqlType.Of("int"), frame);
                // RETURN NULL quietly yields 0 here, whereas SQL Server also sends a message
                // saying the NULL status was replaced by 0.
                frame.ReturnValue = r is DBNull ? 0 : (int)r;
                return Flow.Return;
            }
            TransactionStmt tran = statement as TransactionStmt;
            if (tran != null)
            {
                if (tran.Action == "BEGIN")
                    this.session.Begin();
                else if (tran.Action == "COMMIT")
                    this.session.Commit();
                else if (tran.Action == "ROLLBACK")
                    this.session.Rollback();
                return Flow.Normal;
            }
            RaiseStmt raise = statement as RaiseStmt;
            if (raise != null)
            {
                this.Raise(raise, frame);
                return Flow.Normal;
            }
            PrintStmt print = statement as PrintStmt;
            if (print != null)
            {
                object text = this.Eval(print.Expression, new SqlType("nvarchar", 4000, 0, 0), frame);
                this.Writer.Message(new SqlError(0, text is DBNull ? string.Empty : (string)text, 0, 1), true, Session.ServerName);
                return Flow.Normal;
            }
            LoopControlStmt control = statement as LoopControlStmt;
            if (control != null)
                return control.IsBreak ? Flow.Break : Flow.Continue;
            CreateProcedureStmt create = statement as CreateProcedureStmt;
            if (create != null)
            {
                this.session.CreateProcedure(create);
                this.Writer.Done(this.DoneToken(frame), 0, 0, 0);
                return Flow.Normal;
            }
            CreateFunctionStmt function = statement as CreateFunctionStmt;
            if (function != null)
            {
                this.session.CreateFunction(function);
                this.Writer.Done(this.DoneToken(frame), 0, 0, 0);
                return Flow.Normal;
            }
            DropProcedureStmt drop = statement as DropProcedureStmt;
            if (drop != null)
            {
                this.session.DropProcedure(drop);
                this.Writer.Done(this.DoneToken(frame), 0, 0, 0);
                return Flow.Normal;
            }
            DatabaseStmt db = statement as DatabaseStmt;
            if (db != null)
            {
                if (db.Action == "USE")
                    this.session.Use(db.Name);
                else if (db.Action == "CREATE DATABASE")
                    this.session.CreateDatabase(db.Name);
                else if (db.Action == "DROP DATABASE")
                    this.session.DropDatabase(db.Name);
                this.Writer.Done(this.DoneToken(frame), 0, 0, 0);
                return Flow.Normal;
            }
            throw new SqlError(50000, "The SQL Server stand-in cannot run this statement.");
        }

        private static Variable Find(Frame frame, string name)
        {
            Variable v = frame.Find(name);
            if (v == null)
                throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15, 2);
            return v;
        }

        private void Declare(DeclareItem item, Frame frame)
        {
            // The check happens when the DECLARE runs, so a DECLARE inside a WHILE body fails with
            // 134 on the loop's second pass, whereas SQL Server checks at compile time and lets
            // the loop run it again.
            if (frame.Find(item.Name) != null)
                throw new SqlError(134, "The variable name '" + item.Name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.", 15, 1);
            if (item.TableDefinition != null)
            {
                // The table variable is a PostgreSQL temp table, so its rows follow a ROLLBACK,
                // whereas SQL Server table-variable contents survive a rollback.
                string table = "standin_tv_" + Interlocked.Increment(ref tableCounter);
                StringBuilder sb = new StringBuilder("CREATE TEMP TABLE \"" + table + "\"");
                new Translator(this.session, frame).EmitTableBody(item.TableDefinition, sb);
                this.session.ExecuteRaw(sb.ToString());
                frame.TempTables.Add(table);
                frame.Variables[item.Name] = new Variable { Name = item.Name, TableName = table };
                return;
            }
            Variable v = new Variable { Name = item.Name, Type = item.Type };
            if (item.Init != null)
                v.Value = this.Eval(item.Init, item.Type, frame);
            frame.Variables[item.Name] = v;
        }

        private void RunSql(SqlStmt statement, Frame frame)
        {
            Translator translator = new Translator(this.session, frame);
            Translation t = translator.Translate(statement.Tokens);
            if (t.AssignTo == null)
            {
                this.session.Execute(t, translator.Names, this.DoneToken(frame));
                return;
            }
            List<object[]> rows = this.session.Query(t, true);
            if (rows.Count == 0)
                return;
            object[] last = rows[rows.Count - 1];
            for (int i = 0; i < t.AssignTo.Count && i < last.Length; i++)
            {
                Variable v = Find(frame, t.AssignTo[i]);
                v.Value = v.Type.Coerce(last[i]);
            }
        }

        private void Exec(ExecStmt exec, Frame frame)
        {
            if (exec.DynamicSql != null)
            {
                object sql = this.Eval(exec.DynamicSql, new SqlType("nvarchar", -1, 0, 0), frame);
                Frame inner = new Frame { Depth = frame.Depth + 1 };
                try
                {
                    this.Run(Parser.ParseBatch(sql is DBNull ? string.Empty : (string)sql), inner);
                }
                finally
                {
                    this.Cleanup(inner);
                }
                return;
            }
            string name = exec.Procedure;
            if (name.StartsWith("@", StringComparison.Ordinal))
                name = Convert.ToString(Find(frame, name).Value, CultureInfo.InvariantCulture);
            List<Argument> args = new List<Argument>();
            List<SqlType> types = new List<SqlType>();
            foreach (ExecArgument a in exec.Arguments)
            {
                Argument arg = new Argument { Name = a.Name, Output = a.Output };
                if (a.Value.Count == 1 && a.Value[0].Is("DEFAULT"))
                    arg.IsDefault = true;
                else
                    arg.Value = this.Eval(a.Value, null, frame);
                if (a.Output && (a.Value.Count != 1 || a.Value[0].Kind != TokenKind.Variable))
                    throw new SqlError(179, "Cannot use the OUTPUT option when passing a constant to a stored procedure.", 15, 1);
                args.Add(arg);
                types.Add(a.Value.Count == 1 && a.Value[0].Kind == TokenKind.Variable && frame.Find(a.Value[0].Text) != null
                    ? frame.Find(a.Value[0].Text).Type : SqlType.ForValue(arg.Value));
            }
            Dictionary<int, object> outputs;
            int status = 0;
            if (IsExecuteSql(name))
            {
                Frame inner = new Frame { Depth = frame.Depth + 1 };
                try
                {
                    this.RunExecuteSql(args, types, inner, out outputs);
                }
                finally
                {
                    this.Cleanup(inner);
                }
            }
            else
            {
                ProcedureDefinition def = this.session.FindProcedure(name);
                if (def == null)
                    throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                status = this.CallProcedure(def, args, frame.Depth, out outputs);
                this.Writer.ReturnStatus(status);
                this.Writer.Done(TdsWriter.TokenDoneProc, 0, TdsWriter.CmdExecute, 0);
            }
            for (int i = 0; i < exec.Arguments.Count; i++)
            {
                ExecArgument a = exec.Arguments[i];
                object value;
                if (a.Output && outputs.TryGetValue(i, out value))
                {
                    Variable v = Find(frame, a.Value[0].Text);
                    v.Value = v.Type.Coerce(value);
                }
            }
            if (exec.ReturnVariable != null)
            {
                Variable r = Find(frame, exec.ReturnVariable);
                r.Value = r.Type.Coerce(status);
            }
        }

        private void Raise(RaiseStmt raise, Frame frame)
        {
            if (raise.IsThrow)
            {
                if (raise.Arguments.Count == 0)
                {
                    if (frame.CaughtError == null)
                        throw new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.", 15, 1);
                    throw frame.CaughtError;
                }
                int number = Convert.ToInt32(this.Eval(raise.Arguments[0], SqlType.Of("int"), frame), CultureInfo.InvariantCulture);
                string text = Convert.ToString(this.Eval(raise.Arguments[1], new SqlType("nvarchar", 2048, 0, 0), frame), CultureInfo.InvariantCulture);
                byte throwState = Convert.ToByte(this.Eval(raise.Arguments[2], SqlType.Of("tinyint"), frame), CultureInfo.InvariantCulture);
                throw new SqlError(number, text, 16, throwState);
            }
            if (raise.Arguments.Count < 3)
                throw new SqlError(102, "Incorrect syntax near 'RAISERROR'.", 15, 1);
            object first = this.Eval(raise.Arguments[0], null, frame);
            string message;
            int errorNumber = 50000;
            if (first is string)
            {
                List<object> values = raise.Arguments.Skip(3).Select(a => this.Eval(a, null, frame)).ToList();
                message = Format((string)first, values);
            }
            else
            {
                // SQL Server looks up a numeric msg_id's text in sys.messages and formats it with
                // the remaining arguments; here the message is always "Error N." and those
                // arguments are ignored.
                errorNumber = Convert.ToInt32(first, CultureInfo.InvariantCulture);
                message = "Error " + errorNumber + ".";
            }
            int severity = Convert.ToInt32(this.Eval(raise.Arguments[1], SqlType.Of("int"), frame), CultureInfo.InvariantCulture);
            byte state = Convert.ToByte(this.Eval(raise.Arguments[2], SqlType.Of("int"), frame), CultureInfo.InvariantCulture);
            // The severity is only clamped to 0–25. SQL Server rejects severities above 18 without
            // WITH LOG and ends the connection at 20 or above, but here such errors are thrown
            // like any other.
            SqlError error = new SqlError(errorNumber, message, (byte)Math.Max(0, Math.Min(25, severity)), state);
            if (severity <= 10)
            {
                this.Writer.Message(error, true, Session.ServerName);
                return;
            }
            throw error;
        }

        /// <summary>RAISERROR's printf-style message: %s, %d, %i, %u, %x and %%.</summary>
        private static string Format(string format, List<object> values)
        {
            StringBuilder sb = new StringBuilder();
            int next = 0;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c != '%' || i + 1 >= format.Length)
                {
                    sb.Append(c);
                    continue;
                }
                int j = i + 1;
                // Flags, width, precision and size prefixes are skipped and not applied, unlike
                // SQL Server, which pads and truncates with them; any letter not treated below,
                // such as o, prints the value's plain text.
                while (j < format.Length && "-+ #0123456789.lhI".IndexOf(format[j]) >= 0)
                    j++;
                if (j >= format.Length)
                {
                    sb.Append(format, i, format.Length - i);
                    break;
                }
                char kind = format[j];
                if (kind == '%')
                    sb.Append('%');
                else
                {
                    object v = next < values.Count ? values[next++] : null;
                    if (v == null || v is DBNull)
                        sb.Append("(null)");
                    else if (kind == 'x' || kind == 'X')
                        sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(kind == 'x' ? "x" : "X", CultureInfo.InvariantCulture));
                    else
                        sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
                }
                i = j;
            }
            return sb.ToString();
        }

        // ------------------------------------------------------------------ expressions

        /// <summary>The value of a T-SQL expression: constants and variables here, anything else through PostgreSQL.</summary>
        private object Eval(List<Token> expression, SqlType target, Frame frame)
        {
            object value;
            if (!this.TryConstant(expression, frame, out value))
            {
                Translation t = new Translator(this.session, frame).TranslateExpression(expression, string.Empty, string.Empty);
                List<object[]> rows = this.session.Query(t, false);
                value = rows.Count > 0 ? rows[0][0] : DBNull.Value;
            }
            return target == null ? value ?? DBNull.Value : target.Coerce(value);
        }

        private bool Condition(List<Token> condition, Frame frame)
        {
            Translation t = new Translator(this.session, frame).TranslateExpression(condition, "CASE WHEN (", ") THEN 1 ELSE 0 END");
            List<object[]> rows = this.session.Query(t, false);
            return rows.Count > 0 && Convert.ToInt32(rows[0][0], CultureInfo.InvariantCulture) == 1;
        }

        private bool TryConstant(List<Token> e, Frame frame, out object value)
        {
            value = null;
            bool negative = false;
            int i = 0;
            if (e.Count == 2 && (e[0].IsOp("-") || e[0].IsOp("+")) && e[1].Kind == TokenKind.Number)
            {
                negative = e[0].IsOp("-");
                i = 1;
            }
            else if (e.Count != 1)
                return false;
            Token t = e[i];
            switch (t.Kind)
            {
                case TokenKind.String:
                    value = t.Value;
                    return true;
                case TokenKind.Word:
                    if (!t.Is("NULL"))
                        return false;
                    value = DBNull.Value;
                    return true;
                case TokenKind.Variable:
                    if (t.Text.StartsWith("@@", StringComparison.Ordinal))
                        return false;
                    Variable v = Find(frame, t.Text);
                    if (v.TableName != null)
                        return false;
                    value = v.Value;
                    return true;
                case TokenKind.Number:
                {
                    string s = (negative ? "-" : string.Empty) + t.Text;
                    int n;
                    long l;
                    decimal d;
                    if (t.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                        return false;
                    // An integer literal beyond int becomes long here, whereas SQL Server types it
                    // as decimal; a literal with an exponent becomes decimal here, whereas SQL
                    // Server types it as float.
                    if (int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n))
                        value = n;
                    else if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                        value = l;
                    else if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        value = d;
                    else
                        return false;
                    return true;
                }
            }
            return false;
        }
    }
}
