/*
 * Runs the work queue and activity events against a real database. Each test inserts activities
 * with a random id and a unique name, runs the workflow or event code, and deletes its rows in
 * finally. The first test follows one worker from being queued, through being taken as InProcess,
 * to waiting in the next activity. The second saves an event task and raises the event twice to
 * see it pass and cancel.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.Tests
{
    /// <summary>
    /// The work queue in the GalveVo database (adm.workers, adm.update_worker, adm.worker_metadata*): stubs/SqlServer/start.sh
    /// and database/create.sh must have run. App.config holds DefaultConnectionString.
    /// </summary>
    public class QueueDatabaseTests
    {
        /// <summary>
        /// Each call opens its own connection and disposes it, so the setup and cleanup statements
        /// do not share a transaction.
        /// </summary>
        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        // Two activities of this test's own (first -> second), so no other worker waits in them.
        [Fact]
        public void WorkerIsQueuedTakenAndMovedOn()
        {
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The upper bound leaves room for the second activity at firstId + 1 without going
            // past int.MaxValue.
            int firstId = new Random().Next(1000000, int.MaxValue - 1);
            Execute(@"insert into adm.activities (activity_id, activity_name) values (@first, @name + '.first'), (@first + 1, @name + '.second')
                      insert into adm.activity_relationships (activity_id, next_activity_id) values (@first, @first + 1), (@first + 1, NULL)",
                new SqlParameter("@first", firstId), new SqlParameter("@name", name));
            try
            {
                string connectionString = DDLService.GetDefaultConnectionString();
                IWorkflow workflow = Workflow.CreateWorkflow(connectionString, null);
                Worker worker = new Worker(name, name + ".first");
                // The metadata travels with the worker; the test reads its "entity" attribute back
                // as the long 7.
                workflow.AddNewWorker(worker, new WorkerMetadata("2D table", null, new List<WorkerAttribute> { new WorkerAttribute("entity", 7L) }));

                // Taking the worker marks it InProcess. The second poll therefore finds nothing,
                // and GetWorkers lists the worker under InProcess.
                Worker next = workflow.GetNextWorker(name + ".first");
                Assert.Equal(worker.Id, next.Id);
                Assert.Equal(7L, next.GetMetadata("2D table", "").Attributes.Single(a => a.Name == "entity").Value);
                Assert.Null(workflow.GetNextWorker(name + ".first"));
                Assert.Equal(worker.Id, workflow.GetWorkers(name + ".first", WorkState.InProcess).Single().Id);

                next.Status = WorkState.ProcessingSucceeded;
                // A succeeded worker is moved by the relationship row to the second activity,
                // where it waits again.
                Assert.True(workflow.UpdateWorkerStatus(next, 0));

                Assert.Equal(worker.Id, workflow.GetAvailableWorkers(name + ".second").Single().Id);
                Worker today = workflow.GetTodaysWorkers().Single(w => w.Id == worker.Id);
                Assert.Equal(WorkState.Waiting, today.Status);
            }
            finally
            {
                // The relationship rows are removed before the activities they name.
                Execute("delete from adm.activity_relationships where activity_id in (@first, @first + 1) delete from adm.activities where activity_id in (@first, @first + 1)",
                    new SqlParameter("@first", firstId));
            }
        }

        // An OnBegin task of the test's own activity, saved through the manager, runs a script on a repository's
        // connection; the event's value -1 it selects cancels the activity, any other value lets it go on.
        [Fact]
        public void EventTaskRunsAndItsCancelCodeStopsTheActivity()
        {
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            int activityId = new Random().Next(1000000, int.MaxValue);
            // The repository shares the activity's id, and its connection string points at this
            // same database, where the task's script runs.
            long repositoryId = activityId;
            Execute(@"insert into mdm.[_repository] (repository_id, repository_name, connection_string) values (@id, @name, @cs)
                      insert into adm.activities (activity_id, activity_name) values (@id, @name)
                      insert into adm.activity_event (activity_id, event_type_id) values (@id, 1)",
                new SqlParameter("@id", activityId), new SqlParameter("@name", name), new SqlParameter("@cs", DDLService.GetDefaultConnectionString()));
            ActivityEventManager manager = new ActivityEventManager();
            // The task is created before try so that finally can delete it even if saving fails.
            // Its Id is set by SaveTask.
            Task task = new Task { Name = name, Type = TaskType.SqlScript, Command = "select @code", RepositoryId = repositoryId, Parameters = new List<TaskParameter>() };
            try
            {
                task.Parameters.Add(new TaskParameter("@code", 1, "{Test.Code}", ParameterType.Variable, ActivityEvents.DataType.Number));
                // The activity has exactly one event row, inserted above, and the task is saved
                // under it.
                manager.SaveTask(manager.GetActivityEventsByActivityId(activityId).Single().Id, task);

                ProcessEvent.RaiseEvent(name, "OnBegin", new Dictionary<string, object> { { "{Test.Code}", 0 } });
                ActivityEventCancelledException cancelled = Assert.Throws<ActivityEventCancelledException>(() =>
                    ProcessEvent.RaiseEvent(name, "OnBegin", new Dictionary<string, object> { { "{Test.Code}", -1 } }));
                Assert.Equal(name, cancelled.Task.Name);
            }
            finally
            {
                // The task goes before the event and activity rows it was saved under.
                manager.DeleteTask(task.Id);
                Execute(@"delete from adm.activity_event where activity_id = @id delete from adm.activities where activity_id = @id
                          delete from mdm.[_repository] where repository_id = @id", new SqlParameter("@id", activityId));
            }
        }
    }
}
