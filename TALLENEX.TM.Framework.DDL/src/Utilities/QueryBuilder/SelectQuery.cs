/*
 * Builds the text of a SQL SELECT statement from select-list columns, joins, WHERE criteria and
 * sort orders, which callers add in any order, and writes it through an Output. Write emits
 * SELECT, the select list, FROM, WHERE and ORDER BY in that order. The FROM clause is not stored
 * but derived: Write collects every table that the columns, joins, criteria and sort orders refer
 * to, then works out which of those tables each join brings in. JoinCriteria holds one join
 * condition and maps a JoinType to its keyword. Tables are told apart by their Equals, which for
 * Table compares aliases, so two tables with one alias count as a single table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using TALLENEX.TM.Utilities.QueryBuilder.IO;

namespace TALLENEX.TM.Utilities.QueryBuilder
{
    /// <summary>
    /// One join: "JOIN table ON source operator destination".
    /// </summary>
    public class JoinCriteria
    {
        /// <summary>
        /// Both columns are required because the FROM writer reads tables from them and WriteJoin
        /// writes them. The join type and the operator are enum values and are not checked.
        /// </summary>
        public JoinCriteria(JoinType joinType, IColumn source, ComparisonOperatorType comparisonOperator, IColumn destination)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            JoinType = joinType;
            Source = source;
            Operator = comparisonOperator;
            Destination = destination;
        }

        public JoinType JoinType { get; private set; }
        public IColumn Source { get; private set; }
        public ComparisonOperatorType Operator { get; private set; }
        public IColumn Destination { get; private set; }

        /// <summary>
        /// Any JoinType value without a case of its own, including an integer cast to the enum, is
        /// written as a bare JOIN.
        /// </summary>
        public static string JoinText(JoinType joinType)
        {
            switch (joinType)
            {
                case JoinType.InnerJoin:
                    return "INNER JOIN";
                case JoinType.LeftOuterJoin:
                    return "LEFT OUTER JOIN";
                case JoinType.RightOuterJoin:
                    return "RIGHT OUTER JOIN";
                case JoinType.FullOuterJoin:
                    return "FULL OUTER JOIN";
                default:
                    return "JOIN";
            }
        }
    }

    /// <summary>
    /// A SELECT statement assembled from columns, joins, criteria and sort orders. The text has one
    /// clause keyword per line (SELECT, FROM, WHERE, ORDER BY) with CRLF line ends; the FROM list
    /// holds every table the statement reads, joined tables after the table they join to, and all
    /// criteria are ANDed.
    /// </summary>
    public class SelectQuery : IOutputable
    {
        /// <summary>
        /// Select list in output order; an empty list is written as *.
        /// </summary>
        private readonly List<IColumn> _selection = new List<IColumn>();
        private readonly List<JoinCriteria> _joins = new List<JoinCriteria>();
        /// <summary>
        /// Criteria are written in this order, and each one after the first is prefixed with AND.
        /// </summary>
        private readonly List<Criteria> _criteria = new List<Criteria>();
        private readonly List<SortOrder> _sortOrders = new List<SortOrder>();

        public bool Distinct { get; set; }

        /// <summary>
        /// Row limit written as TOP n; 0 means no limit.
        /// </summary>
        public long Top { get; set; }

        /// <summary>
        /// Returns a copy, so adding to or removing from the result leaves the query unchanged.
        /// </summary>
        public List<IColumn> ListColumns()
        {
            return new List<IColumn>(_selection);
        }

        public void AddColumn(IColumn column)
        {
            _selection.Add(column);
        }

        /// <summary>
        /// Puts the column first in the select list.
        /// </summary>
        public void InsertColumn(IColumn column)
        {
            _selection.Insert(0, column);
        }

        /// <summary>
        /// index may run from 0 to the current count; outside that range List.Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void AddToSelectionAt(int index, IColumn column)
        {
            _selection.Insert(index, column);
        }

        /// <summary>
        /// Removes the select-list items that refer to the same thing as column (same text without
        /// alias), so a column looked up again from its table is found.
        /// </summary>
        public void RemoveFromSelection(IColumn column)
        {
            if (column == null)
            {
                return;
            }
            // Items are matched by reference or by the text Write gives without the select-list
            // alias. For example, [o].[Id] and [o].[Id] [OrderId] both match a new Column for
            // table o and name Id.
            string text = BareText(column);
            _selection.RemoveAll(c => c == column || BareText(c) == text);
        }

        public void AddJoin(JoinType joinType, ITable sourceTable, string sourceColumnName, ComparisonOperatorType comparisonOperator, ITable destinationTable, string destinationColumnName)
        {
            AddJoin(joinType, sourceTable, sourceColumnName, comparisonOperator, destinationTable, destinationColumnName, false);
        }

        /// <summary>
        /// Joins destinationTable to sourceTable on the two named columns. With resolveColumns the
        /// columns are taken from the tables (GetColumn), otherwise plain named columns are used.
        /// </summary>
        public void AddJoin(JoinType joinType, ITable sourceTable, string sourceColumnName, ComparisonOperatorType comparisonOperator, ITable destinationTable, string destinationColumnName, bool resolveColumns)
        {
            // GetColumn is asked only when resolveColumns is set. If it returns null, a plain
            // Column for the name is used instead, so the join always gets two columns.
            IColumn source = resolveColumns ? sourceTable.GetColumn(sourceColumnName) : null;
            IColumn destination = resolveColumns ? destinationTable.GetColumn(destinationColumnName) : null;
            _joins.Add(new JoinCriteria(joinType,
                source ?? new Column(sourceTable, sourceColumnName),
                comparisonOperator,
                destination ?? new Column(destinationTable, destinationColumnName)));
        }

        public void AddJoin(IColumn source, IColumn destination)
        {
            AddJoin(JoinType.InnerJoin, source, ComparisonOperatorType.Equals, destination);
        }

        public void AddJoin(JoinType joinType, IColumn source, ComparisonOperatorType comparisonOperator, IColumn destination)
        {
            _joins.Add(new JoinCriteria(joinType, source, comparisonOperator, destination));
        }

        /// <summary>
        /// Null is rejected here because Write and ListTables call into every criteria without
        /// checking it.
        /// </summary>
        public void AddCriteria(Criteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("criteria");
            }
            _criteria.Add(criteria);
        }

        public void RemoveCriteria(Criteria criteria)
        {
            // List.Remove drops only the first item equal to criteria, and does nothing if none is
            // found.
            _criteria.Remove(criteria);
        }

        public void AddSortOrder(SortOrder sortOrder)
        {
            _sortOrders.Add(sortOrder);
        }

        public void RemoveSortOrder(SortOrder sortOrder)
        {
            _sortOrders.Remove(sortOrder);
        }

        /// <summary>
        /// Every table the statement reads from (select list, joins, criteria, sort orders), each
        /// once, in first-use order.
        /// </summary>
        public List<ITable> ListTables()
        {
            // Tables are gathered with duplicates first and filtered afterwards, because
            // Column.AddReferencedTablesTo appends without checking what the list already holds.
            List<ITable> tables = new List<ITable>();
            foreach (IColumn column in _selection)
            {
                column.AddReferencedTablesTo(tables);
            }
            foreach (JoinCriteria join in _joins)
            {
                join.Source.AddReferencedTablesTo(tables);
                join.Destination.AddReferencedTablesTo(tables);
            }
            foreach (Criteria criteria in _criteria)
            {
                criteria.AddReferencedTablesTo(tables);
            }
            foreach (SortOrder sortOrder in _sortOrders)
            {
                sortOrder.Column.AddReferencedTablesTo(tables);
            }

            // Contains uses the tables' Equals, which for Table compares aliases, so
            // Table("Orders") and Table("Sales", "Orders") collapse into whichever is seen first.
            // Null entries, such as those from a column without a table, are dropped.
            List<ITable> distinct = new List<ITable>();
            foreach (ITable table in tables)
            {
                if (table != null && !distinct.Contains(table))
                {
                    distinct.Add(table);
                }
            }
            return distinct;
        }

        public void Write(Output output)
        {
            output.Print("SELECT");
            if (Distinct)
            {
                output.Print(" DISTINCT");
            }
            // Only positive values are written; 0 and negative values leave the row count open.
            if (Top > 0)
            {
                output.Print(" TOP " + Top);
            }
            output.Println();
            output.Indent();
            if (_selection.Count == 0)
            {
                output.Println("*");
            }
            // Each item is written with its alias, and every line but the last ends with a comma;
            // three columns a, b, c give the lines "a,", "b," and "c".
            for (int i = 0; i < _selection.Count; i++)
            {
                _selection[i].Write(output, true);
                if (i < _selection.Count - 1)
                {
                    output.Print(",");
                }
                output.Println();
            }
            output.Unindent();

            // When nothing refers to a table, ListTables is empty and no FROM clause is written,
            // so the whole text is SELECT followed by *.
            WriteFrom(output);

            if (_criteria.Count > 0)
            {
                output.Println("WHERE");
                output.Indent();
                for (int i = 0; i < _criteria.Count; i++)
                {
                    if (i > 0)
                    {
                        output.Print("AND ");
                    }
                    // Each criteria writes its own text; the only connective between criteria is
                    // AND, so OR logic must live inside a single criteria.
                    _criteria[i].Write(output);
                    output.Println();
                }
                output.Unindent();
            }

            if (_sortOrders.Count > 0)
            {
                output.Println("ORDER BY");
                output.Indent();
                for (int i = 0; i < _sortOrders.Count; i++)
                {
                    _sortOrders[i].Write(output);
                    if (i < _sortOrders.Count - 1)
                    {
                        output.Print(",");
                    }
                    output.Println();
                }
                output.Unindent();
            }
        }

        private void WriteFrom(Output output)
        {
            // tables[0] is the first table referred to, in ListTables order with the select list
            // first. It is never treated as brought in by a join, so it always opens the FROM
            // list.
            List<ITable> tables = ListTables();
            if (tables.Count == 0)
            {
                return;
            }

            // A join brings in the table of its destination column, or of its source column when
            // the destination is the first table of the query or already joined in; the tables no
            // join brings in are the roots, listed comma separated, each followed by the joins that
            // hang off it.
            ITable first = tables[0];
            // placed holds the tables already written, so a join is written only once the table on
            // its other side is in the text.
            List<ITable> placed = new List<ITable>();
            Dictionary<JoinCriteria, ITable> joinedTables = new Dictionary<JoinCriteria, ITable>();
            List<ITable> joinTargets = new List<ITable>();
            // Example: tables [A, B, C] with joins A.x = B.y and B.z = C.w. The first join takes
            // its destination B and the second its destination C, so joinTargets is [B, C] and
            // only A is a root. A join whose candidate table is null, is the first table or is
            // already taken gets no entry in joinedTables, and only joins with an entry are
            // written.
            foreach (JoinCriteria join in _joins)
            {
                ITable destination = FirstTable(join.Destination);
                ITable source = FirstTable(join.Source);
                // When the destination cannot be used the source is taken. For example, a join
                // B.aid = A.id with A first brings in B.
                ITable joined = destination != null && !destination.Equals(first) && !joinTargets.Contains(destination) ? destination : source;
                if (joined != null && !joined.Equals(first) && !joinTargets.Contains(joined))
                {
                    joinTargets.Add(joined);
                    joinedTables[join] = joined;
                }
            }

            output.Println("FROM");
            output.Indent();
            bool firstRoot = true;
            // Roots are written in ListTables order, and a root after the first ends the previous
            // line with a comma. Each root is followed at once by every join that can now hang off
            // the tables placed so far.
            foreach (ITable table in tables)
            {
                if (joinTargets.Contains(table))
                {
                    continue;
                }
                if (!firstRoot)
                {
                    output.Println(",");
                }
                firstRoot = false;
                table.Write(output);
                placed.Add(table);
                WriteJoins(output, placed, joinedTables);
            }
            // Joins whose tables hang off nothing placed yet (for instance a chain written before
            // its root) are written at the end.
            foreach (KeyValuePair<JoinCriteria, ITable> pair in joinedTables)
            {
                if (!placed.Contains(pair.Value))
                {
                    output.Println();
                    // WriteJoin is passed the recorded table, so that table follows the JOIN
                    // keyword even though its partner is not yet in the text.
                    WriteJoin(output, pair.Key, pair.Value);
                    placed.Add(pair.Value);
                }
            }
            // Ends the last FROM line so that WHERE or ORDER BY starts on a new one.
            output.Println();
            output.Unindent();
        }

        private void WriteJoins(Output output, List<ITable> placed, Dictionary<JoinCriteria, ITable> joinedTables)
        {
            // Passes repeat until one adds nothing, because a join can become writable when
            // another join in the same pass places its partner. With A placed and joins A–B and
            // B–C, A–B is written first, and B–C follows either later in that pass or in the next
            // one, depending on enumeration order.
            bool added = true;
            while (added)
            {
                added = false;
                foreach (KeyValuePair<JoinCriteria, ITable> pair in joinedTables)
                {
                    if (placed.Contains(pair.Value))
                    {
                        continue;
                    }
                    // The partner is whichever side of the join is not the recorded table. A
                    // column without a table gives null, which is treated as already placed.
                    ITable other = pair.Value.Equals(FirstTable(pair.Key.Destination)) ? FirstTable(pair.Key.Source) : FirstTable(pair.Key.Destination);
                    if (other == null || placed.Contains(other))
                    {
                        output.Println();
                        WriteJoin(output, pair.Key, pair.Value);
                        placed.Add(pair.Value);
                        added = true;
                    }
                }
            }
        }

        private static void WriteJoin(Output output, JoinCriteria join, ITable joined)
        {
            // Writes, for example, "LEFT OUTER JOIN B [b] ON " followed by both columns without
            // select-list aliases and the operator text between them. The source column always
            // comes first, whichever side was joined.
            output.Print(JoinCriteria.JoinText(join.JoinType) + " ");
            joined.Write(output);
            output.Print(" ON ");
            join.Source.Write(output);
            output.Print(" " + MatchCriteria.OperatorText(join.Operator) + " ");
            join.Destination.Write(output);
        }

        private static ITable FirstTable(IColumn column)
        {
            // Returns the first table the column refers to, or null when it refers to none.
            List<ITable> tables = new List<ITable>();
            column.AddReferencedTablesTo(tables);
            return tables.FirstOrDefault();
        }

        private static string BareText(IColumn column)
        {
            // Writes the column into a fresh Output. For Column this gives the form without its
            // alias, since Write(Output) passes withAlias false.
            Output output = new Output();
            column.Write(output);
            return output.ToString();
        }

        public override string ToString()
        {
            return ToStringer.ToString(this);
        }
    }
}
