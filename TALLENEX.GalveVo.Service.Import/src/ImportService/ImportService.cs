using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;
using TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.Metadata.Manager;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;

namespace TALLENEX.GalveVo.Service.Import.ImportService
{
    /// <summary>
    /// Staging and load step shared by every import type. CreateStagingEntity makes (or widens) the
    /// source entity and its staging copy for the columns read; MatchingStructureToSource gives the
    /// rows the key columns of the source entity; TransformData writes the batch to the staging
    /// entity and from there to the source entity as the definition's import type says.
    /// </summary>
    public class ImportService
    {
        private const string ImportProcessName = "Acquisition.2DImport";
        private static readonly string RowIdColumn = LogicalDataModelManager.ROW_ID_FIELD_NAME;
        private static readonly string RowRefColumn = LogicalDataModelManager.ROW_REF_ID_FIELD_NAME;

        private readonly ImportDataDefinition.ImportDataDefinition _definition;
        private readonly Entity _sourceEntity;
        private readonly Entity _stagingEntity;
        private readonly DataTable _data;
        private readonly bool _appendOnly;

        public ImportService()
        {
        }

        /// <param name="data">The batch, shaped by MatchingStructureToSource.</param>
        /// <param name="appendOnly">True appends every row whatever the import type, e.g. header
        /// records, which the match rule does not describe.</param>
        public ImportService(ImportDataDefinition.ImportDataDefinition definition, Entity sourceEntity, Entity stagingEntity, DataTable data, bool appendOnly)
        {
            _definition = definition;
            _sourceEntity = sourceEntity;
            _stagingEntity = stagingEntity;
            _data = data;
            _appendOnly = appendOnly;
        }

        /// <summary>
        /// Returns the source entity sourceTableName of the schema and sets stagingEntity to the
        /// entity stagingTableName of its staging schema; each is created when missing, and gets an
        /// attribute for every column it lacks.
        /// </summary>
        public Entity CreateStagingEntity(string schemaName, string stagingTableName, string sourceTableName, List<MetaColumn> columns, ref Entity stagingEntity)
        {
            using (LoggingManager.LogGalveVoPerformance(stagingTableName))
            {
                Schema sourceSchema = new DDLService().Schemas[schemaName];

                Entity sourceEntity = AddEntity(new SourceDataModelManager(sourceSchema), sourceTableName, columns);
                stagingEntity = AddEntity(new StagingDataModelManager(sourceSchema.StagingSchema), stagingTableName, columns);

                return sourceEntity;
            }
        }

        /// <summary>
        /// Returns a copy of the table's rows (rows marked deleted are left out) with the key
        /// columns of a source entity added: each row gets a new identifier from the schema's
        /// metadata repository as its row id.
        /// </summary>
        public DataTable MatchingStructureToSource(DataTable dt, Schema schema)
        {
            DataTable matched = dt.Clone();
            if (!matched.Columns.Contains(RowIdColumn))
            {
                matched.Columns.Add(RowIdColumn, typeof(long));
            }
            if (!matched.Columns.Contains(RowRefColumn))
            {
                matched.Columns.Add(RowRefColumn, typeof(string));
            }

            List<DataRow> rows = dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
            long nextId = rows.Count > 0 ? schema.DDLObjectManager.GetNextIdentifier(rows.Count) : 0;
            foreach (DataRow row in rows)
            {
                DataRow newRow = matched.NewRow();
                foreach (DataColumn column in dt.Columns)
                {
                    newRow[column.ColumnName] = row[column];
                }
                newRow[RowIdColumn] = nextId++;
                matched.Rows.Add(newRow);
            }
            return matched;
        }

        /// <summary>
        /// Replaces the content of the staging entity with the batch, then loads the batch into the
        /// source entity. rawInput has the columns as read from the file; a row with a value longer
        /// than its staging attribute allows is left out and reported in the result.
        /// </summary>
        public ImportRowError TransformData(string fileName, DataTable rawInput)
        {
            ImportRowError rowErrors = new ImportRowError(fileName);
            using (LoggingManager logProcess = LoggingManager.LogGalveVoProcess(ImportProcessName, fileName))
            {
                try
                {
                    DataTable batch = RemoveRowsThatDoNotFit(rawInput, rowErrors);
                    SetExternalReference(batch);

                    using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                    {
                        connection.Open();
                        ImportDataAccessHelper.TruncateEntity(_stagingEntity, connection, null);
                    }
                    ImportDataAccessHelper.SourceBulkInsert(batch, _stagingEntity);

                    long inserted;
                    long updated;
                    LoadSource(batch, out inserted, out updated);

                    logProcess.ProcessSucceeded(rowErrors.Count, inserted, updated);
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(ex);
                    logProcess.ProcessFailed(rowErrors.Count);
                    throw;
                }
            }
            return rowErrors;
        }

