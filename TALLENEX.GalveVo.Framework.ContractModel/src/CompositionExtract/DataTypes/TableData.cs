/*
 * Tabular result payload made of a name, column descriptors and rows. Implicit conversions move it
 * to and from System.Data.DataTable, and Create builds it from an open IDataReader. TableColumn
 * and TableRow supply the per-column and per-row mapping, and the column array is always passed
 * along so that row values line up with their columns.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    public class TableData
    {

        [ XmlAttribute (AttributeName = "name") ]
        [  DataMember (IsRequired = false) ]
        public string Name { get; set; }

        [  DataMember (IsRequired = true) ]
        [XmlArray (ElementName="columns") ]
        [XmlArrayItem (typeof (TableColumn), ElementName="column") ]
        public TableColumn[] Columns { get; set; }

        [  DataMember (IsRequired = true, Name="rows") ]
        [ XmlArray (ElementName="rows", IsNullable=true) ]
        [ XmlArrayItem (typeof (TableRow), ElementName="r") ]
        public TableRow[] Rows { get; set; }

        /// <summary>
        /// Name is not copied from the DataTable, so the result has a null Name.
        /// </summary>
        public static implicit operator TableData (DataTable rhs)
        {
            return new TableData ()
            {
                Columns = rhs.Columns.Cast <DataColumn> ()
                    .Select (c => TableColumn.Create (c)).ToArray (),
                Rows = rhs.Rows.Cast <DataRow> ().Select (r => TableRow.CreateRow (r)).ToArray ()
            };
        }

        /// <summary>
        /// Expects non-null Columns and Rows, and each column's Type must be a key in
        /// TableColumn.fromWireMappings.
        /// </summary>
        public static implicit operator DataTable (TableData rhs)
        {
            var result = new DataTable (rhs.Name);
            result.BeginInit ();

            foreach (var c in rhs.Columns)
            {
                result.Columns.Add (new DataColumn (c.Name, TableColumn.fromWireMappings[c.Type].type));
            }

            foreach (var r in rhs.Rows)
            {
                var row = result.NewRow ();
                // Passing the column descriptors lets GetItemData order and convert values to
                // match the columns added above.
                row.ItemArray = TableRow.GetItemData (r, rhs.Columns);
                result.Rows.Add (row);
            }

            result.EndInit ();
            return result;
        }

        /// <summary>
        /// Object initializers run in order, so column metadata is read before the rows are
        /// enumerated, and ToArray consumes the whole reader at once.
        /// </summary>
        public static TableData Create (IDataReader reader)
        {
            return new TableData ()
            {
                Columns = reader.Fields ().Select (i => TableColumn.Create (reader, i)).ToArray (),
                Rows = reader.Rows ().Select (r => TableRow.CreateRow (r)).ToArray ()
            };
        }
    }
}
