/*
 * Imports a delimited text file that has no column names, and loads every value as a string into
 * the inherited DataTable. AcquireMetadata skips the leading rows and splits the first data line
 * only to count its fields. It then creates one string column and one MetaColumn per field, named
 * "_column0", "_column1" and so on. LoadData needs those columns to exist first. It loads each
 * line after the skipped rows up to the IgnoreAfterRow limit, fits it to the column count, and
 * finally removes trailer rows with DiscardTrailerLines.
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
    public class ImportDelimitedFlatFileWithNoMetadata : ImportFlatFile
    {
        #region Private member

        /// <summary>
        /// Leading lines skipped by both AcquireMetadata and LoadData. The line after them sets the
        /// column count and is also loaded as data.
        /// </summary>
        private int _headerRowsToIgnore;
        private char _dataDelimiter;
        private int _trailerRowsToIgnore;
        private ImportDataDefinition.ImportDataDefinition _fileImportDefinition;
        /// <summary>
        /// Set when the definition has a TextQualifier. Both passes then run ReplaceTextQualifiers
        /// before splitting.
        /// </summary>
        private bool _isTextQualifier = false;

        #endregion Private member

        #region Public Properties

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

        #endregion Public Properties

        #region Constructor

        public ImportDelimitedFlatFileWithNoMetadata(Schema ddlSchema, string importFileName, string stagingTableName, int headerRowsToIgnore,
            char dataDelimiter, int trailerRowsToIgnore, string tableSuffix, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
            : base(ddlSchema, importFileName, stagingTableName, tableSuffix, fileImportDefinition)
        {
            _headerRowsToIgnore = headerRowsToIgnore;
            _dataDelimiter = dataDelimiter;
            _trailerRowsToIgnore = trailerRowsToIgnore;
            _fileImportDefinition = fileImportDefinition;
            // fileImportDefinition and its FileFormatInfo must not be null, because TextQualifier
            // is read here.
            if (_fileImportDefinition.FileFormatInfo.TextQualifier != null)
                _isTextQualifier = true;
        }
        #endregion Constructor

        #region Inherited Methods


        /// <summary>
        /// Verifies that the import data file exist.
        /// </summary>
        /// <returns>True If both the import data file exist</returns>
        public override bool CheckFilesExist()
        {
            // Returns true only when ImportFileName is set and the file exists. Failures are not
            // logged.
            if (ImportFileName != null)
            {
                // then check the main input file
                if (File.Exists(ImportFileName)) return true;
                else return false;

            }
            else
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
                FileInfo flatFile = new FileInfo(dataFileName);
                int columnOrdinal = 0;

                using (StreamReader reader = flatFile.OpenText())
                {
                    string line = null;
                    string name = null;
                    for (int lineNumber = 1; lineNumber <= _headerRowsToIgnore + 1; lineNumber++)
                    {
                        line = reader.ReadLine();

                        if (lineNumber > _headerRowsToIgnore)
                        {
                            // The sample line always goes through RemoveExtraDelimeters, text
                            // qualifier replacement and ReplaceMaskingString with an empty
                            // replacement. The column count is therefore taken from the cleaned
                            // line rather than from the raw delimiter count.
                            line = RemoveExtraDelimeters(line, _dataDelimiter, _fileImportDefinition.FileFormatInfo.TextQualifier, _isTextQualifier);
                            if (_isTextQualifier)
                                line = ReplaceTextQualifiers(line, _fileImportDefinition.FileFormatInfo.TextQualifier);

                            string[] headerColumn = ReplaceMaskingString(line.Split(_dataDelimiter), string.Empty);

                            foreach (string item in headerColumn)
                            {
                                // Names depend only on position, so "a;b;c" gives _column0,
                                // _column1 and _column2. The field text itself is stored only in
                                // MetaColumn.
                                name = MakeUniqueColumnName("_column" + (columnOrdinal).ToString(), DataTable);

                                MetaColumns.Add(new MetaColumn(0, item, name, name, 0, "A", null, 1, 1, 1));

                                DataColumn column = new DataColumn();
                                column.DataType = typeof(string);
                                column.AllowDBNull = true;
                                column.Caption = name;
                                column.ColumnName = name;
                                column.DefaultValue = DBNull.Value;
                                // Every column is a nullable string with a DBNull default, so no
                                // value is converted at this stage.
                                DataTable.Columns.Add(column);
                                columnOrdinal++;
                            }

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
                // An IgnoreAfterRow of 0 means no limit. Otherwise the limit is offset by the
                // definition's HeaderRowsToIgnore, not by _headerRowsToIgnore.
                int maxLines = (_fileImportDefinition.FileFormatInfo.IgnoreAfterRow == 0) ? 999999999 : _fileImportDefinition.FileFormatInfo.IgnoreAfterRow + _fileImportDefinition.FileFormatInfo.HeaderRowsToIgnore;
                bool replaceMasking = false;
                int numOfColumns = DataTable.Columns.Count;

                using (StreamReader reader = flatFile.OpenText())
                {
                    string line = null;
                    string[] dataColumn = null;
                    while ((line = reader.ReadLine()) != null)
                    {

                        // The loaded window runs from position _headerRowsToIgnore + 1 to
                        // maxLines. With _headerRowsToIgnore 1, IgnoreAfterRow 10 and a definition
                        // HeaderRowsToIgnore of 1, positions 2 to 11 are loaded.
                        if (dataPosition > _headerRowsToIgnore && dataPosition <= maxLines)
                        {
                            // The split is capped at numOfColumns + 1 pieces, so any other length
                            // than numOfColumns marks the line for RemoveExtraDelimeters and a
                            // masked re-split.
                            dataColumn = line.Split(new char[] { _dataDelimiter }, numOfColumns + 1);

                            try
                            {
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

                                // Reset on every row, so one mismatched line does not change how
                                // the next line is split.
                                replaceMasking = false;

                                DataTable.Rows.Add(dataColumn);
                            }
                            catch (Exception ex)
                            {
                                // Logged here and again by the outer catch, which then returns
                                // false.
                                LoggingManager.LogGalveVoSystemError(ex.Message, ex);
                                throw ex; 
                            }
                        }

                        dataPosition++;
                    }
                }

                DiscardTrailerLines();

                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }

        }

        /// <summary>
        /// Removes the current last row once per trailer row, so 5 rows and 2 trailer rows remove
        /// indexes 4 and 3. If there are fewer rows than the count, the index goes negative and an
        /// exception is thrown.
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
    }
}
