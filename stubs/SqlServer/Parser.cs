// Stands in for SQL Server: cuts a T-SQL batch into statements (T-SQL needs no semicolons) and builds the control-flow tree
// (BEGIN...END, IF/ELSE, WHILE, TRY/CATCH, DECLARE, SET, EXEC, RETURN, transactions, CREATE PROCEDURE, CREATE FUNCTION) that Interpreter runs.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    public abstract class Stmt
    {
        public int Line;
    }

    public class BlockStmt : Stmt
    {
        public List<Stmt> Body = new List<Stmt>();
    }

    public class IfStmt : Stmt
    {
        public List<Token> Condition;
        public Stmt Then;
        public Stmt Else;
    }

    public class WhileStmt : Stmt
    {
        public List<Token> Condition;
        public Stmt Body;
    }

    public class TryStmt : Stmt
    {
        public BlockStmt Try;
        public BlockStmt Catch;
    }

    public class DeclareItem
    {
        public string Name;
        public SqlType Type;
        public List<Token> Init;
        public List<Token> TableDefinition;
    }

    public class DeclareStmt : Stmt
    {
        public List<DeclareItem> Items = new List<DeclareItem>();
    }

    public class SetVariableStmt : Stmt
    {
        public string Name;
        public string Operator;
        public List<Token> Expression;
    }

    public class SetOptionStmt : Stmt
    {
        public List<Token> Tokens;
    }

    public class ExecArgument
    {
        public string Name;
        public List<Token> Value;
        public bool Output;
    }

    public class ExecStmt : Stmt
    {
        public string ReturnVariable;
        public string Procedure;
        public List<ExecArgument> Arguments = new List<ExecArgument>();
        public List<Token> DynamicSql;
    }

    public class ReturnStmt : Stmt
    {
        public List<Token> Expression;
    }

    public class TransactionStmt : Stmt
    {
        public string Action;
    }

    public class RaiseStmt : Stmt
    {
        public bool IsThrow;
        public List<List<Token>> Arguments = new List<List<Token>>();
    }

    public class PrintStmt : Stmt
    {
        public List<Token> Expression;
    }

    public class LoopControlStmt : Stmt
    {
        public bool IsBreak;
    }

    public class CreateProcedureStmt : Stmt
    {
        public string Schema;
        public string Name;
        public string Mode;
        public string Definition;
    }

    /// <summary>
    /// CREATE FUNCTION name(parameters) RETURNS TABLE AS RETURN select: an inline table-valued function; or RETURNS type
    /// AS BEGIN RETURN (select) END: a scalar function of one query (ReturnType set).
    /// </summary>
    public class CreateFunctionStmt : Stmt
    {
        public string Schema;
        public string Name;
        public string Mode;
        public List<ProcedureParameter> Parameters = new List<ProcedureParameter>();
        public List<Token> Select;
        public SqlType ReturnType;
    }

    public class DropProcedureStmt : Stmt
    {
        public bool IfExists;
        public List<string[]> Names = new List<string[]>();
    }

    public class DatabaseStmt : Stmt
    {
        public string Action;
        public string Name;
    }

    public class SqlStmt : Stmt
    {
        public List<Token> Tokens;
    }

    public class ProcedureParameter
    {
        public string Name;
        public SqlType Type;
        public List<Token> Default;
        public bool Output;
    }

    public class ProcedureDefinition
    {
        public string Schema;
        public string Name;
        public List<ProcedureParameter> Parameters = new List<ProcedureParameter>();
        public BlockStmt Body;
    }

    public class Parser
    {
        private static readonly HashSet<string> StatementStarts = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "WHILE", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE",
            "RETURN", "PRINT", "RAISERROR", "THROW", "COMMIT", "ROLLBACK", "BREAK", "CONTINUE", "GOTO", "TRUNCATE", "USE", "MERGE",
            "CREATE", "DROP", "ALTER", "GRANT", "REVOKE", "DENY", "WITH", "WAITFOR"
        };

        private readonly string source;
        private readonly List<Token> tokens;
        private int pos;

        public Parser(string source)
        {
            this.source = source;
            this.tokens = Lexer.Tokenize(source);
        }

        public static BlockStmt ParseBatch(string sql)
        {
            Parser parser = new Parser(sql);
            BlockStmt batch = new BlockStmt();
            if (parser.Peek.Kind == TokenKind.Word && !StatementStarts.Contains(parser.Peek.Upper) && !parser.Peek.Is("SAVE"))
            {
                // A batch may start with a procedure call without EXEC.
                batch.Body.Add(parser.ParseExec(false));
            }
            while (parser.Peek.Kind != TokenKind.End)
            {
                Stmt s = parser.ParseStatement();
                if (s != null)
                    batch.Body.Add(s);
            }
            return batch;
        }

        /// <summary>Parses a stored CREATE PROCEDURE text into its parameters and body.</summary>
        public static ProcedureDefinition ParseProcedure(string definition)
        {
            Parser p = new Parser(definition);
            p.Expect("CREATE", "ALTER");
            if (p.Peek.Is("OR"))
            {
                p.pos++;
                p.Expect("ALTER");
            }
            p.Expect("PROC", "PROCEDURE");
            ProcedureDefinition def = new ProcedureDefinition();
            string[] name = p.ReadName();
            def.Schema = name[0];
            def.Name = name[1];
            if (p.Peek.IsOp(";"))
                p.pos++;
            bool parens = p.Peek.IsOp("(");
            if (parens)
                p.pos++;
            while (p.Peek.Kind == TokenKind.Variable)
            {
                ProcedureParameter param = new ProcedureParameter();
                param.Name = p.Next().Text;
                if (p.Peek.Is("AS"))
                    p.pos++;
                param.Type = SqlType.Parse(p.tokens, ref p.pos, 1);
                if (p.Peek.Is("VARYING"))
                    p.pos++;
                if (p.Peek.IsOp("="))
                {
                    p.pos++;
                    param.Default = new List<Token>();
                    if (p.Peek.IsOp("-") || p.Peek.IsOp("+"))
                        param.Default.Add(p.Next());
                    param.Default.Add(p.Next());
                }
                while (p.Peek.Is("OUT") || p.Peek.Is("OUTPUT") || p.Peek.Is("READONLY"))
                {
                    if (!p.Next().Is("READONLY"))
                        param.Output = true;
                }
                def.Parameters.Add(param);
                if (!p.Peek.IsOp(","))
                    break;
                p.pos++;
            }
            if (parens)
                p.ExpectOp(")");
            // Procedure options after WITH, such as RECOMPILE or EXECUTE AS, are skipped up to AS
            // and kept nowhere in the definition, so they have no effect in this stub.
            if (p.Peek.Is("WITH"))
            {
                while (!p.Peek.Is("AS") && p.Peek.Kind != TokenKind.End)
                    p.pos++;
            }
            p.Expect("AS");
            def.Body = new BlockStmt();
            while (p.Peek.Kind != TokenKind.End)
            {
                Stmt s = p.ParseStatement();
                if (s != null)
                    def.Body.Body.Add(s);
            }
            return def;
        }

        private Token Peek
        {
            get { return this.tokens[this.pos]; }
        }

        private Token PeekAt(int offset)
        {
            int i = Math.Min(this.pos + offset, this.tokens.Count - 1);
            return this.tokens[i];
        }

        private Token Next()
        {
            Token t = this.tokens[this.pos];
            if (t.Kind != TokenKind.End)
                this.pos++;
            return t;
        }

        private SqlError SyntaxError(Token t)
        {
            if (t.Kind == TokenKind.End)
                return new SqlError(102, "Incorrect syntax near the end of the batch.", 15, 1) { LineNumber = t.Line };
            // Every unexpected token gets error 102 in this stub, keywords included, whereas SQL
            // Server reports a reserved keyword with error 156, "Incorrect syntax near the keyword
            // ...".
            return new SqlError(102, "Incorrect syntax near '" + t.Text + "'.", 15, 1) { LineNumber = t.Line };
        }

        private Token Expect(params string[] keywords)
        {
            Token t = this.Peek;
            foreach (string k in keywords)
            {
                if (t.Is(k))
                {
                    this.pos++;
                    return t;
                }
            }
            throw this.SyntaxError(t);
        }

        private void ExpectOp(string op)
        {
            if (!this.Peek.IsOp(op))
                throw this.SyntaxError(this.Peek);
            this.pos++;
        }

        /// <summary>Reads a one- to three-part name and returns {schema, name} (schema null when not given).</summary>
        private string[] ReadName()
        {
            List<string> parts = new List<string>();
            if (!this.Peek.IsName)
                throw this.SyntaxError(this.Peek);
            parts.Add(this.Next().Value);
            while (this.Peek.IsOp("."))
            {
                this.pos++;
                if (this.Peek.IsOp("."))
                {
                    parts.Add(null);
                    continue;
                }
                if (!this.Peek.IsName)
                    throw this.SyntaxError(this.Peek);
                parts.Add(this.Next().Value);
            }
            string name = parts[parts.Count - 1];
            string schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
            return new[] { schema, name };
        }

        private Stmt ParseStatement()
        {
            Token t = this.Peek;
            if (t.IsOp(";"))
            {
                this.pos++;
                return null;
            }
            Stmt s = this.ParseStatementCore();
            if (s != null)
                s.Line = t.Line;
            return s;
        }

        private Stmt ParseStatementCore()
        {
            Token t = this.Peek;
            switch (t.Upper)
            {
                case "BEGIN":
                    return this.ParseBegin();
                case "IF":
                {
                    this.pos++;
                    IfStmt s = new IfStmt();
                    s.Condition = this.ReadUntilStatement(false);
                    s.Then = this.ParseRequiredStatement();
                    while (this.Peek.IsOp(";"))
                        this.pos++;
                    if (this.Peek.Is("ELSE"))
                    {
                        this.pos++;
                        s.Else = this.ParseRequiredStatement();
                    }
                    return s;
                }
                case "WHILE":
                {
                    this.pos++;
                    WhileStmt s = new WhileStmt();
                    s.Condition = this.ReadUntilStatement(false);
                    s.Body = this.ParseRequiredStatement();
                    return s;
                }
                case "DECLARE":
                    return this.ParseDeclare();
                case "SET":
                    return this.ParseSet();
                case "EXEC":
                case "EXECUTE":
                    this.pos++;
                    return this.ParseExec(true);
                case "RETURN":
                {
                    this.pos++;
                    ReturnStmt s = new ReturnStmt();
                    if (!this.AtStatementBoundary())
                        s.Expression = this.ReadUntilStatement(false);
                    return s;
                }
                case "COMMIT":
                case "ROLLBACK":
                {
                    this.pos++;
                    if (this.Peek.Is("TRAN") || this.Peek.Is("TRANSACTION") || this.Peek.Is("WORK"))
                        this.pos++;
                    // The transaction or savepoint name after COMMIT or ROLLBACK is skipped and
                    // not kept, so ROLLBACK TRAN with a savepoint name yields the same statement
                    // as a full rollback. In SQL Server, that form rolls back only to the
                    // savepoint and leaves the transaction open.
                    if ((this.Peek.Kind == TokenKind.Word && !StatementStarts.Contains(this.Peek.Upper)) || this.Peek.Kind == TokenKind.Variable)
                        this.pos++;
                    return new TransactionStmt { Action = t.Upper };
                }
                case "SAVE":
                {
                    this.pos++;
                    if (this.Peek.Is("TRAN") || this.Peek.Is("TRANSACTION"))
                        this.pos++;
                    // The savepoint name is dropped here, so the SAVE statement keeps no name for
                    // a later ROLLBACK to refer to.
                    this.pos++;
                    return new TransactionStmt { Action = "SAVE" };
                }
                case "RAISERROR":
                {
                    this.pos++;
                    RaiseStmt s = new RaiseStmt();
                    this.ExpectOp("(");
                    s.Arguments = this.ReadArguments();
                    this.ExpectOp(")");
                    // The LOG, NOWAIT and SETERROR options are consumed and discarded in this
                    // stub, so nothing downstream can act on them. In SQL Server, SETERROR sets
                    // @@ERROR to the message number, and NOWAIT sends the message to the client at
                    // once.
                    if (this.Peek.Is("WITH"))
                    {
                        this.pos++;
                        while (this.Peek.Is("LOG") || this.Peek.Is("NOWAIT") || this.Peek.Is("SETERROR") || this.Peek.IsOp(","))
                            this.pos++;
                    }
                    return s;
                }
                case "THROW":
                {
                    // This stub accepts THROW after a statement that has no semicolon; SQL Server
                    // requires the statement before THROW to end with one.
                    this.pos++;
                    RaiseStmt s = new RaiseStmt { IsThrow = true };
                    if (!this.AtStatementBoundary())
                        s.Arguments = SplitArguments(this.ReadUntilStatement(false));
                    return s;
                }
                case "PRINT":
                    this.pos++;
                    return new PrintStmt { Expression = this.ReadUntilStatement(false) };
                case "BREAK":
                case "CONTINUE":
                    this.pos++;
                    return new LoopControlStmt { IsBreak = t.Upper == "BREAK" };
                case "USE":
                    this.pos++;
                    return new DatabaseStmt { Action = "USE", Name = this.Next().Value };
                case "GRANT":
                case "REVOKE":
                case "DENY":
                    // Permissions are not kept: every login may do everything.
                    this.pos++;
                    this.ReadUntilStatement(true);
                    return null;
                case "CREATE":
                case "ALTER":
                {
                    int k = 1;
                    string mode = t.Upper;
                    if (this.PeekAt(1).Is("OR") && this.PeekAt(2).Is("ALTER"))
                    {
                        k = 3;
                        mode = "CREATE OR ALTER";
                    }
                    if (this.PeekAt(k).Is("PROC") || this.PeekAt(k).Is("PROCEDURE"))
                        return this.ParseCreateProcedure(mode, k);
                    if (this.PeekAt(k).Is("FUNCTION"))
                        return this.ParseCreateFunction(mode, k);
                    if (this.PeekAt(1).Is("DATABASE"))
                    {
                        this.pos += 2;
                        return new DatabaseStmt { Action = t.Upper + " DATABASE", Name = this.Next().Value };
                    }
                    return new SqlStmt { Tokens = this.ReadSql() };
                }
                case "DROP":
                {
                    if (this.PeekAt(1).Is("PROC") || this.PeekAt(1).Is("PROCEDURE"))
                    {
                        this.pos += 2;
                        DropProcedureStmt s = new DropProcedureStmt();
                        if (this.Peek.Is("IF") && this.PeekAt(1).Is("EXISTS"))
                        {
                            s.IfExists = true;
                            this.pos += 2;
                        }
                        s.Names.Add(this.ReadName());
                        while (this.Peek.IsOp(","))
                        {
                            this.pos++;
                            s.Names.Add(this.ReadName());
                        }
                        return s;
                    }
                    if (this.PeekAt(1).Is("DATABASE"))
                    {
                        this.pos += 2;
                        return new DatabaseStmt { Action = "DROP DATABASE", Name = this.Next().Value };
                    }
                    return new SqlStmt { Tokens = this.ReadSql() };
                }
                // GO is skipped here as an empty statement, while the SQL Server engine does not
                // know GO, which only client tools treat as a batch separator.
                case "GO":
                    this.pos++;
                    return null;
                case "END":
                case "ELSE":
                    throw this.SyntaxError(t);
            }
            if (t.Kind == TokenKind.Word && !StatementStarts.Contains(t.Upper) && this.PeekAt(1).IsOp(":"))
            {
                // a GOTO label
                this.pos += 2;
                return null;
            }
            // Plain statements need no semicolon at all in this stub, MERGE included, while SQL
            // Server requires a MERGE statement to end with a semicolon.
            if (t.Kind == TokenKind.Word && (StatementStarts.Contains(t.Upper) || t.Is("TRUNCATE")))
                return new SqlStmt { Tokens = this.ReadSql() };
            throw this.SyntaxError(t);
        }

        private Stmt ParseRequiredStatement()
        {
            while (this.Peek.IsOp(";"))
                this.pos++;
            if (this.Peek.Kind == TokenKind.End)
                throw this.SyntaxError(this.Peek);
            Stmt s = this.ParseStatement();
            return s ?? new BlockStmt();
        }

        private bool AtStatementBoundary()
        {
            Token t = this.Peek;
            return t.Kind == TokenKind.End || t.IsOp(";") || (t.Kind == TokenKind.Word && StatementStarts.Contains(t.Upper));
        }

        private Stmt ParseBegin()
        {
            Token next = this.PeekAt(1);
            if (next.Is("TRAN") || next.Is("TRANSACTION") || next.Is("DISTRIBUTED"))
            {
                this.pos += 2;
                if (this.Peek.Is("TRAN") || this.Peek.Is("TRANSACTION"))
                    this.pos++;
                if ((this.Peek.Kind == TokenKind.Word && !StatementStarts.Contains(this.Peek.Upper)) || this.Peek.Kind == TokenKind.Variable)
                    this.pos++;
                return new TransactionStmt { Action = "BEGIN" };
            }
            if (next.Is("TRY"))
            {
                this.pos += 2;
                TryStmt s = new TryStmt();
                s.Try = this.ParseBlockUntil("TRY");
                this.Expect("BEGIN");
                this.Expect("CATCH");
                s.Catch = this.ParseBlockUntil("CATCH");
                return s;
            }
            this.pos++;
            return this.ParseBlockUntil(null);
        }

        /// <summary>Parses statements up to END [word] and consumes it.</summary>
        private BlockStmt ParseBlockUntil(string word)
        {
            BlockStmt block = new BlockStmt();
            while (!this.Peek.Is("END"))
            {
                if (this.Peek.Kind == TokenKind.End)
                    throw this.SyntaxError(this.Peek);
                Stmt s = this.ParseStatement();
                if (s != null)
                    block.Body.Add(s);
            }
            this.pos++;
            if (word != null)
                this.Expect(word);
            return block;
        }

        private Stmt ParseDeclare()
        {
            this.pos++;
            DeclareStmt s = new DeclareStmt();
            do
            {
                if (this.Peek.IsOp(","))
                    this.pos++;
                Token name = this.Next();
                if (name.Kind != TokenKind.Variable)
                    throw this.SyntaxError(name);
                DeclareItem item = new DeclareItem { Name = name.Text };
                if (this.Peek.Is("AS"))
                    this.pos++;
                if (this.Peek.Is("TABLE"))
                {
                    this.pos++;
                    int start = this.pos;
                    this.SkipParens();
                    item.TableDefinition = this.tokens.GetRange(start, this.pos - start);
                }
                else
                {
                    item.Type = SqlType.Parse(this.tokens, ref this.pos, 1);
                    if (this.Peek.IsOp("="))
                    {
                        this.pos++;
                        item.Init = this.ReadExpression(true);
                    }
                }
                s.Items.Add(item);
            }
            while (this.Peek.IsOp(","));
            return s;
        }

        private void SkipParens()
        {
            this.ExpectOp("(");
            int depth = 1;
            while (depth > 0)
            {
                Token t = this.Next();
                if (t.Kind == TokenKind.End)
                    throw this.SyntaxError(t);
                if (t.IsOp("("))
                    depth++;
                else if (t.IsOp(")"))
                    depth--;
            }
        }

        private Stmt ParseSet()
        {
            if (this.PeekAt(1).Kind == TokenKind.Variable)
            {
                this.pos++;
                SetVariableStmt s = new SetVariableStmt();
                s.Name = this.Next().Text;
                Token op = this.Next();
                if (op.Kind != TokenKind.Operator || !(op.Text == "=" || op.Text.Length == 2 && op.Text[1] == '='))
                    throw this.SyntaxError(op);
                s.Operator = op.Text;
                s.Expression = this.ReadExpression(false);
                return s;
            }
            this.pos++;
            return new SetOptionStmt { Tokens = this.ReadUntilStatement(true) };
        }

        private ExecStmt ParseExec(bool afterKeyword)
        {
            ExecStmt s = new ExecStmt();
            if (this.Peek.IsOp("("))
            {
                this.pos++;
                int start = this.pos;
                int depth = 1;
                while (true)
                {
                    Token t = this.Next();
                    if (t.Kind == TokenKind.End)
                        throw this.SyntaxError(t);
                    if (t.IsOp("("))
                        depth++;
                    if (t.IsOp(")") && --depth == 0)
                        break;
                }
                s.DynamicSql = this.tokens.GetRange(start, this.pos - 1 - start);
                return s;
            }
            if (this.Peek.Kind == TokenKind.Variable && this.PeekAt(1).IsOp("="))
            {
                s.ReturnVariable = this.Next().Text;
                this.pos++;
            }
            if (this.Peek.Kind == TokenKind.Variable)
            {
                s.Procedure = this.Next().Text;
            }
            else
            {
                string[] name = this.ReadName();
                s.Procedure = name[0] == null ? name[1] : name[0] + "." + name[1];
            }
            while (!this.AtStatementBoundary())
            {
                ExecArgument arg = new ExecArgument();
                if (this.Peek.Kind == TokenKind.Variable && this.PeekAt(1).IsOp("="))
                {
                    arg.Name = this.Next().Text;
                    this.pos++;
                }
                arg.Value = new List<Token>();
                int depth = 0;
                while (true)
                {
                    Token t = this.Peek;
                    if (t.Kind == TokenKind.End || t.IsOp(";"))
                        break;
                    if (depth == 0 && (t.IsOp(",") || t.Is("OUTPUT") || t.Is("OUT")))
                        break;
                    if (depth == 0 && arg.Value.Count > 0 && t.Kind == TokenKind.Word && StatementStarts.Contains(t.Upper))
                        break;
                    if (t.IsOp("("))
                        depth++;
                    if (t.IsOp(")"))
                        depth--;
                    arg.Value.Add(this.Next());
                }
                if (this.Peek.Is("OUTPUT") || this.Peek.Is("OUT"))
                {
                    arg.Output = true;
                    this.pos++;
                }
                s.Arguments.Add(arg);
                if (!this.Peek.IsOp(","))
                    break;
                this.pos++;
            }
            // Only WITH RECOMPILE is consumed after EXEC, and it is not recorded; other EXEC
            // options, such as WITH RESULT SETS, are left for the next statement, where they raise
            // a syntax error.
            if (this.Peek.Is("WITH") && this.PeekAt(1).Is("RECOMPILE"))
                this.pos += 2;
            return s;
        }

        private Stmt ParseCreateProcedure(string mode, int keywordOffset)
        {
            int start = this.Peek.Position;
            this.pos += keywordOffset + 1;
            string[] name = this.ReadName();
            // The procedure runs to the end of the batch, as in SQL Server.
            while (this.Peek.Kind != TokenKind.End)
                this.pos++;
            string definition = this.source.Substring(start);
            ParseProcedure(definition);
            return new CreateProcedureStmt { Mode = mode, Schema = name[0], Name = name[1], Definition = definition };
        }

        private Stmt ParseCreateFunction(string mode, int keywordOffset)
        {
            this.pos += keywordOffset + 1;
            string[] name = this.ReadName();
            CreateFunctionStmt s = new CreateFunctionStmt { Mode = mode, Schema = name[0], Name = name[1] };
            this.ExpectOp("(");
            while (this.Peek.Kind == TokenKind.Variable)
            {
                ProcedureParameter param = new ProcedureParameter { Name = this.Next().Text };
                if (this.Peek.Is("AS"))
                    this.pos++;
                param.Type = SqlType.Parse(this.tokens, ref this.pos, 1);
                // Function parameters take no default value and no READONLY in this stub: after
                // the type, a following "=" fails at the closing parenthesis. SQL Server accepts
                // defaults on function parameters.
                s.Parameters.Add(param);
                if (!this.Peek.IsOp(","))
                    break;
                this.pos++;
            }
            this.ExpectOp(")");
            this.Expect("RETURNS");
            // Inline table-valued functions (RETURNS TABLE AS RETURN followed by one query) and scalar functions that
            // return one query's value (RETURNS type AS BEGIN RETURN (query) END).
            if (this.Peek.Is("TABLE"))
                this.pos++;
            else
                s.ReturnType = SqlType.Parse(this.tokens, ref this.pos, 1);
            while (!this.Peek.Is("AS") && this.Peek.Kind != TokenKind.End)
                this.pos++;
            this.Expect("AS");
            if (s.ReturnType != null)
                this.Expect("BEGIN");
            // A scalar function body must begin with RETURN right after BEGIN in this stub, and
            // anything else raises a syntax error. SQL Server accepts any statements before the
            // final RETURN, and it also has multi-statement table-valued functions, which this
            // parser does not take.
            this.Expect("RETURN");
            // The function runs to the end of the batch, as in SQL Server.
            int start = this.pos;
            while (this.Peek.Kind != TokenKind.End)
                this.pos++;
            int end = this.pos;
            while (end > start && this.tokens[end - 1].IsOp(";"))
                end--;
            if (s.ReturnType != null && end > start && this.tokens[end - 1].Is("END"))
                end--;
            while (end > start && this.tokens[end - 1].IsOp(";"))
                end--;
            if (this.tokens[start].IsOp("(") && this.tokens[end - 1].IsOp(")"))
            {
                start++;
                end--;
            }
            s.Select = this.tokens.GetRange(start, end - start);
            return s;
        }

        private List<List<Token>> ReadArguments()
        {
            List<Token> all = new List<Token>();
            int depth = 0;
            while (true)
            {
                Token t = this.Peek;
                if (t.Kind == TokenKind.End)
                    throw this.SyntaxError(t);
                if (t.IsOp(")") && depth == 0)
                    break;
                if (t.IsOp("("))
                    depth++;
                if (t.IsOp(")"))
                    depth--;
                all.Add(this.Next());
            }
            return SplitArguments(all);
        }

        public static List<List<Token>> SplitArguments(List<Token> all)
        {
            List<List<Token>> args = new List<List<Token>>();
            List<Token> current = new List<Token>();
            int depth = 0;
            foreach (Token t in all)
            {
                if (t.IsOp("("))
                    depth++;
                if (t.IsOp(")"))
                    depth--;
                if (depth == 0 && t.IsOp(","))
                {
                    args.Add(current);
                    current = new List<Token>();
                    continue;
                }
                current.Add(t);
            }
            if (current.Count > 0 || args.Count > 0)
                args.Add(current);
            return args;
        }

        /// <summary>Reads an expression up to the next statement (or, in a list, the next comma at depth 0).</summary>
        private List<Token> ReadExpression(bool stopAtComma)
        {
            List<Token> result = new List<Token>();
            int depth = 0;
            int caseDepth = 0;
            while (true)
            {
                Token t = this.Peek;
                if (t.Kind == TokenKind.End || (depth == 0 && t.IsOp(";")))
                    break;
                if (depth == 0 && stopAtComma && t.IsOp(","))
                    break;
                if (depth == 0 && t.Kind == TokenKind.Word)
                {
                    string u = t.Upper;
                    if (u == "CASE")
                        caseDepth++;
                    else if (u == "END" && caseDepth > 0)
                        caseDepth--;
                    else if (caseDepth == 0 && StatementStarts.Contains(u) && result.Count > 0 && !IsPartOfExpression(u, result))
                        break;
                }
                if (t.IsOp("("))
                    depth++;
                if (t.IsOp(")"))
                {
                    if (depth == 0)
                        break;
                    depth--;
                }
                result.Add(this.Next());
            }
            return result;
        }

        private static bool IsPartOfExpression(string word, List<Token> before)
        {
            Token prev = before[before.Count - 1];
            return prev.IsOp(".");
        }

        /// <summary>Reads tokens up to the start of the next statement (used for IF/WHILE conditions and SET options).</summary>
        private List<Token> ReadUntilStatement(bool allowEmpty)
        {
            List<Token> result = new List<Token>();
            int depth = 0;
            int caseDepth = 0;
            while (true)
            {
                Token t = this.Peek;
                if (t.Kind == TokenKind.End || (depth == 0 && t.IsOp(";")))
                    break;
                if (depth == 0 && t.Kind == TokenKind.Word && result.Count > 0 && !result[result.Count - 1].IsOp("."))
                {
                    string u = t.Upper;
                    if (u == "CASE")
                        caseDepth++;
                    else if (u == "END" && caseDepth > 0)
                        caseDepth--;
                    else if (caseDepth == 0 && StatementStarts.Contains(u))
                        break;
                }
                else if (depth == 0 && t.Is("CASE"))
                {
                    caseDepth++;
                }
                if (t.IsOp("("))
                    depth++;
                if (t.IsOp(")"))
                    depth--;
                result.Add(this.Next());
            }
            if (result.Count == 0 && !allowEmpty)
                throw this.SyntaxError(this.Peek);
            return result;
        }

        /// <summary>
        /// Reads one plain SQL statement (SELECT, INSERT, UPDATE, DELETE, WITH, CREATE TABLE, ...), stopping where the next
        /// statement starts: a statement keyword at depth 0 that cannot belong to this one.
        /// </summary>
        private List<Token> ReadSql()
        {
            List<Token> result = new List<Token>();
            Token first = this.Next();
            result.Add(first);
            string kind = first.Upper;
            bool seenQuery = false;
            bool seenSet = false;
            int depth = 0;
            int caseDepth = 0;
            while (true)
            {
                Token t = this.Peek;
                if (t.Kind == TokenKind.End)
                    break;
                if (depth == 0 && t.IsOp(";"))
                {
                    this.pos++;
                    break;
                }
                if (t.IsOp("("))
                    depth++;
                else if (t.IsOp(")"))
                {
                    if (depth == 0)
                        break;
                    depth--;
                }
                else if (depth == 0 && t.Kind == TokenKind.Word)
                {
                    Token prev = result[result.Count - 1];
                    string u = t.Upper;
                    if (u == "CASE")
                        caseDepth++;
                    else if (u == "END")
                    {
                        if (caseDepth == 0)
                            break;
                        caseDepth--;
                    }
                    else if (caseDepth == 0 && StatementStarts.Contains(u) && !prev.IsOp("."))
                    {
                        string p = prev.Upper;
                        bool partOfThis = false;
                        switch (u)
                        {
                            case "SELECT":
                                partOfThis = p == "UNION" || p == "ALL" || p == "EXCEPT" || p == "INTERSECT" || p == "AS"
                                    || (kind == "INSERT" && !seenQuery) || (kind == "WITH" && !seenQuery);
                                seenQuery = true;
                                break;
                            case "INSERT":
                            case "UPDATE":
                            case "DELETE":
                                partOfThis = p == "ON" || p == "FOR" || p == "AFTER" || p == "OF" || prev.IsOp(",") || (kind == "WITH" && !seenQuery) || kind == "MERGE";
                                seenQuery = true;
                                break;
                            case "SET":
                                partOfThis = (kind == "UPDATE" && !seenSet) || p == "DELETE" || p == "UPDATE" || kind == "MERGE";
                                seenSet = true;
                                break;
                            case "EXEC":
                            case "EXECUTE":
                                partOfThis = kind == "INSERT" && !seenQuery;
                                seenQuery = true;
                                break;
                            case "WITH":
                                partOfThis = !(this.PeekAt(1).IsName && (this.PeekAt(2).Is("AS") || this.PeekAt(2).IsOp("(")));
                                break;
                            case "IF":
                                partOfThis = p == "TABLE" || p == "VIEW" || p == "INDEX" || p == "SCHEMA";
                                break;
                            case "ELSE":
                                partOfThis = false;
                                break;
                            case "DROP":
                            case "ALTER":
                                // ALTER TABLE t DROP CONSTRAINT c / DROP COLUMN c / ALTER COLUMN c ...
                                partOfThis = kind == "ALTER" && (this.PeekAt(1).Is("COLUMN") || (u == "DROP" && this.PeekAt(1).Is("CONSTRAINT")));
                                break;
                        }
                        if (!partOfThis)
                            break;
                    }
                    else if (u == "VALUES" || (u == "DEFAULT" && this.PeekAt(1).Is("VALUES")))
                    {
                        seenQuery = true;
                    }
                }
                result.Add(this.Next());
            }
            return result;
        }
    }
}
