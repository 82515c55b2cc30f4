/*
 * Describes the adm.tag_data table to the query builder, together with a column object that
 * renders that table's ac_id column. SelectQueryExpression joins the focus entity's primary key to
 * this column to filter by tags.
 */
using System.Collections.Generic;
using TALLENEX.TM.Utilities.QueryBuilder;
using TALLENEX.TM.Utilities.QueryBuilder.IO;

namespace TALLENEX.TM.Framework.DDL.QueryBuilder
{
    public class TagDataTableRowIDColumn : IColumn
    {

        TagDataTable _tagDataTable;

        public TagDataTableRowIDColumn(TagDataTable tagDataTable)
        {
            _tagDataTable = tagDataTable;
        }
        public void Write(Output output)
        {
            Write(output, false);
        }
        public void AddReferencedTablesTo(List<ITable> tables)
        {
            // Reporting the tag table lets the query builder include it among the tables this
            // column uses.
            tables.Add(_tagDataTable);
        }
        /// <summary>
        /// With an alias the output is "x.[ac_id] ac_id", where x is the table's alias. Without one
        /// it is "x.[ac_id]".
        /// </summary>
        public void Write(Output output, bool withAlias)
        {

            string s;

            if (withAlias)
            {
                s = string.Format("{0} {1}", string.Format("{0}.[ac_id]", this._tagDataTable.Alias), this.Alias);
            }
            else
            {
                s = string.Format("{0}.[ac_id]", this._tagDataTable.Alias);
            }

            output.Print(s);

        }

        public string Alias { get { return "ac_id"; } }

    }

    public class TagDataTable : Table
    {

        public TagDataTableRowIDColumn RowIDColumn
        {
            get
            {
                // A new column object is returned on every read.
                return new TagDataTableRowIDColumn(this);
            }
        }

        public TagDataTable() : this(null) { }

        public TagDataTable(string alias) : base("tag_data", alias, "adm") { }

    }
}
