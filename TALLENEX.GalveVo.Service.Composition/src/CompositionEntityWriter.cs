using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.DDL.History;
using TALLENEX.TM.Framework.Metadata.Manager;

namespace TALLENEX.GalveVo.Service.Composition
{
    /// <summary>
    /// Writes rows to the composition entity in batches, and at the end writes history, column
    /// descriptions, exceptions and applied overrides.
    /// </summary>
    public class CompositionEntityWriter : ICompositionWriter
    {
        class ComposedRecordWithSourceRowId
        {
            public ComposedRecord ComposedRecord { get; set; }
            public long SourceRowId { get; set; }
        }

        private const string compositionSchemaName = "cdm";

        private CompositionDDLInterface _compositionDDLInterface;
        private long _compositionId;
        private long _compositionViewId;
        private Entity _compositionEntity;
        private DataTable _compositionEntityDataTable;
        private long _compositionHistoryLogId;
        private LogicEngineAdmin _logicEngineAdmin;
        private Entity _compositionViewDescriptionEntity;
        private DataTable _compositionViewDescriptionEntityTable;
        private List<ComposedRecordWithSourceRowId> _composedRecords;
        private Entity _overrideAppliedEntity;
        private DataTable _overrideAppliedEntityTable;
        private long _overrideAppliedHistoryLogId;

        /// <summary>
        /// The constructor creates a history log entry, a composition view and the description rows
        /// straight away, so even a run that writes no rows leaves a view record behind.
        /// </summary>
        public CompositionEntityWriter(long compositionId, string userId, string runNote)
        {
            _compositionDDLInterface = new CompositionDDLInterface();
            _logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            _compositionId = compositionId;
            CompositionRule compositionRule = GetCompositionEntityAndRule(compositionId, _compositionDDLInterface.DDLService);
			_compositionHistoryLogId = EstablishHistoryContext(_compositionEntity, userId);
            _compositionViewId = _compositionDDLInterface.InsertCompositionView(_compositionId, compositionRule.RuleVersionId, _compositionHistoryLogId, runNote);
            _compositionViewDescriptionEntity = _compositionDDLInterface.DDLService.Schemas["adm"].Entities["composition_view_description"];
            _compositionViewDescriptionEntityTable = InitializeCompositionViewDescription(_compositionViewId, compositionRule, _compositionDDLInterface.DDLService);

            QueuedExceptions = new List<GalveVoExceptionCore>();
            _overrideAppliedEntity = _compositionDDLInterface.DDLService.Schemas["adm"].Entities["override_applied"];
            _overrideAppliedEntityTable = _overrideAppliedEntity.ToDataTable();
            // A second history log entry is opened for the override history, using the composition
            // entity's history schema.
            _overrideAppliedHistoryLogId = EstablishHistoryContext(_compositionEntity, userId);

        }

        #region helper methods

        private DataTable InitializeCompositionViewDescription(long compositionViewId, CompositionRule compositionRule, DDLService ddlService)
        {
            DataTable viewDescriptions = _compositionViewDescriptionEntity.ToDataTable();

            foreach (CompositionRuleColumn crc in compositionRule.Columns)
            {
                DataRow newRow = viewDescriptions.NewRow();

                newRow["composition_view_description_id"] = ddlService.GetNextIdentifier();
                newRow["composition_view_id"] = compositionViewId;
                newRow["column_name"] = crc.Name;
                newRow["composition_attribute_name"] = crc.CompositionAttributeName;
                newRow["column_order"] = crc.ColumnOrder;
                // Zero means the column has no rule, and rule_version_id is then left unset.
                if (crc.ColumnRuleEntry.RuleId != 0)
                {
                    newRow["rule_version_id"] = _logicEngineAdmin.GetRuleByAlternateId(crc.ColumnRuleEntry.RuleId).RuleVersionId;
                }
                viewDescriptions.Rows.Add(newRow);
            }

            return viewDescriptions;
        }

        private long EstablishHistoryContext(Entity compositionEntity, string userId)
        {
            if (compositionEntity.HistoryEntity == null)
            {
                // Both history contexts depend on this, so a composition entity without history
                // cannot be written.
                throw new Exception("The Composition Entity does not support history.");
            }
            return HistoryManager.CreateHistoryLogRecord(compositionEntity.HistoryEntity.Schema, DateTime.Now, userId);
        }

        private CompositionRule GetCompositionEntityAndRule(long versionedCompositionId, DDLService ddlService)
        {
            // The composition id is cast to int for the lookup, so ids beyond the int range will
            // not resolve.
            CompositionRule compositionRule = new CompositionRule(_logicEngineAdmin.GetRuleByAlternateId((int)versionedCompositionId));

            _compositionEntity = ddlService.Schemas[compositionSchemaName].Entities.Where(e => e.EntityLabel == compositionRule.CompositionName).FirstOrDefault();

            InitiateCompositionEntityDataTable();
            return compositionRule;
        }

