/*
 * Builds SQL condition text and the pieces inside it, each writing itself to an Output. A
 * MatchCriteria writes a column, an operator and a value, and the value is either an IOutputable
 * that writes itself or a literal made by ToSqlLiteral. LogicalCriteria (AND, OR) nests other
 * criteria in parentheses, so conditions form a tree that Write walks depth first. FunctionCall is
 * both a column and a function call whose arguments are other outputables. Alongside writing, each
 * criteria can add the tables it reads from to a caller's list by walking the same tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TALLENEX.TM.Utilities.QueryBuilder.IO;

namespace TALLENEX.TM.Utilities.QueryBuilder.Expression
{
    /// <summary>
    /// Comparison operators of a MatchCriteria. Equal and EqualTo are other names for Equals, and
    /// IsGreaterThan for GreaterThan, as callers spell them.
    /// </summary>
    public enum ComparisonOperatorType
    {
        Equals,
        /// <summary>
        /// The aliases share the underlying value of Equals, so OperatorText and the null checks in
        /// Write handle them as Equals without cases of their own.
        /// </summary>
        Equal = Equals,
        EqualTo = Equals,
        NotEquals,
        GreaterThan,
        /// <summary>
        /// IsGreaterThan has the value of GreaterThan, so OperatorText gives "&gt;" for both.
        /// </summary>
        IsGreaterThan = GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Like
    }

    /// <summary>
    /// A condition of a WHERE clause (or of a join).
    /// </summary>
    public abstract class Criteria : IOutputable
    {
        public abstract void Write(Output output);

        /// <summary>
        /// Adds the tables the condition reads from.
        /// </summary>
        public abstract void AddReferencedTablesTo(List<ITable> tables);

        public override string ToString()
        {
            return ToStringer.ToString(this);
        }
    }

    /// <summary>
    /// "column operator value": the value is written as a SQL literal (text quoted with quotes
    /// doubled, dates in ISO form, null as IS NULL / IS NOT NULL), or as a column reference when
    /// it is a column.
    /// </summary>
    public class MatchCriteria : Criteria
    {
        private readonly IColumn _column;
        private readonly ComparisonOperatorType _operator;
        private readonly object _value;

        public MatchCriteria(IColumn column, ComparisonOperatorType comparisonOperator, object value)
        {
            // Refusing a null column here lets Write and AddReferencedTablesTo use _column without
            // checks.
            if (column == null)
            {
                throw new ArgumentNullException("column", "A match criteria needs a column to compare.");
            }
            _column = column;
            _operator = comparisonOperator;
            _value = value;
        }

        /// <summary>
        /// Compares the named column of the table; a name the table does not know is rejected.
        /// </summary>
        public MatchCriteria(ITable table, string columnName, ComparisonOperatorType comparisonOperator, object value)
            : this(ResolveColumn(table, columnName), comparisonOperator, value)
        {
        }

        private static IColumn ResolveColumn(ITable table, string columnName)
        {
            // The table looks the name up; a null result is turned into an exception naming the
            // table alias.
            IColumn column = table.GetColumn(columnName);
            if (column == null)
            {
                throw new ArgumentException(string.Format("Table [{0}] has no column [{1}].", table.Alias, columnName), "columnName");
            }
            return column;
        }

        public IColumn Column
        {
            get { return _column; }
        }

        public ComparisonOperatorType Operator
        {
            get { return _operator; }
        }

        public object Value
        {
            get { return _value; }
        }

        public override void Write(Output output)
        {
            _column.Write(output);

            // In SQL "= NULL" matches no row. So Equals with a null or DBNull value writes "col IS
            // NULL", and NotEquals writes "col IS NOT NULL", and both stop there.
            if (_value == null || _value is DBNull)
            {
                if (_operator == ComparisonOperatorType.Equals)
                {
                    output.Print(" IS NULL");
                    return;
                }
                if (_operator == ComparisonOperatorType.NotEquals)
                {
                    output.Print(" IS NOT NULL");
                    return;
                }
            }

            // Operator text is padded with one space on each side, so a MatchCriteria on column c
            // with GreaterThan and 5 writes "c > 5".
            output.Print(" " + OperatorText(_operator) + " ");

            // This check comes before ToSqlLiteral, so a column, literal or function call is
            // written as SQL rather than quoted as text through its ToString.
            IOutputable outputable = _value as IOutputable;
            if (outputable != null)
            {
                outputable.Write(output);
            }
            else
            {
                output.Print(ToSqlLiteral(_value));
            }
        }

        public override void AddReferencedTablesTo(List<ITable> tables)
        {
            _column.AddReferencedTablesTo(tables);
            // Of all the value kinds, only a column value adds tables; a plain value or literal
            // adds none.
            IColumn valueColumn = _value as IColumn;
            if (valueColumn != null)
            {
                valueColumn.AddReferencedTablesTo(tables);
            }
        }

        public static string OperatorText(ComparisonOperatorType comparisonOperator)
        {
            switch (comparisonOperator)
            {
                case ComparisonOperatorType.Equals:
                    return "=";
                case ComparisonOperatorType.NotEquals:
                    return "<>";
                case ComparisonOperatorType.GreaterThan:
                    return ">";
                case ComparisonOperatorType.GreaterThanOrEqual:
                    return ">=";
                case ComparisonOperatorType.LessThan:
                    return "<";
                case ComparisonOperatorType.LessThanOrEqual:
                    return "<=";
                case ComparisonOperatorType.Like:
                    return "LIKE";
                default:
                    // Any number that is not a declared member reaches this point and throws, for
                    // example a cast of 99 to the enum.
                    throw new ArgumentOutOfRangeException("comparisonOperator");
            }
        }

        /// <summary>
        /// SQL literal text of a value: numbers as written in the invariant culture, booleans as 1/0,
        /// dates as quoted ISO text, anything else as quoted text with single quotes doubled.
        /// </summary>
        public static string ToSqlLiteral(object value)
        {
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is bool)
            {
                // Booleans become 1 or 0, the form SQL Server uses for bit values.
                return (bool)value ? "1" : "0";
            }
            if (value is DateTime)
            {
                // The ISO text is quoted here, because GetISODateTimeString adds no quotes.
                return "'" + DBUtils.GetISODateTimeString((DateTime)value) + "'";
            }
            if (value is byte || value is short || value is int || value is long
                || value is ushort || value is uint || value is ulong
                || value is decimal || value is double || value is float)
            {
                // The invariant culture keeps the decimal point a dot, so 12.5m gives "12.5" even
                // under a culture that writes "12,5".
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Any other type falls back to its ToString, quoted with single quotes doubled; for
            // example the text it's becomes 'it''s'.
            return "'" + DBUtils.DBQuote(value.ToString()) + "'";
        }
    }

    /// <summary>
    /// Two or more conditions joined with a logical operator, written in parentheses.
    /// </summary>
    public abstract class LogicalCriteria : Criteria
    {
        private readonly List<Criteria> _criteria;
        private readonly string _operator;

        protected LogicalCriteria(string logicalOperator, params Criteria[] criteria)
        {
            _operator = logicalOperator;
            // The params array is copied into a list, so Items can grow later without touching the
            // caller's array.
            _criteria = new List<Criteria>(criteria);
        }

        public List<Criteria> Items
        {
            get { return _criteria; }
        }

        public override void Write(Output output)
        {
            output.Print("(");
            // The operator goes only between items: AND(a, b, c) writes "(a AND b AND c)", one
            // item gives "(a)" and no items give "()".
            for (int i = 0; i < _criteria.Count; i++)
            {
                if (i > 0)
                {
                    output.Print(" " + _operator + " ");
                }
                _criteria[i].Write(output);
            }
            output.Print(")");
        }

        public override void AddReferencedTablesTo(List<ITable> tables)
        {
            // Tables from every child are added in turn, so a nested tree reports the tables of
            // all its MatchCriteria leaves.
            foreach (Criteria criteria in _criteria)
            {
                criteria.AddReferencedTablesTo(tables);
            }
        }
    }

    public class AND : LogicalCriteria
    {
        public AND(params Criteria[] criteria) : base("AND", criteria) { }
    }

    public class OR : LogicalCriteria
    {
        public OR(params Criteria[] criteria) : base("OR", criteria) { }
    }

    /// <summary>
    /// A SQL function call in a select list, e.g. CONVERT(VARCHAR, log_date, 108) [log_time].
    /// </summary>
    public class FunctionCall : IColumn
    {
        private readonly string _functionName;
        private readonly string _alias;
        private readonly IOutputable[] _arguments;

        public FunctionCall(string functionName, string alias, params IOutputable[] arguments)
        {
            _functionName = functionName;
            _alias = alias;
            // A null arguments array becomes empty, so Write prints "NAME()" instead of failing.
            _arguments = arguments ?? new IOutputable[0];
        }

        public string Alias
        {
            get { return _alias; }
        }

        public void Write(Output output)
        {
            // The IOutputable form writes no alias; only Write(output, true) appends it.
            Write(output, false);
        }

        public void Write(Output output, bool withAlias)
        {
            output.Print(_functionName + "(");
            for (int i = 0; i < _arguments.Length; i++)
            {
                if (i > 0)
                {
                    output.Print(", ");
                }
                _arguments[i].Write(output);
            }
            output.Print(")");
            // The alias is printed only when asked for and when one was given; a null alias with
            // withAlias true prints the call alone.
            if (withAlias && _alias != null)
            {
                output.Print(" [" + _alias + "]");
            }
        }

        public void AddReferencedTablesTo(List<ITable> tables)
        {
            // Only arguments that are columns (including nested function calls) add tables;
            // literal arguments such as a style number add none.
            foreach (IOutputable argument in _arguments)
            {
                IColumn column = argument as IColumn;
                if (column != null)
                {
                    column.AddReferencedTablesTo(tables);
                }
            }
        }

        public override string ToString()
        {
            return ToStringer.ToString(this);
        }
    }
}

namespace TALLENEX.TM.Utilities.QueryBuilder.DataType
{
    /// <summary>
    /// A value written straight into the SQL text.
    /// </summary>
    public abstract class Literal : IOutputable
    {
        public abstract void Write(Output output);

        public override string ToString()
        {
            return ToStringer.ToString(this);
        }
    }

    /// <summary>
    /// Text written as it is (a keyword, type name or column expression), not quoted.
    /// </summary>
    public class ConstantLiteral : Literal
    {
        private readonly string _text;

        public ConstantLiteral(string text)
        {
            _text = text;
        }

        public override void Write(Output output)
        {
            // The text is printed verbatim, with no quoting or escaping, so it must already be
            // valid SQL at its place.
            output.Print(_text);
        }
    }

    public class IntegerLiteral : Literal
    {
        private readonly long _value;

        public IntegerLiteral(long value)
        {
            _value = value;
        }

        public override void Write(Output output)
        {
            // The invariant culture writes digits with no group separators, so 1234567 prints as
            // "1234567" and -5 as "-5".
            output.Print(_value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
