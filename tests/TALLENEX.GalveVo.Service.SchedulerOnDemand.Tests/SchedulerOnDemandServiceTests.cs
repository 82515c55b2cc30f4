/*
 * Tests the on-demand scheduler as the web site calls it. Requests without an id are rejected
 * without a database. The queue test needs a database: it queues a composition worker and reads it
 * back through the workflow engine with its metadata. It then drives the worker's state by direct
 * SQL, checks the status the service reports for each state, and finally deletes every row it
 * created.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Service.SchedulerOnDemand.Tests
{
    /// <summary>
    /// The on-demand scheduler as the web site (027 ctlComposition) calls it in process. Every job goes through the
    /// work queue, so it has no job without the database; the request checks run without it. The queue tests need
    /// stubs/SqlServer/start.sh and database/create.sh (README, "The database"); App.config holds DefaultConnectionString.
    /// </summary>
    public class SchedulerOnDemandServiceTests
    {
        [Fact]
        public void RequestsWithoutAnIdAreRejected()
        {
            SchedulerOnDemandService service = new SchedulerOnDemandService();

            // Id 0 counts as missing, and a null request is refused as well.
            Assert.Throws<ArgumentNullException>(() => service.SetCompositionWorker(new SetCompositionWorkerRequest { CompositionId = 0, CompositionName = "c" }));
            Assert.Throws<ArgumentNullException>(() => service.CheckWorkerStatus(new CheckWorkerStatusRequest { WorkerId = 0 }));
            Assert.Throws<ArgumentNullException>(() => service.AdvanceLatestToMatching(null));
        }

        private static void Execute(string sql, int workerId, string state = "")
        {
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@state", state);
                command.Parameters.AddWithValue("@id", workerId);
                command.ExecuteNonQuery();
            }
        }

        private static void SetState(int workerId, string state)
        {
            // Writes the queue state directly, bypassing the workflow engine, so the status
            // mapping can be checked state by state.
            Execute("update adm.workers set [state] = @state where worker_id = @id", workerId, state);
        }

        // The worker waits in the Composition activity with its metadata, where the composition program takes it,
        // and its status follows the queue's state; the test's worker is deleted at the end.
        [Fact]
        public void CompositionWorkerIsQueuedAndItsStatusFollowsTheQueue()
        {
            SchedulerOnDemandService service = new SchedulerOnDemandService();
            // "t" plus 12 hex characters gives a name no other worker is likely to have.
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);

            SetCompositionWorkerResponse response = service.SetCompositionWorker(new SetCompositionWorkerRequest { CompositionId = 42, CompositionName = name, CompositionNote = "on demand" });
            // Exactly one worker is expected. Its id is taken before the try so the cleanup knows
            // which rows to delete.
            int workerId = response.WorkerIds.Single();
            try
            {
                Assert.Equal("0", response.ResponseCode);
                // The new worker is found among the Composition activity's waiting workers by its
                // id.
                Worker queued = Workflow.CreateWorkflow(DDLService.GetDefaultConnectionString(), null).GetWorkers("Composition", WorkState.Waiting).Single(w => w.Id == workerId);
                Assert.Equal(name, queued.Name);
                WorkerMetadata metadata = queued.GetMetadata("composition_information", "");
                // The composition id comes back as a long, so 42L is compared and not 42.
                Assert.Equal(42L, metadata.Attributes.Single(a => a.Name == "composition_id").Value);
                Assert.Equal("on demand", metadata.Attributes.Single(a => a.Name == "note").Value);

                Func<WorkerStatus> status = () => service.CheckWorkerStatus(new CheckWorkerStatusRequest { WorkerId = workerId }).WorkerStatus;
                // The mapping traced here: freshly waiting gives Inconclusive, ProcessingSucceeded
                // gives Success, ProcessingFailed gives Failed, and Halt gives None.
                Assert.Equal(WorkerStatus.Inconclusive, status());
                SetState(workerId, "ProcessingSucceeded");
                Assert.Equal(WorkerStatus.Success, status());
                SetState(workerId, "ProcessingFailed");
                Assert.Equal(WorkerStatus.Failed, status());
                SetState(workerId, "Halt");
                Assert.Equal(WorkerStatus.None, status());
            }
            finally
            {
                // Rows go from the innermost out: attribute values, then attributes, then
                // metadata, then the worker. Each step reaches its rows through the worker id.
                Execute(@"delete from adm.worker_metadata_attribute_values where attribute_id in (select a.attribute_id from adm.worker_metadata_attributes a
                              join adm.worker_metadata m on m.metadata_id = a.metadata_id where m.worker_id = @id)
                          delete from adm.worker_metadata_attributes where metadata_id in (select metadata_id from adm.worker_metadata where worker_id = @id)
                          delete from adm.worker_metadata where worker_id = @id
                          delete from adm.workers where worker_id = @id", workerId);
            }
        }
    }
}