        private void InitiateCompositionEntityDataTable()
        {
            if (_compositionEntity == null)
            {
                throw new Exception("The Composition doesn't have an entity associated with it.");
            }

            _compositionEntityDataTable = _compositionEntity.ToDataTable();
            // These two removals assume that composition_id and record_id are the first two
            // columns of the entity.
            _compositionEntityDataTable.Columns.RemoveAt(0);  // we don't need the composition_id field in the prepared datatable
            _compositionEntityDataTable.Columns.RemoveAt(0);  // we don't need the record_id field, which is an auto-inc value, in the prepared datatable
        }

        #endregion

        #region ICompositionWriter members

        public void AddCompositionRow(ComposedRecord record, long sourceRowId, RelatedRecordSet consumedData)
        {
            if (_composedRecords == null)
            {
                _composedRecords = new List<ComposedRecordWithSourceRowId>();
            }

            ComposedRecordWithSourceRowId composedRecordWithSourceRowId = new ComposedRecordWithSourceRowId();
            composedRecordWithSourceRowId.ComposedRecord = record;
            composedRecordWithSourceRowId.SourceRowId = sourceRowId;

            // This must run while the row's exceptions are still queued: they take the record's
            // record_name as their key instead of the attribute name.
            UpdateDefaultColumnValueOnExceptions(record, sourceRowId);

            _composedRecords.Add(composedRecordWithSourceRowId);
        }

        private void UpdateDefaultColumnValueOnExceptions(ComposedRecord record, long sourceRowId)
        {
            // This first lookup only checks whether the row has any exceptions.
            GalveVoExceptionCore galveVoException = QueuedExceptions.FirstOrDefault(q => q.SourceRowId == sourceRowId);

            if (galveVoException == null)
            {
                return;
            }

            string recordName = record["record_name"].Value;

            // With no record name the exceptions keep their earlier primary key.
            if(string.IsNullOrEmpty(recordName))
            {
                return;
            }

            var exceptionsWithSameId = QueuedExceptions.Where(q => q.SourceRowId == sourceRowId).Select(q => q);

            foreach(var exceptionWithSameId in exceptionsWithSameId)
            {
                exceptionWithSameId.SourceRowPrimaryKey = recordName;
            }
        }

        public void SetLogicEngineEnvironmentForCompsitionExecution(ExecutionEngine logicEngine)
        {
            // Full runs turn exceptions on so that rule failures are queued for CommitFinal.
            logicEngine.SetExceptionsOn();
        }

        public long GetCompositionViewId()
        {
            return _compositionViewId;
        }

        public ComposedRecord GetComposedRecord()
        {
            // This reads the current batch, which CommitBatch empties, so it throws after a
            // commit.
            return _composedRecords[0].ComposedRecord;
        }

        public RelatedRecordSet GetConsumedData()
        {
            return null;
        }

        public DataTable GetComposedRecords(int noOfColumns)
        {
            return null;
        }

        public void CommitFinal()
        {
            // CommitFinal writes only history, descriptions, exceptions and overrides. Rows are
            // written by CommitBatch, which has to run for the last batch before this.
            CommitCompositionEntityHistory();
            CommitCompositionDescriptionEntity();
            CommitExceptions();
            CommitAppliedOverrides();
        }

        public void CommitBatch()
        {
            // Each batch is bulk inserted and then cleared, which keeps memory bounded over long
            // runs.
            FillInTheDataTable();
            CommitCompositionEntity();
            ClearDataTable();
        }

        private void ClearDataTable()
        {
            if (_compositionEntityDataTable != null)
            {
                _compositionEntityDataTable.Clear();
                // The table is rebuilt from the entity so it again leaves out the two columns
                // removed at start-up.
                InitiateCompositionEntityDataTable();
            }

            if (_composedRecords != null)
            {
                _composedRecords.Clear();
                _composedRecords = new List<ComposedRecordWithSourceRowId>();
            }
        }

        private void CommitAppliedOverrides()
        {
               BulkInsertManager appliedOverrideBulkManager = new BulkInsertManager(_overrideAppliedEntity);
               appliedOverrideBulkManager.QueueTable(_overrideAppliedEntityTable);
               appliedOverrideBulkManager.Commit();
               if(_overrideAppliedEntity.HistoryEntity != null)
               {
                   HistoryManager historyManager = new HistoryManager(_overrideAppliedEntity);
                    historyManager.SaveHistory(_overrideAppliedHistoryLogId, true);
               }
        }

        public List<GalveVoExceptionCore> QueuedExceptions { get; set; }

