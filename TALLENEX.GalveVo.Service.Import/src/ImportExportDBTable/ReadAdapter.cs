/*
 * Streams rows from a data reader into a series of bounded DataTables. ImportChunks first compiles
 * a copy delegate for the reader's schema. It then repeatedly builds an empty table with the
 * reader's columns and fills it one record at a time through FillRow, until the chunk is full or
 * the reader ends. The delegate is an expression tree with one statement per column: it writes
 * DBNull for null fields and otherwise the value from a typed getter, chosen through the
 * type-to-method map that the static constructor builds once. A column type missing from that map
 * stops construction with an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Data.OleDb;

namespace TALLENEX.GalveVo.Service.Import.ImportExportDBTable
{
    public class ReadAdapter
    {
        // Delegate for performing mapping and copying for data from reading in datatable
        public delegate void CopyStrategy(DataRow dataRow, IDataReader reader);

        /// <summary>
        /// Maps a field type to a getter name; each name is either an IDataRecord method or one of
        /// the private static helpers below.
        /// </summary>
        private static IDictionary<Type, string> _typeMethodMap;

        // Build mapping between .net types and IDataRecord type safe value access methods
        static ReadAdapter()
        {
            // Twelve types; byte and char arrays have no single IDataRecord getter, so they map to
            // GetByteArrayValue and GetCharArrayValue here.
            var typeMethodMap = new[]
                                    {
                                        new { Type = typeof(short), Method = "GetInt16" },
                                        new { Type = typeof(int), Method = "GetInt32" },
                                        new { Type = typeof(long), Method = "GetInt64" },
                                        new { Type = typeof(string), Method = "GetString" },
                                        new { Type = typeof(decimal), Method = "GetDecimal" },
                                        new { Type = typeof(double), Method = "GetDouble" },
                                        new { Type = typeof(float), Method = "GetFloat" },
                                        new { Type = typeof(DateTime), Method = "GetDateTime" },
                                        new { Type = typeof(char), Method = "GetChar" },
                                        new { Type = typeof(bool), Method = "GetBoolean" },
                                        new { Type = typeof(Byte[]), Method = "GetByteArrayValue" },
                                        new { Type = typeof(char[]), Method = "GetCharArrayValue" }
                                    };

            // Each type appears once, so ToDictionary meets no duplicate key.
            _typeMethodMap = typeMethodMap.ToDictionary(o => o.Type, o => o.Method);
        }

        /// <summary>
        /// Called once per chunk, so each chunk gets its own empty table with the reader's column
        /// names and types; two result columns with the same name make Columns.Add throw.
        /// </summary>
        public static DataTable BuildTable(IDataReader reader)
        {
            var dataTable = new DataTable();
            foreach (var column in reader.OleDbColumns())
            {
                column.AddColumnTo(dataTable);
            }
            return dataTable;
        }


        /// <summary>
        /// Advances the reader by exactly one record; once the reader is exhausted it returns false
        /// and adds nothing.
        /// </summary>
        public static bool FillRow(CopyStrategy copyStrategy, DataTable dataTable, IDataReader reader)
        {
            var readMore = reader.Read();
            if (readMore)
            {
                var dataRow = dataTable.NewRow();
                copyStrategy.Invoke(dataRow, reader);
                dataTable.Rows.Add(dataRow);
            }

            return readMore;
        }

        /// <summary>
        /// With chunkSize 3, seven rows give tables of 3, 3 and 1. Six rows give 3, 3 and then an
        /// empty table, because the loop stops only after a short chunk. An empty result gives one
        /// empty table.
        /// </summary>
        public static IEnumerable<DataTable> ImportChunks(IDataReader reader, int chunkSize) 
        {
            // Compiled once from the reader's current schema and reused for every row of every
            // chunk.
            var copyStrategy = reader.OleDbCopyStrategy();
            var currentChunkSize = chunkSize;

            do
            {
                var dataTable = BuildTable(reader);
                currentChunkSize = 0;
                // The size test runs first, so a full chunk never calls Read and the next record
                // is not skipped.
                while (currentChunkSize < chunkSize && FillRow(copyStrategy, dataTable, reader))
                {
                    currentChunkSize++;
                }
                yield return dataTable;
            }
            while (currentChunkSize == chunkSize);
        }

        /// <summary>
        /// Pulls the field in 1024-byte pieces at a growing offset until GetBytes returns 0, so
        /// 2500 bytes take reads of 1024, 1024 and 452. CopyStatements finds this method by name
        /// and by the signature (IDataReader, int) through reflection, so that name and signature
        /// must stay as they are.
        /// </summary>
        private static Byte[] GetByteArrayValue(IDataReader reader, int field)
        {
            using (var stream = new MemoryStream())
            {
                const int bufferSize = 1024;
                var outbyte = new byte[bufferSize];
                long len = 0, readLen = 0;

                while ((readLen = reader.GetBytes(field, len, outbyte, 0, outbyte.Length)) > 0)
                {
                    stream.Write(outbyte, 0, (int)readLen);
                    len += readLen;
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Same loop as GetByteArrayValue, over GetChars, with the pieces joined through a
        /// StringBuilder.
        /// </summary>
        private static char[] GetCharArrayValue(IDataReader reader, int field)
        {
            var strBuilder = new StringBuilder();
            const int bufferSize = 1024;
            var outchar = new char[bufferSize];
            long len = 0, readLen = 0;

            while ((readLen = reader.GetChars(field, len, outchar, 0, outchar.Length)) > 0)
            {
                strBuilder.Append(outchar, 0, (int)readLen);
                len += readLen;
            }

            return strBuilder.ToString().ToCharArray();
        }

        /// <summary>
        /// Lazily yields one statement per column: if reader.IsDBNull(i) then row[i] =
        /// DBNull.Value, else row[i] = the getter's result boxed as object.
        /// </summary>
        private static IEnumerable<Expression> CopyStatements(IDataReader reader, ParameterExpression dataRowArg,
                                                              ParameterExpression readerArg)
        {
            var isNullTest = typeof(IDataRecord).GetMethod("IsDBNull", new[] { typeof(int) });
            for (var column = 0; column < reader.FieldCount; ++column)
            {
                var columnName = reader.GetName(column);
                var readType = reader.GetFieldType(column);

                // A column type outside the map, such as Guid, stops the build with an exception
                // that names the column and its type.
                if (!_typeMethodMap.ContainsKey(readType))
                {
                    throw new Exception(String.Format("Unable to determine copy method for column {0} type {1}", columnName, readType));
                }

                var readMethodName = _typeMethodMap[readType];
                // Looks first for a public IDataRecord getter taking an int, then for the private
                // static helper taking the reader and the index.
                var readMethod = typeof(IDataRecord).GetMethod(readMethodName, new[] { typeof(int) }) ??
                    typeof(ReadAdapter).GetMethod(readMethodName, BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IDataReader), typeof(int) }, null);

                if (readMethod == null)
                {
                    throw new Exception(String.Format("Unable to dynamically generate copy statement for column {0} type {1}", columnName, readType));
                }

                var setFieldValue = typeof(DataRow).GetProperty("Item", new[] { typeof(int) });
                var colIndex = Expression.Constant(column);
                var dbNull = Expression.Constant(DBNull.Value);
                var isDbNullTestExpression = Expression.Call(readerArg, isNullTest, colIndex);
                var assignDbNullValueExpression = Expression.Assign(Expression.Property(dataRowArg, setFieldValue, colIndex), dbNull);
                var assignNonNullValueExpression =
                        Expression.Assign(Expression.Property(dataRowArg, setFieldValue, colIndex),
                                          Expression.TypeAs(
                                              readMethod.DeclaringType == typeof(ReadAdapter) ?
                                              Expression.Call(null, readMethod, readerArg, colIndex) :
                                              Expression.Call(readerArg, readMethod, colIndex)
                                              , typeof(Object)));

                yield return Expression.IfThenElse(isDbNullTestExpression, assignDbNullValueExpression, assignNonNullValueExpression);
            }
        }

        /// <summary>
        /// Expression.Block enumerates the lazy statements as it is built, so unsupported column
        /// types throw here rather than while rows are copied.
        /// </summary>
        public static CopyStrategy ConstructCopyStrategy(IDataReader reader)
        {
            var dataRowArg = Expression.Parameter(typeof(DataRow), "dataRow");
            var readerArg = Expression.Parameter(typeof(IDataReader), "reader");
            var body = CopyStatements(reader, dataRowArg, readerArg);
            var lambdaExpression = Expression.Lambda(typeof(CopyStrategy), Expression.Block(body), dataRowArg, readerArg);
            return (CopyStrategy)lambdaExpression.Compile();
        }
    }
}
