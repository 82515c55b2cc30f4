/*
 * Moves workers through the activities of an ActivityMap, using an IWorkflowQueue for worker rows
 * and a WorkerMetadataAdmin for their metadata. Callers add workers, take them per activity, and
 * report status back. A ProcessingSucceeded report moves the worker to the map's next activity as
 * Waiting, so it appears in that activity's queue. CreateWorkflow builds the database-backed parts
 * on one connection string.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class Workflow : IWorkflow
    {
        private IWorkflowQueue queue;
        private ExecutionEngine logicEngine;
        private string workflowConnectionString;
        /// <summary>
        /// This connection is the one given to CreateWorkflow; when none was given it comes from
        /// DDLService each time it is read.
        /// </summary>
        private string connectionString { get { return workflowConnectionString ?? DDLService.GetDefaultConnectionString(); } }

        public Workflow(IWorkflowQueue workerQueue, ActivityMap map, ExecutionEngine engine, WorkerMetadataAdmin workerAdmin)
        {
            this.queue = workerQueue;
            this.ActivityMap = map;
            this.logicEngine = engine;
            this.MetadataAdmin = workerAdmin;
        }

        #region IWorkflow Members

        public ActivityMap ActivityMap { get; private set;}

        public WorkerMetadataAdmin MetadataAdmin { get; private set; }

        public static IWorkflow CreateWorkflow(string connectionString, ExecutionEngine logicEngine)
        {
            ActivityMap activityMap = ActivityMap.CreateActivityMap(connectionString);
            Workflow workflow = new Workflow(new DBWorkflowQueue(connectionString), activityMap, logicEngine, new WorkerMetadataAdmin(connectionString));
            workflow.workflowConnectionString = connectionString;
            return workflow;
        }

        /// <summary>
        /// The worker is saved as InProcess before it is returned, as IWorkflow promises, so the
        /// next poll of the activity does not hand it out again.
        /// </summary>
        public Worker GetNextWorker(string activityName)
        {
            Worker worker = queue.GetNextWorker(activityName);
            if (worker != null)
            {
                worker.Status = WorkState.InProcess;
                queue.UpdateWorker(worker);
            }
            return worker;
        }

        /// <summary>
        /// Only reads Waiting workers; unlike GetNextWorker it marks none InProcess, so two callers
        /// can receive the same workers.
        /// </summary>
        public ICollection<Worker> GetAvailableWorkers(string activityName)
        {
            return GetAvailableWorkers(activityName, DateTime.MinValue);
        }

        public ICollection<Worker> GetAvailableWorkers(string activityName, DateTime afterTime)
        {
            return queue.GetWaitingWorkers(activityName, afterTime);
        }

        public ICollection<Worker> GetWorkers(string activityName, WorkState state)
        {
            return queue.GetWorkers(activityName, state);
        }

        public void AddNewWorker(Worker worker)
        {
            AddNewWorker(worker, null);
        }

        /// <summary>
        /// Adds the worker row and its metadata in one transaction on one connection, so a metadata
        /// failure also drops the worker row. The exception skips Commit, and disposing the
        /// uncommitted transaction rolls it back. AddWorker must run first because it sets
        /// worker.Id, which the metadata rows reference.
        /// </summary>
        public void AddNewWorker(Worker worker, WorkerMetadata metadata)
        {
            using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(this.connectionString))
            {
                sqlConnection.Open();
                using (System.Data.SqlClient.SqlTransaction sqlTransaction = sqlConnection.BeginTransaction("Add New Worker"))
                {
                    queue.AddWorker(sqlConnection, sqlTransaction, worker);
                    if (metadata != null)
                        MetadataAdmin.AddMetadata(sqlConnection, sqlTransaction, worker.Id, metadata);
                    sqlTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Saves the worker first and returns that save's result. On ProcessingSucceeded a second
        /// save then moves the worker on, and that result is not returned.
        /// </summary>
        public bool UpdateWorkerStatus(Worker worker, long batchId)
        {
            bool updateStatus = queue.UpdateWorker(worker);
            if (worker.Status == WorkState.ProcessingSucceeded)
            {
                ActivityCompleted(worker, batchId);
            }
            return updateStatus;
        }

        #endregion

        public ICollection<Worker> GetTodaysWorkers()
        {
            return queue.GetTodaysWorkers();
        }

        private void ActivityCompleted(Worker worker, long batchId)
        {
            MoveWorkerToNextActivity(worker);
        }

        /// <summary>
        /// When the map names a next activity, the worker is saved again there as Waiting. When the
        /// name is null or empty, the worker stays ProcessingSucceeded at its current activity, as
        /// UpdateWorkerStatus saved it.
        /// </summary>
        private void MoveWorkerToNextActivity(Worker worker)
        {
            string newActivityName = this.ActivityMap.NextActivity(worker);
            if(!string.IsNullOrEmpty(newActivityName))
            {
                worker.CurrentActivity = newActivityName;
                worker.Status = WorkState.Waiting;
                queue.UpdateWorker(worker);
            }
        }
    }
}
