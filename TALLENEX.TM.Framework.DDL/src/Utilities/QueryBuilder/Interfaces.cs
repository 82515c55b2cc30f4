using System.Collections.Generic;
using TALLENEX.TM.Utilities.QueryBuilder.IO;

namespace TALLENEX.TM.Utilities.QueryBuilder
{
    /// <summary>
    /// Something that can stand in a select list under an alias.
    /// </summary>
    public interface ISelectable : IOutputable
    {
        string Alias { get; }

        /// <summary>
        /// Writes the expression, followed by its alias when withAlias is true (select list form).
        /// </summary>
        void Write(Output output, bool withAlias);
    }

    /// <summary>
    /// A column (or column-like expression); Write(Output) gives the bare reference used in joins,
    /// criteria and ORDER BY.
    /// </summary>
    public interface IColumn : ISelectable
    {
        /// <summary>
        /// Adds the tables this column reads from, so the query can list them in FROM.
        /// </summary>
        void AddReferencedTablesTo(List<ITable> tables);
    }

    /// <summary>
    /// A table source in FROM, written as "name [alias]"; tables are equal when their aliases are.
    /// </summary>
    public interface ITable : IOutputable
    {
        string Alias { get; }

        /// <summary>
        /// The named column of this table, or null when the table has no such column.
        /// </summary>
        IColumn GetColumn(string columnName);
    }

    public enum JoinType
    {
        Join,
        InnerJoin,
        LeftOuterJoin,
        RightOuterJoin,
        FullOuterJoin
    }

    public enum SortOrderType
    {
        Ascending,
        Descending
    }
}
