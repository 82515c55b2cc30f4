/*
 * Workflow activity that runs the tagging step for one worker. The static constructor builds the
 * single shared instance, and DoWork hands each worker to ProcessWorker. ProcessWorker raises
 * OnBegin, then asks an ITaggerService client from ClientFactory to execute the rules of the
 * entity named by the worker, and finally raises OnComplete. The call is wrapped in a
 * LoggingManager process entry that records success or failure along with the tagged-record count.
 * Any exception ends the step with false: a cancelled event marks the worker as cancelled, and
 * other exceptions raise OnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.TM.Framework.DDL;
using System.Diagnostics;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    /// <summary>
    /// Tagging Activity
    /// </summary>
    public class TaggingActivity : WorkflowActivity, IActivity
    {
        /// <summary>
        /// Activity Name
        /// </summary>
        private const string ACTIVITY_NAME = "Tagging";
        /// <summary>
        /// The domain and subdomain form the GroupingContext passed as the activity-parameters
        /// context. The rules-cache and global-parameter contexts are passed as null.
        /// </summary>
        private const string ACTIVITY_DOMAIN = "Tagging";
        private const string ACTIVITY_SUBDOMAIN = "";
        /// <summary>
        /// These counters are looked up by exact CounterName within the "GalveVo" performance
        /// counter category.
        /// </summary>
        public const string MEMORY_PERFORMANCE_COUNTER_NAME = "GalveVo.Tagging - Available Memory";
        public const string CPU_PERFORMANCE_COUNTER_NAME = "GalveVo.Tagging - CPU Usage";

        /// <summary>
        /// Singleton
        /// </summary>
        public static TaggingActivity Instance;

        /// <summary>
        /// Creates the single instance on first use, bound to the default DDL connection string.
        /// </summary>
        static TaggingActivity()
        {
            // Runs once, before the first access to the type. If this throws, every later use of
            // TaggingActivity fails with a TypeInitializationException.
            Instance = new TaggingActivity(DDLService.GetDefaultConnectionString(),
                ACTIVITY_NAME,
                null,
                null,
                new GroupingContext(ACTIVITY_DOMAIN, ACTIVITY_SUBDOMAIN));
        }

        private TaggingActivity(string connectionString, string activityName, GroupingContext rulesCacheContext, GroupingContext globalParametersContext, GroupingContext activityParametersContext)
            : base(connectionString, activityName, rulesCacheContext, globalParametersContext, activityParametersContext)
        {
            // Counter lookup failures are only logged so construction always completes.
            try
            {
                memoryPerformanceCounter = new PerformanceCounterCategory("GalveVo").GetCounters().FirstOrDefault(c => c.CounterName == MEMORY_PERFORMANCE_COUNTER_NAME);
                // ReadOnly is set to false so the counters assigned to the inherited fields can be
                // written as well as read.
                memoryPerformanceCounter.ReadOnly = false;
                cpuPerformanceCounter = new PerformanceCounterCategory("GalveVo").GetCounters().FirstOrDefault(c => c.CounterName == CPU_PERFORMANCE_COUNTER_NAME);
                cpuPerformanceCounter.ReadOnly = false;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("TaggingActivity Constructor failed!"), ex);
            }
        }

        protected override bool DoWork(Worker worker)
        {
            return ProcessWorker(worker);
        }

        /// <summary>
        /// Asks the tagger service to run every tagging rule of the entity the worker names.
        /// </summary>
        public bool ProcessWorker(Worker worker)
        {
            bool success = false;
            try
            {
                using (LoggingManager.LogGalveVoPerformance("OnBegin Event for worker" + worker.Id.ToString()))
                {
                    // OnBegin is raised before the service is contacted. If raising it throws
                    // ActivityEventCancelledException, no client is created and OnComplete is
                    // skipped.
                    ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnBegin", new Dictionary<string, object>
                    {
                        {"{Tagging.WorkerName}", worker.Name},
                        {"{Tagging.WorkerId}", worker.Id}
                    });
                }

                // A new client is obtained on every run and disposed by the using block, both
                // after the call and when it throws.
                ClientFactory<ITaggerService> clientFactory = new ClientFactory<ITaggerService>();
                using (ITaggerService client = clientFactory.GetClient())
                {
                    // The process entry is keyed by the activity name and the worker name. It is
                    // marked succeeded or failed before its Dispose runs.
                    using (LoggingManager logging = LoggingManager.LogGalveVoProcess(ACTIVITY_NAME, worker.Name))
                    {
                        // A failed call still leaves a failed process entry before it reaches the
                        // handlers below.
                        try
                        {
                            ExecuteRulesByEntityRequest request = new ExecuteRulesByEntityRequest();
                            // The worker's Name is used directly as the entity whose tagging rules
                            // the service runs.
                            request.EntityName = worker.Name;

                            ExecuteRulesByEntityResponse response;
                            using (LoggingManager.LogGalveVoPerformance())
                            {
                                response = client.ExecuteRulesByEntity(request);
                            }

                            if (response.Success)
                            {
                                // Example: a response with Success true and 120 records tagged
                                // logs ProcessSucceeded(0, 120, 0).
                                logging.ProcessSucceeded(0, response.NumberOfRecordsTagged, 0);
                            }
                            else
                            {
                                // An unsuccessful response is not an exception. It logs a failure
                                // with whatever count came back, ProcessWorker returns false, and
                                // OnComplete is still raised.
                                logging.ProcessFailed(0, response.NumberOfRecordsTagged, 0);
                            }
                            success = response.Success;
                        }
                        catch (Exception)
                        {
                            // No response exists on this path, so all three counts are logged as
                            // zero.
                            logging.ProcessFailed(0, 0, 0);
                            // The bare throw rethrows the same exception with its stack intact.
                            // The outer handlers then log it and raise OnError, or mark the worker
                            // cancelled.
                            throw;
                        }
                    }
                }

                using (LoggingManager.LogGalveVoPerformance("OnComplete Event for worker" + worker.Id.ToString()))
                {
                    ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnComplete", new Dictionary<string, object>
                    {
                        {"{Tagging.WorkerName}", worker.Name},
                        {"{Tagging.WorkerId}", worker.Id}
                    });
                }
            }
            catch (ActivityEventCancelledException ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Tagging failed to process worker {0}", worker.Name), ex);
                // Only the cancel path changes worker.Status; other failures leave the status
                // untouched.
                worker.Status = WorkState.AdHocDataProcessingCancelled;
                success = false;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Tagging failed to process worker {0}", worker.Name), ex);
                // OnError is raised outside any try block, so an exception thrown while raising it
                // escapes ProcessWorker instead of returning false.
                ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnError", new Dictionary<string, object>
                {
                    {"{Tagging.WorkerName}", worker.Name},
                    {"{Tagging.WorkerId}", worker.Id},
                    {"{Tagging.Exception}", ex.Message}
                });
                success = false;
            }
            return success;
        }
    }
}
