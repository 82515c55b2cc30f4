/*
 * Runs a composition for a workflow worker and records where its result landed. The composition
 * id, run note and plan task id come from the worker's "composition_information" metadata.
 * ProcessWorker raises OnBegin, runs CompositionProcess, and on success writes the latest
 * composition view id into adm.scheduler_link for the plan task, then raises OnComplete. One
 * instance is built by the static constructor and exposed through Instance, and DoWork delegates
 * to ProcessWorker. Exceptions are caught and turned into a false result, with a cancelled event
 * also marking the worker as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Configuration;
using System.Diagnostics;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Framework.Composition;

namespace TALLENEX.GalveVo.WorkflowActivities
{
    /// <summary>
    /// Singleton activity; the constructor is private, so the only instance is the one in Instance.
    /// </summary>
    public class CompositionActivity : WorkflowActivity, IActivity
    {
        /// <summary>
        /// Activity Name
        /// </summary>
        private const string ACTIVITY_NAME = "Composition";
        /// <summary>
        /// Domain and empty subdomain form the GroupingContext given to the base class as the
        /// activity parameters context.
        /// </summary>
        private const string ACTIVITY_DOMAIN = "Composition";
        private const string ACTIVITY_SUBDOMAIN = "";
        /// <summary>
        /// Matched by name against the counters of the "GalveVo" category when the instance is
        /// built.
        /// </summary>
        public const string MEMORY_PERFORMANCE_COUNTER_NAME = "GalveVo.Composition - Available Memory";
        public const string CPU_PERFORMANCE_COUNTER_NAME = "GalveVo.Composition - CPU Usage";
        /// <summary>
        /// User id passed to ProcessComposition for every run.
        /// </summary>
        private const string UserId = "Sys";

        /// <summary>
        /// Singleton
        /// </summary>
        public static CompositionActivity Instance;

        /// <summary>
        /// Runs once, before the type is first used, and builds Instance with the default
        /// connection string and null rules and global parameter contexts.
        /// </summary>
        static CompositionActivity()
        {
            Instance = new CompositionActivity(DDLService.GetDefaultConnectionString(),
                ACTIVITY_NAME,
                null,
                null,
                new GroupingContext(ACTIVITY_DOMAIN, ACTIVITY_SUBDOMAIN));
        }

        private CompositionActivity(string connectionString, string activityName, GroupingContext rulesCacheContext, GroupingContext globalParametersContext, GroupingContext activityParametersContext)
            : base(connectionString, activityName, rulesCacheContext, globalParametersContext, activityParametersContext)
        {
            try
            {
                // If the category or counter is missing, FirstOrDefault yields null or GetCounters
                // throws; either error is caught below, so the instance is still created.
                memoryPerformanceCounter = new PerformanceCounterCategory("GalveVo").GetCounters().FirstOrDefault(c => c.CounterName == MEMORY_PERFORMANCE_COUNTER_NAME);
                // ReadOnly is cleared so values can be written to the counter, not just read.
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
        /// Returns the first "composition_id" attribute as an int, or 0 if there is none. A null
        /// metadata object or a non-numeric value throws, and ProcessWorker's catch handles it.
        /// </summary>
        private static int GetCompositionId(Worker worker)
        {
            int compId = 0;
            WorkerMetadata workerMetadata = worker.GetMetadata("composition_information", null);
            foreach (WorkerAttribute attr in workerMetadata.Attributes)
            {
                if (attr.Name == "composition_id")
                {
                    compId = Convert.ToInt32(attr.Value);
                    break;
                }
            }
            return compId;
        }

        /// <summary>
        /// Returns the first "note" attribute as text, or "" if there is none; a note whose value
        /// is null throws on ToString.
        /// </summary>
        private static string GetCompositionRunNote(Worker worker)
        {
            string compositionRunNote = "";
            WorkerMetadata workerMetadata = worker.GetMetadata("composition_information", null);
            foreach (WorkerAttribute attr in workerMetadata.Attributes)
            {
                if (attr.Name == "note")
                {                    
                    compositionRunNote = attr.Value.ToString();
                    break;
                }
            }

            return compositionRunNote;
        }

        /// <summary>
        /// Reads "plan_task_id" through Convert.ToInt32, so a value above int.MaxValue throws an
        /// OverflowException before it is widened to long; a missing attribute yields 0.
        /// </summary>
        private static long GetSchedulePlanTaskId(Worker worker)
        {
            long plan_task_id = 0;

            WorkerMetadata workerMetadata = worker.GetMetadata("composition_information", null);
            foreach (WorkerAttribute attr in workerMetadata.Attributes)
            {
                if (attr.Name == "plan_task_id")
                {
                    plan_task_id = Convert.ToInt32(attr.Value);
                    break;
                }
            }
            return plan_task_id;
        }

        /// <summary>
        /// Returns true only when ProcessComposition succeeds and neither event raising nor the
        /// link update throws.
        /// </summary>
        public bool ProcessWorker(Worker worker)
        {
            bool success = false;
            // Stays 0 unless the composition succeeds, so OnComplete and the error message report
            // 0 for a failed or unfinished run.
            long compositionViewId = 0;
            int compId = 0;
            try
            {
                compId = GetCompositionId(worker);

                using (LoggingManager.LogGalveVoPerformance("OnBegin Event for worker" + worker.Id.ToString()))
                {
                    // If raising OnBegin throws ActivityEventCancelledException, the composition
                    // never runs and the worker is marked cancelled.
                    ProcessEvent.RaiseEvent(ACTIVITY_NAME,
                        "OnBegin",
                        new Dictionary<string, object>
                        {
                          {"{Composition.WorkerName}", worker.Name},
                          {"{Composition.WorkerId}", worker.Id},
                          {"{Composition.CompositionId}", compId}
                        });
                }

                // Convert.ToBoolean turns a missing "UseThreading" setting into false and throws
                // on text other than true or false.
                CompositionProcess p = new CompositionProcess(compId, Convert.ToBoolean(ConfigurationManager.AppSettings["UseThreading"]));
                using (LoggingManager.LogGalveVoPerformance())
                {
                    string compositionRunNote = GetCompositionRunNote(worker);
                    // A false result skips the scheduler link update, but OnComplete is still
                    // raised.
                    success = p.ProcessComposition(UserId, compositionRunNote);

                    if (success)
                    {
                        using (SqlConnection cn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                        {
                            cn.Open();
                            // The latest view id is read on the same open connection that the
                            // update below uses.
                            compositionViewId = CompositionCore.GetLatestCompositionViewId((long)compId, cn);

                            long plan_task_id = GetSchedulePlanTaskId(worker);
                            // The SQL is built by formatting two numeric values, e.g. view 57 and
                            // plan task 12 give "... composition_view_id = 57 WHERE plan_task_id =
                            // 12". A missing plan_task_id attribute targets plan_task_id = 0.
                            string updateCommandText = string.Format("UPDATE adm.scheduler_link SET composition_view_id = {0} WHERE plan_task_id = {1}", compositionViewId, plan_task_id);
                            DataAccessGenericHelper.GenericModify(updateCommandText,
                                        DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, cn);
                        }
                    }
                }

                // Raised whether the composition succeeded or not; compositionViewId tells the two
                // apart.
                using (LoggingManager.LogGalveVoPerformance("OnComplete Event for worker" + worker.Id.ToString()))
                {
                    ProcessEvent.RaiseEvent(ACTIVITY_NAME,
                        "OnComplete",
                        new Dictionary<string, object>
                        {
                          {"{Composition.WorkerName}", worker.Name},
                          {"{Composition.WorkerId}", worker.Id},
                          {"{Composition.CompositionId}", compId},
                          {"{Composition.CompositionViewId}", compositionViewId}
                        });
                }

            }
            catch (ActivityEventCancelledException ex)
            {
                LoggingManager.LogGalveVoSystemError(string.Format("Composition failed to process worker {0}", worker.Name), ex);
                // A cancelled event is the only path that changes the worker's status here.
                worker.Status = WorkState.AdHocDataProcessingCancelled;
                success = false;
            }
            catch (Exception ex)
            {
                // The error is logged both as a system error with the exception and as a business
                // error with the message only.
                string errorMessage = String.Format(@"ERROR: Composition witch compositionViewId={0} ", compositionViewId.ToString());
                LoggingManager.LogGalveVoSystemError(errorMessage, ex);
                LoggingManager.LogGalveVoBusinessError(errorMessage);

                // Raised inside the catch, so an exception from this call leaves ProcessWorker
                // uncaught.
                ProcessEvent.RaiseEvent(ACTIVITY_NAME,
                        "OnError",
                        new Dictionary<string, object>
                        {
                          {"{Composition.WorkerName}", worker.Name},
                          {"{Composition.WorkerId}", worker.Id},
                          {"{Composition.Exception}", ex.Message}
                        });
                success = false;
            }
            return success;
        }


    }
}
