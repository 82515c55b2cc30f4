/*
 * Builds composed records one bucket at a time by evaluating every column of a composition rule
 * against that bucket's related source rows. Start prepares a logic engine and then pulls record
 * sets from the composition process until it returns null. For each set the engine's local memory
 * is reset and refilled with the source rows, exception context and preloaded memory blocks. Each
 * column value is then evaluated, possibly replaced by an active override, and trimmed to the
 * column's data type. The finished record goes back to the composition process. Business
 * exceptions raised during evaluation are captured through an event and saved per column by the
 * exception persistence helper.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Composition
{
    public class RecordProcessor
    {
        private ICompositionWriter _compositionWriter;
        ExceptionBag _galveVoException;
        private ExceptionPersistenceHelper _exceptionPersistenceHelper;
        /// <summary>
        /// The record set being processed, shared between the fetch loop and the per-set
        /// processing, and read in the loop's catch to log which bucket failed.
        /// </summary>
        private RelatedRecordSet _relatedRecordset;

        private string _userId;

        /// <summary>
        /// The writer must be usable here because its composition view id is needed to set up the
        /// rule exception data that every evaluation later carries.
        /// </summary>
        public RecordProcessor(CompositionProcess compositionProcess, RulesCache rulesCache, CompositionRule compositionRule, ICompositionWriter compositionWriter, string userId)
        {
            CompositionProcess = compositionProcess;
            CompositionRule = compositionRule;
            _compositionWriter = compositionWriter;
            _rulesCache = rulesCache;
            ddl = new CompositionDDLInterface();
            _exceptionPersistenceHelper = new ExceptionPersistenceHelper();
            _galveVoException = _exceptionPersistenceHelper.SetupRuleExceptionData(userId, _compositionWriter.GetCompositionViewId(), CompositionRule, ddl.DDLService);

            _userId = userId;
           
           // Column data types are resolved once per processor rather than per record; the
           // constructor must set ddl first because this lookup uses it.
           _columnMetadataTypes = GetColumnMetadataTypes(compositionRule);
        }

        /// <summary>
        /// Maps each rule column name to its metadata data type; a duplicate column name makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<string,MetadataDataType> GetColumnMetadataTypes(CompositionRule compositionRule)
        {
            CompositionRuleManager ms = new CompositionRuleManager();
            Dictionary<string, MetadataDataType> columnMetadataTypes = new Dictionary<string, MetadataDataType>();
            foreach (var column in compositionRule.Columns)
            {
                columnMetadataTypes.Add(column.Name, ms.GetMetadataDataType(ddl.DDLObjectManager, column));
            }
            
            return columnMetadataTypes;
        }

        public CompositionRule CompositionRule { get; private set; }
        public CompositionProcess CompositionProcess { get; private set; }
        public CompositionDDLInterface ddl { get; private set; }
        private RulesCache _rulesCache { get; set; }

        private LogicEngineAdmin _lea;

        /// <summary>
        /// Created on first use only, when a rule version id cannot be read from the rules cache.
        /// </summary>
        private LogicEngineAdmin GetLogicEngine()
        {
            if (_lea == null)
            {
                _lea = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            }
            return _lea;
        }
        /// <summary>
        /// Read once when the class is first used; the value every failed rule or attribute
        /// evaluation returns, or an empty string when the "RuleErrorReturnString" setting is
        /// missing or empty.
        /// </summary>
        public static string RULE_ERROR_RETURN_STRING = GetRuleErrorReturnStringFromConfigSetting();
        
        public static string GetRuleErrorReturnStringFromConfigSetting()
        {
            var ruleErrorReturnString = ConfigurationManager.AppSettings["RuleErrorReturnString"];
            if (!string.IsNullOrEmpty(ruleErrorReturnString))
            {
                return ruleErrorReturnString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Any exception from executing the rule entry is swallowed and turned into the configured
        /// error string, so one failing column does not stop the record.
        /// </summary>
        private string GetRuleEntryResult(RuleEntry ruleEntry, ExecutionEngine executionEngine)
        {
            try
            {
                return Convert.ToString(executionEngine.Execute(ruleEntry)); 
            }
 	        catch
            {
                return RULE_ERROR_RETURN_STRING;
            }
        }

        /// <summary>
        /// Reads the attribute's value straight from the engine, with null turned into empty;
        /// failures also yield the configured error string.
        /// </summary>
        private string GetAttributeValue(string attribute, ExecutionEngine executionEngine)
        {
            try
            {
                return executionEngine.GetEmptyWhenNullDataForAttribute(attribute);
            }
            catch
            {
                return RULE_ERROR_RETURN_STRING;
            }
        }

        /// <summary>
        /// Attribute and attribute-name entries are read directly, every other entry type is
        /// executed as a rule, and a column with an empty entry gets an empty string.
        /// </summary>
        private string EvaluateColumnValue(CompositionRuleColumn column, ExecutionEngine executionEngine)
        {
            if (!column.ColumnRuleEntry.IsEmpty)
            {
                if (column.ColumnRuleEntry.Type == ParameterType.Attribute || column.ColumnRuleEntry.Type == ParameterType.AttributeName)
                { 
                    return GetAttributeValue(column.ColumnRuleEntry.Text, executionEngine);
                }
                else
                { 
                    return GetRuleEntryResult(column.ColumnRuleEntry, executionEngine);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps a copy of the raised business exception; the column loop clears it before each
        /// column and hands it to the save step after the column is done.
        /// </summary>
        void ExecutionEngine_RaisingException(object sender, RaiseBusinessExceptionEventArgs e)
        {
            _exceptionPersistenceHelper.QueuedException = e.GalveVoException.Clone();
        }

        /// <summary>
        /// The writer's environment and the exception data are set once here, and set again for
        /// every record set because the engine memory is cleared per set.
        /// </summary>
        public void Start()
        {
            ExecutionEngine executionEngine = new ExecutionEngine(_rulesCache);

            _compositionWriter.SetLogicEngineEnvironmentForCompsitionExecution(executionEngine);

            executionEngine.LocalMemory.SetElement(LogicEngineVariables.CURRENT_RULE_DATA, ResultType.ExceptionData, _galveVoException);
            executionEngine.RaiseBusinessException += new EventHandler<RaiseBusinessExceptionEventArgs>(ExecutionEngine_RaisingException);
            ProcessRelatedRecordsUntilNoMore(executionEngine);
        }

        private void AssignPreLoadedCache(ExecutionEngine executionEngine)
        {
            foreach (MemoryBlock c in CompositionProcess.MemoryBlocks)
            {
                executionEngine.LocalMemory.SetElement(c.Name, ResultType.MemoryBlock, c);
            }
        }
 
        /// <summary>
        /// Runs until the composition process returns null. An exception in one set is logged with
        /// its bucket id and the loop moves on, so that set's composed record is never queued.
        /// </summary>
        protected void ProcessRelatedRecordsUntilNoMore(ExecutionEngine executionEngine)
        {
            _relatedRecordset = CompositionProcess.GetNextRelatedRecordset();

            while (_relatedRecordset != null)
            {
                try
                { 
                    ProcessRelatedRecordset(executionEngine);
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(_relatedRecordset.BucketId, ex);
                }
                _relatedRecordset = CompositionProcess.GetNextRelatedRecordset(); 
            }
        }

        /// <summary>
        /// Sets with no source rows are skipped without being queued or touching the engine.
        /// </summary>
        private void ProcessRelatedRecordset(ExecutionEngine executionEngine)
        {
            RelatedRecordSet recordSet = _relatedRecordset;

            if (recordSet.RelatedDataRows == null || recordSet.RelatedDataRows.Count == 0)
            {
                return;
            }

            PutRecordSetIntoContext(recordSet, executionEngine);

            ProcessRelatedRecordset(recordSet, executionEngine);
        }

        /// <summary>
        /// Evaluates every rule column in order into one composed record and queues it with the
        /// bucket id and the input set it came from.
        /// </summary>
        private void ProcessRelatedRecordset(RelatedRecordSet record, ExecutionEngine executionEngine)
        {
            ComposedRecord composedRecord = new ComposedRecord();
            foreach (CompositionRuleColumn column in CompositionRule.Columns)
            {
                // Reset before each column so a business exception from an earlier column is not
                // saved against this one.
                _exceptionPersistenceHelper.QueuedException = null;
                _exceptionPersistenceHelper.PersistRowExceptionInformation(record.BucketId, column, _galveVoException);

                string columnValue = EvaluateColumnValue(column, executionEngine);
                int? appliedColumnValueRuleVersionId = null;

                // Overrides are looked up only when the set reports some. The lookup takes the row
                // ids, column attribute name and computed value, and gives back the active
                // override rule id, the processed override ids and the override id.
                if (record.OverridesCount > 0)
                {
                    List<long> processedOverrideIds;
                    long overrideId;
                    int appliedOverrideRuleId = CompositionOverrideHelper.GetActiveOverrideRuleId(CompositionRule.MasterRuleId, record.ProcessedRowIds, column.CompositionAttributeName, columnValue, out processedOverrideIds, ddl.Dal.Connection, out overrideId);
                    // The processed overrides are expired whether or not one of them ends up
                    // applied.
                    CompositionOverrideHelper.ExpireOverrides(processedOverrideIds, _userId);

                    // A positive id means an override applies: its rule result replaces the
                    // computed value and its rule version is recorded instead of the column
                    // rule's.
                    if (appliedOverrideRuleId > 0)
                    {
                        _exceptionPersistenceHelper.QueuedException = null;  //Remove generated exception in rule evaluation and replace it with an override
                        columnValue = CompositionOverrideHelper.GetOverrideRuleResult(appliedOverrideRuleId, executionEngine);
                        try
                        {
                            // The version id comes from the rules cache; if that throws, it is
                            // fetched through the logic engine admin by alternate id.
                            appliedColumnValueRuleVersionId = _rulesCache.Get(appliedOverrideRuleId).RuleVersionId;
                        }
                        catch { appliedColumnValueRuleVersionId = GetLogicEngine().GetRuleByAlternateId(appliedOverrideRuleId).RuleVersionId; }  
                        
                        // Records which override changed which column of which source row in this
                        // view, so it can be queued with the composed records.
                        CompositionAppliedOverride compositionAppliedOverride = new CompositionAppliedOverride()
                                                                                    {
                                                                                        CompositionColumnName = column.Name,
                                                                                        CompositionViewId =  _compositionWriter.GetCompositionViewId(),
                                                                                        OverrideId = overrideId,
                                                                                        SourceRowId =  record.BucketId
                                                                                    };
                        
                        CompositionProcess.QueueApplyedOverrides(compositionAppliedOverride);
                    }
                    else if (column.ColumnRuleEntry != null && column.ColumnRuleEntry.RuleId > 0)
                    {
                        try
                        {
                           appliedColumnValueRuleVersionId = _rulesCache.Get(column.ColumnRuleEntry.RuleId).RuleVersionId;
                        }
                        catch { appliedColumnValueRuleVersionId = GetLogicEngine().GetRuleByAlternateId(column.ColumnRuleEntry.RuleId).RuleVersionId; } 
                    }
                }
                else if (column.ColumnRuleEntry != null && column.ColumnRuleEntry.RuleId > 0)
                {
                    try
                    {
                        appliedColumnValueRuleVersionId = _rulesCache.Get(column.ColumnRuleEntry.RuleId).RuleVersionId;
                    }
                    catch {
                        appliedColumnValueRuleVersionId = GetLogicEngine().GetRuleByAlternateId(column.ColumnRuleEntry.RuleId).RuleVersionId;
                    }
                }
                // Formatting can blank the value, so the stored value and the record name share
                // the checked value.
                FormatColumnValue(ref columnValue, _columnMetadataTypes[column.Name]);
                composedRecord.Add(column.Name, columnValue, column.ColumnOrder, appliedColumnValueRuleVersionId);
                // Each column flagged as part of the record name also adds its value under
                // "record_name" with order 0 and no rule version; a column already named
                // "record_name" is not added twice.
                if (column.IsPartOfRecordName && column.Name != "record_name")
                {
                    composedRecord.Add("record_name", columnValue, 0, null);
                }
                // Passes the final value to the helper together with whatever business exception
                // is still queued for this column.
                SaveRaisedException(columnValue);
            }

            CompositionProcess.QueueComposedRecord(composedRecord, record.BucketId, record);
        }

        /// <summary>
        /// Blanks values that do not fit the column type instead of rejecting the record; null or
        /// empty values pass through unchanged.
        /// </summary>
        void FormatColumnValue(ref string columnValue, MetadataDataType columnMetadataType)
        {
            if (string.IsNullOrEmpty(columnValue) || columnValue == string.Empty)
            {
                return;
            }

            if (columnMetadataType.DataType == TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Decimal)
            {
                // The dot index stands for the integer-digit count; a value without a dot counts
                // its whole length.
                long dotPosition = columnValue.IndexOf(".");
                if (dotPosition < 0)
                {
                    dotPosition = columnValue.Length;
                }
                // Example: "12345.6" has 5 integer digits, so with precision 4 it becomes empty. A
                // null precision makes the comparison false, so the value is only rounded.
                if (dotPosition > columnMetadataType.Precission && columnMetadataType.Precission != null)
                {
                    columnValue = string.Empty;
                }
                else
                {
                    // Builds a fixed-point format from the scale; with scale 2, "12345.6" becomes
                    // "12345.60". Text that does not parse as a double becomes empty.
                    string roundStr = "{0:F" + columnMetadataType.Scale + "}";
                    double numericValue;
                    columnValue = double.TryParse(columnValue, out numericValue) ? string.Format(roundStr, numericValue) : string.Empty;
                }
            }

            if (columnMetadataType.DataType == TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Text)
            {
                // A length of -1 or null means no limit for text columns.
                if (columnMetadataType.Length > -1 && columnMetadataType.Length != null)
                {
                    // The length check ignores surrounding spaces, but the untrimmed value is
                    // kept: with length 5, " abcde " passes and "abcdef" becomes empty.
                    if (columnValue.Trim().Length > columnMetadataType.Length)
                    {
                        columnValue = string.Empty;
                    }
                }
            }
        }
    
        private void SaveRaisedException(string columnValue)
        {
            _exceptionPersistenceHelper.SaveException(CompositionProcess, columnValue);
        }

        /// <summary>
        /// Clearing local memory first keeps rows and values from the previous set out of this
        /// set's evaluation, so the writer environment and exception data must be set again
        /// afterwards.
        /// </summary>
        private void PutRecordSetIntoContext(RelatedRecordSet recordSet, ExecutionEngine executionEngine)
        {
            executionEngine.LocalMemory.Clear();
            _compositionWriter.SetLogicEngineEnvironmentForCompsitionExecution(executionEngine);

            executionEngine.LocalMemory.SetElement(LogicEngineVariables.CURRENT_RULE_DATA, ResultType.ExceptionData, _galveVoException);

            foreach (string sourceName in recordSet.RelatedDataRows.Keys)
            {
                // Each source row is stored under its source name, which is how rules reach that
                // source's fields.
                executionEngine.LocalMemory.SetElement(sourceName, ResultType.Data, recordSet.RelatedDataRows[sourceName]);
            }
            // Preloaded blocks such as the previous composition are added last, after the clear,
            // so they are present for every set.
            AssignPreLoadedCache(executionEngine);
        }

        /// <summary>
        /// Built in the constructor from the same columns the loop walks, so every column name has
        /// an entry.
        /// </summary>
        Dictionary<string, MetadataDataType> _columnMetadataTypes;
      
    }
}
