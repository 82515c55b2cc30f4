/*
 * Runs a composition rule over its focus data in batches. A data provider supplies record sets
 * keyed by row id, and RecordProcessor instances compose them. Processors run either on the
 * calling thread or on MAXTHREADS threads. They take records through GetNextRelatedRecordset and
 * hand back composed rows, exceptions and applied overrides through the Queue methods. All of
 * these calls lock _mutex, because the processors share the batch, the counters and the writer.
 * The writer commits after every batch and once more at the end. A caller that wants a specific
 * provider or writer must set it before ProcessComposition; otherwise the full provider and an
 * entity writer are created. The writer type decides whether the preview path or the logged
 * activity path runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using System.Configuration;
using TALLENEX.GalveVo.Framework.Composition;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension.DataTypes;

namespace TALLENEX.GalveVo.Service.Composition
{
    public class CompositionProcess
    {
        /// <summary>
        /// Number of processor threads started for each batch when threading is on.
        /// </summary>
        private const int MAXTHREADS = 10;
        /// <summary>
        /// The name of the app setting that holds the batch size, not the size itself.
        /// </summary>
        private const string RecordSetProcessingBatchSize = "RecordSetProcessingBatchSize";

        private RulesCache _ruleRepo;
        private LogicEngineAdmin _logicEngineAdmin;
        private CompositionDDLInterface _ddlInterface;
        public int CompositionRuleId { get; private set; }
        public CompositionRule CompositionRule { get; private set; }
        /// <summary>
        /// Upper bound checked against the record index in GetNextRelatedRecordset; the default
        /// leaves it effectively unbounded.
        /// </summary>
        internal long MaxRecordsToProcess = Int64.MaxValue;
        /// <summary>
        /// Filled by PreloadDataFromAllPreloaders with the blocks that preloading clients return.
        /// </summary>
        public List<MemoryBlock> MemoryBlocks = new List<MemoryBlock>();


        private ICompositionWriter _compositionWriter;
        private ICompositionDataProvider _compositionDataProvider;
        private List<Thread> _threads;

        // This is important. Because multiple threads are 
        // accessing the same data source (the sorted list,
        // we need to synchronize access to the data using 
        // the following object with the C# keyword 'lock'.

        private object _mutex = new object();

        /// <summary>
        /// The current batch; GetNextRelatedRecordset reads it by position in ascending row-id
        /// order.
        /// </summary>
        SortedList<long, RelatedRecordSet> _relatedRecordsets;

        /// <summary>
        /// Preview is decided purely by the type of the writer that was set.
        /// </summary>
        private bool IsPreview
        {
            get
            {
                return _compositionWriter is CompositionPreviewRecordWriter || _compositionWriter is CompositionMemoryWriter;
            }
        }

        public bool IsThreadingOn { get; private set; }

        /// <summary>
        /// Call this constructor when the Composition
        /// Rule already reside in memory, e.g. when it's being
        /// previewed in the Composition Rule Maintenance window.
        /// </summary>
        /// <param name="compositionRule"></param>

        public CompositionProcess(CompositionRule compositionRule, bool isThreadingOn)
        {
            #region Setup rules Repo
            _logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // This rules cache is handed to every RecordProcessor the process creates.
            _ruleRepo = _logicEngineAdmin.GetRulesCache("Delivery", "Composition");
            #endregion

            SetCompositionRule(compositionRule);
            this.IsThreadingOn = isThreadingOn;

            RowCount = 0;
            ExceptionCount = 0;
        }

        public CompositionProcess(int compositionRuleId, bool isThreadingOn)
        {
            this.CompositionRuleId = compositionRuleId;

            #region Setup rules Repo
            _logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            _ruleRepo = _logicEngineAdmin.GetRulesCache("Delivery", "Composition");
            #endregion

            // Must follow the creation of _logicEngineAdmin, because the rule is loaded through
            // it.
            SetCompositionRule();
            this.IsThreadingOn = isThreadingOn;

            RowCount = 0;
            ExceptionCount = 0;
        }

        /// <summary>
        /// Index of the last record handed out in the current batch; -1 means none, so the first
        /// call returns index 0.
        /// </summary>
        private int rc = -1;

        /// <summary>
        /// Counts records handed out across all batches of the run.
        /// </summary>
        public int? RowCount { get; set; }

        protected long? ExceptionCount { get; set; }

        /// <summary>
        /// Queues the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void QueueException(GalveVo.Framework.ContractModel.ExceptionManager.GalveVoExceptionCore exception)
        {
            // Uses the same lock as record fetching, so the count and the writer's exception list
            // change together even when several threads report at once.
            lock (_mutex)
            {
                ExceptionCount = ExceptionCount + 1;
                _compositionWriter.QueuedExceptions.Add(exception);
            }
        }


        /// <summary>
        /// Queues the composed record.
        /// </summary>
        /// <param name="composedRecord">The composed record.</param>
        public void QueueComposedRecord(ComposedRecord composedRecord, long sourceRowId, RelatedRecordSet relatedRecordSet)
        {
            lock (_mutex)
            {
                _compositionWriter.AddCompositionRow(composedRecord, sourceRowId, relatedRecordSet);
            }
        }

        public void QueueApplyedOverrides(CompositionAppliedOverride compositionAppliedOverride)
        {
            lock (_mutex)
            {
                _compositionWriter.AddAppliedOverride(compositionAppliedOverride);
            }
        }

        public void SetCompositionDataProvider(ICompositionDataProvider compositionDataProvider)
        {
            _compositionDataProvider = compositionDataProvider;
        }

        /// <summary>
        /// Preview writers run Process directly, so any exception raised outside the batch loop
        /// reaches the caller. Other writers run ProcessActivity, which catches everything, logs it
        /// and returns false.
        /// </summary>
        public bool ProcessComposition(string userId, string runNote)
        {
            if (IsPreview)
            {
                return ProcessPreview(userId);
            }

            return ProcessActivity(userId, runNote);
        }

        private bool ProcessActivity(string userId, string runNote)
        {
            using (var processLogger = LoggingManager.LogGalveVoProcess("Composition", CompositionRule.CompositionName + "(" + CompositionRuleId.ToString() + ")"))
            {
                try
                {
                    var success = Process(userId, runNote);

                    // Only after a successful run, the latest composition view id is looked up and
                    // passed to DeleteCompositionRelatedData.
                    if (success)
                    {
                        var compositionService = new CompositionService();
                        var compositionViewId = CompositionCore.GetLatestCompositionViewId(CompositionRuleId, _ddlInterface.Dal.Connection);
                        compositionService.DeleteCompositionRelatedData(CompositionRuleId, compositionViewId, _ddlInterface.DDLService, _ddlInterface.Dal);
                    }

                    // Reached whenever Process returns without throwing, so a false result, for
                    // example a non-positive Focus, is still reported through ProcessSucceeded.
                    processLogger.ProcessSucceeded(ExceptionCount, RowCount, 0);
                    return success;
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(string.Format("Composition process failed for Composition rule {0}", CompositionRuleId), ex);
                    processLogger.ProcessFailed(ExceptionCount, RowCount, 0);
                    return false;
                }
            }
        }

        /// <summary>
        /// The run note is always "Preview" here.
        /// </summary>
        private bool ProcessPreview(string userId)
        {
            return Process(userId, "Preview");
        }

        private bool Process(string userId, string runNote)
        {

            // Runs before the focus check; the DDL interface it creates is needed by the focus
            // lookup and IsTwoDeeBased.
            SetupProviders(userId, runNote);

            // A rule without a positive focus ends the run as false before any data is read.
            if (CompositionRule.Focus <= 0)
            {
                return false;
            }

            long rowId = 0; // primary keys start at 1, rowId 0 will return all records
            long? totalCount;
            long? totalRecordsProcessed = 0;

            var focusEntityId = _ddlInterface.GetEntityIdFromFocus(CompositionRule.Focus);
            int recordSetProcessingBatchSize = 100;
            int configuredBatchSize;

            long? maxRowId;

            // A missing or unparsable setting keeps 100, "50" is raised to 100, and "250" gives
            // 250.
            if (Int32.TryParse(ConfigurationManager.AppSettings[RecordSetProcessingBatchSize], out configuredBatchSize))
            {
                recordSetProcessingBatchSize = configuredBatchSize;
                if (recordSetProcessingBatchSize < 100)
                {
                    recordSetProcessingBatchSize = 100;
                }
            }

            LoggingManager.LogGalveVoPerformance("Composition Process Started:" + CompositionRule.AlternateId);

            // The first fetch starts at rowId 0, passes true, and is the only one whose total
            // count is kept.
            _relatedRecordsets = _compositionDataProvider.GetRelatedRecordsets(
                    focusEntityId,
                    CompositionRule,
                    MaxRecordsToProcess,
                    IsTwoDeeBased(),
                    rowId,
                    recordSetProcessingBatchSize,
                    true,
                    out totalCount,
                    out maxRowId);

            LoggingManager.LogGalveVoPerformance("Start Processing batch: " + rowId + "-" + (rowId + recordSetProcessingBatchSize) + " out of " + totalCount);

            // Preloading happens once, after the first batch is fetched and before any record is
            // processed, and only for the full data provider.
            if (_compositionDataProvider is FullCompositionDataProvider)
            {
                PreloadDataFromAllPreloaders(CompositionRule, _ddlInterface.DDLService);
            }

            // Nullable comparisons are false when a value is null, so a null totalCount or
            // maxRowId ends the second condition. The loop also continues while the first fetch
            // reported records and the last maxRowId is past the current rowId.
            while ((_relatedRecordsets != null && _relatedRecordsets.Count > 0) || (totalCount > 0 && maxRowId > rowId))
            {
                try
                {
                    // START PROCESSING A BATCH
                    StartRecordProcessors(userId);

                    // Adds the size of the batch, not the number of records the processors
                    // actually took.
                    totalRecordsProcessed = totalRecordsProcessed + _relatedRecordsets.Count;
                    LoggingManager.LogGalveVoPerformance("Processed batch: " + rowId + "-" + (rowId + recordSetProcessingBatchSize) + "; Actual records processed: " + _relatedRecordsets.Count);

                    if (_compositionDataProvider is FullCompositionDataProvider)
                    {
                        // The next start is the old start plus the batch size, but at least the
                        // last maxRowId. With rowId 0, a batch size of 100 and maxRowId 350, the
                        // next start is 350; with maxRowId 40, it is 100.
                        rowId = rowId + recordSetProcessingBatchSize;
                        rowId = Math.Max(rowId, maxRowId ?? 0);

                        LoggingManager.LogGalveVoPerformance("Start Processing batch: " + rowId + "-" + (rowId + recordSetProcessingBatchSize));

                        long? batchTotalCount;
                        // Later batch counts go to batchTotalCount and are not used, so totalCount
                        // keeps the value from the first fetch.
                        _relatedRecordsets = _compositionDataProvider.GetRelatedRecordsets(
                            focusEntityId,
                            CompositionRule,
                            MaxRecordsToProcess,
                            IsTwoDeeBased(),
                            rowId,
                            recordSetProcessingBatchSize,
                            false,
                            out batchTotalCount,
                            out maxRowId);
                    }

                  
                    else if (_compositionDataProvider is PreviewCompositionDataProvider)
                    {
                        //Preview data loaded once because of it has default number of rows
                        _relatedRecordsets = null;
                    }
                    // Resets the index so the next batch is read from its first record.
                    rc = -1;

                }
                catch (Exception ex)
                {
                    // A failed batch is logged and the run stops with a false result.
                    LoggingManager.LogGalveVoSystemError(ex);
                    rc = -1;
                    return false;
                }
            }

            LoggingManager.LogGalveVoPerformance("Total Records Processed: " + totalRecordsProcessed);

            // Final commit runs once every batch has been processed.
            _compositionWriter.CommitFinal();

            // Replaces the finished batch with an empty one, so any later GetNextRelatedRecordset
            // returns null.
            _relatedRecordsets = new SortedList<long, RelatedRecordSet>();

            return true;
        }

        /// <summary>
        /// Analyses the rule for the function names it uses and creates the IExtensibleRule clients
        /// for those names. Each client whose memory block is not yet present is asked to preload;
        /// a returned block is kept only if it is non-null and named. The FX conversion functions
        /// get empty, named tables.
        /// </summary>
        private void PreloadDataFromAllPreloaders(CompositionRule compositionrule, DDLService ddlService)
        {
            var repo = new CompositionRuleManager();
            ILogicRule logicRule = CompositionRule.AsLogicRule();
            var functionNames = repo.Analyse(compositionrule, ddlService).FunctionNames;

            var factory = new ClientFactory<IExtensibleRule>();
            var clients = factory.GetClients<IExtensibleRule>(functionNames);

            foreach (var client in clients)
            {
                // Skips clients whose block name is already in MemoryBlocks, so two clients
                // sharing a block name preload it once.
                if (!AlreadyLoaded(client.MemoryBlockName))
                {
                    var memBlock = client.PreloadData(logicRule);
                    if (memBlock != null && !string.IsNullOrEmpty(memBlock.Name))
                    {
                        MemoryBlocks.Add(memBlock);
                    }
                }
            }

            // These FX blocks are added empty and without the AlreadyLoaded check.
            if (functionNames.Contains("GetFXConversionRate"))
            {
                MemoryBlocks.Add(new MemoryBlock() { Name = "FXConversionTable", Data = new SortedList<string, string>() });
            }

            if (functionNames.Contains("GetFXConversionRate12MonthAverage"))
            {
                MemoryBlocks.Add(new MemoryBlock() { Name = "FXConversion12MonthAverageTable", Data = new SortedList<string, string>() });
            }
        }

        /// <summary>
        /// Linear scan comparing names with case-sensitive ordinal equality.
        /// </summary>
        private bool AlreadyLoaded(string memoryBlockName)
        {
            foreach (var memblock in MemoryBlocks)
            {
                if (memblock.Name == memoryBlockName)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Gets the next related record.
        /// This method is protected by a lock.
        /// </summary>
        /// <returns></returns>
        public RelatedRecordSet GetNextRelatedRecordset()
        {
            // The index moves forward even when null is returned. For a batch of 3, successive
            // calls return positions 0, 1 and 2, then null, and RowCount rises by 3.
            lock (_mutex)
            {
                rc = rc + 1;

                if (rc>MaxRecordsToProcess)
                {
                    return null;
                }

                if (rc < _relatedRecordsets.Count)
                {
                    RowCount = RowCount + 1;
                    return _relatedRecordsets[_relatedRecordsets.Keys[rc]];
                }

                return null;
            }
        }

        /// <summary>
        /// Processing runs to completion before the batch is committed; the threaded path waits on
        /// every thread before returning.
        /// </summary>
        private void StartRecordProcessors(string userId)
        {
            if (IsThreadingOn)
            {
                StartThreadedRecordProcessors(userId);
            }
            else
            {
                // A single processor runs on the calling thread.
                var processor = new RecordProcessor(this, _ruleRepo, CompositionRule, _compositionWriter, userId);
                processor.Start();
            }

            using (LoggingManager.LogGalveVoPerformance())
            {
                _compositionWriter.CommitBatch();
            }
        }

        private void StartThreadedRecordProcessors(string userId)
        {

            _threads = new List<Thread>();

            for (int i = 0; i < MAXTHREADS; i++)
            {
                RecordProcessor processor = new RecordProcessor(this, _ruleRepo, CompositionRule, _compositionWriter, userId);
                // Every thread runs its own processor's Start, and they all share this process and
                // its writer.
                Thread newThread = new Thread(new ThreadStart(processor.Start));
                _threads.Add(newThread);
                newThread.Start();
            }

            WaitForThreadsToFinish(_threads);
        }

        /// <summary>
        /// Joins the threads in list order and returns only after each one has ended.
        /// </summary>
        private void WaitForThreadsToFinish(List<Thread> threads)
        {
            foreach (Thread thread in threads)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// A new DDL interface is created on every run and always handed to the provider. A
        /// provider and a writer are created only when the caller has not set them. The default
        /// writer receives the rule's MasterRuleId, the user and the run note.
        /// </summary>
        private void SetupProviders(string userId, string runNote)
        {

            using (LoggingManager.LogGalveVoPerformance())
            {

                _ddlInterface = new CompositionDDLInterface();

                if (_compositionDataProvider == null)
                {
                    _compositionDataProvider = new FullCompositionDataProvider();
                }

                _compositionDataProvider.SetDdlInterface(_ddlInterface);

                if (_compositionWriter == null)
                {
                    _compositionWriter = new CompositionEntityWriter(CompositionRule.MasterRuleId, userId, runNote);
                }
            }
        }

        private void SetCompositionRule()
        {
            CompositionRule = new CompositionRule(_logicEngineAdmin.GetRuleByAlternateId(CompositionRuleId));
        }

        private void SetCompositionRule(CompositionRule compRule)
        {
            CompositionRule = compRule;
        }

        /// <summary>
        /// Any focus schema other than exactly "ldm" counts as two-dee based; the comparison is
        /// case-sensitive.
        /// </summary>
        private bool IsTwoDeeBased()
        {
            var schemaName = _ddlInterface.GetSchemaName(CompositionRule.Focus);
            return (schemaName != "ldm");
        }

        public ICompositionWriter GetCompositionWriter()
        {
            return _compositionWriter;
        }

        /// <summary>
        /// Must be called before ProcessComposition to take effect; setting a preview or memory
        /// writer also switches the run to the preview path.
        /// </summary>
        public void SetCompositionWriter(ICompositionWriter compositionWriter)
        {
            _compositionWriter = compositionWriter;
        }
    }
}
