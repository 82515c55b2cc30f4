/*
 * Table, Column and SortOrder are the leaf parts of a query that SelectQuery writes. A Column
 * writes itself through its table's alias and reports that table for the FROM list, and a
 * SortOrder writes a column followed by its direction. Tables are compared and hashed by alias
 * alone, which is how SelectQuery removes duplicate tables.
 */
using System.Collections.Generic;
using TALLENEX.TM.Utilities.QueryBuilder.IO;

namespace TALLENEX.TM.Utilities.QueryBuilder
{
    /// <summary>
    /// A plain database table, written as "schema.name [alias]".
    /// </summary>
    public class Table : ITable
    {
        private readonly string _name;
        private readonly string _alias;
        private readonly string _schema;

        public Table(string name) : this(name, null, null) { }

        public Table(string name, string alias) : this(name, alias, null) { }

        /// <summary>
        /// Name, alias and schema are stored as given, and none of them is checked for null.
        /// </summary>
        public Table(string name, string alias, string schema)
        {
            _name = name;
            _alias = alias;
            _schema = schema;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Schema
        {
            get { return _schema; }
        }

        /// <summary>
        /// The alias, or the table name when no alias was given.
        /// </summary>
        public string Alias
        {
            // new Table("Orders") has alias Orders and new Table("Orders", "o") has alias o. Alias
            // is null only when the name is null as well, and then Equals and GetHashCode throw
            // NullReferenceException.
            get { return _alias ?? _name; }
        }

        public bool HasAlias
        {
            get { return _alias != null; }
        }

        public IColumn GetColumn(string columnName)
        {
            return new Column(this, columnName);
        }

        public virtual void Write(Output output)
        {
            // A null or empty schema is left out, so new Table("Orders", "o", "dbo") writes
            // dbo.Orders [o] and new Table("Orders") writes Orders.
            output.Print(string.IsNullOrEmpty(_schema) ? _name : _schema + "." + _name);
            if (HasAlias)
            {
                output.Print(" [" + _alias + "]");
            }
        }

        /// <summary>
        /// Any ITable with the same alias is equal, whatever its name or schema, and string.Equals
        /// makes the match ordinal and case-sensitive. GetHashCode hashes the same alias, so the
        /// two agree.
        /// </summary>
        public override bool Equals(object o)
        {
            ITable table = o as ITable;
            return table != null && Alias.Equals(table.Alias);
        }

        public override int GetHashCode()
        {
            return Alias.GetHashCode();
        }

        public override string ToString()
        {
            return ToStringer.ToString(this);
        }
    }

    /// <summary>
    /// A named column of a table: "[tableAlias].[name]", with " [alias]" in a select list.
    /// </summary>
    public class Column : IColumn
    {
        private readonly ITable _table;
        private readonly string _name;
        private readonly string _alias;

        public Column(ITable table, string name) : this(table, name, null) { }

        public Column(ITable table, string name, string alias)
        {
            _table = table;
            _name = name;
            _alias = alias;
        }

        public ITable Table
        {
            get { return _table; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Alias
        {
            get { return _alias; }
        }

        public void Write(Output output)
        {
            Write(output, false);
        }

        public void Write(Output output, bool withAlias)
        {
            // The table is referred to by its alias, which falls back to its name, giving for
            // example [o].[Id]. A column whose table is null throws NullReferenceException here.
            output.Print(string.Format("[{0}].[{1}]", _table.Alias, _name));
            if (withAlias && _alias != null)
            {
                output.Print(" [" + _alias + "]");
            }
        }

        public void AddReferencedTablesTo(List<ITable> tables)
        {
            // Adds the table even when it is null; SelectQuery.ListTables drops nulls and
            // duplicates.
            tables.Add(_table);
        }

        public override string ToString()
        {
            return ToStringer.ToString(this);
        }
    }

    /// <summary>
    /// One ORDER BY item.
    /// </summary>
    public class SortOrder : IOutputable
    {
        private readonly IColumn _column;
        private readonly SortOrderType _sortOrderType;

        public SortOrder(IColumn column, SortOrderType sortOrderType)
        {
            _column = column;
            _sortOrderType = sortOrderType;
        }

        public IColumn Column
        {
            get { return _column; }
        }

        public SortOrderType SortOrderType
        {
            get { return _sortOrderType; }
        }

        public void Write(Output output)
        {
            _column.Write(output);
            // Any value other than Descending, Ascending included, writes ASC.
            output.Print(_sortOrderType == SortOrderType.Descending ? " DESC" : " ASC");
        }
    }
}
