/*
 * Runs a workflow activity host against the real work queue and checks which workers it takes and
 * where their outcome leaves them. Each test instance inserts a pair of activities, first linked
 * to second, under a random id and a unique name prefix. Dispose removes them together with every
 * worker under that prefix. A recording activity releases a semaphore for each worker it is
 * handed, so the tests wait for the host instead of sleeping. The resulting worker states are then
 * read back through the workflow's worker queries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.WorkflowActivities.Tests
{
    /// <summary>
    /// The activity host over the work queue in the GalveVo database (stubs/SqlServer/start.sh and database/create.sh
    /// must have run): two activities of the test's own (first -> second), so no other worker waits in them.
    /// </summary>
    public class WorkflowActivityTests : IDisposable
    {
        /// <summary>
        /// Records the workers it is handed; a worker named "*.fails" throws.
        /// </summary>
        private class RecordingActivity : WorkflowActivity
        {
            /// <summary>
            /// Holds worker names in the order DoWork received them. It is locked in DoWork because
            /// the host may call it outside the test thread.
            /// </summary>
            public readonly List<string> Done = new List<string>();
            /// <summary>
            /// The semaphore starts at zero, so each WaitOne blocks until DoWork has released once;
            /// up to 10 releases can be pending.
            /// </summary>
            public readonly Semaphore Handed = new Semaphore(0, 10);

            public RecordingActivity(string activityName)
                : base(DDLService.GetDefaultConnectionString(), activityName, null, null, null)
            {
            }

            protected override bool DoWork(Worker worker)
            {
                // The name is recorded before the release, so a test that returns from WaitOne
                // already finds it in Done.
                lock (Done) Done.Add(worker.Name);
                Handed.Release();
                // The throw comes after the release, so a failing worker still signals the waiting
                // test.
                if (worker.Name.EndsWith(".fails"))
                    throw new InvalidOperationException("failed");
                return true;
            }
        }

        /// <summary>
        /// The "t" plus 12 hex characters of a new Guid gives each test instance its own prefix for
        /// activity and worker names.
        /// </summary>
        private readonly string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly int firstId = new Random().Next(1000000, int.MaxValue - 1);
        private readonly IWorkflow workflow;

        public WorkflowActivityTests()
        {
            // Activity first points to second, and second points to NULL, so second ends the
            // chain.
            Execute(@"insert into adm.activities (activity_id, activity_name) values (@first, @name + '.first'), (@first + 1, @name + '.second')
                      insert into adm.activity_relationships (activity_id, next_activity_id) values (@first, @first + 1), (@first + 1, NULL)");
            workflow = Workflow.CreateWorkflow(DDLService.GetDefaultConnectionString(), null);
        }

        public void Dispose()
        {
            // Relationships are deleted before activities, the reverse of the inserts. Workers are
            // matched by this instance's prefix, so those left by either test are removed.
            Execute(@"delete from adm.activity_relationships where activity_id in (@first, @first + 1)
                      delete from adm.activities where activity_id in (@first, @first + 1)
                      delete from adm.workers where worker_name like @name + '.%'");
        }

        private void Execute(string sql)
        {
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // Both parameters are bound on every statement, whether or not its text uses them.
                command.Parameters.AddWithValue("@first", firstId);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
        }

        private string[] Workers(string activity, WorkState state)
        {
            // The activity suffix, such as ".second", is appended to this instance's prefix.
            return workflow.GetWorkers(name + activity, state).Select(w => w.Name).ToArray();
        }

        // A succeeded worker moves on to the next activity, waiting there; a worker whose work throws stays, failed.
        [Fact]
        public void HostTakesEachWaitingWorkerAndSavesTheOutcome()
        {
            workflow.AddNewWorker(new Worker(name + ".works", name + ".first"));
            workflow.AddNewWorker(new Worker(name + ".fails", name + ".first"));
            RecordingActivity activity = new RecordingActivity(name + ".first");

            activity.Start();
            // Two releases are needed, one per worker. Each wait gives up after 10 seconds, which
            // fails the test rather than hanging it.
            Assert.True(activity.Handed.WaitOne(10000) && activity.Handed.WaitOne(10000));
            activity.Stop();

            // The host is expected to take the workers in the order they were added.
            Assert.Equal(new[] { name + ".works", name + ".fails" }, activity.Done);
            Assert.Equal(new[] { name + ".works" }, Workers(".second", WorkState.Waiting));
            Assert.Equal(new[] { name + ".fails" }, Workers(".first", WorkState.ProcessingFailed));
        }

        // Once stopped, the host takes no more workers.
        [Fact]
        public void StoppedHostLeavesNewWorkersWaiting()
        {
            RecordingActivity activity = new RecordingActivity(name + ".first");
            activity.Start();
            activity.Stop();

            workflow.AddNewWorker(new Worker(name + ".later", name + ".first"));
            // No release within half a second is taken to mean the stopped host did not take the
            // worker.
            Assert.False(activity.Handed.WaitOne(500));
            Assert.Equal(new[] { name + ".later" }, Workers(".first", WorkState.Waiting));
        }
    }
}
