/*
 * Holds one queue row's id, name, activity, state and start time, plus the WorkerMetadataAdmin
 * used to load its metadata. The short constructors make a Waiting worker with id 0 and no admin;
 * AddWorker later sets its real id. The queue's reads use the full constructor and attach an
 * admin.
 */
using System;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class Worker
    {
        public Worker(int id, string workItemName, string currentActivity, WorkState state, WorkerMetadataAdmin admin, DateTime startTime)
        {
            if (workItemName == null)
                throw new ArgumentNullException("workItemName");
            if (currentActivity == null)
                throw new ArgumentNullException("currentActivity");

            this.Id = id;
            this.Name = workItemName;
            this.CurrentActivity = currentActivity;
            this.Status = state;
            this.MetadataAdmin = admin;
            this.StartTime = startTime;
        }

        public Worker(string workItemName, string currentActivity)
            : this(0, workItemName, currentActivity, WorkState.Waiting, null, DateTime.MinValue)
        {
        }

        public Worker(string workItemName, string currentActivity, DateTime startTime)
            : this(0, workItemName, currentActivity, WorkState.Waiting, null, startTime)
        {
        }

        /// <summary>
        /// The copy shares the other worker's metadata admin, but its StartTime restarts at
        /// DateTime.MinValue, which the queue saves as no start time.
        /// </summary>
        public Worker(Worker other) : this(other.Id, other.Name, other.CurrentActivity, other.Status, other.MetadataAdmin, DateTime.MinValue) { }

        public int Id { get; set; }
        public string Name { get; private set; }
        public WorkState Status { get; set; }
        public string CurrentActivity { get; set; }
        public DateTime StartTime { get; set; }
        private WorkerMetadataAdmin MetadataAdmin { get; set; }
        

        /// <summary>
        /// Throws for a worker built without an admin; otherwise returns what the admin finds for
        /// this worker's Id.
        /// </summary>
        public WorkerMetadata GetMetadata(string group, string subgroup)
        {
            if (this.MetadataAdmin == null)
                throw new InvalidOperationException("Worker metadata admin has not been initialized.");

            return this.MetadataAdmin.GetMetadata(this, group, subgroup);
        }
    }
}