        private static Entity AddEntity(LogicalDataModelManager manager, string entityName, List<MetaColumn> columns)
        {
            Schema schema = manager.Schema;
            bool isNew = !schema.Entities.Contains(entityName);
            Entity entity = isNew ? manager.AddEntity(entityName) : schema.Entities[entityName];

            List<Attribute> added = new List<Attribute>();
            foreach (MetaColumn column in columns)
            {
                if (!entity.Attributes.Contains(column.Name) && added.All(a => a.AttributeName != column.Name))
                {
                    long? length = column.Length > 0 ? column.Length : null;
                    added.Add(manager.AddAttribute(entity, column.Name, false, false, DataTypeEnum.Text, length, null, null));
                }
            }

            if (isNew)
            {
                manager.CreateEntity(entity);
                manager.Commit();
                // A new source entity gets its history entity too, so a replace can save the rows
                // it deletes.
                if (schema.HistorySchema != null && !(manager is StagingDataModelManager))
                {
                    HistoricDataModelManager history = new HistoricDataModelManager(schema.HistorySchema);
                    history.CreateEntity(history.AddMasterEntity(entity));
                    history.Commit();
                }
            }
            else if (added.Count > 0)
            {
                manager.CreateAttributeList(added);
                manager.Commit();
            }
            return entity;
        }

        /// <summary>
        /// The batch without the rows that have a value longer than the length of its staging
        /// attribute, each of which is recorded in rowErrors.
        /// </summary>
        private DataTable RemoveRowsThatDoNotFit(DataTable rawInput, ImportRowError rowErrors)
        {
            List<KeyValuePair<string, long>> limits = new List<KeyValuePair<string, long>>();
            foreach (DataColumn column in rawInput.Columns)
            {
                Attribute attribute = _stagingEntity.Attributes.Contains(column.ColumnName) ? _stagingEntity.Attributes[column.ColumnName] : null;
                if (attribute != null && attribute.Length > 0 && _data.Columns.Contains(column.ColumnName))
                {
                    limits.Add(new KeyValuePair<string, long>(column.ColumnName, attribute.Length.Value));
                }
            }

            DataTable batch = _data.Clone();
            for (int i = 0; i < _data.Rows.Count; i++)
            {
                DataRow row = _data.Rows[i];
                bool fits = true;
                foreach (KeyValuePair<string, long> limit in limits)
                {
                    string value = Convert.ToString(row[limit.Key]);
                    if (value.Length > limit.Value)
                    {
                        rowErrors.Add(i + 1, string.Format("The value of {0} has {1} characters, more than {2}.", limit.Key, value.Length, limit.Value));
                        fits = false;
                    }
                }
                if (fits)
                {
                    batch.ImportRow(row);
                }
            }
            return batch;
        }

        /// <summary>
        /// The external reference of a row is the value of the definition's reference column, or
        /// the values of its columns joined by ';' when it names several (e.g. "code;date").
        /// </summary>
        private void SetExternalReference(DataTable batch)
        {
            if (string.IsNullOrEmpty(_definition.ExternalReference))
            {
                return;
            }
            string[] referenceColumns = _definition.ExternalReference.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(c => batch.Columns.Contains(c)).ToArray();
            if (referenceColumns.Length == 0)
            {
                return;
            }
            foreach (DataRow row in batch.Rows)
            {
                row[RowRefColumn] = string.Join(";", referenceColumns.Select(c => Convert.ToString(row[c])).ToArray());
            }
        }

