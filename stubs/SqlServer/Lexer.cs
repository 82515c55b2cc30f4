// Stands in for SQL Server: splits T-SQL text into tokens (words, [quoted] names, 'strings', numbers, @variables, operators).
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    public enum TokenKind
    {
        Word,
        Quoted,
        String,
        Number,
        Variable,
        Operator,
        End
    }

    public class Token
    {
        public TokenKind Kind;
        public string Text;
        public string Value;
        public int Position;
        public int EndPosition;
        public int Line;

        public Token(TokenKind kind, string text, string value)
        {
            this.Kind = kind;
            this.Text = text;
            this.Value = value;
        }

        /// <summary>Upper-case text of a bare word, empty for any other token.</summary>
        public string Upper
        {
            get { return this.Kind == TokenKind.Word ? this.Text.ToUpperInvariant() : string.Empty; }
        }

        public bool Is(string keyword)
        {
            return this.Kind == TokenKind.Word && string.Equals(this.Text, keyword, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op)
        {
            return this.Kind == TokenKind.Operator && this.Text == op;
        }

        public bool IsName
        {
            get { return this.Kind == TokenKind.Word || this.Kind == TokenKind.Quoted; }
        }

        public override string ToString()
        {
            return this.Text;
        }
    }

    public static class Lexer
    {
        private static readonly string[] TwoCharOperators = { "<>", "!=", "<=", ">=", "!<", "!>", "+=", "-=", "*=", "/=", "||" };

        public static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            int line = 1;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\n')
                {
                    line++;
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (sql[i] == '\n')
                            line++;
                        if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                        {
                            depth++;
                            i += 2;
                        }
                        else if (sql[i] == '*' && i + 1 < sql.Length && sql[i + 1] == '/')
                        {
                            depth--;
                            i += 2;
                        }
                        else
                            i++;
                    }
                    while (depth > 0 && i < sql.Length);
                    continue;
                }

                int start = i;
                Token token;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    if (c != '\'')
                        i++;
                    string value = ReadDelimited(sql, ref i, '\'', '\'', ref line);
                    token = new Token(TokenKind.String, sql.Substring(start, i - start), value);
                }
                else if (c == '[')
                {
                    string value = ReadDelimited(sql, ref i, '[', ']', ref line);
                    token = new Token(TokenKind.Quoted, sql.Substring(start, i - start), value);
                }
                else if (c == '"')
                {
                    // A double-quoted run always becomes a quoted name in this stub, as SQL Server
                    // does only with QUOTED_IDENTIFIER ON; with that option OFF, SQL Server reads
                    // it as a character string.
                    string value = ReadDelimited(sql, ref i, '"', '"', ref line);
                    token = new Token(TokenKind.Quoted, sql.Substring(start, i - start), value);
                }
                else if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < sql.Length && Uri.IsHexDigit(sql[i]))
                        i++;
                    token = new Token(TokenKind.Number, sql.Substring(start, i - start), sql.Substring(start, i - start));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
                        i++;
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < sql.Length && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < sql.Length && char.IsDigit(sql[i]))
                            i++;
                    }
                    token = new Token(TokenKind.Number, sql.Substring(start, i - start), sql.Substring(start, i - start));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < sql.Length && IsWordChar(sql[i]))
                        i++;
                    token = new Token(TokenKind.Variable, sql.Substring(start, i - start), sql.Substring(start, i - start));
                }
                else if (IsWordChar(c))
                {
                    while (i < sql.Length && IsWordChar(sql[i]))
                        i++;
                    token = new Token(TokenKind.Word, sql.Substring(start, i - start), sql.Substring(start, i - start));
                }
                else
                {
                    string op = c.ToString();
                    if (i + 1 < sql.Length && Array.IndexOf(TwoCharOperators, sql.Substring(i, 2)) >= 0)
                        op = sql.Substring(i, 2);
                    i += op.Length;
                    token = new Token(TokenKind.Operator, op, op);
                }
                token.Position = start;
                token.EndPosition = i;
                token.Line = line;
                tokens.Add(token);
            }
            Token end = new Token(TokenKind.End, string.Empty, string.Empty);
            end.Position = sql.Length;
            end.EndPosition = sql.Length;
            end.Line = line;
            tokens.Add(end);
            return tokens;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';
        }

        private static string ReadDelimited(string sql, ref int i, char open, char close, ref int line)
        {
            StringBuilder value = new StringBuilder();
            i++;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\n')
                    line++;
                if (c == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close)
                    {
                        value.Append(close);
                        i += 2;
                        continue;
                    }
                    i++;
                    return value.ToString();
                }
                value.Append(c);
                i++;
            }
            throw new SqlError(105, "Unclosed quotation mark after the character string '" + value + "'.");
        }
    }
}
