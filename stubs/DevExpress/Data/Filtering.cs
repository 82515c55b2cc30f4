// Stands in for DevExpress.Data.Filtering: CriteriaOperator, the filter language of grid FilterExpression
// strings ("[Field] = 'x' AND [Date] > #2010-01-01#", "Contains([Name], 'a')", "[F] in (1,2)", "[F] is null"),
// parsed into a tree that can be written back as text and evaluated against a data row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    /// <summary>A parsed filter criterion.</summary>
    public abstract class CriteriaOperator
    {
        /// <summary>Parses criteria text; "?" placeholders take the given parameters in order. Empty text gives null.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria))
                return null;
            return new CriteriaParser(criteria, parameters).ParseAll();
        }

        public static string ToString(CriteriaOperator criteria)
        {
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }

        /// <summary>Joins criteria with AND, skipping nulls.</summary>
        public static CriteriaOperator And(params CriteriaOperator[] operands)
        {
            // DevExpress also offers CriteriaOperator.Or; this stub has only And.
            return Group("And", operands);
        }

        static CriteriaOperator Group(string op, CriteriaOperator[] operands)
        {
            var list = operands.Where(o => !ReferenceEquals(o, null)).ToList();
            if (list.Count == 0)
                return null;
            return list.Count == 1 ? list[0] : new GroupCriteria(op, list);
        }

        /// <summary>The value of this criterion for a row whose fields are read through getValue.</summary>
        internal abstract object Evaluate(Func<string, object> getValue);

        /// <summary>True when the row satisfies this criterion.</summary>
        internal bool Fit(Func<string, object> getValue)
        {
            return CriteriaValues.IsTrue(Evaluate(getValue));
        }

        /// <summary>True when the row satisfies the criterion; a null criterion lets every row through.</summary>
        public static bool Fit(CriteriaOperator criteria, Func<string, object> getValue)
        {
            return ReferenceEquals(criteria, null) || criteria.Fit(getValue);
        }

        internal virtual int Precedence { get { return 10; } }

        internal string Wrap(CriteriaOperator inner)
        {
            string text = inner.ToString();
            return inner.Precedence < Precedence ? "(" + text + ")" : text;
        }
    }

    static class CriteriaValues
    {
        public static bool IsTrue(object value)
        {
            return value is bool && (bool)value;
        }

        static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is decimal || value is double || value is float
                || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        /// <summary>Compares two values, converting between numbers, dates, booleans and text; null sorts first.</summary>
        public static int Compare(object a, object b)
        {
            if (a == null || a == DBNull.Value)
                return b == null || b == DBNull.Value ? 0 : -1;
            if (b == null || b == DBNull.Value)
                return 1;
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            if (IsNumber(a) || IsNumber(b))
            {
                decimal da, db;
                if (decimal.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out da)
                    && decimal.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out db))
                    return da.CompareTo(db);
            }
            if (a is DateTime || b is DateTime)
            {
                DateTime ta, tb;
                if (TryDate(a, out ta) && TryDate(b, out tb))
                    return ta.CompareTo(tb);
            }
            if (a is bool || b is bool)
            {
                bool ba, bb;
                if (bool.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), out ba) && bool.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), out bb))
                    return ba.CompareTo(bb);
            }
            if (a is Enum || b is Enum)
            {
                a = a is Enum ? (object)a.ToString() : a;
                b = b is Enum ? (object)b.ToString() : b;
            }
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        static bool TryDate(object value, out DateTime date)
        {
            if (value is DateTime)
            {
                date = (DateTime)value;
                return true;
            }
            return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }

        public static string Text(object value)
        {
            return value == null || value == DBNull.Value ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string Literal(object value)
        {
            if (value == null)
                return "null";
            if (value is string || value is char || value is Guid || value is Enum)
                return "'" + value.ToString().Replace("'", "''") + "'";
            if (value is bool)
                return (bool)value ? "True" : "False";
            if (value is DateTime)
                return "#" + ((DateTime)value).ToString(((DateTime)value).TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            if (value is decimal)
                return ((decimal)value).ToString(CultureInfo.InvariantCulture) + "m";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// DevExpress exposes public node classes such as OperandProperty, OperandValue,
    /// BinaryOperator, GroupOperator, InOperator, BetweenOperator and FunctionOperator that callers
    /// can build and inspect; here the nodes are internal, so outside code can only parse, print,
    /// join with And and test rows through Fit.
    /// </summary>
    sealed class PropertyCriteria : CriteriaOperator
    {
        public PropertyCriteria(string name) { Name = name; }
        public string Name { get; private set; }
        internal override object Evaluate(Func<string, object> getValue) { return getValue(Name); }
        public override string ToString() { return "[" + Name + "]"; }
    }

    sealed class ValueCriteria : CriteriaOperator
    {
        public ValueCriteria(object value) { Value = value; }
        public object Value { get; private set; }
        internal override object Evaluate(Func<string, object> getValue) { return Value; }
        public override string ToString() { return CriteriaValues.Literal(Value); }
    }

    sealed class GroupCriteria : CriteriaOperator
    {
        readonly string op;
        readonly List<CriteriaOperator> operands;

        public GroupCriteria(string op, List<CriteriaOperator> operands)
        {
            this.op = op;
            this.operands = operands;
        }

        internal override int Precedence { get { return op == "And" ? 2 : 1; } }

        internal override object Evaluate(Func<string, object> getValue)
        {
            if (op == "And")
                return operands.All(o => o.Fit(getValue));
            return operands.Any(o => o.Fit(getValue));
        }

        public override string ToString()
        {
            return string.Join(" " + op + " ", operands.Select(Wrap));
        }
    }

    sealed class NotCriteria : CriteriaOperator
    {
        readonly CriteriaOperator operand;
        public NotCriteria(CriteriaOperator operand) { this.operand = operand; }
        internal override int Precedence { get { return 3; } }
        internal override object Evaluate(Func<string, object> getValue) { return !operand.Fit(getValue); }
        public override string ToString() { return "Not " + Wrap(operand); }
    }

    sealed class IsNullCriteria : CriteriaOperator
    {
        readonly CriteriaOperator operand;
        public IsNullCriteria(CriteriaOperator operand) { this.operand = operand; }
        internal override int Precedence { get { return 4; } }
        internal override object Evaluate(Func<string, object> getValue) { object v = operand.Evaluate(getValue); return v == null || v == DBNull.Value; }
        public override string ToString() { return Wrap(operand) + " Is Null"; }
    }

    sealed class NegateCriteria : CriteriaOperator
    {
        readonly CriteriaOperator operand;
        public NegateCriteria(CriteriaOperator operand) { this.operand = operand; }
        internal override object Evaluate(Func<string, object> getValue)
        {
            object v = operand.Evaluate(getValue);
            return v == null ? null : (object)(-Convert.ToDecimal(v, CultureInfo.InvariantCulture));
        }
        public override string ToString() { return "-" + Wrap(operand); }
    }

    sealed class BinaryCriteria : CriteriaOperator
    {
        readonly string op;
        readonly CriteriaOperator left, right;

        public BinaryCriteria(string op, CriteriaOperator left, CriteriaOperator right)
        {
            this.op = op;
            this.left = left;
            this.right = right;
        }

        internal override int Precedence
        {
            get
            {
                switch (op)
                {
                    case "+": case "-": return 5;
                    case "*": case "/": case "%": return 6;
                    default: return 4;
                }
            }
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            object a = left.Evaluate(getValue), b = right.Evaluate(getValue);
            switch (op)
            {
                case "=": return a != null && b != null && CriteriaValues.Compare(a, b) == 0;
                case "<>": return a == null || b == null ? (a == null) != (b == null) : CriteriaValues.Compare(a, b) != 0;
                case "<": return a != null && b != null && CriteriaValues.Compare(a, b) < 0;
                case "<=": return a != null && b != null && CriteriaValues.Compare(a, b) <= 0;
                case ">": return a != null && b != null && CriteriaValues.Compare(a, b) > 0;
                case ">=": return a != null && b != null && CriteriaValues.Compare(a, b) >= 0;
                case "Like": return a != null && b != null && Like(CriteriaValues.Text(a), CriteriaValues.Text(b));
                default: return Arithmetic(a, b);
            }
        }

        object Arithmetic(object a, object b)
        {
            if (a == null || b == null)
                return null;
            if (op == "+" && (a is string || b is string))
                return CriteriaValues.Text(a) + CriteriaValues.Text(b);
            decimal x = Convert.ToDecimal(a, CultureInfo.InvariantCulture), y = Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            switch (op)
            {
                case "+": return x + y;
                case "-": return x - y;
                case "*": return x * y;
                case "/": return x / y;
                default: return x % y;
            }
        }

        static bool Like(string text, string pattern)
        {
            string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public override string ToString()
        {
            return Wrap(left) + " " + op + " " + Wrap(right);
        }
    }

    sealed class InCriteria : CriteriaOperator
    {
        readonly CriteriaOperator operand;
        readonly List<CriteriaOperator> values;

        public InCriteria(CriteriaOperator operand, List<CriteriaOperator> values)
        {
            this.operand = operand;
            this.values = values;
        }

        internal override int Precedence { get { return 4; } }

        internal override object Evaluate(Func<string, object> getValue)
        {
            object v = operand.Evaluate(getValue);
            return v != null && values.Any(x => { object o = x.Evaluate(getValue); return o != null && CriteriaValues.Compare(v, o) == 0; });
        }

        public override string ToString()
        {
            return Wrap(operand) + " In (" + string.Join(", ", values.Select(v => v.ToString())) + ")";
        }
    }

    sealed class BetweenCriteria : CriteriaOperator
    {
        readonly CriteriaOperator operand, low, high;

        public BetweenCriteria(CriteriaOperator operand, CriteriaOperator low, CriteriaOperator high)
        {
            this.operand = operand;
            this.low = low;
            this.high = high;
        }

        internal override int Precedence { get { return 4; } }

        internal override object Evaluate(Func<string, object> getValue)
        {
            object v = operand.Evaluate(getValue);
            return v != null && CriteriaValues.Compare(v, low.Evaluate(getValue)) >= 0 && CriteriaValues.Compare(v, high.Evaluate(getValue)) <= 0;
        }

        public override string ToString()
        {
            return Wrap(operand) + " Between(" + low + ", " + high + ")";
        }
    }

    sealed class FunctionCriteria : CriteriaOperator
    {
        readonly string name;
        readonly List<CriteriaOperator> args;

        public FunctionCriteria(string name, List<CriteriaOperator> args)
        {
            this.name = name;
            this.args = args;
        }

        internal override object Evaluate(Func<string, object> getValue)
        {
            var values = args.Select(a => a.Evaluate(getValue)).ToList();
            string first = values.Count > 0 ? CriteriaValues.Text(values[0]) : null;
            string second = values.Count > 1 ? CriteriaValues.Text(values[1]) : null;
            switch (name.ToLowerInvariant())
            {
                case "contains": return first != null && second != null && first.IndexOf(second, StringComparison.OrdinalIgnoreCase) >= 0;
                case "startswith": return first != null && second != null && first.StartsWith(second, StringComparison.OrdinalIgnoreCase);
                case "endswith": return first != null && second != null && first.EndsWith(second, StringComparison.OrdinalIgnoreCase);
                case "isnullorempty": return string.IsNullOrEmpty(first);
                case "upper": return first == null ? null : first.ToUpperInvariant();
                case "lower": return first == null ? null : first.ToLowerInvariant();
                case "trim": return first == null ? null : first.Trim();
                case "len": return first == null ? null : (object)first.Length;
                case "concat": return string.Concat(values.Select(CriteriaValues.Text));
                case "iif": return values.Count == 3 ? (CriteriaValues.IsTrue(values[0]) ? values[1] : values[2]) : null;
                case "isnull": return values.Count == 1 ? (object)(values[0] == null) : (values[0] ?? values[1]);
                // Only the functions listed above are evaluated and any other name throws
                // NotSupportedException; DevExpress evaluates many more, such as date and math
                // functions.
                default: throw new NotSupportedException("The criteria function '" + name + "' is not supported.");
            }
        }

        public override string ToString()
        {
            return name + "(" + string.Join(", ", args.Select(a => a.ToString())) + ")";
        }
    }

    /// <summary>Recursive-descent parser of the criteria language.</summary>
    sealed class CriteriaParser
    {
        readonly string text;
        readonly object[] parameters;
        int pos;
        int parameterIndex;

        public CriteriaParser(string text, object[] parameters)
        {
            this.text = text;
            this.parameters = parameters ?? new object[0];
        }

        public CriteriaOperator ParseAll()
        {
            var result = ParseOr();
            SkipSpace();
            if (pos < text.Length)
                throw Error("Unexpected text");
            return result;
        }

        Exception Error(string message)
        {
            return new CriteriaParserException(message + " at position " + pos + " in '" + text + "'.");
        }

        void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        bool TryKeyword(string keyword)
        {
            SkipSpace();
            if (string.Compare(text, pos, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            int end = pos + keyword.Length;
            if (char.IsLetter(keyword[0]) && end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                return false;
            pos = end;
            return true;
        }

        bool TrySymbol(string symbol)
        {
            SkipSpace();
            if (string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) != 0)
                return false;
            pos += symbol.Length;
            return true;
        }

        void Expect(string symbol)
        {
            if (!TrySymbol(symbol))
                throw Error("'" + symbol + "' expected");
        }

        CriteriaOperator ParseOr()
        {
            var list = new List<CriteriaOperator> { ParseAnd() };
            while (TryKeyword("Or") || TrySymbol("||"))
                list.Add(ParseAnd());
            return list.Count == 1 ? list[0] : new GroupCriteria("Or", list);
        }

        CriteriaOperator ParseAnd()
        {
            var list = new List<CriteriaOperator> { ParseNot() };
            while (TryKeyword("And") || TrySymbol("&&"))
                list.Add(ParseNot());
            return list.Count == 1 ? list[0] : new GroupCriteria("And", list);
        }

        CriteriaOperator ParseNot()
        {
            if (TryKeyword("Not"))
                return new NotCriteria(ParseNot());
            SkipSpace();
            if (pos < text.Length && text[pos] == '!' && (pos + 1 >= text.Length || text[pos + 1] != '='))
            {
                pos++;
                return new NotCriteria(ParseNot());
            }
            return ParseComparison();
        }

        CriteriaOperator ParseComparison()
        {
            var left = ParseAdditive();
            if (TryKeyword("Is"))
            {
                bool not = TryKeyword("Not");
                if (!TryKeyword("Null"))
                    throw Error("'Null' expected");
                CriteriaOperator isNull = new IsNullCriteria(left);
                return not ? new NotCriteria(isNull) : isNull;
            }
            int save = pos;
            bool negate = TryKeyword("Not");
            if (TryKeyword("In"))
            {
                Expect("(");
                var values = new List<CriteriaOperator>();
                if (!TrySymbol(")"))
                {
                    do values.Add(ParseAdditive()); while (TrySymbol(","));
                    Expect(")");
                }
                CriteriaOperator inCriteria = new InCriteria(left, values);
                return negate ? new NotCriteria(inCriteria) : inCriteria;
            }
            if (TryKeyword("Between"))
            {
                Expect("(");
                var low = ParseAdditive();
                Expect(",");
                var high = ParseAdditive();
                Expect(")");
                CriteriaOperator between = new BetweenCriteria(left, low, high);
                return negate ? new NotCriteria(between) : between;
            }
            if (TryKeyword("Like"))
            {
                CriteriaOperator like = new BinaryCriteria("Like", left, ParseAdditive());
                return negate ? new NotCriteria(like) : like;
            }
            if (negate)
                pos = save;
            foreach (var op in new[] { "==", "<>", "!=", "<=", ">=", "=", "<", ">" })
            {
                if (TrySymbol(op))
                {
                    string normal = op == "==" ? "=" : op == "!=" ? "<>" : op;
                    return new BinaryCriteria(normal, left, ParseAdditive());
                }
            }
            return left;
        }

        CriteriaOperator ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (true)
            {
                if (TrySymbol("+")) left = new BinaryCriteria("+", left, ParseMultiplicative());
                else if (TrySymbol("-")) left = new BinaryCriteria("-", left, ParseMultiplicative());
                else return left;
            }
        }

        CriteriaOperator ParseMultiplicative()
        {
            var left = ParseUnary();
            while (true)
            {
                if (TrySymbol("*")) left = new BinaryCriteria("*", left, ParseUnary());
                else if (TrySymbol("/")) left = new BinaryCriteria("/", left, ParseUnary());
                else if (TrySymbol("%")) left = new BinaryCriteria("%", left, ParseUnary());
                else return left;
            }
        }

        CriteriaOperator ParseUnary()
        {
            if (TrySymbol("-"))
                return new NegateCriteria(ParseUnary());
            return ParsePrimary();
        }

        CriteriaOperator ParsePrimary()
        {
            SkipSpace();
            if (pos >= text.Length)
                throw Error("Operand expected");
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (c == '[')
            {
                int end = text.IndexOf(']', pos);
                if (end < 0)
                    throw Error("']' expected");
                string name = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return new PropertyCriteria(name);
            }
            if (c == '\'')
                return new ValueCriteria(ReadString());
            if (c == '#')
            {
                int end = text.IndexOf('#', pos + 1);
                if (end < 0)
                    throw Error("'#' expected");
                string literal = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                DateTime date;
                if (!DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                    && !DateTime.TryParse(literal, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    throw Error("Invalid date '" + literal + "'");
                return new ValueCriteria(date);
            }
            if (c == '?')
            {
                pos++;
                if (parameterIndex >= parameters.Length)
                    throw Error("Missing parameter");
                return new ValueCriteria(parameters[parameterIndex++]);
            }
            if (char.IsDigit(c) || c == '.')
                return new ValueCriteria(ReadNumber());
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.'))
                    pos++;
                string word = text.Substring(start, pos - start);
                if (string.Equals(word, "True", StringComparison.OrdinalIgnoreCase)) return new ValueCriteria(true);
                if (string.Equals(word, "False", StringComparison.OrdinalIgnoreCase)) return new ValueCriteria(false);
                if (string.Equals(word, "Null", StringComparison.OrdinalIgnoreCase)) return new ValueCriteria(null);
                if (TrySymbol("("))
                {
                    var args = new List<CriteriaOperator>();
                    if (!TrySymbol(")"))
                    {
                        do args.Add(ParseOr()); while (TrySymbol(","));
                        Expect(")");
                    }
                    return new FunctionCriteria(word, args);
                }
                return new PropertyCriteria(word);
            }
            throw Error("Unexpected '" + c + "'");
        }

        string ReadString()
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= text.Length)
                    throw Error("Unterminated string");
                if (text[pos] == '\'')
                {
                    if (pos + 1 < text.Length && text[pos + 1] == '\'')
                    {
                        sb.Append('\'');
                        pos += 2;
                        continue;
                    }
                    pos++;
                    return sb.ToString();
                }
                sb.Append(text[pos++]);
            }
        }

        object ReadNumber()
        {
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                pos++;
            string number = text.Substring(start, pos - start);
            char suffix = pos < text.Length ? char.ToLowerInvariant(text[pos]) : '\0';
            if (suffix == 'm' || suffix == 'd' || suffix == 'f' || suffix == 'l')
                pos++;
            if (suffix == 'l')
                return long.Parse(number, CultureInfo.InvariantCulture);
            if (number.IndexOf('.') >= 0 || suffix == 'm' || suffix == 'd' || suffix == 'f')
                return decimal.Parse(number, CultureInfo.InvariantCulture);
            long value = long.Parse(number, CultureInfo.InvariantCulture);
            return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
        }
    }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message) { }
    }

    /// <summary>Builds the criteria of a filter-row condition on one column.</summary>
    internal static class CriteriaFactory
    {
        public static CriteriaOperator Property(string name) { return new PropertyCriteria(name); }
        public static CriteriaOperator Value(object value) { return new ValueCriteria(value); }
        public static CriteriaOperator Function(string name, params CriteriaOperator[] args) { return new FunctionCriteria(name, args.ToList()); }
        public static CriteriaOperator Binary(string op, CriteriaOperator left, CriteriaOperator right) { return new BinaryCriteria(op, left, right); }
        public static CriteriaOperator Not(CriteriaOperator operand) { return new NotCriteria(operand); }
    }
}
