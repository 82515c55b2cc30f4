// Stands in for SQL Server's bulk load (what SqlBulkCopy sends): the batch asking for the destination table's columns
// (SET FMTONLY ON select * from t ...; exec ..sp_tablecollations_100 N't'), the `insert bulk t (...)` batch naming
// the destination, then the BulkLoad message (TDS type 0x07: COLMETADATA, ROW tokens, DONE) whose rows are inserted
// into the table, one parameterised INSERT per row. As in SQL Server, a NULL takes the column's default unless the
// `insert bulk` asks WITH (KEEP_NULLS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public class BulkCopy
    {
        private static readonly Regex Initial = new Regex(@"^\s*select @@trancount; SET FMTONLY ON select \* from (.+) SET FMTONLY OFF\s*exec \S*sp_tablecollations_100 N'.*'\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex InsertBulk = new Regex(@"^\s*insert bulk (.+?) \(", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly Session session;
        private readonly Interpreter interpreter;
        private string table;
        private bool keepNulls;

        public BulkCopy(Session session, Interpreter interpreter)
        {
            this.session = session;
            this.interpreter = interpreter;
        }

        /// <summary>Answers SqlBulkCopy's two batches; false for any other batch.</summary>
        public bool RunBatch(string sql)
        {
            Match m = Initial.Match(sql);
            if (m.Success)
            {
                this.interpreter.RunBatch("select @@trancount");
                this.Describe(m.Groups[1].Value.Trim());
                return true;
            }
            m = InsertBulk.Match(sql);
            if (!m.Success)
                return false;
            this.table = m.Groups[1].Value;
            this.keepNulls = Regex.IsMatch(sql, @"\)\s*with\s*\([^)]*KEEP_NULLS", RegexOptions.IgnoreCase);
            this.session.Writer.Done(TdsWriter.TokenDone, 0, 0, 0);
            return true;
        }

        /// <summary>The table's columns without rows (identity columns flagged), then sp_tablecollations_100's rows: one per column.</summary>
        private void Describe(string name)
        {
            Frame frame = new Frame();
            frame.Variables["@t"] = new Variable { Name = "@t", Type = new SqlType("nvarchar", 4000, 0, 0), Value = name };
            HashSet<string> identity = new HashSet<string>(this.session.Query(Translate("SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(@t) AND is_identity = 1", frame), false).Select(r => (string)r[0]));
            Translator translator = new Translator(this.session, frame);
            Translation t = translator.Translate(Statement("SELECT * FROM " + name + " WHERE 1 = 0"));
            List<Column> columns = new List<Column>();
            try
            {
                using (NpgsqlCommand cmd = this.session.Command(t))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        columns.Add(new Column
                        {
                            Name = this.session.TableColumnName(name, reader.GetName(i)),
                            Type = TdsType.ForColumn(reader.GetDataTypeName(i), reader.GetFieldType(i), new List<object[]>(), i),
                            Flags = (ushort)(identity.Contains(reader.GetName(i)) ? 0x0019 : 0x0009)
                        });
                    }
                }
            }
            catch (PostgresException e)
            {
                throw this.session.Translate(e);
            }
            TdsWriter w = this.session.Writer;
            w.ColumnMetadata(columns);
            w.Done(TdsWriter.TokenDone, 0, TdsWriter.CmdSelect, 0);
            List<Column> collations = new List<Column>
            {
                new Column { Name = "colid", Type = new TdsType(TdsType.IntN, 4, 0, 0) },
                new Column { Name = "name", Type = new TdsType(TdsType.NVarChar, 256, 0, 0) },
                new Column { Name = "tds_collation_100", Type = new TdsType(TdsType.BigVarBinary, 5, 0, 0) },
                new Column { Name = "collation_100", Type = new TdsType(TdsType.NVarChar, 256, 0, 0) }
            };
            w.ColumnMetadata(collations);
            // Every column, character or not, gets the same fixed tds_collation_100 value and a
            // NULL collation_100, whereas SQL Server's sp_tablecollations_100 gives NULL
            // collations for non-character columns and the collation name for character ones.
            for (int i = 0; i < columns.Count; i++)
                w.Row(collations, new object[] { i + 1, columns[i].Name, TdsType.Collation, DBNull.Value });
            w.Done(TdsWriter.TokenDone, TdsWriter.DoneCount, TdsWriter.CmdSelect, columns.Count);
        }

        /// <summary>Reads the BulkLoad message's COLMETADATA and ROW tokens and inserts each row into the `insert bulk` table.</summary>
        public void Load(BinaryReader r)
        {
            if (this.table == null)
                throw new SqlError(4804, "While reading current row from host, a premature end-of-message was encountered--an incoming data stream was interrupted when the server expected to see more data.");
            if (r.ReadByte() != 0x81)
                throw new SqlError(4804, "The bulk load data stream does not start with COLMETADATA.");
            int count = r.ReadUInt16();
            List<string> names = new List<string>();
            List<TdsType> types = new List<TdsType>();
            for (int i = 0; i < count; i++)
            {
                r.ReadUInt32();
                r.ReadUInt16();
                types.Add(TdsType.ReadInfo(r));
                names.Add(System.Text.Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
            }
            string into = "INSERT INTO " + this.table + " (" + string.Join(", ", names.Select(n => "[" + n.Replace("]", "]]") + "]")) + ") VALUES (";
            Frame frame = new Frame();
            for (int i = 0; i < count; i++)
                frame.Variables["@bulk" + i] = new Variable { Name = "@bulk" + i, Type = types[i].SqlType };
            int rows = 0;
            while (r.ReadByte() == 0xD1)
            {
                for (int i = 0; i < count; i++)
                    frame.Variables["@bulk" + i].Value = types[i].ReadValue(r);
                string values = string.Join(", ", names.Select((n, i) => this.keepNulls || !(frame.Variables["@bulk" + i].Value is DBNull) ? "@bulk" + i : "DEFAULT"));
                this.session.Query(Translate(into + values + ")", frame), false);
                rows++;
            }
            this.table = null;
            this.session.RowCount = rows;
            this.session.Writer.Done(TdsWriter.TokenDone, TdsWriter.DoneCount, 0, rows);
        }

        private Translation Translate(string sql, Frame frame)
        {
            return new Translator(this.session, frame).Translate(Statement(sql));
        }

        private static List<Token> Statement(string sql)
        {
            return ((SqlStmt)Parser.ParseBatch(sql).Body[0]).Tokens;
        }
    }
}
