using System;
using System.IO;
using System.Data;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportFlatFile
{
    /// <summary>
    /// Takes its column names from a separate metadata file that lists one column per line (the
    /// form the Bloomberg splitter writes), then reads the data file the same way as the reader
    /// without metadata.
    /// </summary>
    public class ImportDelimitedFlatFileWithVerticalMetadataFile : ImportDelimitedFlatFileWithNoMetadata
    {
        #region Private member

        private string _metadataFileName;
        private char _headerRowDelimiter;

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
            : base(ddlSchema, importFileName, stagingTableName, headerRowsToIgnore, dataDelimiter, trailerRowsToIgnore, tableSuffix, fileImportDefinition)
        {
            _metadataFileName = metadataFileName;
            _headerRowDelimiter = headerRowDelimiter;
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

        #endregion
    }
}
