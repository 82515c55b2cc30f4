/*
 * Checks the Workflow's own rules against a queue held in memory and an ActivityMap loaded from a
 * DataTable shaped like the database result. UpdateWorkerStatus saves the worker as given and, on
 * success, moves it to the next activity and saves it again as Waiting. GetNextWorker saves the
 * worker as InProcess before returning it. MemoryQueue records every save as "activity/status", so
 * the tests can check both the order of saves and the states.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.Tests
{
    /// <summary>
    /// The workflow's own rules over a queue kept in memory: which worker moves to which activity, and in which state.
    /// </summary>
    public class WorkflowTests
    {
        /// <summary>
        /// Only AddWorker, GetNextWorker and UpdateWorker do anything. The listing methods return
        /// null because these tests never call them.
        /// </summary>
        private class MemoryQueue : IWorkflowQueue
        {
            public readonly List<Worker> Waiting = new List<Worker>();
            /// <summary>
            /// One entry per UpdateWorker call, taken at the time of the call. Later changes to the
            /// same Worker object therefore don't alter earlier entries.
            /// </summary>
            public readonly List<string> Saved = new List<string>();

            public void AddWorker(SqlConnection sqlConnection, SqlTransaction sqlTransaction, Worker worker) { Waiting.Add(worker); }
            public Worker GetNextWorker(string activityName, DateTime afterTime) { return GetNextWorker(activityName); }
            /// <summary>
            /// Only a Waiting worker can be found, so a worker saved as InProcess is not returned
            /// twice. The afterTime overload ignores the time.
            /// </summary>
            public Worker GetNextWorker(string activityName) { return Waiting.Find(w => w.CurrentActivity == activityName && w.Status == WorkState.Waiting); }
            public ICollection<Worker> GetWaitingWorkers(string activityName, DateTime afterTime) { return null; }
            public ICollection<Worker> GetWaitingWorkers(string activityName) { return null; }
            public ICollection<Worker> GetWorkers(string activityName, WorkState state) { return null; }
            public ICollection<Worker> GetWorkers(string activityName, WorkState state, DateTime afterTime) { return null; }
            public ICollection<Worker> GetTodaysWorkers() { return null; }

            public bool UpdateWorker(Worker worker)
            {
                Saved.Add(worker.CurrentActivity + "/" + worker.Status);
                return true;
            }
        }

        // The map as the database gives it: Import -> Mapping, and Mapping without a next activity (NULL).
        private static ActivityMap ImportThenMapping()
        {
            DataTable table = new DataTable();
            table.Columns.Add("activity_name");
            table.Columns.Add("next_activity");
            table.Rows.Add("Import", "Mapping");
            // DBNull in next_activity marks Mapping as the last activity.
            table.Rows.Add("Mapping", DBNull.Value);
            ActivityMap map = new ActivityMap();
            ActivityMap.LoadActivities(map, table);
            return map;
        }

        [Fact]
        public void SucceededWorkerMovesToTheNextActivityAndWaitsThere()
        {
            MemoryQueue queue = new MemoryQueue();
            Workflow workflow = new Workflow(queue, ImportThenMapping(), null, null);
            Worker worker = new Worker(1, "feed", "Import", WorkState.ProcessingSucceeded, null, DateTime.MinValue);

            Assert.True(workflow.UpdateWorkerStatus(worker, 0));

            // Two saves: first the finished step in Import, then the same worker as Waiting in
            // Mapping. The worker object itself is changed.
            Assert.Equal(new[] { "Import/ProcessingSucceeded", "Mapping/Waiting" }, queue.Saved);
            Assert.Equal("Mapping", worker.CurrentActivity);
            Assert.Equal(WorkState.Waiting, worker.Status);
        }

        // A failed step stays where it is; so does a success in the last activity of the workflow.
        [Fact]
        public void FailedOrLastStepStaysInItsActivity()
        {
            MemoryQueue queue = new MemoryQueue();
            Workflow workflow = new Workflow(queue, ImportThenMapping(), null, null);
            Worker failed = new Worker(1, "feed", "Import", WorkState.ProcessingFailed, null, DateTime.MinValue);
            Worker last = new Worker(2, "feed", "Mapping", WorkState.ProcessingSucceeded, null, DateTime.MinValue);

            workflow.UpdateWorkerStatus(failed, 0);
            workflow.UpdateWorkerStatus(last, 0);

            // One save each with the status unchanged, since neither a failure nor the last
            // activity leads anywhere.
            Assert.Equal(new[] { "Import/ProcessingFailed", "Mapping/ProcessingSucceeded" }, queue.Saved);
        }

        [Fact]
        public void SucceededWorkerOfAnUnknownActivityThrows()
        {
            Workflow workflow = new Workflow(new MemoryQueue(), ImportThenMapping(), null, null);
            Worker worker = new Worker(1, "feed", "Tagging", WorkState.ProcessingSucceeded, null, DateTime.MinValue);

            // Success needs the activity's next step from the map, and Tagging is not in it.
            Assert.Throws<KeyNotFoundException>(() => workflow.UpdateWorkerStatus(worker, 0));
        }

        // The next worker is saved as InProcess before it is handed out, so a second poll does not get it again.
        [Fact]
        public void NextWorkerIsTakenOnlyOnce()
        {
            MemoryQueue queue = new MemoryQueue();
            Workflow workflow = new Workflow(queue, ImportThenMapping(), null, null);
            // The worker is added straight to the list, so it starts as Waiting in Import without
            // going through AddWorker.
            queue.Waiting.Add(new Worker("feed", "Import"));

            Worker next = workflow.GetNextWorker("Import");

            Assert.Equal(WorkState.InProcess, next.Status);
            Assert.Equal(new[] { "Import/InProcess" }, queue.Saved);
            // The queue holds the same object that was marked InProcess, so its filter skips it.
            Assert.Null(workflow.GetNextWorker("Import"));
        }
    }
}
