/*
 * Imports a delimited text file whose column layout is stored in the database, and loads every
 * value as a string into the inherited DataTable. AcquireMetadata calls the stored procedure
 * RowDefinition_ByRowTypeName with the given row type name. It adds one string column and one
 * MetaColumn per returned row, in the order the procedure returns them. LoadData needs those
 * columns to exist first. It loads each line after the leading rows up to the IgnoreAfterRow
 * limit, fits it to the column count, and then removes trailer rows with DiscardTrailerLines.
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
    public class ImportDelimitedFlatFileWithRowDefinitionFromDB : ImportFlatFile
    {
        #region Private member

        /// <summary>
        /// Stored for callers. AcquireMetadata uses its own rowDefinitionName parameter instead of
        /// this field.
        /// </summary>
        private string _rowDefinitionName;
        private int _headerRowsToIgnore;
        private char _dataDelimiter;
        private int _trailerRowsToIgnore;
        private ImportDataDefinition.ImportDataDefinition _fileImportDefinition;
        /// <summary>
        /// Set when the definition has a TextQualifier. LoadData then replaces qualifiers on each
        /// data line before the final split.
        /// </summary>
        private bool _isTextQualifier = false;
        #endregion Private member

        #region Public Properties
        public string RowDefinitionName
        {
            get
            {
                return _rowDefinitionName;
            }
            set
            {
                _rowDefinitionName = value;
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

        public ImportDelimitedFlatFileWithRowDefinitionFromDB(Schema ddlSchema, string importFileName, string stagingTableName, string rowDefinitionName, int headerRowsToIgnore,
            char dataDelimiter, int trailerRowsToIgnore, string tableSuffix, ImportDataDefinition.ImportDataDefinition fileImportDefinition)
            : base(ddlSchema, importFileName, stagingTableName, tableSuffix, fileImportDefinition)
        {
            _rowDefinitionName = rowDefinitionName;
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
            // Returns true only when ImportFileName is set and the file exists. Nothing is logged
            // on failure.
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
        public override bool AcquireMetadata(string rowDefinitionName)
        {
            int dataSourceID;
            int rowTypeID;
            string columnName;
            string columnDescription;
            string dataType;
            int length;
            int decimals;
            int offset;
            string comments;
            int ordinal;

            // Connection string for DDLService's ACEnergy connection. The connection is disposed
            // in the finally block whatever the outcome.
            String connection = DDLService.GetConnectionString(DDLService.Connections.ACEnergy);

            SqlConnection importConnection = new SqlConnection(connection);

            try
            {
                importConnection.Open();

                string sqlCommand = "RowDefinition_ByRowTypeName";
                SqlCommand command = new SqlCommand(sqlCommand, importConnection);

                command.CommandType = CommandType.StoredProcedure;
                // The row type name is sent as an NVarChar parameter, and each result row
                // describes one column of the file.
                command.Parameters.Add("@RowTypeName", SqlDbType.NVarChar).Value = rowDefinitionName;

                SqlDataReader reader = command.ExecuteReader();

                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // The direct int casts need these fields to be non-null integers. A DBNull
                        // or any other type throws InvalidCastException, which the catch logs
                        // before returning false.
                        dataSourceID = (int)reader["dataSourceID"];
                        rowTypeID = (int)reader["rowTypeID"];
                        columnName = reader["columnName"].ToString();
                        columnDescription = reader["description"].ToString();
                        dataType = reader["dataType"].ToString();
                        length = (int)reader["length"];
                        decimals = (int)reader["decimals"];
                        offset = (int)reader["offset"];
                        comments = reader["comments"].ToString();
                        ordinal = (int)reader["ordinal"];

                        string name = null;

                        // A blank column name becomes "_column" plus the database ordinal, so
                        // ordinal 4 gives "_column4". Any other name is lower-cased with spaces
                        // turned into underscores, without trimming. Both kinds go through
                        // MakeUniqueColumnName against the existing DataTable columns.
                        if (String.IsNullOrEmpty(columnName.Trim()))
                            name = MakeUniqueColumnName("_column" + ordinal.ToString(), DataTable);
                        else
                            name = MakeUniqueColumnName(columnName.ToLower().Replace(" ", "_"), DataTable);

                        // The data type, length, decimals and offset from the database are kept
                        // only in MetaColumn. The DataTable column below is still a string column.
                        MetaColumns.Add(new MetaColumn(rowTypeID, columnName, name, columnDescription, ordinal, dataType, length, decimals, 1,  offset));

                        DataColumn column = new DataColumn();
                        column.DataType = typeof(string);
                        column.AllowDBNull = true;
                        column.Caption = name;
                        column.ColumnName = name;
                        column.DefaultValue = DBNull.Value;
                        DataTable.Columns.Add(column);

                    }
                }

                reader.Close();

                // A name that returns no rows still gives true, but leaves the table without
                // columns for LoadData.
                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }
            finally
            {
                importConnection.Dispose();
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
                int numOfColumns = DataTable.Columns.Count;
                // An IgnoreAfterRow of 0 means no limit. Otherwise the limit is IgnoreAfterRow
                // plus the definition's HeaderRowsToIgnore, so 20 and 3 give a last loaded
                // position of 23.
                int maxLines = (_fileImportDefinition.FileFormatInfo.IgnoreAfterRow == 0) ? 999999999 : _fileImportDefinition.FileFormatInfo.IgnoreAfterRow + _fileImportDefinition.FileFormatInfo.HeaderRowsToIgnore;
                bool replaceMasking = false;

                using (StreamReader reader = flatFile.OpenText())
                {
                    string line = null;
                    string[] dataColumn = null;
                    while ((line = reader.ReadLine()) != null)
                    {

                        if (dataPosition <= _headerRowsToIgnore || dataPosition > maxLines)
                        {
                            // to ignore comments and others
                        }
                        else
                        {
                            // The split is capped at numOfColumns + 1 pieces, so both extra and
                            // missing delimiters show up as a length that differs from the
                            // database column count.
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

                // Always runs after the read loop, even when IgnoreAfterRow has already ended
                // loading early.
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
        /// Removes the current last row _trailerRowsToIgnore times: 6 rows and 1 trailer row remove
        /// index 5 only. If there are fewer rows than the count, the index goes below zero and an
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
