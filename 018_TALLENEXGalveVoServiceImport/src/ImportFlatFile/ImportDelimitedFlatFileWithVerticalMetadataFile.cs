using System;
using System.IO;
using System.Data;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportFlatFile
{
    /// <summary>
    /// Takes its column names from a separate metadata file that lists one column per line (the
    /// form the Bloomberg splitter writes), then reads the data file using the data delimiter.
    /// </summary>
    public class ImportDelimitedFlatFileWithVerticalMetadataFile : ImportFlatFile
    {
        #region Private member

        private string _metadataFileName;
        private char _headerRowDelimiter;
        private char _dataDelimiter;
        private int _headerRowsToIgnore;
        private int _trailerRowsToIgnore;
        private bool _isTextQualifier = false;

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

        #endregion Public Properties

        #region Constructor
        public ImportDelimitedFlatFileWithVerticalMetadataFile(Schema ddlSchema, string importFileName, string metadataFileName, string stagingTableName, char headerRowDelimiter,
            char dataDelimiter, int headerRowsToIgnore, int trailerRowsToIgnore, string tableSuffix, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
            : base(ddlSchema, importFileName, stagingTableName, tableSuffix, fileImportDefinition)
        {
            _metadataFileName = metadataFileName;
            _headerRowDelimiter = headerRowDelimiter;
            _dataDelimiter = dataDelimiter;
            _headerRowsToIgnore = headerRowsToIgnore;
            _trailerRowsToIgnore = trailerRowsToIgnore;

            _fileImportDefinition = fileImportDefinition;
            if (_fileImportDefinition.FileFormatInfo.TextQualifier != null)
                _isTextQualifier = true;
        }
        #endregion

        #region Inherited Methods

        /// <summary>
        /// Verifies that both the data file and the metadata file exist.
        /// </summary>
        public override bool CheckFilesExist()
        {
            if (ImportFileName != null)
            {
                if (File.Exists(ImportFileName) && File.Exists(_metadataFileName)) return true;
                else return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Every non-blank line of the metadata file is one column, in data order. A line holding
        /// the header delimiter is named by the text before it, e.g. "PX_LAST|Last price" gives
        /// the column px_last.
        /// </summary>
        public override bool AcquireMetadata(string metadataFileName)
        {
            try
            {
                FileInfo metaDataFlatFile = new FileInfo(metadataFileName);
                int ordinal = 0;

                using (StreamReader reader = metaDataFlatFile.OpenText())
                {
                    string line = null;
                    string name = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (String.IsNullOrEmpty(line.Trim()))
                            continue;

                        string sourceName = line.Split(_headerRowDelimiter)[0].Trim();
                        if (String.IsNullOrEmpty(sourceName))
                            name = MakeUniqueColumnName("_column" + ordinal.ToString(), DataTable);
                        else
                            name = MakeUniqueColumnName(sourceName.ToLower().Replace(" ", "_"), DataTable);

                        MetaColumns.Add(new MetaColumn(ordinal, sourceName, name, line, ordinal, "A", null, 1, 1, 1));

                        DataColumn column = new DataColumn();
                        column.DataType = typeof(string);
                        column.AllowDBNull = true;
                        column.Caption = name;
                        column.ColumnName = name;
                        column.DefaultValue = DBNull.Value;
                        DataTable.Columns.Add(column);
                        ordinal++;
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
        /// Reads the data lines after the first _headerRowsToIgnore into the table, the same way
        /// as the reader without metadata.
        /// </summary>
        public override bool LoadData()
        {
            try
            {
                FileInfo flatFile = new FileInfo(ImportFileName);
                int dataPosition = 1;
                int maxLines = (_fileImportDefinition.FileFormatInfo.IgnoreAfterRow == 0) ? 999999999 : _fileImportDefinition.FileFormatInfo.IgnoreAfterRow + _fileImportDefinition.FileFormatInfo.HeaderRowsToIgnore;
                bool replaceMasking = false;
                int numOfColumns = DataTable.Columns.Count;

                using (StreamReader reader = flatFile.OpenText())
                {
                    string line = null;
                    string[] dataColumn = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (dataPosition > _headerRowsToIgnore && dataPosition <= maxLines)
                        {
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

                                replaceMasking = false;

                                DataTable.Rows.Add((object[])dataColumn);
                            }
                            catch (Exception ex)
                            {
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

        public void DiscardTrailerLines()
        {
            int lastIndex = DataTable.Rows.Count - 1;
            for (int i = 0; i < _trailerRowsToIgnore; i++)
            {
                DataTable.Rows.RemoveAt(lastIndex - i);
            }
        }

        #endregion
    }
}
