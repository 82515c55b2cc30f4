/*
 * Maps every entity named in a worker's "2D table" metadata. Entity ids from that metadata are
 * resolved to full names through DDLObjectManager and deduplicated, and each name is passed to
 * MappingManager.Process. The worker succeeds only if every entity maps and no exception escapes.
 * It uses the same pattern as the other activities: a static Instance, DoWork delegating to
 * ProcessWorker, and OnBegin, OnComplete and OnError events. With no entities, it logs a
 * zero-count success so the process log still shows a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.TM.Framework.DDL;
using System.Diagnostics;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    /// <summary>
    /// Mapping Activity
    /// </summary>
    public class FeedMappingActivity : WorkflowActivity, IActivity
    {
        /// <summary>
        /// Activity Name
        /// </summary>
        private const string ACTIVITY_NAME = "Acquisition.Mapping";
        /// <summary>
        /// Domain and subdomain form the GroupingContext given to the base class as the activity
        /// parameters context.
        /// </summary>
        private const string ACTIVITY_DOMAIN = "Acquisition";
        private const string ACTIVITY_SUBDOMAIN = "Mapping";
        public const string MEMORY_PERFORMANCE_COUNTER_NAME = "GalveVo.Mapping - Available Memory";
        public const string CPU_PERFORMANCE_COUNTER_NAME = "GalveVo.Mapping - CPU Usage";
        private const bool USE_THREADING = true;

        /// <summary>
        /// Singleton
        /// </summary>
        public static FeedMappingActivity Instance;

        /// <summary>
        /// Runs once, before the type is first used, and builds the single instance with the
        /// default connection string.
        /// </summary>
        static FeedMappingActivity()
        {
            Instance = new FeedMappingActivity(DDLService.GetDefaultConnectionString(),
                ACTIVITY_NAME,
                null,
                null,
                new GroupingContext(ACTIVITY_DOMAIN, ACTIVITY_SUBDOMAIN));
        }

        private FeedMappingActivity(string connectionString, string activityName, GroupingContext rulesCacheContext, GroupingContext globalParametersContext, GroupingContext activityParametersContext)
            : base(connectionString, activityName, rulesCacheContext, globalParametersContext, activityParametersContext)
        {
            try
            {
                // A missing category or counter raises an exception that is caught below, so the
                // instance is still created without working counters.
                memoryPerformanceCounter = new PerformanceCounterCategory("GalveVo").GetCounters().FirstOrDefault(c => c.CounterName == MEMORY_PERFORMANCE_COUNTER_NAME);
                memoryPerformanceCounter.ReadOnly = false;
                cpuPerformanceCounter = new PerformanceCounterCategory("GalveVo").GetCounters().FirstOrDefault(c => c.CounterName == CPU_PERFORMANCE_COUNTER_NAME);
                cpuPerformanceCounter.ReadOnly = false;

            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("DistributionActivity Constructor failed!"), ex);
            }
        }

        protected override bool DoWork(Worker worker)
        {
            return ProcessWorker(worker);
        }

        /// <summary>
        /// Fixed user name passed to MappingManager.Process for each entity.
        /// </summary>
        private string GetUserName()
        {
            return "Sys";
        }

        /// <summary>
        /// Returns an empty list when the worker has no "2D table" metadata. Each "entity"
        /// attribute value must be a boxed long for the cast to succeed. Duplicates are removed by
        /// full name, so two attributes both holding id 5 yield a single name.
        /// </summary>
        private List<string> GetEntitiesFullNames(Worker worker)
        {
            List<string> entities = new List<string>();
            WorkerMetadata workerMetadata = worker.GetMetadata("2D table", "");

            if (workerMetadata == null)
            {
                return entities;
            }

            DDLObjectManager manager = new DDLObjectManager();

            foreach (WorkerAttribute attr in workerMetadata.Attributes)
            {
                if (attr.Name == "entity")
                {
                    // If GetByID returns null, reading FullName throws, and ProcessWorker's catch
                    // handles it.
                    Entity entity = manager.Entities.GetByID((long)attr.Value);

                    entities.Add(entity.FullName);

                }
            }

            return entities.Distinct().ToList();

        }

        public bool ProcessWorker(Worker worker)
        {
            // Starts true and is only ever cleared, so one failed entity makes the whole worker
            // fail.
            bool isSuccessful = true;
            try
            {
                using (LoggingManager.LogGalveVoPerformance())
                {
                    using (LoggingManager.LogGalveVoPerformance("OnBegin Event for worker" + worker.Id.ToString()))
                    {
                        ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnBegin", new Dictionary<string, object>
                        {
                            {"{Mapping.WorkerName}", worker.Name},
                            {"{Mapping.WorkerId}", worker.Id}
                        });                        
                    }

                     MappingManager mapper = new MappingManager();

                     List<string> entityFullNames;

                     entityFullNames = GetEntitiesFullNames(worker);

                        // Mapping continues after a false result, so with three entities where the
                        // second fails, all three are processed and the worker returns false. An
                        // exception from Process stops the remaining entities.
                        foreach (string entity in entityFullNames)
                        {
                            Boolean isSuccessfullyMapped = mapper.Process(entity, GetUserName(), true);                         
                            if (!isSuccessfullyMapped)
                            {
                                isSuccessful = false;
                            }
                        }

                        // With no entities nothing is mapped, so a success with all three counts
                        // at zero is logged directly.
                        if (entityFullNames.Count == 0)
                        {
                            using (LoggingManager processLogging = LoggingManager.LogGalveVoProcess(ACTIVITY_NAME, worker.Name))
                            {
                                processLogging.ProcessSucceeded(0, 0, 0);
                            }
                        }
                        // Raised even when some entity failed to map; the return value carries the
                        // failure.
                        using (LoggingManager.LogGalveVoPerformance("OnComplete Event for worker" + worker.Id.ToString()))
                        {
                            ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnComplete", new Dictionary<string, object>
                            {
                                {"{Mapping.WorkerName}", worker.Name},
                                {"{Mapping.WorkerId}", worker.Id}
                            });
                        }
                                     
                }
            }
            catch (ActivityEventCancelledException ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Mapper exe failed to process worker {0}", worker.Name), ex);
                // Cancellation from an event handler is the only path that changes the worker's
                // status.
                worker.Status = WorkState.AdHocDataProcessingCancelled;
                isSuccessful = false;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Mapper exe failed to process for worker {0}", worker.Name), ex);
                isSuccessful = false;
                // Raised inside the catch, so an exception from this call leaves ProcessWorker
                // uncaught.
                ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnError", new Dictionary<string, object>
                {
                    {"{Mapping.WorkerName}", worker.Name},
                    {"{Mapping.WorkerId}", worker.Id},
                    {"{Mapping.Exception}", ex.Message}
                });
            }



            return isSuccessful;


        }
    }
}
