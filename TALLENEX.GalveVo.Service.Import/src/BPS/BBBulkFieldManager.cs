using System;
using System.Collections.Generic;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    /// <summary>
    /// This expands a single bulk column of a delimited line into several output lines, one for
    /// each bulk record.
    /// </summary>
    public class BBBulkFieldManager
    {
        private char _dataDelimiter;

        public BBBulkFieldManager(char datadelimiter)
        {
            _dataDelimiter = datadelimiter;
        }

        /// <summary>
        /// Expands a bulk field column into one output line per bulk record.
        /// The first character of the bulk field is its own delimiter, the third item is the record count
        /// and the fourth item is the number of columns per record.
        /// </summary>
        public void ProcessBulkField(string bulkLine, int bulkColumnNo, StreamWriter bufferDATA)
        {
            int columnsPerRecord = 0;
            long expectedCount = 0;
            string recordValues = string.Empty;
            bool isValue = false;

            string[] columns = bulkLine.Split(_dataDelimiter);
            string bulkField = columns[bulkColumnNo];
            char bulkDelimiter = bulkField[0];
            List<string> bulkItems = new List<string>(bulkField.Split(bulkDelimiter));

            columnsPerRecord = Convert.ToInt32(bulkItems[3]);
            // The count sits in the third item and the width in the fourth, because the leading
            // delimiter makes the first item empty. For example, "|x|2|3|..." gives 2 records of 3
            // columns each.
            expectedCount = Convert.ToInt64(bulkItems[2]);
            // This drops the header items, so only the alternating tag and value items are left.
            bulkItems.RemoveRange(0, 4);

            int valueCount = 0;
            foreach (string item in bulkItems)
            {
                // Items alternate between a tag and a value, starting with a tag, so only every
                // second item is copied into the record.
                if (isValue)
                {
                    valueCount++;
                    recordValues = recordValues + item + _dataDelimiter.ToString();

                    // Once columnsPerRecord values have been gathered, the bulk column is replaced
                    // by them and one full line is written. Values left over after the last
                    // complete record are never written.
                    if (valueCount % columnsPerRecord == 0)
                    {
                        // The rest of the line keeps its other columns, and only the bulk column
                        // changes for each record.
                        columns[bulkColumnNo] = recordValues.Trim().TrimEnd(_dataDelimiter);
                        bulkLine = string.Join(_dataDelimiter.ToString(), columns);
                        bulkLine = bulkLine.Trim().TrimEnd(_dataDelimiter);
                        bufferDATA.WriteLine(bulkLine);
                        recordValues = string.Empty;
                    }
                }
                isValue = !isValue;
            }

            // A mismatch is only logged at debug level, so the lines already written stay in the
            // output.
            if (valueCount != expectedCount)
            {
                LoggingManager.Debug(string.Format("Expected number of retreved records {0} dosen't match provided count {1}.", valueCount, expectedCount));
            }
        }
    }
}
