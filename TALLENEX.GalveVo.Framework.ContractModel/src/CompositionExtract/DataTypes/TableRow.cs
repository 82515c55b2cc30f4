/*
 * Carries one row of an extract as an array of cells, built from a DataRow or from the current
 * record of a reader, with DBNull turned into null. It turns cells back into typed values using
 * the matching TableColumn array. The extension methods supply the index and row sequences these
 * queries use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TALLENEX.GalveVo.Framework.ContractModel.CompositionExtract.DataTypes
{
    public class TableRow
    {
        [DataMember(Name = "cell", IsRequired = true)]
        [XmlArray(ElementName = "cells")]
        [XmlArrayItem(typeof (object), ElementName = "c")]
        public object[] Cell { get; set; }

        public static TableRow CreateRow(DataRow fromRow)
        {
            return new TableRow()
                       {
                           Cell = (from f in fromRow.ItemArray
                                   select f is DBNull ? null : f).ToArray()
                       };
        }

        /// <summary>
        /// Reads only the reader's current record, so call it after Read() returns true.
        /// </summary>
        public static TableRow CreateRow(IDataRecord reader)
        {
            return new TableRow()
                       {
                           Cell = (from i in reader.Fields()
                                   select reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray()
                       };
        }

        /// <summary>
        /// Cells and columns are paired by position, so row.Cell must have at least as many entries
        /// as columns. Each non-null cell is formatted with the invariant culture and parsed by its
        /// column's wire type: a cell "42" in a "long" column yields 42L.
        /// </summary>
        public static object[] GetItemData(TableRow row, TableColumn[] columns)
        {
            return (from i in columns.Indexer()
                    select row.Cell[i] == null
                               ? null
                               : TableColumn.fromWireMappings[columns[i].Type].ConvertFromWire(Convert.ToString(row.Cell[i], CultureInfo.InvariantCulture)))
                .ToArray();
        }
    }

    internal static class ExtensionMethods
    {
        public static IEnumerable<int> Fields(this IDataRecord lhs)
        {
            for (var i = 0; i < lhs.FieldCount; ++i)
                yield return i;
        }

        /// <summary>
        /// Yields the same reader object on every step, so each item is valid only until the next
        /// iteration advances the reader.
        /// </summary>
        public static IEnumerable<IDataRecord> Rows(this IDataReader lhs)
        {
            while (lhs.Read())
                yield return lhs;
        }

        /// <summary>
        /// Counts elements rather than reading them, giving 0 to n-1 for a sequence of n items.
        /// </summary>
        public static IEnumerable<int> Indexer<T>(this IEnumerable<T> lhs)
        {
            var i = 0;
            foreach (var f in lhs)
                yield return i++;
        }
    }
}