        /// <summary>
        /// Append inserts every row. Update updates the source rows the match rule pairs with a
        /// staged row and inserts the others. Replace does the same after deleting the source rows
        /// (within the scope rule) that no staged row matches. Delete deletes the source rows that
        /// a staged row matches.
        /// </summary>
        private void LoadSource(DataTable batch, out long inserted, out long updated)
        {
            inserted = 0;
            updated = 0;
            ImportType importType = _appendOnly || string.IsNullOrEmpty(_definition.ImportMode)
                ? ImportType.Append
                : (ImportType)Enum.Parse(typeof(ImportType), _definition.ImportMode, true);
            bool hasMatchRule = !string.IsNullOrEmpty(_definition.MatchRuleSql);

            if (importType == ImportType.Delete)
            {
                if (hasMatchRule)
                {
                    DeleteSourceRows(string.Format("SELECT sr.[{0}] ac_id FROM {1} sr INNER JOIN {2} st ON {3}",
                        RowIdColumn, _sourceEntity.FullyQualifiedDatabaseObjectName, _stagingEntity.FullyQualifiedDatabaseObjectName, _definition.MatchRuleSql));
                }
                else
                {
                    LoggingManager.LogGalveVoBusinessError(string.Format("Import {0}: a delete import needs a match rule; nothing was deleted.", _definition.Name));
                }
                return;
            }

            if (importType == ImportType.Replace)
            {
                string sql = string.Format("SELECT sr.[{0}] ac_id FROM {1} sr", RowIdColumn, _sourceEntity.FullyQualifiedDatabaseObjectName);
                List<string> conditions = new List<string>();
                if (hasMatchRule)
                {
                    conditions.Add(string.Format("NOT EXISTS (SELECT 1 FROM {0} st WHERE {1})", _stagingEntity.FullyQualifiedDatabaseObjectName, _definition.MatchRuleSql));
                }
                if (!string.IsNullOrEmpty(_definition.ScopeRule))
                {
                    conditions.Add(string.Format("({0})", _definition.ScopeRule));
                }
                if (conditions.Count > 0)
                {
                    sql += " WHERE " + string.Join(" AND ", conditions.ToArray());
                }
                DeleteSourceRows(sql);
            }

            Dictionary<long, long> matches = importType != ImportType.Append && hasMatchRule ? GetMatchedSourceRows() : new Dictionary<long, long>();

            DataTable toInsert = batch.Clone();
            DataTable toUpdate = batch.Clone();
            foreach (DataRow row in batch.Rows)
            {
                long sourceId;
                if (matches.TryGetValue(Convert.ToInt64(row[RowIdColumn]), out sourceId))
                {
                    DataRow updateRow = toUpdate.Rows.Add(row.ItemArray);
                    updateRow[RowIdColumn] = sourceId;
                }
                else
                {
                    toInsert.ImportRow(row);
                }
            }

            if (toUpdate.Rows.Count > 0)
            {
                BulkUpdateManager updateManager = new BulkUpdateManager(_sourceEntity);
                updateManager.QueueTable(toUpdate);
                updateManager.Commit();
            }
            if (toInsert.Rows.Count > 0)
            {
                ImportDataAccessHelper.SourceBulkInsert(toInsert, _sourceEntity);
            }
            inserted = toInsert.Rows.Count;
            updated = toUpdate.Rows.Count;
        }

        /// <summary>
        /// Staged row id to the id of the source row the match rule pairs it with (the first one
        /// when several match).
        /// </summary>
        private Dictionary<long, long> GetMatchedSourceRows()
        {
            string sql = string.Format("SELECT st.[{0}] staging_id, sr.[{0}] source_id FROM {1} st INNER JOIN {2} sr ON {3}",
                RowIdColumn, _stagingEntity.FullyQualifiedDatabaseObjectName, _sourceEntity.FullyQualifiedDatabaseObjectName, _definition.MatchRuleSql);
            Dictionary<long, long> matches = new Dictionary<long, long>();
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                foreach (DataRow row in DataAccessGenericHelper.GenericModify(sql, connection).Rows)
                {
                    long stagingId = Convert.ToInt64(row[0]);
                    if (!matches.ContainsKey(stagingId))
                    {
                        matches.Add(stagingId, Convert.ToInt64(row[1]));
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Lists the source rows sql selects (as ac_id) in the replace base table and runs the
        /// replace flow on them, which also removes what was mapped from them.
        /// </summary>
        private void DeleteSourceRows(string sql)
        {
            ImportReplaceService.CreateBaseTMPDeleteTable(true, sql);
            ImportReplaceService.ExecuteReplaceFlow(new object[] { _sourceEntity.ID }, true);
        }
    }
}
