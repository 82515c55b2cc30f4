using System.Collections;
using System.Collections.Generic;
using TALLENEX.TM.Utilities.QueryBuilder.IO;

namespace TALLENEX.TM.Utilities.QueryBuilder.Expression
{
    /// <summary>
    /// "column IN (v1, v2, ...)": each value is written as a SQL literal. An empty list is written
    /// as IN (NULL), which matches no row.
    /// </summary>
    public class InCriteria : Criteria
    {
        private readonly IColumn _column;
        private readonly List<object> _values = new List<object>();

        public InCriteria(IColumn column, IEnumerable values)
        {
            _column = column;
            foreach (object value in values)
            {
                _values.Add(value);
            }
        }

        public override void Write(Output output)
        {
            _column.Write(output);
            output.Print(" IN (");
            if (_values.Count == 0)
            {
                output.Print("NULL");
            }
            for (int i = 0; i < _values.Count; i++)
            {
                if (i > 0)
                {
                    output.Print(", ");
                }
                output.Print(MatchCriteria.ToSqlLiteral(_values[i]));
            }
            output.Print(")");
        }

        public override void AddReferencedTablesTo(List<ITable> tables)
        {
            _column.AddReferencedTablesTo(tables);
        }
    }
}
