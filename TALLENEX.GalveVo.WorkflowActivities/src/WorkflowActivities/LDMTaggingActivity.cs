/*
 * Runs the LDM tagging rules for a worker through the tagger service, with OnBegin and OnComplete
 * events around the run. A static constructor builds the single instance: the base class gets the
 * default connection string and a grouping context made from the domain and subdomain, and the
 * constructor then tries to attach two performance counters. DoWork passes the worker to
 * ProcessWorker. ProcessWorker raises OnBegin, calls the service once with a fixed rule type,
 * records the outcome in a process log, and turns exceptions into a false result. A general
 * exception also raises an OnError event, and a cancelled event sets the worker's status to
 * cancelled. Beyond setting that status, the worker is used only for its name and id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.TM.Framework.DDL;
using System.Diagnostics;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    public class LDMTaggingActivity : WorkflowActivity, IActivity
    {
        /// <summary>
        /// Activity Name
        /// </summary>
        private const string ACTIVITY_NAME = "Acquisition.LDMTagging";
        /// <summary>
        /// Domain and subdomain build the grouping context that is passed as the activity
        /// parameters context.
        /// </summary>
        private const string ACTIVITY_DOMAIN = "Acquisition";
        private const string ACTIVITY_SUBDOMAIN = "LDMTagging";
        /// <summary>
        /// The constructor matches these names against the counters in the "GalveVo" performance
        /// counter category.
        /// </summary>
        public const string MEMORY_PERFORMANCE_COUNTER_NAME = "GalveVo.LDMTagging - Available Memory";
        public const string CPU_PERFORMANCE_COUNTER_NAME = "GalveVo.LDMTagging - CPU Usage";

        /// <summary>
        /// Rule type whose rules the tagger service executes for this activity.
        /// </summary>
        private const int LDM_TAGGING_RULE_TYPE_ID = 33;

        /// <summary>
        /// Singleton
        /// </summary>
        public static LDMTaggingActivity Instance;

        /// <summary>
        /// Creates the single instance on first use, bound to the default DDL connection string.
        /// </summary>
        static LDMTaggingActivity()
        {
            // The rules cache and global parameters contexts are passed as null, so only the
            // activity parameters context is set.
            Instance = new LDMTaggingActivity(DDLService.GetDefaultConnectionString(),
                ACTIVITY_NAME,
                null,
                null,
                new GroupingContext(ACTIVITY_DOMAIN, ACTIVITY_SUBDOMAIN));
        }

        private LDMTaggingActivity(string connectionString, string activityName, GroupingContext rulesCacheContext, GroupingContext globalParametersContext, GroupingContext activityParametersContext)
            : base(connectionString, activityName, rulesCacheContext, globalParametersContext, activityParametersContext)
        {
            // Counter lookup failures are only logged so construction always completes.
            try
            {
                // FirstOrDefault gives null when the counter name is absent, so setting ReadOnly
                // on the next line throws and lands in the catch. In that case the CPU counter is
                // left unset.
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

        /// <summary>
        /// The result is whatever ProcessWorker returns.
        /// </summary>
        protected override bool DoWork(Worker worker)
        {
            return ProcessWorker(worker);
        }

        /// <summary>
        /// Asks the tagger service to run all rules of the LDM tagging type; OnBegin and OnComplete
        /// are raised outside the try, so their exceptions reach the caller.
        /// </summary>
        public bool ProcessWorker(Worker worker)
        {
            bool success = true;

            // Writes the start time to the console, apart from the logging manager entries.
            Console.WriteLine("Started at {0}", DateTime.Now);

            using (LoggingManager.LogGalveVoPerformance("OnBegin Event for worker" + worker.Id.ToString()))
            {
                ProcessEvent.RaiseEvent(ACTIVITY_NAME,
                    "OnBegin",
                    new Dictionary<string, object>
                      {
                        {"{LDMTagging.WorkerName}", worker.Name},
                        {"{LDMTagging.WorkerId}", worker.Id}
                      });
            }

            // This performance scope covers the service call and its error handling, but not the
            // OnBegin or OnComplete events.
            using (LoggingManager.LogGalveVoPerformance())
            {
                    // Any failure inside sets success to false, yet OnComplete below still fires.
                    try
                    {
                        success = true;

                        // A new client is built for each worker, and the using block disposes it
                        // after the single call.
                        ClientFactory<ITaggerService> clientFactory = new ClientFactory<ITaggerService>();
                        using (ITaggerService client = clientFactory.GetClient())
                        {
                            // The process entry uses fixed labels instead of the worker's own
                            // name.
                            using (LoggingManager logging = LoggingManager.LogGalveVoProcess("Acquisition.LdmTagging", "ldm"))
                            {
                                // The inner catch records a failed process entry before rethrowing
                                // to the outer handlers.
                                try
                                {
                                    ExecuteRulesByRuleTypeRequest request = new ExecuteRulesByRuleTypeRequest();
                                    request.RuleTypeId = LDM_TAGGING_RULE_TYPE_ID;

                                    ExecuteRulesByRuleTypeResponse response;
                                    using (LoggingManager.LogGalveVoPerformance())
                                    {
                                        // This call is timed separately, so the service round trip
                                        // appears on its own in the performance log.
                                        response = client.ExecuteRulesByRuleType(request);
                                    }

                                    // The tagged record count is logged on both success and
                                    // failure of the service call.
                                    if (response.Success)
                                    {
                                        logging.ProcessSucceeded(0, response.NumberOfRecordsTagged, 0);
                                    }
                                    else
                                    {
                                        logging.ProcessFailed(0, response.NumberOfRecordsTagged, 0);
                                    }
                                    // The service's Success flag becomes the result. For example,
                                    // a response with Success false and 120 records tagged logs a
                                    // failed process with 120 and makes ProcessWorker return
                                    // false.
                                    success = response.Success;
                                }
                                catch (Exception)
                                {
                                    // Record counts are unknown here, so all three values are
                                    // logged as zero.
                                    logging.ProcessFailed(0, 0, 0);
                                    // A bare throw keeps the original stack trace for the outer
                                    // handlers.
                                    throw;
                                }
                            }
                        }
                    }
                    catch (ActivityEventCancelledException ex)
                    {
                        // Unlike the general handler below, this handler raises no OnError event.
                        LoggingManager.LogGalveVoSystemError(string.Format("LDM Tagging failed to process worker {0}", worker.Name), ex);
                        worker.Status = WorkState.AdHocDataProcessingCancelled;
                        success = false;
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.LogGalveVoSystemError("LDM Tagging process failed", ex);

                        // If this call throws, the exception leaves ProcessWorker and OnComplete
                        // is not raised.
                        ProcessEvent.RaiseEvent(ACTIVITY_NAME,
                            "OnError",
                            new Dictionary<string, object>
                          {
                            {"{LDMTagging.WorkerName}", worker.Name},
                            {"{LDMTagging.WorkerId}", worker.Id},
                            {"{LDMTagging.Exception}", ex.Message}
                          });

                        success = false;
                    }
            }

            // Raised after errors as well, so listeners see OnComplete following OnError.
            using (LoggingManager.LogGalveVoPerformance("OnComplete Event for worker" + worker.Id.ToString()))
            {
                // The payload has no success flag, so a listener can't tell a failed run from a
                // successful one by this event alone.
                ProcessEvent.RaiseEvent(ACTIVITY_NAME,
                    "OnComplete",
                    new Dictionary<string, object>
                      {
                        {"{LDMTagging.WorkerName}", worker.Name},
                        {"{LDMTagging.WorkerId}", worker.Id}
                      });
            }

            // False after a failed service response or any caught exception, and true otherwise.
            return success;
        }
    }
}
