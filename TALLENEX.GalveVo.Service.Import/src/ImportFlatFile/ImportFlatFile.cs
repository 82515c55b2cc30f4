/*
 * Imports a flat file into a staging table through a fixed sequence that subclasses fill in.
 * Import asks the subclass whether the files exist and has it read metadata into MetaColumns, from
 * either a separate metadata file or the data file. It then creates the staging entity and has the
 * subclass load rows into DataTable. Finally it matches that table to the source schema and hands
 * it to TransformData together with a clone of the loaded layout. A failed step logs the process
 * as failed and throws. Helpers support delimited parsing: masking and restoring delimiters inside
 * qualifiers, stripping qualifiers, making column names unique and inserting an implied decimal
 * point.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportService;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Import.ImportExportDBTable;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.Service.Import.ImportFlatFile
{
    public abstract class ImportFlatFile
    {
        #region PUBLIC VARIABLES
        public enum ImportFileTypes
        {
            ImportDelimitedFlatFileWithHeaderRow = 0,
            ImportDelimitedFlatFileWithHorizontalMetadataFile = 1,
            ImportDelimitedFlatFileWithNoMetadata = 2,
            ImportDelimitedFlatFileWithRowDefinitionFromDB = 3,
            ImportDelimitedFlatFileWithVerticalMetadataFile = 4,
            ImportFixedWidthFlatFileWithRowDefinitionFromDB = 5,
            ImportRawText = 6,
            ImportFixedLengthFlatFileSingleRecordType = 7,
            ImportFixedLengthFlatFileMultipleRecordType = 8
        }
        #endregion

        #region PRIVATE VARIABLES

        Schema _ddlSchema;
        string _importFileName;
        string _stagingTableName;
        string _sourceTableName;
        /// <summary>
        /// Batch size for SplitLoad; only the first constructor reads it, so it stays 0 after the
        /// second.
        /// </summary>
        int _importSplitRowsCount;
        ImportDataDefinition.ImportDataDefinition _fileImportDefinition;
        /// <summary>
        /// Replaced at each stage: first for creating the staging entity, then bound to the loaded
        /// data for the transform.
        /// </summary>
        ImportService.ImportService _importService;

        List<MetaColumn> _metaColumns;
        DataTable _dataTable;      

        #endregion

        #region Constructors

        /// <summary>
        /// Both the staging and the source table name get tableSuffix. An absent
        /// ImportSplitRowsCount setting converts to 0, while a non-numeric one throws
        /// FormatException.
        /// </summary>
        public ImportFlatFile(Schema DDLSchema, string ImportFileName, string StagingTableName, string tableSuffix, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
        {
            _ddlSchema = DDLSchema;
            _importFileName = ImportFileName;
            _stagingTableName = StagingTableName + tableSuffix;
            _metaColumns = new List<MetaColumn>();
            _dataTable = new DataTable(StagingTableName + tableSuffix);
            _fileImportDefinition = fileImportDefinition;
            _sourceTableName = fileImportDefinition.SourceTableName + tableSuffix;
            _importSplitRowsCount = Convert.ToInt32(ConfigurationManager.AppSettings["ImportSplitRowsCount"]);
        }

        /// <summary>
        /// The staging and source table names stay null until set through their properties, and the
        /// DataTable is created without a name.
        /// </summary>
        public ImportFlatFile(Schema DDLSchema, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
        {
            // Sets the file name field from its own property, so the file name stays unset here.
            _importFileName = ImportFileName;
            _ddlSchema = DDLSchema;
            _fileImportDefinition = fileImportDefinition;
            _metaColumns = new List<MetaColumn>();
            _dataTable = new DataTable();
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Import calls these in this order and reads MetaColumns right after AcquireMetadata and
        /// DataTable right after LoadData, so each method has to leave its results there.
        /// </summary>
        public abstract bool CheckFilesExist();
        public abstract bool AcquireMetadata(string filename);
        public abstract bool LoadData();

        #endregion

        #region Wrapper methods
        public string ImportFileName { get { return _importFileName; } set { _importFileName = value; } }
        /// <summary>
        /// File name without its directory part.
        /// </summary>
        public string Name { get { return Path.GetFileName(ImportFileName); } }
        public string StagingTableName { get { return _stagingTableName; } set { _stagingTableName = value; } }
        public string SourceTableName {  get { return _sourceTableName; } set { _sourceTableName = value; } }
        #endregion


        #region Protected Method

        protected List<MetaColumn> MetaColumns { get { return _metaColumns; } set { _metaColumns = value; } }
        protected DataTable DataTable { get { return _dataTable; } set { _dataTable = value; } }
        protected Schema DDLSchema { get { return _ddlSchema; } set { _ddlSchema = value; } }


        #endregion

        #region Public Methods

        /// <summary>
        /// Appends the new staging entity ID to the caller's list. Every failing step goes through
        /// ThrowErrors, which always throws, so the completion log is written only on success; the
        /// performance logger is disposed either way.
        /// </summary>
        public void Import(List<long> entityIds)
        {
            using (LoggingManager LogMem = LoggingManager.LogGalveVoPerformance())
            {
                if (CheckFilesExist())
                {
                        string metadatafile;
                        // Both metadata-file formats read their column definitions from a separate
                        // file, while every other type reads them from the data file itself.
                        if (this is ImportDelimitedFlatFileWithVerticalMetadataFile)
                        {
                            var temp = (ImportDelimitedFlatFileWithVerticalMetadataFile) this;
                            metadatafile = temp.MetadataFileName;

                        }
                        else if (this is ImportDelimitedFlatFileWithHorizontalMetadataFile)
                        {
                            var temp = (ImportDelimitedFlatFileWithHorizontalMetadataFile) this;
                            metadatafile = temp.MetadataFileName;
                        }
                        else
                        {
                            metadatafile = ImportFileName;
                        }
                        if (AcquireMetadata(metadatafile))
                        {
                            _importService = new ImportService.ImportService();
                            Entity stgEntity = null;
                            Entity srcEntity = _importService.CreateStagingEntity(DDLSchema.SchemaName,
                                                                                  StagingTableName,
                                                                                  SourceTableName,
                                                                                  MetaColumns, ref stgEntity);

                            // Added before LoadData runs, so the ID stays in the caller's list
                            // even when loading fails.
                            entityIds.Add(stgEntity.ID);

                            if (!LoadData())
                            {
                                string errorString = string.Format("Error: LoadData failed. File: {0}", ImportFileName);
                                ThrowErrors(errorString);
                            }

                            // Cloned before matching, so TransformData receives the column layout
                            // as loaded.
                            var dtClone = DataTable.Clone();

                            DataTable = _importService.MatchingStructureToSource(DataTable, _ddlSchema);

                            _importService = new ImportService.ImportService(_fileImportDefinition, srcEntity, stgEntity,
                                                                             DataTable, false);
                            _importService.TransformData(ImportFileName, dtClone);

                        }
                        else
                        {
                            string errorString = string.Format("Error: AcquireMetadata failed. File: {0}", ImportFileName);
                            ThrowErrors(errorString);
                        }
                }
                else
                {
                    // log to process
                    string errorString = string.Format("Error: File doesn't exist. File: {0}", ImportFileName);
                    ThrowErrors(errorString);
                }

                LoggingManager.Debug(string.Format("Import completed at {0}.", DateTime.Now));
            }
        }

        /// <summary>
        /// Sends _dataTable to TransformData in batches held in one cloned table, which is cleared
        /// and refilled after each call, with a last call for any leftover rows; the metadata table
        /// is passed unchanged to every call.
        /// </summary>
        private void SplitLoad(DataTable updateMetadataColumnsFromFile, Entity stgEntity, Entity srcEntity)
        {
            var batch = DataTable.Clone();

            var counter = 1;
            foreach (DataRow dr in _dataTable.Rows)
            {
                if (counter <= _importSplitRowsCount)
                {
                    batch.ImportRow(dr);
                    counter++;
                }
                else
                {
                    // Disposing batch here does not stop the same table being filled and used again
                    // in the next rounds.
                    using (batch)
                    {
                        if (batch.Rows.Count > 0)
                        {
                            _importService = new ImportService.ImportService(_fileImportDefinition,
                                                                             stgEntity,
                                                                             srcEntity, batch,
                                                                             false);
                            _importService.TransformData(ImportFileName, updateMetadataColumnsFromFile);
                        }
                        counter = 0;
                        batch.Clear();
                        batch.ImportRow(dr);
                    }
                }
            }

            //Final records
            if (batch.Rows.Count > 0)
            {
                using (batch)
                {
                    _importService = new ImportService.ImportService(_fileImportDefinition, stgEntity,
                                                                     srcEntity, batch,
                                                                     false);
                    _importService.TransformData(ImportFileName, updateMetadataColumnsFromFile);
                }
            }
        }

        /// <summary>
        /// Masks delimiters inside text qualifiers with '\b' so that a later split on the delimiter
        /// keeps a quoted field whole. textq[0] opens a qualified span and textq[1] closes it, so
        /// textq needs two characters. With delimiter ',' and a pair of double quotes, a,"b,c",d
        /// becomes a,"b\bc",d and the quotes themselves stay. An unclosed qualifier masks every
        /// later delimiter.
        /// </summary>
        public string RemoveExtraDelimeters(string input, char delimeter, string textq, bool isTextQualifier)
        {
            bool flag = false;
            bool removeExtraDelimeter = false;
            string result = string.Empty;

            if (isTextQualifier)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var letter in input)
                {
                    // Uses the state from before this character, so only delimiters that follow an
                    // opening qualifier are masked.
                    if (flag == true && letter == delimeter)
                    {
                        removeExtraDelimeter = true;
                    }

                    // When the opening and closing characters are the same, this branch opens the
                    // span and the else branch closes it, because flag is already set.
                    if (letter == textq[0] && flag == false)
                    {
                        flag = true;
                    }
                    else if (letter == textq[1])
                    {
                        if (flag)
                        {
                            flag = false;
                        }
                    }

                    if (removeExtraDelimeter == true)
                    {
                        sb.Append('\b');
                    }
                    else
                    {
                        sb.Append(letter);
                    }
                    removeExtraDelimeter = false;
                }
                result = sb.ToString();
            }
            else
            {
                result = input;
            }
            return result;
        }

        /// <summary>
        /// Replaces the char '\b' to delimeter char.
        /// </summary>
        /// <param name="colArr"></param>
        /// <param name="dataDelimiter"></param>
        /// <returns></returns>
        public string[] ReplaceMaskingString(string[] colArr, string dataDelimiter)
        {
            // Changes the array in place and returns the same array; for example "b\bc" with ","
            // becomes "b,c".
            char colomnMask = '\b';

            for (int i = 0; i < colArr.Length; i++)
            {
                colArr[i] = colArr[i].Replace(colomnMask.ToString(), dataDelimiter.ToString());
            }
            return colArr;
        }

        /// <summary>
        /// Remove all the textqualifiers from the inputed string.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="textQualifiers"></param>
        /// <returns></returns>
        public string ReplaceTextQualifiers(string input, string textQualifiers)
        {
            // Each qualifier character is removed everywhere in the string, not only at its ends.
            foreach (var symbol in textQualifiers)
            {
                input = input.Replace(symbol.ToString(), string.Empty);
            }
            return input;
        }

        /// <summary>
        /// Marks the process for this file as failed, then throws, so control never returns to the
        /// caller.
        /// </summary>
        private void ThrowErrors(string msg)
        {
            Exception e = new Exception(msg);

            LoggingManager.LogGalveVoProcess("Acquisition.2DImport", ImportFileName).ProcessFailed();

            throw e;
        }

        /// <summary>
        /// Numeric names get a leading underscore, so 2020 becomes _2020. A name that is already
        /// taken is retried as the original plus _1, _2 and so on; with Name and Name_1 present,
        /// Name returns Name_2. Single quotes, carets and double quotes are stripped only after the
        /// uniqueness check.
        /// </summary>
        public string MakeUniqueColumnName(string columnName, DataTable baseTable)
        {
            string store = columnName;
            int number = 1;
            while (true)
            {
                int result;
                bool isNumber = int.TryParse(columnName, out result);

                if (isNumber)
                    columnName = "_" + columnName;

                if (!baseTable.Columns.Contains(columnName))
                {
                    // removing extra characters from columnName
                    columnName = Regex.Replace(columnName, "['^\"]", "");
                    return columnName;
                }
                else
                {
                    columnName = string.Format("{0}_{1}", store, number);
                    number++;
                }
            }
        }

        /// <summary>
        /// With a precision above zero, a value containing a dot is kept as it is, commas become
        /// dots, and otherwise a dot is inserted before the last precision digits. So 12345 with
        /// precision 2 gives 123.45, and 45 with precision 2 gives .45. A precision longer than the
        /// string makes Insert throw, and a precision of zero or below returns the input.
        /// </summary>
        public string ParseNumericValue(string strNumber, int precision)
        {
            if (precision > 0)
            {
                if (strNumber.Contains("."))
                    return strNumber;
                else if (strNumber.Contains(","))
                    return strNumber.Replace(",", ".");

                return strNumber.Insert(strNumber.Length - precision, ".");
            }
            return strNumber;
        }
        #endregion

    }
}
