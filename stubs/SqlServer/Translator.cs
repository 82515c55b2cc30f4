// Stands in for SQL Server: rewrites one T-SQL statement into PostgreSQL text. Names lose their brackets and case
// (PostgreSQL folds to lower case), TOP becomes LIMIT, #temp tables become TEMP tables, variables become parameters,
// and the T-SQL-only pieces the project's statements use (ISNULL, CONVERT, DATEDIFF, SCOPE_IDENTITY, OUTPUT,
// UPDATE/DELETE with FROM joins, IDENTITY columns, ...) are given their PostgreSQL forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    public class Translation
    {
        public string Sql;
        public List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
        /// <summary>For SELECT @a = x, @b = y: the variables the columns go to, in order.</summary>
        public List<string> AssignTo;
        /// <summary>SELECT, INSERT, UPDATE, DELETE or OTHER; decides the command code in the DONE token.</summary>
        public string Kind;
    }

    public class Translator
    {
        private static readonly HashSet<string> PgOnlyReserved = new HashSet<string>
        {
            "ANALYSE", "ANALYZE", "ARRAY", "ASYMMETRIC", "BOTH", "CONCURRENTLY", "DEFERRABLE", "DO", "FREEZE", "ILIKE", "INITIALLY",
            "LATERAL", "LEADING", "LIMIT", "LOCALTIME", "LOCALTIMESTAMP", "NOTNULL", "OFFSET", "ONLY", "PLACING", "RETURNING",
            "SIMILAR", "SYMMETRIC", "TABLESAMPLE", "TRAILING", "VARIADIC", "VERBOSE", "WINDOW", "COLLATION"
        };

        private static readonly HashSet<string> Hints = new HashSet<string>
        {
            "NOLOCK", "READUNCOMMITTED", "READCOMMITTED", "ROWLOCK", "PAGLOCK", "TABLOCK", "TABLOCKX", "UPDLOCK", "HOLDLOCK",
            "XLOCK", "READPAST", "SERIALIZABLE", "NOWAIT", "INDEX", "PAD_INDEX", "STATISTICS_NORECOMPUTE", "IGNORE_DUP_KEY",
            "ALLOW_ROW_LOCKS", "ALLOW_PAGE_LOCKS", "FILLFACTOR", "DATA_COMPRESSION", "SORT_IN_TEMPDB", "ONLINE", "DROP_EXISTING"
        };

        private static readonly Dictionary<string, string> DateParts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "year", "year" }, { "yy", "year" }, { "yyyy", "year" }, { "quarter", "quarter" }, { "qq", "quarter" }, { "q", "quarter" },
            { "month", "month" }, { "mm", "month" }, { "m", "month" }, { "dayofyear", "doy" }, { "dy", "doy" }, { "y", "doy" },
            { "day", "day" }, { "dd", "day" }, { "d", "day" }, { "week", "week" }, { "wk", "week" }, { "ww", "week" },
            { "weekday", "dow" }, { "dw", "dow" }, { "hour", "hour" }, { "hh", "hour" }, { "minute", "minute" }, { "mi", "minute" },
            { "n", "minute" }, { "second", "second" }, { "ss", "second" }, { "s", "second" }, { "millisecond", "millisecond" }, { "ms", "millisecond" }
        };

        private static readonly Dictionary<int, string> DateStyles = new Dictionary<int, string>
        {
            { 8, "HH24:MI:SS" }, { 108, "HH24:MI:SS" }, { 112, "YYYYMMDD" }, { 20, "YYYY-MM-DD HH24:MI:SS" }, { 120, "YYYY-MM-DD HH24:MI:SS" },
            { 21, "YYYY-MM-DD HH24:MI:SS.MS" }, { 121, "YYYY-MM-DD HH24:MI:SS.MS" }, { 126, "YYYY-MM-DD\"T\"HH24:MI:SS.MS" },
            { 101, "MM/DD/YYYY" }, { 103, "DD/MM/YYYY" }, { 104, "DD.MM.YYYY" }, { 105, "DD-MM-YYYY" }, { 23, "YYYY-MM-DD" },
            { 106, "DD Mon YYYY" }, { 111, "YYYY/MM/DD" }
        };

        private readonly Session session;
        private readonly Frame frame;
        private readonly Dictionary<string, string> paramNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Translation result;

        /// <summary>Names as written (lower case to original), so result columns keep the case the statement gave them.</summary>
        public readonly Dictionary<string, string> Names = new Dictionary<string, string>();

        public Translator(Session session, Frame frame)
        {
            this.session = session;
            this.frame = frame;
        }

        public static Token Synthetic(TokenKind kind, string text)
        {
            return new Token(kind, text, text);
        }

        /// <summary>Translates a T-SQL expression into a PostgreSQL SELECT of that one value.</summary>
        public Translation TranslateExpression(List<Token> expression, string wrapBefore, string wrapAfter)
        {
            this.result = new Translation { Kind = "SELECT" };
            List<Token> tokens = this.Normalize(expression);
            this.RewriteTop(tokens);
            StringBuilder sb = new StringBuilder("SELECT " + wrapBefore);
            this.Emit(tokens, 0, tokens.Count, sb);
            sb.Append(wrapAfter);
            this.result.Sql = sb.ToString();
            return this.result;
        }

        public Translation Translate(List<Token> statement)
        {
            this.result = new Translation();
            List<Token> tokens = this.Normalize(statement);
            string kind = tokens[0].Upper;
            this.result.Kind = kind == "SELECT" || kind == "WITH" ? "SELECT" : kind == "INSERT" || kind == "UPDATE" || kind == "DELETE" ? kind : "OTHER";
            StringBuilder sb = new StringBuilder();
            switch (kind)
            {
                case "CREATE":
                    this.TranslateCreate(tokens, sb);
                    break;
                case "ALTER":
                    this.TranslateAlter(tokens, sb);
                    break;
                case "DROP":
                    this.TranslateDrop(tokens, sb);
                    break;
                case "INSERT":
                case "UPDATE":
                case "DELETE":
                {
                    List<Token> returning = this.ExtractOutput(tokens);
                    this.RewriteTop(tokens);
                    if (kind == "INSERT")
                        this.TranslateInsert(tokens, sb);
                    else if (kind == "UPDATE")
                        this.TranslateUpdate(tokens, sb);
                    else
                        this.TranslateDelete(tokens, sb);
                    if (returning != null)
                    {
                        sb.Append(" RETURNING ");
                        this.Emit(returning, 0, returning.Count, sb);
                    }
                    break;
                }
                case "SELECT":
                    OrderByKey(tokens);
                    this.RewriteTop(tokens);
                    this.TranslateSelect(tokens, sb);
                    break;
                default:
                    this.RewriteTop(tokens);
                    this.Emit(tokens, 0, tokens.Count, sb);
                    break;
            }
            this.result.Sql = sb.ToString();
            return this.result;
        }

        /// <summary>Drops a trailing ';' and database names from three-part names (db.schema.x, db..x, tempdb..#x).</summary>
        private List<Token> Normalize(List<Token> input)
        {
            List<Token> tokens = new List<Token>(input);
            while (tokens.Count > 0 && (tokens[tokens.Count - 1].IsOp(";") || tokens[tokens.Count - 1].Kind == TokenKind.End))
                tokens.RemoveAt(tokens.Count - 1);
            for (int i = 0; i + 3 < tokens.Count; i++)
            {
                if (i > 0 && tokens[i - 1].IsOp("."))
                    continue;
                if (tokens[i].IsName && tokens[i + 1].IsOp(".") && tokens[i + 2].IsOp(".") && tokens[i + 3].IsName)
                {
                    if (tokens[i + 3].Value.StartsWith("#", StringComparison.Ordinal))
                    {
                        tokens.RemoveRange(i, 3);
                    }
                    else
                    {
                        tokens[i] = Synthetic(TokenKind.Word, "dbo");
                        tokens.RemoveAt(i + 1);
                    }
                }
                else if (i + 4 < tokens.Count && tokens[i].IsName && tokens[i + 1].IsOp(".") && tokens[i + 2].IsName && tokens[i + 3].IsOp(".") && tokens[i + 4].IsName
                    && (string.Equals(tokens[i].Value, this.session.Database, StringComparison.OrdinalIgnoreCase) || tokens[i].Value.Equals("tempdb", StringComparison.OrdinalIgnoreCase) || tokens[i].Value.Equals("master", StringComparison.OrdinalIgnoreCase)))
                {
                    // Names in master and in the current database end up in the same schema here,
                    // unlike SQL Server, where master.dbo.x and dbo.x are objects of two
                    // databases.
                    tokens.RemoveRange(i, 2);
                }
            }
            RewriteForXmlRaw(tokens);
            // OBJECT_ID(...) in a query over the catalog views: PostgreSQL would call it once per row it filters (e.g. of
            // pg_attribute); as a subquery it is called once.
            for (int i = tokens.Count - 2; i >= 0; i--)
            {
                if (tokens[i].Is("OBJECT_ID") && tokens[i + 1].IsOp("(") && (i == 0 || !tokens[i - 1].IsOp(".")) && tokens.Exists(t => t.Is("FROM")))
                {
                    int close = MatchParen(tokens, i + 1);
                    tokens.Insert(close + 1, Synthetic(TokenKind.Operator, ")"));
                    tokens.InsertRange(i, new[] { Synthetic(TokenKind.Operator, "("), Synthetic(TokenKind.Word, "SELECT") });
                }
            }
            return tokens;
        }

        /// <summary>
        /// SELECT list FROM ... FOR XML RAW: the rows as one text of &lt;row column="value"/&gt; elements (a NULL gives no
        /// attribute), built with PostgreSQL's xmlelement/xmlattributes in the select's order; an item "expression alias"
        /// gets its AS.
        /// </summary>
        private static void RewriteForXmlRaw(List<Token> tokens)
        {
            for (int i = tokens.Count - 3; i >= 0; i--)
            {
                if (!(tokens[i].Is("FOR") && tokens[i + 1].Is("XML") && tokens[i + 2].Is("RAW")))
                    continue;
                tokens.RemoveRange(i, 3);
                int select = 0, depth = 0;
                for (int k = i - 1; k >= 0; k--)
                {
                    if (tokens[k].IsOp(")"))
                        depth++;
                    else if (tokens[k].IsOp("(") && depth-- == 0)
                    {
                        select = k + 1;
                        break;
                    }
                }
                int from = FindTop(tokens, select + 1, "FROM");
                // The select's ORDER BY orders the elements: it goes into the aggregate.
                int order = FindTop(tokens, from, "ORDER");
                List<Token> orderBy = order < i ? tokens.GetRange(order, i - order) : new List<Token>();
                tokens.RemoveRange(order, orderBy.Count);
                List<Token> list = new List<Token>();
                int itemStart = select + 1;
                depth = 0;
                for (int k = select + 1; k <= from; k++)
                {
                    if (k < from && tokens[k].IsOp("("))
                        depth++;
                    else if (k < from && tokens[k].IsOp(")"))
                        depth--;
                    if (k < from && !(depth == 0 && tokens[k].IsOp(",")))
                        continue;
                    List<Token> item = tokens.GetRange(itemStart, k - itemStart);
                    int n = item.Count;
                    if (n > 1 && item[n - 1].IsName && !item[n - 2].IsOp(".") && !item[n - 2].Is("AS"))
                        item.Insert(n - 1, Synthetic(TokenKind.Word, "AS"));
                    if (list.Count > 0)
                        list.Add(Synthetic(TokenKind.Operator, ","));
                    list.AddRange(item);
                    itemStart = k + 1;
                }
                List<Token> value = new List<Token>();
                foreach (string w in new[] { "string_agg", "(", "CAST", "(", "xmlelement", "(", "name", "row", ",", "xmlattributes", "(" })
                    value.Add(Synthetic(w == "(" || w == "," ? TokenKind.Operator : TokenKind.Word, w));
                value.AddRange(list);
                foreach (string w in new[] { ")", ")", "AS", "nvarchar", "(", "max", ")", ")", "," })
                    value.Add(Synthetic(w == "(" || w == ")" || w == "," ? TokenKind.Operator : TokenKind.Word, w));
                value.Add(new Token(TokenKind.String, "''", string.Empty));
                value.AddRange(orderBy);
                value.Add(Synthetic(TokenKind.Operator, ")"));
                tokens.RemoveRange(select + 1, from - select - 1);
                tokens.InsertRange(select + 1, value);
                i = select;
            }
        }

        // ---------------------------------------------------------------- statements

        private void TranslateSelect(List<Token> tokens, StringBuilder sb)
        {
            // SELECT @a = x, @b = y ...: the values go to variables, not to the client.
            // A first branch that RewriteTop put in parentheses starts a token later.
            int listStart = tokens[0].IsOp("(") ? 2 : 1;
            if (tokens.Count > listStart && (tokens[listStart].Is("DISTINCT") || tokens[listStart].Is("ALL")))
                listStart++;
            if (tokens.Count > listStart + 1 && tokens[listStart].Kind == TokenKind.Variable && tokens[listStart + 1].IsOp("="))
            {
                this.result.AssignTo = new List<string>();
                int depth = 0;
                for (int i = listStart; i < tokens.Count; i++)
                {
                    Token t = tokens[i];
                    if (t.IsOp("("))
                        depth++;
                    else if (t.IsOp(")"))
                        depth--;
                    else if (depth == 0 && (t.Is("FROM") || t.Is("WHERE") || t.Is("GROUP") || t.Is("ORDER") || t.Is("UNION") || t.Is("HAVING")))
                        break;
                    bool itemStart = i == listStart || (depth == 0 && tokens[i - 1].IsOp(","));
                    if (itemStart && t.Kind == TokenKind.Variable && i + 1 < tokens.Count && tokens[i + 1].IsOp("="))
                    {
                        this.result.AssignTo.Add(t.Text);
                        tokens.RemoveRange(i, 2);
                        i--;
                    }
                }
            }
            this.RewriteAliasEquals(tokens, listStart);
            // SELECT ... INTO #t makes a temporary table.
            int top = 0;
            for (int i = 1; i < tokens.Count; i++)
            {
                if (tokens[i].IsOp("("))
                    top++;
                else if (tokens[i].IsOp(")"))
                    top--;
                else if (top == 0 && tokens[i].Is("INTO") && i + 1 < tokens.Count && tokens[i + 1].IsName && tokens[i + 1].Value.StartsWith("#", StringComparison.Ordinal))
                    tokens.Insert(i + 1, Synthetic(TokenKind.Word, "TEMP"));
            }
            this.Emit(tokens, 0, tokens.Count, sb);
        }

        /// <summary>SELECT name = expression (T-SQL's alias form) becomes SELECT expression AS name; expression AS 'name' takes the name quoted.</summary>
        private void RewriteAliasEquals(List<Token> tokens, int listStart)
        {
            List<int> starts = new List<int> { listStart };
            int depth = 0, end = tokens.Count;
            for (int i = listStart; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                if (t.IsOp("("))
                    depth++;
                else if (t.IsOp(")"))
                    depth--;
                else if (depth == 0 && t.IsOp(","))
                    starts.Add(i + 1);
                else if (depth == 0 && (t.Is("FROM") || t.Is("INTO") || t.Is("WHERE") || t.Is("GROUP") || t.Is("ORDER") || t.Is("UNION") || t.Is("HAVING") || t.Is("EXCEPT") || t.Is("INTERSECT") || t.Is("LIMIT")))
                {
                    end = i;
                    break;
                }
            }
            for (int k = starts.Count - 1; k >= 0; k--)
            {
                int a = starts[k];
                int itemEnd = k + 1 < starts.Count ? starts[k + 1] - 1 : end;
                if (a + 2 < itemEnd && tokens[a + 1].IsOp("=") && (tokens[a].Kind == TokenKind.Quoted || tokens[a].Kind == TokenKind.String || (tokens[a].Kind == TokenKind.Word && !IsKeyword(tokens[a].Upper))))
                {
                    Token alias = tokens[a].Kind == TokenKind.String ? new Token(TokenKind.Quoted, tokens[a].Text, tokens[a].Value) : tokens[a];
                    tokens.Insert(itemEnd, alias);
                    tokens.Insert(itemEnd, Synthetic(TokenKind.Word, "AS"));
                    tokens.RemoveRange(a, 2);
                }
                else if (a + 2 < itemEnd && tokens[itemEnd - 1].Kind == TokenKind.String && tokens[itemEnd - 2].Is("AS"))
                {
                    tokens[itemEnd - 1] = new Token(TokenKind.Quoted, tokens[itemEnd - 1].Text, tokens[itemEnd - 1].Value);
                }
            }
        }

        private void TranslateInsert(List<Token> tokens, StringBuilder sb)
        {
            if (!tokens[1].Is("INTO"))
                tokens.Insert(1, Synthetic(TokenKind.Word, "INTO"));
            int depth = 0;
            for (int i = 2; i < tokens.Count; i++)
            {
                if (tokens[i].IsOp("("))
                    depth++;
                else if (tokens[i].IsOp(")"))
                    depth--;
                else if (depth == 0 && (tokens[i].Is("EXEC") || tokens[i].Is("EXECUTE")))
                    throw new SqlError(50000, "The SQL Server stand-in does not support INSERT ... EXEC.");
            }
            // INSERT t SELECT/VALUES ... without a column list: SQL Server leaves t's IDENTITY column out, PostgreSQL
            // fills the columns in order; the other columns are named.
            int end = 3;
            while (end + 1 < tokens.Count && tokens[end].IsOp("."))
                end += 2;
            if (end < tokens.Count && (tokens[end].Is("SELECT") || tokens[end].Is("VALUES")) && this.session != null)
            {
                StringBuilder table = new StringBuilder();
                this.Emit(tokens, 2, end, table);
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT CASE WHEN bool_or(attidentity <> '') THEN string_agg(quote_ident(attname), ', ' ORDER BY attnum) FILTER (WHERE attidentity = '') END FROM pg_attribute WHERE attrelid = to_regclass(@t) AND attnum > 0 AND NOT attisdropped", this.session.Pg))
                {
                    cmd.Parameters.AddWithValue("t", table.ToString().Trim());
                    string columns = cmd.ExecuteScalar() as string;
                    if (columns != null)
                    {
                        this.Emit(tokens, 0, end, sb);
                        sb.Append(" (").Append(columns).Append(')');
                        this.Emit(tokens, end, tokens.Count, sb);
                        return;
                    }
                }
            }
            this.Emit(tokens, 0, tokens.Count, sb);
        }

        /// <summary>Index of the first token at depth 0 from start on that is one of the words, or count.</summary>
        private static int FindTop(List<Token> tokens, int start, params string[] words)
        {
            int depth = 0;
            for (int i = start; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                if (t.IsOp("("))
                    depth++;
                else if (t.IsOp(")"))
                    depth--;
                else if (depth == 0 && t.Kind == TokenKind.Word)
                {
                    foreach (string w in words)
                    {
                        if (t.Is(w))
                            return i;
                    }
                }
            }
            return tokens.Count;
        }

        /// <summary>In a FROM clause, finds the table that alias stands for (the alias itself when it names a table).</summary>
        private static List<Token> FindAliasedTable(List<Token> from, List<Token> alias)
        {
            if (alias.Count == 1)
            {
                for (int i = 0; i < from.Count; i++)
                {
                    Token t = from[i];
                    if (!t.IsName || !string.Equals(t.Value, alias[0].Value, StringComparison.OrdinalIgnoreCase) || i == 0)
                        continue;
                    int j = i - 1;
                    if (from[j].Is("AS"))
                        j--;
                    if (j < 0 || !from[j].IsName || IsClauseWord(from[j]))
                        continue;
                    int end = j + 1;
                    while (j >= 2 && from[j - 1].IsOp(".") && from[j - 2].IsName)
                        j -= 2;
                    return from.GetRange(j, end - j);
                }
            }
            return alias;
        }

        /// <summary>In a FROM clause, the alias that table is given there, or the table itself when it has none.</summary>
        private static List<Token> FindTableAlias(List<Token> from, List<Token> table)
        {
            for (int i = 0; i + table.Count < from.Count; i++)
            {
                if (i > 0 && from[i - 1].IsOp("."))
                    continue;
                int k = 0;
                while (k < table.Count && (table[k].IsName ? from[i + k].IsName && string.Equals(from[i + k].Value, table[k].Value, StringComparison.OrdinalIgnoreCase) : from[i + k].IsOp(table[k].Text)))
                    k++;
                if (k < table.Count)
                    continue;
                int a = i + k;
                if (from[a].Is("AS") && a + 1 < from.Count)
                    a++;
                if (from[a].IsName && !IsClauseWord(from[a]) && !from[a].Is("WITH") && (a + 1 >= from.Count || !from[a + 1].IsOp(".")))
                    return from.GetRange(a, 1);
            }
            return table;
        }

        private static bool IsClauseWord(Token t)
        {
            switch (t.Upper)
            {
                case "FROM": case "JOIN": case "ON": case "AND": case "OR": case "WHERE": case "INNER": case "LEFT": case "RIGHT":
                case "OUTER": case "FULL": case "CROSS": case "NOT": case "IN": case "IS": case "NULL": case "SELECT": case "BY":
                    return true;
            }
            return false;
        }

        private void TranslateUpdate(List<Token> tokens, StringBuilder sb)
        {
            int set = FindTop(tokens, 1, "SET");
            int from = FindTop(tokens, set, "FROM");
            int where = FindTop(tokens, set, "WHERE");
            List<Token> target = tokens.GetRange(1, set - 1);
            int setEnd = Math.Min(from, where);
            List<List<Token>> assignments = Parser.SplitArguments(tokens.GetRange(set + 1, setEnd - set - 1));
            if (from == tokens.Count)
            {
                sb.Append("UPDATE ");
                this.Emit(target, 0, target.Count, sb);
                sb.Append(" SET ");
                for (int i = 0; i < assignments.Count; i++)
                {
                    if (i > 0)
                        sb.Append(", ");
                    List<Token> a = StripQualifier(assignments[i]);
                    this.Emit(a, 0, a.Count, sb);
                }
                if (where < tokens.Count)
                {
                    sb.Append(' ');
                    this.Emit(tokens, where, tokens.Count, sb);
                }
                return;
            }
            // UPDATE x SET ... FROM <joins> WHERE ...: the joined rows are picked by ctid in a subquery (a view's, which
            // have none, by their whole row).
            List<Token> fromClause = tokens.GetRange(from + 1, (where > from ? where : tokens.Count) - from - 1);
            List<Token> table = FindAliasedTable(fromClause, target);
            // UPDATE t ... FROM t AS a JOIN ...: the rows updated are a's.
            List<Token> source = table == target ? FindTableAlias(fromClause, table) : target;
            StringBuilder name = new StringBuilder();
            this.Emit(table, 0, table.Count, name);
            bool view = false;
            if (this.session != null)
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT count(*) FROM pg_class WHERE oid = to_regclass(@t) AND relkind = 'v'", this.session.Pg))
                {
                    cmd.Parameters.AddWithValue("t", name.ToString().Trim());
                    view = Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                }
            }
            sb.Append("UPDATE ").Append(name.ToString().Trim()).Append(" AS standin_target SET ");
            StringBuilder inner = new StringBuilder(view ? "SELECT ROW(" : "SELECT ");
            this.Emit(source, 0, source.Count, inner);
            inner.Append(view ? ".*) AS standin_row" : ".ctid AS standin_ctid");
            for (int i = 0; i < assignments.Count; i++)
            {
                List<Token> a = StripQualifier(assignments[i]);
                int eq = a.FindIndex(t => t.IsOp("="));
                if (eq < 0)
                    throw new SqlError(102, "Incorrect syntax near 'SET'.", 15, 1);
                if (i > 0)
                    sb.Append(", ");
                this.Emit(a, 0, eq, sb);
                sb.Append(" = standin_source.v" + i);
                inner.Append(", ");
                this.Emit(a, eq + 1, a.Count, inner);
                inner.Append(" AS v" + i);
            }
            inner.Append(" FROM ");
            this.Emit(fromClause, 0, fromClause.Count, inner);
            if (where > from && where < tokens.Count)
            {
                inner.Append(' ');
                this.Emit(tokens, where, tokens.Count, inner);
            }
            sb.Append(" FROM (").Append(inner).Append(view ? ") AS standin_source WHERE ROW(standin_target.*) IS NOT DISTINCT FROM standin_source.standin_row"
                : ") AS standin_source WHERE standin_target.ctid = standin_source.standin_ctid");
        }

        private static List<Token> StripQualifier(List<Token> assignment)
        {
            int eq = assignment.FindIndex(t => t.IsOp("="));
            List<Token> a = new List<Token>(assignment);
            if (eq >= 3 && a[eq - 2].IsOp("."))
                a.RemoveRange(0, eq - 1);
            return a;
        }

        private void TranslateDelete(List<Token> tokens, StringBuilder sb)
        {
            int i = 1;
            if (tokens[i].Is("FROM"))
                i++;
            int nameStart = i;
            while (i < tokens.Count && tokens[i].IsName && !tokens[i].Is("FROM") && !tokens[i].Is("WHERE"))
            {
                i++;
                if (i < tokens.Count && tokens[i].IsOp("."))
                    i++;
                else
                    break;
            }
            List<Token> target = tokens.GetRange(nameStart, i - nameStart);
            if (i < tokens.Count && tokens[i].Is("FROM"))
            {
                // DELETE x FROM <joins> WHERE ...: delete the rows of x's table picked by ctid.
                List<Token> rest = tokens.GetRange(i + 1, tokens.Count - i - 1);
                int where = FindTop(rest, 0, "WHERE");
                List<Token> table = FindAliasedTable(rest.GetRange(0, where), target);
                sb.Append("DELETE FROM ");
                this.Emit(table, 0, table.Count, sb);
                sb.Append(" AS standin_target WHERE standin_target.ctid IN (SELECT ");
                this.Emit(target, 0, target.Count, sb);
                sb.Append(".ctid FROM ");
                this.Emit(rest, 0, rest.Count, sb);
                sb.Append(')');
                return;
            }
            sb.Append("DELETE FROM ");
            this.Emit(tokens, nameStart, tokens.Count, sb);
        }

        /// <summary>Takes OUTPUT inserted.x, deleted.y out of an INSERT/UPDATE/DELETE and returns it as a RETURNING list.</summary>
        private List<Token> ExtractOutput(List<Token> tokens)
        {
            int start = FindTop(tokens, 1, "OUTPUT");
            if (start == tokens.Count)
                return null;
            int end = FindTop(tokens, start + 1, "INTO", "VALUES", "SELECT", "DEFAULT", "FROM", "WHERE", "EXEC", "EXECUTE");
            if (end < tokens.Count && tokens[end].Is("INTO"))
                throw new SqlError(50000, "The SQL Server stand-in does not support OUTPUT ... INTO.");
            List<Token> output = tokens.GetRange(start + 1, end - start - 1);
            tokens.RemoveRange(start, end - start);
            List<Token> returning = new List<Token>();
            for (int i = 0; i < output.Count; i++)
            {
                if ((output[i].Is("INSERTED") || output[i].Is("DELETED")) && i + 1 < output.Count && output[i + 1].IsOp("."))
                {
                    i++;
                    continue;
                }
                returning.Add(output[i]);
            }
            return returning;
        }

        /// <summary>
        /// SQL Server gives the rows of a plain query of one table in the order of its clustered key; PostgreSQL in the
        /// order they lie in. Linq to SQL loads a table's rows (an entity set, e.g. the attributes of an attribute group,
        /// which the metadata code writes procedures' parameters from) as SELECT [t0].[key], ... FROM table AS [t0]
        /// WHERE ..., the key first: such a query is ordered by its first column.
        /// </summary>
        private static void OrderByKey(List<Token> tokens)
        {
            if (tokens.Count < 5 || tokens[1].Kind != TokenKind.Quoted || tokens[1].Value != "t0" || !tokens[2].IsOp(".") || tokens[3].Kind != TokenKind.Quoted)
                return;
            if (FindTop(tokens, 1, "ORDER", "GROUP", "JOIN", "UNION", "TOP", "DISTINCT", "INTO", "FOR", "HAVING") < tokens.Count
                || tokens.Exists(t => t.Kind == TokenKind.Quoted && t.Value == "t1") || tokens.Exists(t => t.IsOp(";")))
                return;
            tokens.AddRange(new[] { Synthetic(TokenKind.Word, "ORDER"), Synthetic(TokenKind.Word, "BY"), tokens[1], tokens[2], tokens[3] });
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n at the end of the same query level.</summary>
        private void RewriteTop(List<Token> tokens)
        {
            for (int k = tokens.Count - 1; k >= 0; k--)
            {
                if (!tokens[k].Is("SELECT"))
                    continue;
                int t = k + 1;
                if (t < tokens.Count && (tokens[t].Is("DISTINCT") || tokens[t].Is("ALL")))
                    t++;
                if (t >= tokens.Count || !tokens[t].Is("TOP"))
                    continue;
                List<Token> limit;
                int after;
                if (tokens[t + 1].IsOp("("))
                {
                    int close = MatchParen(tokens, t + 1);
                    limit = tokens.GetRange(t + 1, close - t);
                    after = close + 1;
                }
                else
                {
                    limit = tokens.GetRange(t + 1, 1);
                    after = t + 2;
                }
                if (after < tokens.Count && tokens[after].Is("PERCENT"))
                    throw new SqlError(50000, "The SQL Server stand-in does not support TOP ... PERCENT.");
                tokens.RemoveRange(t, after - t);
                // A branch of UNION/EXCEPT/INTERSECT keeps its LIMIT in parentheses; an ORDER BY after the last branch sorts them all.
                bool afterSetOperator = k > 0 && (IsSetOperator(tokens[k - 1]) || (k > 1 && (tokens[k - 1].Is("ALL") || tokens[k - 1].Is("DISTINCT")) && IsSetOperator(tokens[k - 2])));
                int depth = 0;
                int end = tokens.Count;
                for (int i = k + 1; i < tokens.Count; i++)
                {
                    if (tokens[i].IsOp("("))
                        depth++;
                    else if (tokens[i].IsOp(")"))
                    {
                        if (depth == 0)
                        {
                            end = i;
                            break;
                        }
                        depth--;
                    }
                    else if (depth == 0 && (IsSetOperator(tokens[i]) || (afterSetOperator && tokens[i].Is("ORDER"))))
                    {
                        end = i;
                        break;
                    }
                }
                bool branch = afterSetOperator || (end < tokens.Count && IsSetOperator(tokens[end]));
                List<Token> insert = new List<Token> { Synthetic(TokenKind.Word, "LIMIT") };
                insert.AddRange(limit);
                if (branch)
                    insert.Add(Synthetic(TokenKind.Operator, ")"));
                tokens.InsertRange(end, insert);
                if (branch)
                    tokens.Insert(k, Synthetic(TokenKind.Operator, "("));
            }
        }

        private static bool IsSetOperator(Token t)
        {
            return t.Is("UNION") || t.Is("EXCEPT") || t.Is("INTERSECT");
        }

        private static int MatchParen(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                if (tokens[i].IsOp("("))
                    depth++;
                else if (tokens[i].IsOp(")") && --depth == 0)
                    return i;
            }
            throw new SqlError(102, "Incorrect syntax near '('.", 15, 1);
        }

        // ---------------------------------------------------------------- DDL

        private void TranslateCreate(List<Token> tokens, StringBuilder sb)
        {
            int i = 1;
            bool unique = false;
            while (tokens[i].Is("UNIQUE") || tokens[i].Is("CLUSTERED") || tokens[i].Is("NONCLUSTERED"))
            {
                unique |= tokens[i].Is("UNIQUE");
                i++;
            }
            string what = tokens[i].Upper;
            if (what == "TABLE")
            {
                int nameStart = i + 1;
                int open = tokens.FindIndex(nameStart, t => t.IsOp("("));
                if (open < 0)
                    throw new SqlError(102, "Incorrect syntax near 'TABLE'.", 15, 1);
                bool temp = tokens[open - 1].Value.StartsWith("#", StringComparison.Ordinal);
                sb.Append(temp ? "CREATE TEMP TABLE " : "CREATE TABLE ");
                this.Emit(tokens, nameStart, open, sb);
                this.RecordNames(tokens);
                foreach (List<Token> item in Parser.SplitArguments(tokens.GetRange(open + 1, MatchParen(tokens, open) - open - 1)))
                {
                    if (!temp && item.Count > 1 && item[0].IsName && !ColumnListStarts.Contains(item[0].Upper))
                        this.session.RememberColumn(string.Concat(tokens.GetRange(nameStart, open - nameStart).Select(t => t.Text)), item[0].Value);
                }
                this.EmitTableBody(tokens.GetRange(open, MatchParen(tokens, open) - open + 1), sb);
                return;
            }
            if (what == "INDEX")
            {
                sb.Append(unique ? "CREATE UNIQUE INDEX " : "CREATE INDEX ");
                List<Token> rest = CleanDdl(tokens.GetRange(i + 1, tokens.Count - i - 1));
                this.Emit(rest, 0, rest.Count, sb);
                return;
            }
            if (what == "SCHEMA")
            {
                sb.Append("CREATE SCHEMA ");
                this.EmitName(tokens[i + 1], sb);
                return;
            }
            if (what == "VIEW")
            {
                this.RecordNames(tokens);
                this.RewriteTop(tokens);
                this.Emit(tokens, 0, tokens.Count, sb);
                sb.Append("; SELECT standin.restore_views()");
                return;
            }
            if (what == "FUNCTION" || what == "TRIGGER" || what == "TYPE")
                throw new SqlError(50000, "The SQL Server stand-in does not support CREATE " + what + ".");
            this.Emit(tokens, 0, tokens.Count, sb);
        }

        private void TranslateAlter(List<Token> tokens, StringBuilder sb)
        {
            if (tokens[1].Is("VIEW"))
            {
                this.RecordNames(tokens);
                this.RewriteTop(tokens);
                sb.Append("CREATE OR REPLACE ");
                this.Emit(tokens, 1, tokens.Count, sb);
                return;
            }
            if (!tokens[1].Is("TABLE"))
                throw new SqlError(50000, "The SQL Server stand-in does not support ALTER " + tokens[1].Text + ".");
            this.RecordNames(tokens);
            int i = 2;
            int nameEnd = i + 1;
            while (nameEnd + 1 < tokens.Count && tokens[nameEnd].IsOp("."))
                nameEnd += 2;
            sb.Append("ALTER TABLE ");
            this.Emit(tokens, i, nameEnd, sb);
            i = nameEnd;
            if (tokens[i].Is("WITH") && (tokens[i + 1].Is("CHECK") || tokens[i + 1].Is("NOCHECK")))
                i += 2;
            string action = tokens[i].Upper;
            List<List<Token>> items = Parser.SplitArguments(tokens.GetRange(i + 1, tokens.Count - i - 1));
            if (action == "DROP" && items.Count == 1 && items[0].Count == 2 && (items[0][0].Is("CONSTRAINT") || items[0][0].Is("COLUMN")))
            {
                // A default is no constraint in PostgreSQL: standin.drop_constraint drops the constraint, or the default
                // sys.default_constraints names so. standin.drop_column keeps the views that read the column.
                StringBuilder table = new StringBuilder();
                this.Emit(tokens, 2, nameEnd, table);
                sb.Clear().Append("SELECT standin.drop_").Append(items[0][0].Value.ToLowerInvariant()).Append("('")
                    .Append(table.ToString().Trim().Replace("'", "''")).Append("', '").Append(items[0][1].Value.Replace("'", "''")).Append("')");
                return;
            }
            if (action == "ADD")
            {
                for (int k = 0; k < items.Count; k++)
                {
                    sb.Append(k == 0 ? " ADD " : ", ADD ");
                    this.EmitTableItem(items[k], sb);
                }
                sb.Append("; SELECT standin.restore_views()");
            }
            else if (action == "DROP")
            {
                string kind = "COLUMN";
                for (int k = 0; k < items.Count; k++)
                {
                    List<Token> item = items[k];
                    if (item[0].Is("COLUMN") || item[0].Is("CONSTRAINT"))
                    {
                        kind = item[0].Upper;
                        item = item.GetRange(1, item.Count - 1);
                    }
                    sb.Append(k == 0 ? " DROP " : ", DROP ").Append(kind).Append(' ');
                    this.Emit(item, 0, item.Count, sb);
                }
            }
            else if (action == "ALTER" && tokens[i + 1].Is("COLUMN"))
            {
                int j = i + 3;
                // Without NULL or NOT NULL the column's nullability is left as it was, whereas SQL
                // Server's ALTER COLUMN without either makes the column nullable under its default
                // settings.
                SqlType type = SqlType.Parse(tokens, ref j, 1);
                sb.Append(" ALTER COLUMN ");
                this.EmitName(tokens[i + 2], sb);
                sb.Append(" TYPE ").Append(type.PgType);
                if (j < tokens.Count && tokens[j].Is("NOT"))
                {
                    sb.Append(", ALTER COLUMN ");
                    this.EmitName(tokens[i + 2], sb);
                    sb.Append(" SET NOT NULL");
                }
                else if (j < tokens.Count && tokens[j].Is("NULL"))
                {
                    sb.Append(", ALTER COLUMN ");
                    this.EmitName(tokens[i + 2], sb);
                    sb.Append(" DROP NOT NULL");
                }
            }
            else
            {
                // ALTER TABLE actions other than ADD, DROP and ALTER COLUMN (such as CHECK/NOCHECK
                // CONSTRAINT on their own) raise error 50000 here; SQL Server runs them.
                throw new SqlError(50000, "The SQL Server stand-in does not support ALTER TABLE ... " + tokens[i].Text + ".");
            }
        }

        private void TranslateDrop(List<Token> tokens, StringBuilder sb)
        {
            if (tokens[1].Is("INDEX"))
            {
                // DROP INDEX ix ON [schema.]table: PostgreSQL keeps indexes in the table's schema.
                int on = FindTop(tokens, 2, "ON");
                sb.Append("DROP INDEX ");
                if (on + 3 < tokens.Count && tokens[on + 2].IsOp("."))
                {
                    this.EmitName(tokens[on + 1], sb);
                    sb.Append('.');
                }
                this.Emit(tokens, 2, on, sb);
                return;
            }
            if (tokens[1].Is("VIEW") && !tokens[2].Is("IF") && (tokens.Count == 3 || (tokens.Count == 5 && tokens[3].IsOp("."))))
            {
                // Views that read this one are kept (standin.pending_views) and made again with the next view.
                StringBuilder view = new StringBuilder();
                this.Emit(tokens, 2, tokens.Count, view);
                sb.Append("SELECT standin.drop_view('").Append(view.ToString().Trim().Replace("'", "''")).Append("')");
                return;
            }
            this.Emit(tokens, 0, tokens.Count, sb);
        }

        /// <summary>Writes "( column/constraint, ... )" of CREATE TABLE or DECLARE @t TABLE.</summary>
        public void EmitTableBody(List<Token> body, StringBuilder sb)
        {
            List<List<Token>> items = Parser.SplitArguments(body.GetRange(1, body.Count - 2));
            sb.Append(" (");
            for (int k = 0; k < items.Count; k++)
            {
                if (k > 0)
                    sb.Append(", ");
                this.EmitTableItem(items[k], sb);
            }
            sb.Append(')');
        }

        private void EmitTableItem(List<Token> item, StringBuilder sb)
        {
            string first = item[0].Upper;
            if (first == "CONSTRAINT" || first == "PRIMARY" || first == "UNIQUE" || first == "FOREIGN" || first == "CHECK")
            {
                List<Token> clean = CleanDdl(item);
                this.Emit(clean, 0, clean.Count, sb);
                return;
            }
            if (first == "INDEX")
                throw new SqlError(50000, "The SQL Server stand-in does not support inline INDEX definitions.");
            this.EmitName(item[0], sb);
            if (item.Count > 1 && item[1].Is("AS"))
                throw new SqlError(50000, "The SQL Server stand-in does not support computed columns.");
            int j = 1;
            SqlType type = SqlType.Parse(item, ref j, 1);
            List<Token> rest = CleanDdl(item.GetRange(j, item.Count - j));
            int identity = rest.FindIndex(t => t.Is("IDENTITY"));
            string pgType = type.PgType;
            // An IDENTITY column of decimal or numeric type becomes bigint here, whereas SQL
            // Server keeps the declared decimal type and its precision.
            if (identity >= 0 && (type.Name == "decimal" || type.Name == "numeric"))
                pgType = "bigint";
            sb.Append(' ').Append(pgType);
            if (identity >= 0)
            {
                string seed = "1", increment = "1";
                int n = 1;
                if (identity + 1 < rest.Count && rest[identity + 1].IsOp("("))
                {
                    int close = MatchParen(rest, identity + 1);
                    List<List<Token>> args = Parser.SplitArguments(rest.GetRange(identity + 2, close - identity - 2));
                    seed = string.Concat(args[0].Select(t => t.Text));
                    if (args.Count > 1)
                        increment = string.Concat(args[1].Select(t => t.Text));
                    n = close - identity + 1;
                }
                rest.RemoveRange(identity, n);
                // BY DEFAULT takes explicit values for the identity column without further ado,
                // unlike SQL Server, which rejects them unless IDENTITY_INSERT is ON for the
                // table.
                sb.Append(" GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + increment + ")");
            }
            // "col type PRIMARY KEY (cols)": SQL Server takes a key with a column list after a column as a table
            // constraint (the comma may be left out); PostgreSQL needs the comma.
            int key = rest.FindIndex(t => t.Is("PRIMARY"));
            if (key >= 0 && key + 2 < rest.Count && rest[key + 1].Is("KEY") && rest[key + 2].IsOp("("))
                rest.Insert(key, new Token(TokenKind.Operator, ",", ","));
            if (rest.Count > 0)
            {
                sb.Append(' ');
                this.Emit(rest, 0, rest.Count, sb);
            }
        }

        /// <summary>Drops what only SQL Server's storage knows: CLUSTERED, ASC/DESC in keys, WITH (options), ON [PRIMARY], COLLATE, ...</summary>
        private static List<Token> CleanDdl(List<Token> tokens)
        {
            List<Token> result = new List<Token>();
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                string u = t.Upper;
                // ASC and DESC are dropped, so every key and index column is ascending here,
                // unlike SQL Server, which keeps a DESC column's order in the index.
                if (u == "CLUSTERED" || u == "NONCLUSTERED" || u == "ROWGUIDCOL" || u == "SPARSE" || u == "ASC" || u == "DESC")
                    continue;
                if (u == "NOT" && i + 2 < tokens.Count && tokens[i + 1].Is("FOR") && tokens[i + 2].Is("REPLICATION"))
                {
                    // NOT FOR REPLICATION is dropped, so the constraint or identity behaves as if
                    // it had none.
                    i += 2;
                    continue;
                }
                if (u == "COLLATE" || u == "TEXTIMAGE_ON" || u == "FILESTREAM_ON")
                {
                    i++;
                    continue;
                }
                if (u == "ON" && i + 1 < tokens.Count && tokens[i + 1].IsName && !tokens[i + 1].Is("DELETE") && !tokens[i + 1].Is("UPDATE")
                    && (i + 2 >= tokens.Count || !(tokens[i + 2].IsOp("(") || tokens[i + 2].IsOp("."))))
                {
                    // ON filegroup and TEXTIMAGE_ON/FILESTREAM_ON targets are dropped; all tables
                    // and indexes go to PostgreSQL's default storage.
                    i++;
                    continue;
                }
                if (u == "WITH" && i + 1 < tokens.Count && tokens[i + 1].IsOp("("))
                {
                    // Index and table options in WITH (...) such as FILLFACTOR, PAD_INDEX or
                    // IGNORE_DUP_KEY are dropped whole; SQL Server applies them, IGNORE_DUP_KEY
                    // turning a duplicate insert into a warning, which here fails on the unique
                    // index.
                    i = MatchParen(tokens, i + 1);
                    continue;
                }
                result.Add(t);
            }
            return result;
        }

        private void RecordNames(List<Token> tokens)
        {
            foreach (Token t in tokens)
            {
                if (t.IsName && t.Value != t.Value.ToLowerInvariant())
                    this.session.RememberName(t.Value);
            }
        }

        // ---------------------------------------------------------------- expressions

        private void EmitName(Token t, StringBuilder sb)
        {
            string v = t.Value;
            if (v != v.ToLowerInvariant())
                this.Names[v.ToLowerInvariant()] = v;
            // A table named in the statement gives its columns as its CREATE TABLE spelled them (SELECT * names them so).
            IDictionary<string, string> columns = this.session != null ? this.session.TableColumns(v) : null;
            if (columns != null)
            {
                foreach (KeyValuePair<string, string> column in columns)
                {
                    if (!this.Names.ContainsKey(column.Key))
                        this.Names[column.Key] = column.Value;
                }
            }
            if (t.Kind == TokenKind.Word && v.IndexOf('#') < 0 && !PgOnlyReserved.Contains(t.Upper))
            {
                sb.Append(v);
                return;
            }
            sb.Append('"').Append(v.ToLowerInvariant().Replace("\"", "\"\"")).Append('"');
        }

        private static void Space(StringBuilder sb)
        {
            if (sb.Length > 0)
            {
                char last = sb[sb.Length - 1];
                if (last != ' ' && last != '(' && last != '.')
                    sb.Append(' ');
            }
        }

        public void Emit(List<Token> tokens, int start, int end, StringBuilder sb)
        {
            for (int i = start; i < end; i++)
            {
                Token t = tokens[i];
                bool call = i + 1 < end && tokens[i + 1].IsOp("(");
                if (t.Kind == TokenKind.Operator)
                {
                    if (t.Text == ";")
                        continue;
                    if (t.Text != "." && t.Text != ")" && t.Text != ",")
                        Space(sb);
                    sb.Append(t.Text == "!<" ? ">=" : t.Text == "!>" ? "<=" : t.Text);
                    continue;
                }
                if (!(i > start && tokens[i - 1].IsOp(".")))
                    Space(sb);
                switch (t.Kind)
                {
                    case TokenKind.String:
                        sb.Append('\'').Append(t.Value.Replace("'", "''")).Append('\'');
                        continue;
                    case TokenKind.Number:
                        if (t.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                            sb.Append("'\\x").Append(t.Text.Substring(2)).Append("'::bytea");
                        else
                            sb.Append(t.Text);
                        continue;
                    case TokenKind.Variable:
                    {
                        // "@s IS NULL" gives an untyped (string) parameter no type to take: it is given text.
                        Variable v = i + 1 < end && tokens[i + 1].Is("IS") ? this.frame.Find(t.Text) : null;
                        bool cast = v != null && v.TableName == null && v.Type.NpgsqlType == NpgsqlDbType.Unknown;
                        if (cast)
                            sb.Append("CAST(");
                        this.EmitVariable(t, sb);
                        if (cast)
                            sb.Append(" AS text)");
                        continue;
                    }
                    case TokenKind.Quoted:
                        this.EmitName(t, sb);
                        continue;
                }
                string u = t.Upper;
                // column.value('xquery', 'type') of an xml column (kept as text): the first result of the path, cast to the type;
                // XQuery's data(...) (the typed value) is XPath 1.0's string(...).
                if (i + 4 < end && !(i > start && tokens[i - 1].IsOp(".")) && tokens[i + 1].IsOp(".") && tokens[i + 2].Is("value") && tokens[i + 3].IsOp("("))
                {
                    int close = MatchParen(tokens, i + 3);
                    List<List<Token>> args = Parser.SplitArguments(tokens.GetRange(i + 4, close - i - 4));
                    if (args.Count == 2 && args[0].Count == 1 && args[0][0].Kind == TokenKind.String && args[1].Count == 1 && args[1][0].Kind == TokenKind.String)
                    {
                        int j = 0;
                        string path = args[0][0].Value.StartsWith("data(", StringComparison.Ordinal) ? "string(" + args[0][0].Value.Substring(5) : args[0][0].Value;
                        sb.Append("CAST((xpath('").Append(path.Replace("'", "''")).Append("', CAST(");
                        this.EmitName(t, sb);
                        sb.Append(" AS xml)))[1]::text AS ").Append(SqlType.Parse(Lexer.Tokenize(args[1][0].Value), ref j, 30).PgType).Append(')');
                        i = close;
                        continue;
                    }
                }
                bool qualified = (i > start && tokens[i - 1].IsOp(".")) || (i + 1 < end && tokens[i + 1].IsOp("."));
                if (qualified || t.Value.StartsWith("#", StringComparison.Ordinal))
                {
                    this.EmitName(t, sb);
                    continue;
                }
                if (call)
                {
                    int close = MatchParen(tokens, i + 1);
                    int last = this.EmitFunction(u, tokens, i, close, sb);
                    if (last >= 0)
                    {
                        i = last;
                        continue;
                    }
                }
                switch (u)
                {
                    case "LIKE":
                        // LIKE always compares without case here, unlike SQL Server, where the
                        // column's or expression's collation decides whether case counts.
                        sb.Append("ILIKE");
                        continue;
                    case "CURRENT_TIMESTAMP":
                        sb.Append("getdate()");
                        continue;
                    case "COLLATE":
                        // PostgreSQL compares text as the case-sensitive SQL Server collations do; their names it lacks.
                        i++;
                        // The collation name that follows is skipped, so the expression keeps
                        // PostgreSQL's comparison rather than the one SQL Server would apply.
                        continue;
                    case "WITH":
                        if (i + 2 < end && tokens[i + 1].IsOp("(") && Hints.Contains(tokens[i + 2].Upper))
                        {
                            // Table hints such as NOLOCK, UPDLOCK or HOLDLOCK are dropped, so they
                            // change no locking or isolation here, unlike SQL Server.
                            i = MatchParen(tokens, i + 1);
                            continue;
                        }
                        break;
                }
                if (SqlType.IsTypeName(t.Value) || IsKeyword(u) || call)
                {
                    sb.Append(t.Text);
                    continue;
                }
                this.EmitName(t, sb);
            }
        }

        /// <summary>Words that start a table constraint rather than a column in CREATE TABLE's list.</summary>
        private static readonly HashSet<string> ColumnListStarts = new HashSet<string> { "CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX" };

        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "NULL", "IS", "IN", "EXISTS", "BETWEEN", "AS", "ON", "JOIN", "INNER", "LEFT",
            "RIGHT", "FULL", "OUTER", "CROSS", "GROUP", "BY", "ORDER", "HAVING", "UNION", "ALL", "DISTINCT", "INSERT", "INTO", "VALUES",
            "UPDATE", "SET", "DELETE", "CREATE", "TABLE", "VIEW", "INDEX", "DROP", "ALTER", "ADD", "COLUMN", "CONSTRAINT", "PRIMARY",
            "KEY", "FOREIGN", "REFERENCES", "UNIQUE", "CHECK", "DEFAULT", "CASE", "WHEN", "THEN", "ELSE", "END", "ASC", "DESC",
            "LIMIT", "TEMP", "EXCEPT", "INTERSECT", "OVER", "PARTITION", "TRUNCATE", "SCHEMA", "CASCADE", "NO", "ACTION", "ESCAPE",
            "ILIKE", "IF", "ANY", "SOME", "TRUE", "FALSE", "RETURNING", "INCLUDE", "WITH", "RECURSIVE", "USING", "OR", "REPLACE"
        };

        private static bool IsKeyword(string upper)
        {
            return Keywords.Contains(upper);
        }

        private void EmitVariable(Token t, StringBuilder sb)
        {
            string name = t.Text;
            if (name.StartsWith("@@", StringComparison.Ordinal))
            {
                string u = name.ToUpperInvariant();
                if (u == "@@IDENTITY")
                {
                    // @@IDENTITY becomes the same call as SCOPE_IDENTITY(), whereas in SQL Server
                    // @@IDENTITY also sees an identity value a trigger generated in another scope.
                    sb.Append("CAST(scope_identity() AS numeric(38,0))");
                    return;
                }
                SqlType type;
                object value = this.session.SystemVariable(u, out type);
                this.EmitParameter(u, type, value, sb);
                return;
            }
            Variable v = this.frame.Find(name);
            if (v == null)
                throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15, 2);
            if (v.TableName != null)
            {
                sb.Append('"').Append(v.TableName).Append('"');
                return;
            }
            if (v.Reference != null)
            {
                sb.Append(v.Reference);
                return;
            }
            this.EmitParameter(name, v.Type, v.Value, sb);
        }

        public void EmitParameter(string key, SqlType type, object value, StringBuilder sb)
        {
            string p;
            // An untyped (string) parameter takes its type from where it stands, so each use gets its own: one
            // shared by two places (a varchar column and LOWER(), say) would get two types.
            if (type.NpgsqlType == NpgsqlDbType.Unknown)
                key = key + "#" + this.result.Parameters.Count;
            if (!this.paramNames.TryGetValue(key, out p))
            {
                p = "p" + this.paramNames.Count;
                this.paramNames[key] = p;
                NpgsqlParameter parameter = new NpgsqlParameter(p, type.NpgsqlType);
                parameter.Value = value ?? DBNull.Value;
                this.result.Parameters.Add(parameter);
            }
            sb.Append('@').Append(p);
        }

        /// <summary>Writes a T-SQL function call in its PostgreSQL form; returns the index of the last token used, or -1 to leave the call as written.</summary>
        private int EmitFunction(string name, List<Token> tokens, int i, int close, StringBuilder sb)
        {
            List<List<Token>> args = Parser.SplitArguments(tokens.GetRange(i + 2, close - i - 2));
            switch (name)
            {
                case "ISNULL":
                case "COALESCE":
                {
                    // A string parameter beside only literals gets a type, or PostgreSQL cannot settle the parameter's type.
                    // A 0 or 1 beside a column or expression goes untyped, so that it takes that type: a bit (boolean)
                    // column's false/true, as T-SQL makes it bit.
                    bool plain = args.All(a => a.Count == 1 && (a[0].Kind == TokenKind.Variable || a[0].Kind == TokenKind.String || a[0].Kind == TokenKind.Number || a[0].Is("NULL")));
                    sb.Append("coalesce(");
                    for (int k = 0; k < args.Count; k++)
                    {
                        if (k > 0)
                            sb.Append(", ");
                        Variable v = plain && args[k][0].Kind == TokenKind.Variable ? this.frame.Find(args[k][0].Text) : null;
                        if (v != null && v.TableName == null && v.Type.NpgsqlType == NpgsqlDbType.Unknown)
                        {
                            sb.Append("CAST(");
                            this.Emit(args[k], 0, 1, sb);
                            sb.Append(" AS text)");
                        }
                        else if (!plain && args[k].Count == 1 && (args[k][0].Text == "0" || args[k][0].Text == "1"))
                            sb.Append('\'').Append(args[k][0].Text).Append('\'');
                        else
                            this.Emit(args[k], 0, args[k].Count, sb);
                    }
                    sb.Append(')');
                    return close;
                }
                case "SCOPE_IDENTITY":
                    sb.Append("CAST(scope_identity() AS numeric(38,0))");
                    return close;
                case "GETDATE":
                case "SYSDATETIME":
                    // SYSDATETIME gives the same call as GETDATE here, whereas SQL Server's
                    // SYSDATETIME returns datetime2 with more fractional digits than GETDATE's
                    // datetime.
                    sb.Append("getdate()");
                    return close;
                case "NEWID":
                    sb.Append("gen_random_uuid()");
                    return close;
                case "COUNT":
                case "COUNT_BIG":
                {
                    int end = close;
                    if (close + 2 < tokens.Count && tokens[close + 1].Is("OVER") && tokens[close + 2].IsOp("("))
                        end = MatchParen(tokens, close + 2);
                    if (name == "COUNT")
                        sb.Append("CAST(");
                    sb.Append("count(");
                    this.Emit(tokens, i + 2, close, sb);
                    sb.Append(')');
                    if (end > close)
                    {
                        sb.Append(' ');
                        this.Emit(tokens, close + 1, end + 1, sb);
                    }
                    if (name == "COUNT")
                        sb.Append(" AS integer)");
                    return end;
                }
                case "CAST":
                case "TRY_CAST":
                {
                    List<Token> inner = tokens.GetRange(i + 2, close - i - 2);
                    int depth = 0, asAt = -1;
                    for (int k = 0; k < inner.Count; k++)
                    {
                        if (inner[k].IsOp("("))
                            depth++;
                        else if (inner[k].IsOp(")"))
                            depth--;
                        else if (depth == 0 && inner[k].Is("AS"))
                            asAt = k;
                    }
                    if (asAt < 0)
                        return -1;
                    int j = asAt + 1;
                    SqlType type = SqlType.Parse(inner, ref j, 30);
                    // TRY_CAST becomes a plain CAST, so a value that cannot be converted raises an
                    // error here, unlike SQL Server, which returns NULL.
                    sb.Append("CAST(");
                    this.Emit(inner, 0, asAt, sb);
                    sb.Append(" AS ").Append(type.PgType).Append(')');
                    return close;
                }
                case "CONVERT":
                case "TRY_CONVERT":
                {
                    if (args.Count < 2)
                        return -1;
                    int j = 0;
                    SqlType type = SqlType.Parse(args[0], ref j, 30);
                    int style;
                    string format;
                    // Only the styles in DateStyles and only string targets use the style; any
                    // other style is ignored and the value is cast plainly, whereas SQL Server
                    // applies styles to many more conversions (money, float, binary, other date
                    // forms).
                    if (args.Count > 2 && type.IsString && int.TryParse(string.Concat(args[2].Select(a => a.Text)), out style) && DateStyles.TryGetValue(style, out format))
                    {
                        sb.Append("CAST(to_char(");
                        this.Emit(args[1], 0, args[1].Count, sb);
                        sb.Append(", '" + format.Replace("'", "''") + "') AS ").Append(type.PgType).Append(')');
                        return close;
                    }
                    // TRY_CONVERT ends up as a plain CAST, so a failed conversion raises an error
                    // instead of giving SQL Server's NULL.
                    sb.Append("CAST(");
                    this.Emit(args[1], 0, args[1].Count, sb);
                    sb.Append(" AS ").Append(type.PgType).Append(')');
                    return close;
                }
                case "DATEDIFF":
                case "DATEADD":
                case "DATEPART":
                case "DATENAME":
                {
                    string part;
                    // A date part missing from DateParts (microsecond, nanosecond, iso_week,
                    // tzoffset) leaves the call as written, where SQL Server accepts it.
                    if (args.Count < 2 || args[0].Count != 1 || !DateParts.TryGetValue(args[0][0].Value, out part))
                        return -1;
                    sb.Append(name.ToLowerInvariant()).Append("('").Append(part).Append("'");
                    for (int k = 1; k < args.Count; k++)
                    {
                        sb.Append(", ");
                        this.Emit(args[k], 0, args[k].Count, sb);
                    }
                    sb.Append(')');
                    return close;
                }
                case "ERROR_MESSAGE":
                case "ERROR_NUMBER":
                case "ERROR_SEVERITY":
                case "ERROR_STATE":
                case "ERROR_LINE":
                case "ERROR_PROCEDURE":
                {
                    SqlError e = this.frame.CaughtError;
                    object value = DBNull.Value;
                    SqlType type = SqlType.Of("int");
                    if (e != null)
                    {
                        switch (name)
                        {
                            case "ERROR_MESSAGE": value = e.Message; type = new SqlType("nvarchar", 4000, 0, 0); break;
                            case "ERROR_NUMBER": value = e.Number; break;
                            case "ERROR_SEVERITY": value = (int)e.Class; break;
                            case "ERROR_STATE": value = (int)e.State; break;
                            case "ERROR_LINE": value = e.LineNumber; break;
                            case "ERROR_PROCEDURE": value = e.Procedure; type = new SqlType("nvarchar", 128, 0, 0); break;
                        }
                    }
                    this.EmitParameter(name, type, value, sb);
                    return close;
                }
            }
            return -1;
        }
    }
}
