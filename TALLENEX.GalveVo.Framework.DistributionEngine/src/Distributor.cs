using System;
using System.Data;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Framework.DistributionEngine
{
    public class Distributor
    {
        private DataTable sourceTable;
        private char separator;

        public Distributor(DataTable sourceData, char separator)
        {
            sourceTable = sourceData;
            this.separator = separator;
        }

        public string ProcessName { get; set; }
        public string ProcessId { get; set; }


        /// <summary>
        /// Writes a header row of column names, followed by one line for each row.
        /// </summary>
        public void WriteToOutput(IOutputWriter writer)
        {
            AddHeaderRowToOutput(writer);
            AddRowsToOutput(writer);
        }


        private void AddHeaderRowToOutput(IOutputWriter writer)
        {
            for (int col = 0; col < sourceTable.Columns.Count; col++)
            {
                writer.Append(sourceTable.Columns[col].ColumnName);

                // Only add the separator between the columns - don't at the end
                if (col < sourceTable.Columns.Count - 1)
                {
                    writer.Append(separator);
                }
            }

            AddEndOfLine(writer);
        }


        private void AddRowsToOutput(IOutputWriter writer)
        {
            // Logs the process as succeeded with the row count only after every row has been
            // written.
            using (LoggingManager log = LoggingManager.LogGalveVoProcess(ProcessName, ProcessId))
            {
                char[] quoted = { separator, '"', '\r', '\n' };
                foreach (DataRow row in sourceTable.Rows)
                {
                    for (int i = 0; i < row.ItemArray.Length; i++)
                    {
                        // Values are written as they are, except a text value that holds the
                        // separator, a quote or a line break: it is quoted, its quotes doubled, so
                        // the columns do not shift.
                        object value = row.ItemArray[i];
                        string text = value as string;
                        if (text != null && text.IndexOfAny(quoted) >= 0)
                            text = "\"" + text.Replace("\"", "\"\"") + "\"";
                        writer.Append(text ?? value);

                        // Only add the separator between the columns - don't at the end
                        if (i < row.ItemArray.Length - 1)
                        {
                            writer.Append(separator);
                        }
                    }

                    AddEndOfLine(writer);
                }

                log.ProcessSucceeded(null, sourceTable.Rows.Count, 0);
            }
        }


        private static void AddEndOfLine(IOutputWriter writer)
        {
            writer.AppendLine();
        }
    }
}
