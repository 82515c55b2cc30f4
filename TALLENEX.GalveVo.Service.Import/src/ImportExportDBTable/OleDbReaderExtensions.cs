/*
 * Lists a data reader's result columns by name and .NET type and adds matching columns to a
 * DataTable; extension methods expose this list and ReadAdapter's compiled row copier directly on
 * the reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq.Expressions;

namespace TALLENEX.GalveVo.Service.Import.ImportExportDBTable
{
    public class OleDbColumn
    {
        public string Name { get; private set; }
        public OleDbType OleDbType { get; private set; }
        public Type FieldType { get; private set; }

        /// <summary>
        /// The column gets the reader's field type, which is the type the typed getter chosen in
        /// ReadAdapter returns.
        /// </summary>
        public void AddColumnTo(DataTable dataTable)
        {
            dataTable.Columns.Add(Name, FieldType);
        }

        /// <summary>
        /// Lazy, and uses only schema calls, so it works before the first Read.
        /// </summary>
        public static IEnumerable<OleDbColumn> Columns(IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; ++i)
            {
                yield return new OleDbColumn { Name = reader.GetName(i), FieldType = reader.GetFieldType(i) };
            }
        }
    }

    public static class OleDbColumnExtensions
    {
        public static IEnumerable<OleDbColumn> OleDbColumns(this IDataReader reader)
        {
            return OleDbColumn.Columns(reader);
        }

        public static ReadAdapter.CopyStrategy OleDbCopyStrategy(this IDataReader reader)
        {
            return ReadAdapter.ConstructCopyStrategy(reader);
        }
    }
}
