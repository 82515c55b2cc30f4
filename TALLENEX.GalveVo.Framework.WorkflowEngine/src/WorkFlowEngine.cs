using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data.Common;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    /// <summary>
    /// Numeric values are explicit and likely persisted with the worker, so renumbering a member
    /// would change the meaning of stored states.
    /// </summary>
    public enum WorkState
    {
        /// <summary>
        /// Initial state for newly added workers; only workers here are returned as available or
        /// next.
        /// </summary>
        Waiting = 1,
        /// <summary>
        /// Set by GetNextWorker before it returns, so a fetched worker is not handed out twice.
        /// </summary>
        InProcess = 2,
        ProcessingSucceeded = 3,
        ProcessingFailed = 4,
        /// <summary>
        /// Reschedule, Expired and Halt are further states a worker can be given beyond the success
        /// and failure of processing.
        /// </summary>
        Reschedule = 5,
        Expired = 6,
        Halt = 7,
        /// <summary>
        /// Set by an activity when a task of one of its events returned the cancel code (-1), so the
        /// worker's processing was cancelled rather than failed.
        /// </summary>
        AdHocDataProcessingCancelled = 8
    }

    /// <summary>
    /// Workflow contract used by clients: adding workers, reading queues per activity and fetching
    /// the next worker to run.
    /// </summary>
    public interface IWorkflow
    {
        /// <summary>
        /// Represents all activities included in this workflow.
        /// No duplicate name for the root activities is allowed
        /// Use bi-directional (two-way) linking rather than unidirectinal (one-way linking)
        /// </summary>
        /// <remarks>All activities in the collection must be unique where the uniqueness is determined by the activity name</remarks>
        /// <exception cref="ApplicationException">Thrown when more than one activity is defined using the same activity name</exception>
        ActivityMap ActivityMap { get; }

        /// <summary>
        /// Used to add a worker to a the ?available? initial state. 
        /// The worker will be put in the waiting queue. 
        /// Data is considered to be available if the Worker.WorkAvailability is set to either AtWill or Scheduled.
        /// </summary>
        /// <param name="worker">The worker to be added</param>
        void AddNewWorker(Worker worker);

        /// <summary>
        /// Used to add a worker to a the ?available? initial state. 
        /// The worker will be put in the waiting queue. 
        /// Data is considered to be available if the Worker.WorkAvailability is set to either AtWill or Scheduled.
        /// </summary>
        /// <param name="worker">The worker to be added</param>
        /// <param name="metadata">The metadata information of the worker</param>
        void AddNewWorker(Worker worker, WorkerMetadata metadata);

        /// <summary>
        /// Used to retrieve all the ?available? workers for an activity.
        /// Workers are first ordered by WorkAvailability: Scheduled, AtWill, Unavailable, then by WaitingSince.
        /// This means that if there are wokers in Scheduled state, they will be executed first and they are executed in the same order as they are scheduled.
        /// If there is any worker in AtWill state, it will be executed next and in the same order as they were added.
        /// If there is any worker in Unavailable state, it will be executed last and in the same order as they were added.
        /// Note that if there is any AtWill or Unavailable workers in the queue, they will finally be processed because as the time
        /// passed, more and more Scheduled will become AtWill and eventually be processed.
        /// </summary>
        /// <remarks>The order is only returned based on the above drivers, not based on other attributes of the worker.</remarks>
        /// <param name="activityName">the activity under concern</param>
        /// <returns>A collection of workers representing all the availble workers </returns>
        ICollection<Worker> GetAvailableWorkers(string activityName);

        /// <summary>
        /// Used to retrieve workers currently in a state this method accepts.
        /// No ordering of the workers is done by this method.
        /// </summary>
        /// <param name="activityName">The activity under concern</param>
        /// <param name="state">The state of the workers</param>
        /// <returns>A collection of workers matching the activity and the state</returns>
        ICollection<Worker> GetWorkers(string activityName, WorkState state);
        
        /// <summary>
        /// Retrieves the next available worker.
        /// </summary>
        /// <param name="activityName">The activity under concern</param>
        /// <returns>The next available worker</returns>
        /// <remarks>
        /// Note that the state is changed to InProcess inside the function before return.
        /// If no worker is available, returns null.
        /// </remarks>
        Worker GetNextWorker(string activityName);

        /// <summary>
        /// The object that is used to administer the metadata. Used by the client GUI or the back-end service utility class
        /// </summary>
        WorkerMetadataAdmin MetadataAdmin { get; }

        /// <summary>
        /// Returns whether the update was applied; batchId ties the status change to a processing
        /// batch.
        /// </summary>
        bool UpdateWorkerStatus(Worker worker, long batchId);

        /// <summary>
        /// Used to retrieve a snapshot of all the workers created today (last 24 hours).
        /// </summary>
        /// <returns>A collection of workers representing all the workers created today</returns>
        ICollection<Worker> GetTodaysWorkers();
    }

    /// <summary>
    /// Storage-side queue contract; AddWorker takes the caller's connection and transaction so the
    /// insert can commit or roll back with other work in the same transaction.
    /// </summary>
    public interface IWorkflowQueue
    {
        /// <summary>
        /// Used to add the worker to the relevenat waiting queue.
        /// </summary>
        /// <param name="sqlConnection">Connection object</param>
        /// <param name="sqlTransaction">Transaction object</param>
        /// <param name="worker">The worker object that needs to be added</param>
        void AddWorker(SqlConnection sqlConnection, SqlTransaction sqlTransaction, Worker worker);

        /// <summary>
        /// Gets the earliers worker that is waiting to be processed after the time provided from the activity provided.
        /// The worker must have state WaitingForProcess and priority either or AsSoonAsPossible or must have StartTime to be less than or equal to the current time
        /// </summary>
        /// <param name="activityName">The name of the activity to search the worker for</param>
        /// <param name="afterTime">The waiting time of the worker must be greater than this time</param>
        /// <returns>The Worker that is the next available one based on the criteria specified</returns>
        Worker GetNextWorker(string activityName, DateTime afterTime);
        /// <summary>
        /// Overload without a time bound; the afterTime filter does not apply here.
        /// </summary>
        Worker GetNextWorker(string activityName);
        /// <summary>
        /// Gets the workers that is waiting to be processed after the time provided from the activity provided.
        /// The workers must have state WaitingForProcess and priority either or AsSoonAsPossible or must have StartTime to be less than or equal to the current time
        /// </summary>
        /// <param name="activityName">The name of the activity to search the workers for</param>
        /// <param name="afterTime">The waiting time of the worker must be greater than this time</param>
        /// <returns>A Collection of workers that is satisfying the criteria</returns>
        ICollection<Worker> GetWaitingWorkers(string activityName, DateTime afterTime);
        /// <summary>
        /// Overload without a time bound; returns every waiting worker of the activity that meets
        /// the availability rules.
        /// </summary>
        ICollection<Worker> GetWaitingWorkers(string activityName);

        /// <summary>
        /// Used to get the workers based on the supplied activityName and state
        /// </summary>
        /// <param name="activityName">The activity to which the workers are registered to</param>
        /// <param name="state">The current state of the workers</param>
        /// <returns>The collection of workers based on the supplied criteria</returns>
        ICollection<Worker> GetWorkers(string activityName, WorkState state);

        /// <summary>
        /// Same as GetWorkers by state, additionally restricted to workers whose waiting time is
        /// later than afterTime.
        /// </summary>
        ICollection<Worker> GetWorkers(string activityName, WorkState state, DateTime afterTime);
        
        /// <summary>
        /// Used to update the worker information in the queue.
        /// </summary>
        /// <param name="worker">The Worker whose updated information needs to be updated in the queueing system</param>
        bool UpdateWorker(Worker worker);

        /// <summary>
        /// Used to retrieve a snapshot of all the workers created today (last 24 hours).
        /// </summary>
        /// <returns>A collection of workers representing all the workers created today</returns>
        ICollection<Worker> GetTodaysWorkers();
    }
}
