/*
 * Copies a whole remote table over OLE DB into staging, one chunk at a time. ImportRemoteTable
 * opens the connection and reads every row of the inherited table name through one reader.
 * ReadAdapter.ImportChunks cuts that stream into DataTables of a configured row count. Each chunk
 * has its identifier columns stripped, gets its own staging entity, is matched to the source
 * schema and goes through TransformData, so one staging entity ID is returned per chunk.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Service.Import.ImportService;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;

namespace TALLENEX.GalveVo.Service.Import.ImportExportDBTable
{
    public class ImportDBTable : BaseImportExportTable
    {
        #region constructor

        /// <summary>
        /// Single shared instance; the connection field below belongs to it and is replaced on each
        /// import call.
        /// </summary>
        public static ImportDBTable Instance = new ImportDBTable();

        #endregion

        #region private fields

        private OleDbConnection _oldbcnn;

        #endregion

        #region public method

        /// <summary>
        /// Returns the staging entity IDs in chunk order; an empty source table still yields one
        /// empty chunk and therefore one ID.
        /// </summary>
        public List<long> ImportRemoteTable(ImportDataDefinition.ImportDataDefinition importDataDefinition)
        {
            _oldbcnn = GetOleDbConnection(importDataDefinition.DatabaseConnection);
            try
            {
                var selectCommand = "SELECT * FROM " + _tableName;
                _oldbcnn.Open();

                List<long> entityIds = new List<long>();

                int chunkSize;

                // A missing key and a value that is not an integer both fall back to
                // DEFAULT_CHUNK_SIZE, so a setting of "20k" gives 20000 rows per chunk.
                if (!ConfigurationManager.AppSettings.AllKeys.Contains("ImportDBTableChunkSize") ||
                    !int.TryParse(ConfigurationManager.AppSettings["ImportDBTableChunkSize"], out chunkSize))
                {
                    LoggingManager.Info(string.Format("No chunk size or invalid chunk size specified, defaulting to {0} rows.", DEFAULT_CHUNK_SIZE));

                    chunkSize = DEFAULT_CHUNK_SIZE;
                }

                // A CommandTimeout of 0 lets the full-table read run without a time limit; the
                // reader stays open across the whole loop because ImportChunks yields its tables
                // lazily.
                using (var reader = new OleDbCommand(selectCommand, _oldbcnn) { CommandTimeout = 0 }.ExecuteReader())
                {
                    foreach (DataTable dataTable in ReadAdapter.ImportChunks(reader, chunkSize))
                    {
                        // This call also removes the identifier columns from dataTable itself, so
                        // the clone and the matched table below lack them too.
                        var columnList = ConvertDataTableColumnsToMetaColumns(dataTable);

                        ImportService.ImportService importService = new ImportService.ImportService();
                        Entity stgEntity = null;
                        // The source entity is returned, and the staging entity comes back through
                        // the ref argument.
                        Entity srcEntity = importService.CreateStagingEntity(importDataDefinition.SourceSchema.SchemaName,
                                                                                importDataDefinition.StagingTableName,
                                                                                importDataDefinition.SourceTableName,
                                                                                columnList, ref stgEntity);
                        entityIds.Add(stgEntity.ID);
                        dataTable.TableName = importDataDefinition.StagingTableName;
                        // Renamed first so the empty copy carries the staging name; the clone
                        // keeps the column layout as read, before matching, for TransformData.
                        var dtClone = dataTable.Clone();               

                        var matchedDataTable = importService.MatchingStructureToSource(dataTable, importDataDefinition.SourceSchema);
                        // A second service, bound to this chunk's entities and matched data,
                        // performs the transform.
                        importService = new ImportService.ImportService(importDataDefinition, srcEntity, stgEntity, matchedDataTable, false);
                        importService.TransformData(importDataDefinition.SourceTableName, dtClone);
                    }
                }

                // Reached only after every chunk has been transformed.
                _oldbcnn.Close();
                return entityIds;
            }
            catch (Exception ex)
            {
                // Logged, then rethrown with its original stack trace.
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        #endregion

        #region private method

        private const string CHUNK_SIZE_CONFIGURATION = "ImportDBTableChunkSize";
        /// <summary>
        /// Rows per chunk when the app setting is absent or cannot be parsed.
        /// </summary>
        private const int DEFAULT_CHUNK_SIZE = 20000;

        /// <summary>
        /// Removes up to four identifier columns in place, then describes each remaining column.
        /// Ordinals are read after removal, so [ac_id, Name, Amount] gives Name ordinal 0 and
        /// Amount ordinal 1. Columns built by ReadAdapter.BuildTable keep the default MaxLength of
        /// -1.
        /// </summary>
        static List<MetaColumn> ConvertDataTableColumnsToMetaColumns(DataTable dt)
        {
            var columnList = new List<MetaColumn>();
            if (dt.Columns.Contains("TALLENEX ID"))
            {
                dt.Columns.Remove("TALLENEX ID");
            }
            if (dt.Columns.Contains("EXTERNAL REFERENCE ID"))
            {
                dt.Columns.Remove("EXTERNAL REFERENCE ID");
            }
            if (dt.Columns.Contains("ac_id"))
            {
                dt.Columns.Remove("ac_id");
            }
            if (dt.Columns.Contains("external_reference_id"))
            {
                dt.Columns.Remove("external_reference_id");
            }

            foreach (DataColumn column in dt.Columns)
            {
                columnList.Add(new MetaColumn(column.Ordinal, column.ColumnName, column.ColumnName, column.Caption, column.Ordinal, "A", column.MaxLength, 0, 0, 0));
            }
            return columnList;
        }

        #endregion
    }
}
