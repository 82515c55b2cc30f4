/*
 * Imports a delimited text file whose column names come from a header row in the same file, and
 * loads every value as a string into the inherited DataTable. AcquireMetadata reads up to the
 * header row and adds one string column and one MetaColumn per header field. LoadData must run
 * after it, because it takes the column count from that table and fits each later line to it. Both
 * passes send every line through inputLineContainsFileStartIdentifier, which strips the optional
 * file start, file end and row markers and records, through two ref flags, whether the file start
 * and file end have been seen. After loading, DiscardTrailerLines removes trailer rows from the
 * end of the table.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Import.MetaData;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;

namespace TALLENEX.GalveVo.Service.Import.ImportFlatFile
{
    public class ImportDelimitedFlatFileWithHeaderRow : ImportFlatFile
    {
        #region Private member

        private int _headerRowNumber;
        /// <summary>
        /// Leading lines that LoadData skips, counted by its own position counter. A header line at
        /// or below this position is not loaded again as data.
        /// </summary>
        private int _headerRowsToIgnore;
        /// <summary>
        /// Splits only the header row. Data rows use _dataDelimiter, so the two delimiters can
        /// differ.
        /// </summary>
        private char _headerRowDelimiter;
        private char _dataDelimiter;
        private int _trailerRowsToIgnore;
        /// <summary>
        /// The markers are matched as plain substrings, and a null or empty marker is switched off.
        /// Row markers and the file end marker are only acted on after the file start marker has
        /// been found, so when no file start identifier is set they are never stripped.
        /// </summary>
        private string _fileStartIdentifier;
        private string _fileEndIdentifier;
        private string _rowStartIdentifier;
        private string _rowEndIdentifier;
        // This is DDL Schema Object
        private Schema _schema;
        private ImportDataDefinition.ImportDataDefinition _fileImportDefinition;
        /// <summary>
        /// Set when the definition has a TextQualifier. LoadData then runs ReplaceTextQualifiers on
        /// each data line and splits it again.
        /// </summary>
        private bool _isTextQualifier = false;

        #endregion Private member

        #region Public Properties

        public int HeaderRowNumber
        {
            get
            {
                return _headerRowNumber;
            }
            set
            {
                _headerRowNumber = value;
            }
        }

        public int HeaderRowsToIgnore
        {
            get
            {
                return _headerRowsToIgnore;
            }
            set
            {
                _headerRowsToIgnore = value;
            }
        }

        public char HeaderRowDelimiter
        {
            get
            {
                return _headerRowDelimiter;
            }
            set
            {
                _headerRowDelimiter = value;
            }
        }

        public char DataDelimiter
        {
            get
            {
                return _dataDelimiter;
            }
            set
            {
                _dataDelimiter = value;
            }
        }

        public int TrailerRowsToIgnore
        {
            get
            {
                return _trailerRowsToIgnore;
            }
            set
            {
                _trailerRowsToIgnore = value;
            }
        }

        public string FileStartIdentifier
        {
            get
            {
                return _fileStartIdentifier;
            }
            set
            {
                _fileStartIdentifier = value;
            }
        }

        public string FileEndIdentifier
        {
            get
            {
                return _fileEndIdentifier;
            }
            set
            {
                _fileEndIdentifier = value;
            }
        }

        public string RowStartIdentifier
        {
            get
            {
                return _rowStartIdentifier;
            }
            set
            {
                _rowStartIdentifier = value;
            }
        }

        public string RowEndIdentifier
        {
            get
            {
                return _rowEndIdentifier;
            }
            set
            {
                _rowEndIdentifier = value;
            }
        }

        #endregion Public Properties

        #region Constructor
        /// <summary>
        /// fileImportDefinition and its FileFormatInfo must not be null, because TextQualifier is
        /// read here.
        /// </summary>
        public ImportDelimitedFlatFileWithHeaderRow(Schema ddlSchema, string importFileName, string stagingTableName, int headerRowNumber, int headerRowsToIgnore,
               char headerRowDelimiter, char dataDelimiter, int trailerRowsToIgnore, string fileStartIdentifier, string fileEndIdentifier, string rowStartIdentifier,
               string rowEndIdentifier, string tableSuffix, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
            : base(ddlSchema, importFileName, stagingTableName, tableSuffix, fileImportDefinition)
        {
            _headerRowNumber = headerRowNumber;
            _headerRowsToIgnore = headerRowsToIgnore;
            _headerRowDelimiter = headerRowDelimiter;
            _dataDelimiter = dataDelimiter;
            _trailerRowsToIgnore = trailerRowsToIgnore;
            _fileStartIdentifier = fileStartIdentifier;
            _fileEndIdentifier = fileEndIdentifier;
            _rowStartIdentifier = rowStartIdentifier;
            _rowEndIdentifier = rowEndIdentifier;

            _schema = ddlSchema;
            _fileImportDefinition = fileImportDefinition;

            if (_fileImportDefinition.FileFormatInfo.TextQualifier != null)
                _isTextQualifier = true;
        }
        #endregion

        #region Inherited Methods


        /// <summary>
        /// Verifies that the import data file exist.
        /// </summary>
        /// <returns>True If both the import data file exist</returns>
        public override bool CheckFilesExist()
        {
            // Returns false and logs a business error both when no file name is set and when the
            // file is missing. Only an existing file returns true.
            if (ImportFileName != null)
            {
                // then check the main input file
                if (File.Exists(ImportFileName)) return true;
                else LoggingManager.LogGalveVoBusinessError(String.Format("Import {0} file doesn't exists", ImportFileName));
            }
            else LoggingManager.LogGalveVoBusinessError("The import file property was null");

            return false;

        }

        /// <summary>
        /// Reads the header rows and builds the set of metadata that define the energy file.
        /// Creates the temporary staging table that will be used to load the data.
        /// </summary>
        public override bool AcquireMetadata(string dataFileName)
        {
            try
            {
                // Reads the path given as dataFileName, not ImportFileName.
                FileInfo flatFile = new FileInfo(dataFileName);
                int columnOrdinal = 0;
                // These ref flags are shared with inputLineContainsFileStartIdentifier across
                // lines, so a start marker found on an early line stays detected for the lines
                // after it.
                bool fileStartIdidentifierExists = false;
                bool fileEndIdentifierExists = false;
                using (StreamReader reader = flatFile.OpenText())
                {
                    string line = null;
                    string name = null;
                    // If _headerRowNumber is zero or less, the loop never runs and true is
                    // returned with no columns. If the file ends before the header row, ReadLine
                    // gives null, the resulting exception is logged by the catch, and the method
                    // returns false.
                    for (int lineNumber = 1; lineNumber <= _headerRowNumber; lineNumber++)
                    {
                        line = reader.ReadLine();
                        line = inputLineContainsFileStartIdentifier(line, _fileStartIdentifier, _fileEndIdentifier, _rowStartIdentifier, _rowEndIdentifier, 
                                                                ref fileStartIdidentifierExists, ref fileEndIdentifierExists);

                        if (lineNumber == _headerRowNumber || fileStartIdidentifierExists)
                        {
                            string[] headerColumn = line.Split(_headerRowDelimiter);

                            foreach (string item in headerColumn)
                            {
                                // A blank field gets "_column" plus its 0-based position. Other
                                // names are lower-cased and spaces become underscores, but they
                                // are not trimmed, so " Meter Id" becomes "_meter_id". Both kinds
                                // go through MakeUniqueColumnName against the columns already in
                                // DataTable.
                                if (String.IsNullOrEmpty(item.Trim()))
                                    name = MakeUniqueColumnName("_column" + columnOrdinal.ToString(), DataTable);
                                else
                                    name = MakeUniqueColumnName(item.ToLower().Replace(" ", "_"), DataTable);

                                // Stores the raw header text next to the generated name, so
                                // MetaColumns and the DataTable columns are added in the same
                                // order.
                                MetaColumns.Add(new MetaColumn(0, item, name, name, 0, "A", null, 1,  1, 1));

                                // Every column is a nullable string with a DBNull default, so
                                // values stay as text at this stage.
                                DataColumn column = new DataColumn();
                                column.DataType = typeof(string);
                                column.AllowDBNull = true;
                                column.Caption = name;
                                column.ColumnName = name;
                                column.DefaultValue = DBNull.Value;
                                DataTable.Columns.Add(column);
                                columnOrdinal++;
                            }

                            // Returns after the first qualifying line, so no later line is read as
                            // a header.
                            return true;
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }
        }

        public override bool LoadData()
        {
            try
            {
                FileInfo flatFile = new FileInfo(ImportFileName);
                int dataPosition = 1;
                // maxLines is the last line position that gets loaded. An IgnoreAfterRow of 0
                // means no limit. Otherwise the limit is offset by the definition's
                // HeaderRowsToIgnore: IgnoreAfterRow 50 with HeaderRowsToIgnore 2 gives 52, so
                // positions 53 onward are skipped. The skip test below uses _headerRowsToIgnore
                // instead.
                int maxLines = (_fileImportDefinition.FileFormatInfo.IgnoreAfterRow == 0) ? 999999999 : _fileImportDefinition.FileFormatInfo.IgnoreAfterRow + _fileImportDefinition.FileFormatInfo.HeaderRowsToIgnore;
                bool fileStartIdidentifierExists = false;
                bool fileEndIdentifierExists = false;
                bool replaceMasking = false;
                bool lastLineLoaded = false;
                // The column count is fixed by AcquireMetadata, which must have run first.
                int numOfColumns = DataTable.Columns.Count;

                using (StreamReader reader = flatFile.OpenText())
                {
                    string line = null;
                    string[] dataColumn = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Captured before the marker call, so the line holding the file end marker
                        // is still loaded (its text before the marker) and only the lines after it
                        // are skipped.
                        bool fileEndBeforeLine = fileEndIdentifierExists;
                        line = inputLineContainsFileStartIdentifier(line, _fileStartIdentifier, _fileEndIdentifier, _rowStartIdentifier, _rowEndIdentifier,
                                                               ref fileStartIdidentifierExists, ref fileEndIdentifierExists);

                        // A line is skipped in these cases: it is within the leading rows; it is
                        // past maxLines; a start marker is configured and has not been seen yet;
                        // it comes after the line holding the file end marker; or the end marker
                        // left only whitespace on its own line. Skipped lines still advance
                        // dataPosition.
                        if (dataPosition <= _headerRowsToIgnore || dataPosition > maxLines
                            || (!string.IsNullOrEmpty(_fileStartIdentifier) && !fileStartIdidentifierExists)
                            || fileEndBeforeLine || (fileEndIdentifierExists && line.Trim().Length == 0))
                        {
                            // to ignore comments and others
                            lastLineLoaded = false;
                        }
                        else
                        {
                            // Records whether the last line read was loaded. DiscardTrailerLines
                            // depends on this after the loop.
                            lastLineLoaded = true;
                            // The split is capped at numOfColumns + 1 pieces, so any length other
                            // than numOfColumns signals a mismatch. With 3 columns, "a,b,c,d,e"
                            // gives 4 pieces and "a,b" gives 2.
                            dataColumn = line.Split(new char[] { _dataDelimiter }, numOfColumns + 1);

                            try
                            {
                                // On a mismatch, RemoveExtraDelimeters cleans the line and it is
                                // split again through ReplaceMaskingString. When the counts match
                                // and there is no text qualifier, the first split is used
                                // unchanged.
                                if (numOfColumns != dataColumn.Length)
                                {
                                    line = RemoveExtraDelimeters(line, _dataDelimiter, _fileImportDefinition.FileFormatInfo.TextQualifier, _isTextQualifier);
                                    replaceMasking = true;
                                }

                                if (_isTextQualifier)
                                    line = ReplaceTextQualifiers(line, _fileImportDefinition.FileFormatInfo.TextQualifier);

                                if (replaceMasking)
                                    dataColumn = ReplaceMaskingString(line.Split(new char[] { _dataDelimiter }, numOfColumns + 1), _dataDelimiter.ToString());
                                else if (_isTextQualifier)
                                    dataColumn = line.Split(new char[] { _dataDelimiter }, numOfColumns + 1);

                                // Reset on every row, so one mismatched line does not force the
                                // masking path onto the next line.
                                replaceMasking = false;

                                // Rows.Add fills the columns by position. An array with more
                                // values than columns makes it throw.
                                DataTable.Rows.Add(dataColumn);

                            }
                            catch (Exception ex)
                            {
                                // Passed to the outer catch, which logs it and throws again.
                                // LoadData therefore reports failures by exception rather than by
                                // returning false.
                                throw ex;
                            }
                        }

                        dataPosition++;
                    }
                }

                // Trailer rows are removed from the loaded rows, not from the file. If
                // IgnoreAfterRow or the file end marker has already cut the file short, the
                // trailer rows were not loaded and nothing is removed.
                if (lastLineLoaded)
                    DiscardTrailerLines();

                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex.Message, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Removes the last _trailerRowsToIgnore rows, each time taking the current final row: with
        /// 10 rows and 2 trailer rows it removes index 9, then index 8. If there are fewer rows
        /// than that count, the index drops below zero and an exception is thrown.
        /// </summary>
        public void DiscardTrailerLines()
        {
            int lastIndex = DataTable.Rows.Count - 1;
            int discardLineIndex;
            for (int i = 0; i < _trailerRowsToIgnore; i++)
            {
                discardLineIndex = lastIndex - i;
                string line = string.Empty;
                for (int j = 0; j < DataTable.Columns.Count; j++)
                {
                    line = string.Format("{0}{1}|",line, DataTable.Rows[discardLineIndex][j]);
                }

                DataTable.Rows.RemoveAt(discardLineIndex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Check whether the file start ( peak ) identifier has been exists in an input line.
        /// </summary>
        private string inputLineContainsFileStartIdentifier(string input, string fileStartIdentifier, string fileEndIdentifier, string rowStartIdentifier, string rowEndIdentifier,
                                                           ref bool fileStartDetected, ref bool fileEndDetected)
        {
            int pos;

            // The first time the start marker is found, everything up to and including its first
            // occurrence is cut, so marker "##" turns "hdr##a,b" into "a,b". The method only ever
            // sets the flag, never clears it.
            if (!fileStartDetected && !string.IsNullOrEmpty(fileStartIdentifier) && input.Contains(fileStartIdentifier))
            {
                pos = input.IndexOf(fileStartIdentifier);
                input = input.Substring(pos + fileStartIdentifier.Length, input.Length - (pos + fileStartIdentifier.Length));
                fileStartDetected = true;
            }

            // Text up to and including the first row start marker is dropped, then the line is cut
            // at the first row end marker. With markers "[" and "]", "[a,b]" becomes "a,b".
            if (fileStartDetected && !fileEndDetected)
            {
                // check whether row end or row end identifier is exists 
                int rowStartPos;
                int rowEndPos;

                // Row markers are only stripped between the file start and file end. An unset
                // row marker is skipped.
                if (!string.IsNullOrEmpty(rowStartIdentifier) && input.Contains(rowStartIdentifier))
                {
                    rowStartPos = input.IndexOf(rowStartIdentifier);
                    input = input.Substring(rowStartPos + rowStartIdentifier.Length, input.Length - (rowStartPos + rowStartIdentifier.Length));
                }

                if (!string.IsNullOrEmpty(rowEndIdentifier) && input.Contains(rowEndIdentifier))
                {
                    rowEndPos = input.IndexOf(rowEndIdentifier);
                    input = input.Substring(0, rowEndPos);
                }

            }

            // The file end search runs on the text already trimmed by the row markers. If a row
            // end marker came before the file end marker on the same line, the file end marker has
            // already been cut away and is not detected on this line.
            if (fileStartDetected && !fileEndDetected &&  !string.IsNullOrEmpty(fileEndIdentifier) && input.Contains(fileEndIdentifier))
            {
                int endPos  = input.IndexOf(fileEndIdentifier);
                // The text before the marker is kept and the end flag is set, so callers can still
                // load that part of the line.
                input = input.Substring(0, endPos);
                fileEndDetected = true;
            }


            return input;
        }
        #endregion

    }
}
