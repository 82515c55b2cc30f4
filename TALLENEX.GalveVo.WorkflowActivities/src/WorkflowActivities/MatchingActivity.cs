/*
 * Workflow activity that runs the matching step for one worker. The static constructor builds the
 * single shared instance; DoWork hands each worker to ProcessWorker. ProcessWorker raises OnBegin,
 * calls MatchingManager.GenerateMatches with the worker name and a fixed user id, then raises
 * OnComplete. Any exception ends the step with false: a cancelled event marks the worker as
 * cancelled, and every other exception raises OnError carrying the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.TM.Framework.DDL;
using System.Diagnostics;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    /// <summary>
    /// Matching Activity
    /// </summary>
    public class MatchingActivity : WorkflowActivity, IActivity
    {
        /// <summary>
        /// Activity Name
        /// </summary>
        private const string ACTIVITY_NAME = "Matching";
        /// <summary>
        /// The domain and subdomain form the GroupingContext passed as the activity-parameters
        /// context. The rules-cache and global-parameter contexts are passed as null.
        /// </summary>
        private const string ACTIVITY_DOMAIN = "Matching";
        private const string ACTIVITY_SUBDOMAIN = "";
        /// <summary>
        /// These counters are looked up by exact CounterName within the "GalveVo" performance
        /// counter category.
        /// </summary>
        public const string MEMORY_PERFORMANCE_COUNTER_NAME = "GalveVo.Matching - Available Memory";
        public const string CPU_PERFORMANCE_COUNTER_NAME = "GalveVo.Matching - CPU Usage";
        /// <summary>
        /// Fixed user id that GenerateMatches receives on every run, whatever the worker.
        /// </summary>
        private const string UserId = "Sys";

        /// <summary>
        /// Singleton
        /// </summary>
        public static MatchingActivity Instance;

        /// <summary>
        /// Builds the single instance on first use of the type, with the default DDL connection
        /// string.
        /// </summary>
        static MatchingActivity()
        {
            // Runs once, before the first access to the type. If this throws, every later use of
            // MatchingActivity fails with a TypeInitializationException.
            Instance = new MatchingActivity(DDLService.GetDefaultConnectionString(),
                ACTIVITY_NAME,
                null,
                null,
                new GroupingContext(ACTIVITY_DOMAIN, ACTIVITY_SUBDOMAIN));
        }

        private MatchingActivity(string connectionString, string activityName, GroupingContext rulesCacheContext, GroupingContext globalParametersContext, GroupingContext activityParametersContext)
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
                LoggingManager.LogGalveVoSystemError(string.Format("MatchingActivity Constructor failed!"), ex);
            }
        }

        protected override bool DoWork(Worker worker)
        {
            return ProcessWorker(worker);
        }

        /// <summary>
        /// Runs every matching rule for the feed the worker names; GenerateMatches logs the process
        /// under "Matching" with the worker name as data source.
        /// </summary>
        public bool ProcessWorker(Worker worker)
        {
            bool success = false;
            try
            {
                // OnBegin is raised before any matching. If raising it throws
                // ActivityEventCancelledException, both GenerateMatches and OnComplete are
                // skipped.
                using (LoggingManager.LogGalveVoPerformance("OnBegin Event for worker" + worker.Id.ToString()))
                {
                    ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnBegin", new Dictionary<string, object>
                    {
                        {"{Matching.WorkerName}", worker.Name},
                        {"{Matching.WorkerId}", worker.Id}
                    });
                }

                using (LoggingManager.LogGalveVoPerformance())
                {
                    // success is exactly GenerateMatches's result. OnComplete is still raised when
                    // that result is false, so OnComplete does not imply success.
                    success = MatchingManager.GenerateMatches(worker.Name, UserId);
                }

                using (LoggingManager.LogGalveVoPerformance("OnComplete Event for worker" + worker.Id.ToString()))
                {
                    ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnComplete", new Dictionary<string, object>
                    {
                        {"{Matching.WorkerName}", worker.Name},
                        {"{Matching.WorkerId}", worker.Id}
                    });
                }
            }
            catch (ActivityEventCancelledException ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Matching failed to process worker {0}", worker.Name), ex);
                // Only the cancel path changes worker.Status; other failures leave the status
                // untouched and only return false.
                worker.Status = WorkState.AdHocDataProcessingCancelled;
                success = false;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Matching failed to process worker {0}", worker.Name), ex);
                // OnError is raised outside any try block, so an exception thrown while raising it
                // escapes ProcessWorker instead of returning false.
                ProcessEvent.RaiseEvent(ACTIVITY_NAME, "OnError", new Dictionary<string, object>
                {
                    {"{Matching.WorkerName}", worker.Name},
                    {"{Matching.WorkerId}", worker.Id},
                    {"{Matching.Exception}", ex.Message}
                });
                success = false;
            }
            return success;
        }
    }
}
