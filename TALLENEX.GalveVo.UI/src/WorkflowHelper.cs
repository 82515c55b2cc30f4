/*
 * Queries a database-backed workflow queue for workers in a given activity and state. Every query
 * builds a new Workflow from one connection string that is read once. The two Is methods report
 * whether any worker name in the Waiting or InProcess state contains the given text.
 */
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public class WorkflowHelper
    {
        /// <summary>
        /// Activity names the workflow queue files workers under (the ACTIVITY_NAME of each workflow activity).
        /// </summary>
        public static class WorkerTypes
        {
            public const string Composition = "Composition";
        }

        /// <summary>
        /// Read once when the class is first used and shared by every call afterward.
        /// </summary>
        private static readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// Uses an ordinal, case-sensitive substring test. For example, the name "Comp" matches a
        /// worker named "Composition-1". A worker with a null Name makes the lambda throw.
        /// </summary>
        public static bool IsWorkerWaiting(string activity, string name)
        {
            ICollection<Worker> workers = GetWorkers(activity, WorkState.Waiting);
            Worker worker = workers.FirstOrDefault(w => w.Name.Contains(name));

            return !(worker == null);
        }

        public static bool IsWorkerInProcess(string activity, string name)
        {
            ICollection<Worker> workers = GetWorkers(activity, WorkState.InProcess);
            Worker worker = workers.FirstOrDefault(w => w.Name.Contains(name));

            return !(worker == null);
        }        

        /// <summary>
        /// A fresh workflow and activity map are built on every call, so results reflect the queue
        /// at call time.
        /// </summary>
        public static ICollection<Worker> GetWorkers(string activity, WorkState state)
        {
            IWorkflow workflow = CreateWorkflow(ConnectionString);
            ICollection<Worker> workers = workflow.GetWorkers(activity, state);

            return workers;
        }

        /// <summary>
        /// The queue, activity map and worker metadata all share the one connection string; the
        /// third constructor argument is passed as null.
        /// </summary>
        private static IWorkflow CreateWorkflow(string connectionString)
        {
            var activityMap = ActivityMap.CreateActivityMap(connectionString);
            var workflow =
                new Workflow(new DBWorkflowQueue(connectionString), activityMap, null, new WorkerMetadataAdmin(connectionString));

            return workflow;
        }
    }
}
