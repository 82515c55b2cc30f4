/*
 * Imports a delimited text file whose column names are read from a separate metadata file, and
 * loads every value as a string into the inherited DataTable. AcquireMetadata takes the metadata
 * file path, picks up an optional ENCODING= line, and turns the first other line into one string
 * column and one MetaColumn per field. LoadData then reads ImportFileName in that encoding and
 * keeps the lines from the definition's DataRow up to the IgnoreAfterRow limit. It fits each line
 * to the column count and finally removes trailer rows with DiscardTrailerLines. AcquireMetadata
 * has to run first, because LoadData takes both the column count and the encoding from it.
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
    public class ImportDelimitedFlatFileWithHorizontalMetadataFile : ImportFlatFile
    {
        #region Private member

        /// <summary>
        /// Used only by CheckFilesExist. AcquireMetadata reads the path passed to it instead.
        /// </summary>
        private string _metadataFileName;
        private char _headerRowDelimiter;
        private char _dataDelimiter;
        private int _headerRowsToIgnore;
        private int _trailerRowsToIgnore;
        /// <summary>
        /// Set when the definition has a TextQualifier. LoadData then replaces qualifiers on each
        /// data line and splits it again.
        /// </summary>
        private bool _isTextQualifier = false;
        /// <summary>
        /// Encoding name taken from an ENCODING= line in the metadata file. When it is null or
        /// empty, LoadData opens the data file with OpenText.
        /// </summary>
        private string _encoding;

        private ImportDataDefinition.ImportDataDefinition _fileImportDefinition;

        #endregion Private member

        #region Public Properties

        public string MetadataFileName
        {
            get
            {
                return _metadataFileName;
            }
            set
            {
                _metadataFileName = value;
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
        public ImportDelimitedFlatFileWithHorizontalMetadataFile(Schema ddlSchema, string importFileName, string MetadataFileName, string stagingTableName, char HeaderRowDelimiter,
            char DataDelimiter, int HeaderRowsToIgnore, int TrailerRowsToIgnore, string tableSuffix, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
            : base(ddlSchema, importFileName, stagingTableName, tableSuffix, fileImportDefinition)
        {
            _metadataFileName = MetadataFileName;
            _headerRowDelimiter = HeaderRowDelimiter;
            _dataDelimiter = DataDelimiter;
            _headerRowsToIgnore = HeaderRowsToIgnore;
            _trailerRowsToIgnore = TrailerRowsToIgnore;

            _fileImportDefinition = fileImportDefinition;
            // fileImportDefinition and its FileFormatInfo must not be null, because TextQualifier
            // is read here.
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
            // Returns true only when both the data file and _metadataFileName exist. A null
            // ImportFileName or a missing file gives false, and nothing is logged.
            if (ImportFileName != null)
            {
                // then check the main input file
                if (File.Exists(ImportFileName) && File.Exists(_metadataFileName)) return true;
                else return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the header rows and builds the set of metadata that define the energy file.
        /// Creates the temporary staging table that will be used to load the data.
        /// </summary>
        public override bool AcquireMetadata(string metadataFileName)
        {
            try
            {
                FileInfo metaDataFlatFile = new FileInfo(metadataFileName);
                int Ordinal = 1;

                using (StreamReader reader = metaDataFlatFile.OpenText())
                {

                    string line = null;
                    string name = null;
                    // Ordinal starts at 1 and goes up after the first line that is not an encoding
                    // line, so the loop ends after that header line. Any ENCODING= lines before it
                    // are read without ending the loop.
                    while ((line = reader.ReadLine()) != null && Ordinal < 2)
                    {

                        string[] headerColumn = line.Split(_headerRowDelimiter);



                        // Only the text between the first and second '=' is kept, so
                        // "ENCODING=utf-8" gives "utf-8". A line starting with ENCODING= is never
                        // treated as a header.
                        if (line.StartsWith("ENCODING="))
                        {
                            _encoding = line.Split('=')[1];
                        }
                        else
                        {
                            // Populate metadata and set up data structures for obtaining data
                            for (int i = 0; i < headerColumn.Length; i++)
                            {
                                // Names come from the trimmed field, lower-cased with spaces
                                // turned into underscores, so " Meter Id " becomes "meter_id".
                                // Blank fields become "_column" plus their 0-based index. Both
                                // kinds go through MakeUniqueColumnName against the existing
                                // DataTable columns.
                                if (String.IsNullOrEmpty(headerColumn[i].Trim()))
                                    name = MakeUniqueColumnName("_column" + i.ToString(), DataTable);
                                else
                                    name = MakeUniqueColumnName(headerColumn[i].Trim().ToLower().Replace(" ", "_"), DataTable);

                                // The field index i is passed to MetaColumn, and the raw header
                                // text is kept next to the generated name.
                                MetaColumns.Add(new MetaColumn(i, headerColumn[i], name, headerColumn[i], i, "A", null, 1, 1, 1));

                                DataColumn column = new DataColumn();
                                column.DataType = typeof(string);
                                column.AllowDBNull = true;
                                column.Caption = name;
                                column.ColumnName = name;
                                column.DefaultValue = DBNull.Value;
                                DataTable.Columns.Add(column);

                            }

                            Ordinal++;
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

        /// <summary>
        /// Reads in the energy data and populates the temporary staging table
        /// </summary>
        /// <returns>False, if the header rows and data rows do not match</returns>
        public override bool LoadData()
        {
            try
            {
                FileInfo flatFile = new FileInfo(ImportFileName);
                int dataPosition = 1;
                // An IgnoreAfterRow of 0 means no limit. Otherwise the limit is IgnoreAfterRow
                // plus the definition's HeaderRowsToIgnore, so 100 and 1 give a last loaded
                // position of 101.
                int maxLines = (_fileImportDefinition.FileFormatInfo.IgnoreAfterRow == 0) ? 999999999 : _fileImportDefinition.FileFormatInfo.IgnoreAfterRow + _fileImportDefinition.FileFormatInfo.HeaderRowsToIgnore;
                bool replaceMasking = false;
                int numOfColumns = DataTable.Columns.Count;
                // Uses the encoding named in the metadata file if one was given.
                // Encoding.GetEncoding throws for an unknown name, and the outer catch turns that
                // into a false result.
                using (StreamReader reader = string.IsNullOrEmpty(_encoding) ? flatFile.OpenText() : new StreamReader(ImportFileName, System.Text.Encoding.GetEncoding(_encoding)))
                {
                    string line = null;
                    string[] dataColumn = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (dataPosition < _fileImportDefinition.FileFormatInfo.DataRow || dataPosition > maxLines)
                        {
                            // to ignore comments and others
                        }
                        else
                        {
                            // The split is capped at numOfColumns + 1 pieces, so extra delimiters
                            // and missing fields both give a length that differs from numOfColumns
                            // and send the line through RemoveExtraDelimeters and
                            // ReplaceMaskingString.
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

                                // Reset on every row, so the masking path applies only to the line
                                // that was mismatched.
                                replaceMasking = false;

                                DataTable.Rows.Add(dataColumn);
                            }
                            catch (Exception ex)
                            {
                                // Logged here and again by the outer catch, which then returns
                                // false instead of throwing.
                                LoggingManager.LogGalveVoSystemError(ex.Message, ex);
                                throw ex;
                            }
                        }
                        dataPosition++;
                    }
                }

                // Called whether or not IgnoreAfterRow cut the file short. When a limit is set,
                // the last _trailerRowsToIgnore rows inside that limit are removed.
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
        /// Removes the current last row _trailerRowsToIgnore times: 8 rows and 3 trailer rows
        /// remove indexes 7, 6 and 5. If there are fewer rows than the count, the index goes below
        /// zero and an exception is thrown.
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