        private void CommitExceptions()
        {
            using(LoggingManager.LogGalveVoPerformance())
            {
                #region empty exceptions collection
                // An empty run starts no workflow transition.
                if (QueuedExceptions == null || QueuedExceptions.Count == 0)
                {
                    return;
                }
                #endregion

                AddExceptionsRequest exceptionsRequest = new AddExceptionsRequest();
                exceptionsRequest.GalveVoExceptions = QueuedExceptions;
                exceptionsRequest.SaveHistoryAsync = false;

                #region set onward states to generate maps

                StateMachineManagerService stateMachineService = new StateMachineManagerService();
                // The default transition of the composition exception context is the one this
                // workflow step starts from, and it advances the queued exceptions.
                StateTransition generateMapsTransition = StateTransitionHelper.GetDefaultStateTransition((long)ContextType.CompositionExceptionRaised);

                #endregion

                #region send the exceptions and request an apply for subsequent states

                stateMachineService.ApplyTransitions
                    (
                        new ApplyTransitionsRequest
                        {
                            ActivityId = (int)ActivityType.Composition,
                            ContextId = (long)ContextType.CompositionExceptionRaised, // 'Create Exceptions'
                            Message = "Created by Composition",
                            Note = string.Empty,
                            StateTransitionId = generateMapsTransition.StateTransitionId,
                            UserId = QueuedExceptions[0].User,
                            Value = QueuedExceptions,
                            SaveHistoryAsync = false,
                        }
                )
                ;

                #endregion
            }
        }

        private void CommitCompositionDescriptionEntity()
        {
            BulkInsertManager descriptionBulkManager = new BulkInsertManager(_compositionViewDescriptionEntity);
            descriptionBulkManager.QueueTable(_compositionViewDescriptionEntityTable);
            descriptionBulkManager.Commit();
        }

        private void CommitCompositionEntity()
        {
            using (LoggingManager.LogGalveVoPerformance("total commit for composition"))
            {
                BulkInsertManager compositionBulkManager = new BulkInsertManager(_compositionEntity);
                compositionBulkManager.QueueTable(_compositionEntityDataTable);
                compositionBulkManager.Commit();
            }
        }

        private void CommitCompositionEntityHistory()
        {
            if (_compositionEntity.HistoryEntity != null)
            {
                using (LoggingManager.LogGalveVoPerformance("commit of history"))
                {
                    HistoryManager historyManager = new HistoryManager(_compositionEntity);
                    historyManager.SaveHistory(_compositionHistoryLogId, true);
                }
            }
        }

        private void FillInTheDataTable()
        {
            using (LoggingManager.LogGalveVoPerformance())
            {

                if (_composedRecords == null || _composedRecords.Count == 0)
                {
                    return;
                }
                for (int rowIndex = 0; rowIndex < _composedRecords.Count; rowIndex++)
                {
                    if (_composedRecords[rowIndex] != null)
                    {
                        AddDataTableRow(rowIndex);
                    }
                }
            }
        }

        private void AddDataTableRow(int rowIndex)
        {
            DataRow newRow = _compositionEntityDataTable.NewRow();
            // Columns are taken from the view descriptions and matched by name, so a description
            // without a matching composed column logs an error and writes an empty value.
            foreach (DataRow viewDescriptionRow in _compositionViewDescriptionEntityTable.Rows)
            {
                string attributeName = string.Empty;
                string columnName = string.Empty;
                string value = string.Empty;
                attributeName = viewDescriptionRow["composition_attribute_name"].ToString();
                columnName = viewDescriptionRow["column_name"].ToString();

                try
                {
                    value = _composedRecords[rowIndex].ComposedRecord[columnName].Value;
                }
                catch(Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError("TALLENEX ID " + _composedRecords[rowIndex].SourceRowId + //
                        " Column name: " + columnName +//
                        " Attribute Name: " + attributeName +//
                        " Val: "+ value, ex);

                    value = string.Empty;
                }

                // An empty date or decimal cannot be converted, so it is stored as null when the
                // column allows it.
                if ((newRow.Table.Columns[attributeName].DataType == typeof(DateTime) || newRow.Table.Columns[attributeName].DataType == typeof(decimal))
                        && newRow.Table.Columns[attributeName].AllowDBNull && string.IsNullOrEmpty(value))
                {
                    newRow[attributeName] = DBNull.Value;
                    continue;
                }

                // Every other empty value becomes null too; a non-nullable column will then reject
                // it when the row is added or committed.
                if (string.IsNullOrEmpty(value))
                {
                    newRow[attributeName] = DBNull.Value;
                }
                else
                {
                    newRow[attributeName] = value;
                }
            }
            newRow[CompositionDataModelManager.CompositionViewIdRowField] = _compositionViewId;
            newRow[CompositionDataModelManager.CompositionSourceRowIdField] = _composedRecords[rowIndex].SourceRowId;
            // The row hash is always an empty string.
            newRow[CompositionDataModelManager.CompositionRowHashField] = GetHashForRow(newRow);
            _compositionEntityDataTable.Rows.Add(newRow);
        }

        private string GetHashForRow(DataRow newRow)
        {
            return string.Empty;
        }

           public void AddAppliedOverride(CompositionAppliedOverride overrideDetails)
           {
               // A null override is ignored and no row is written for it.
               if (overrideDetails == null)
               {
                   return;
               }

               DataRow newRow = _overrideAppliedEntityTable.NewRow();
               newRow["override_id"] = overrideDetails.OverrideId;
               newRow["source_row_id"] = overrideDetails.SourceRowId;
               newRow["composition_view_id"] = overrideDetails.CompositionViewId;
               newRow["composition_column_name"] = overrideDetails.CompositionColumnName;
               _overrideAppliedEntityTable.Rows.Add(newRow);
           }

        #endregion

    }
}
