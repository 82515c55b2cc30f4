/*
 * Renders a selected column that calls adm.FlattenTagData with the focus entity's primary key
 * column and the entity's full name, aliased FlatTagData. FocusEntityPrimaryKeyColumn and
 * FocusEntity must both be set before writing, which GetTagDataColumn does.
 */
using System.Collections.Generic;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.Expression;
using TALLENEX.TM.Utilities.QueryBuilder.IO;
using TALLENEX.TM.Framework.DDL.QueryBuilder;

namespace TALLENEX.TM.Framework.DDL
{
    public class TagDataColumn : IColumn
    {

        public void Write(Output output, bool withAlias)
        {

            // The primary key column is inserted through its string form, and the entity's full
            // name is inserted as a quoted literal.
            string s = string.Format("adm.FlattenTagData({0},'{1}')", FocusEntityPrimaryKeyColumn, this.FocusEntity.Entity.FullName);

            if (withAlias) { s = string.Format("{0} {1}", s, this.Alias); }

            output.Print(s);

        }

        public string Alias { get { return "FlatTagData"; } }
        public QueryAttribute FocusEntityPrimaryKeyColumn { get; set; }
        public QueryEntity FocusEntity { get; set; }

        /// <summary>
        /// Reports no tables, so adding this column brings no extra table into the query.
        /// </summary>
        public void AddReferencedTablesTo(List<ITable> tables)
        {
            ;
        }

        public void Write(Output output)
        {
            
            Write(output, false);

        }
    }

}
