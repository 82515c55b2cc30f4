using System.Collections.Generic;

namespace TALLENEX.GalveVo.Service.Import.ImportService
{
    /// <summary>
    /// The rows of one import batch that were left out of staging, by row number (1-based
    /// position in the batch), each with the reason.
    /// </summary>
    public class ImportRowError
    {
        private readonly SortedDictionary<int, string> _rows = new SortedDictionary<int, string>();

        public ImportRowError(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// The file (or table) the batch was read from.
        /// </summary>
        public string FileName { get; private set; }

        public IDictionary<int, string> Rows
        {
            get { return _rows; }
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        /// <summary>
        /// Records why a row was left out; a second reason for the same row is added to the first.
        /// </summary>
        public void Add(int rowNumber, string message)
        {
            string previous;
            _rows[rowNumber] = _rows.TryGetValue(rowNumber, out previous) ? previous + " " + message : message;
        }
    }
}
