/*
 * Stores workflow workers as rows of adm.workers and reads them back by activity, state and start
 * time. AddWorker inserts a row and writes the new identity into the passed Worker. The read
 * methods open their own connection per call and build Workers that carry a WorkerMetadataAdmin on
 * the same connection string. UpdateWorker writes activity, state and start time back through the
 * adm.update_worker procedure. AddWorker and the reads turn states into text through
 * stateExpressions, and GetTodaysWorkers parses the text back with Enum.Parse. A StartTime of
 * DateTime.MinValue stands for a NULL start_time in both directions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Collections.Generic;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class DBWorkflowQueue: IWorkflowQueue
    {
        /// <summary>
        /// Maps each WorkState to the text stored in the state column; reads filter on these exact
        /// strings, so changing one strands rows already saved under the old text. The texts are
        /// the member names, as UpdateWorker saves them and GetTodaysWorkers and other parts'
        /// queries (state='ProcessingSucceeded') read them.
        /// </summary>
        private static readonly Dictionary<WorkState, string> stateExpressions = new Dictionary<WorkState, string>
        {
            { WorkState.Waiting, "Waiting" },
            { WorkState.InProcess, "InProcess" },
            { WorkState.ProcessingSucceeded, "ProcessingSucceeded" },
            { WorkState.ProcessingFailed, "ProcessingFailed" },
            { WorkState.Expired, "Expired" },
            { WorkState.Reschedule, "Reschedule" },
            { WorkState.Halt, "Halt" },
            { WorkState.AdHocDataProcessingCancelled, "AdHocDataProcessingCancelled" }
        };
        /// <summary>
        /// Used by the methods that open their own connection and handed to each
        /// WorkerMetadataAdmin they create; AddWorker works on the caller's connection instead.
        /// </summary>
        private string connectionString;

        public DBWorkflowQueue(string connectionString)
        {
            this.connectionString = connectionString;
        }

        #region IWorkflowQueue Members

        /// <summary>
        /// The caller owns sqlConnection: a closed one is opened here but not closed. With a
        /// caller's transaction the insert joins it, and commit or rollback is left to the caller.
        /// With null, a local transaction is begun, committed on success, and rolled back on any
        /// failure before the exception is rethrown.
        /// </summary>
        public void AddWorker(SqlConnection sqlConnection, SqlTransaction sqlTransaction, Worker worker)
        {
            if (sqlConnection.State == ConnectionState.Closed)
                sqlConnection.Open();

            // The trailing select returns the new identity in the same batch, so one ExecuteReader
            // both inserts the row and yields the id.
            using (SqlCommand command = new SqlCommand(
                @"
                insert into adm.workers
                    (worker_name, current_activity, [state], start_time) 
                values
                    (@worker_name, @current_activity, @state, @start_time)
                select @@identity as worker_id
                "
                , sqlConnection))
            {
                SqlTransaction transaction = null;
                command.Transaction = sqlTransaction ?? (transaction = sqlConnection.BeginTransaction("Adding Worker"));

                try
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@current_activity", worker.CurrentActivity);
                    command.Parameters.AddWithValue("@worker_name", worker.Name);
                    command.Parameters.AddWithValue("@state", ConvertStatusToString(worker.Status));
                    // DateTime.MinValue means no start time and is saved as NULL; the reads map
                    // NULL back to MinValue.
                    object startTime = worker.StartTime == DateTime.MinValue ? DBNull.Value : (object)worker.StartTime;
                    command.Parameters.Add("@start_time", SqlDbType.DateTime).Value = startTime;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // The id is written into the passed Worker, so a caller such as
                        // Workflow.AddNewWorker can use worker.Id right after this returns.
                        if (reader.Read())
                            worker.Id = Convert.ToInt32(reader["worker_id"], CultureInfo.InvariantCulture);
                        else
                            throw new InvalidOperationException("Failed to get worker ID");
                    }

                    if (transaction != null)
                        transaction.Commit();
                }
                catch (Exception)
                {
                    if (transaction != null)
                        transaction.Rollback();
                    throw;
                }
                finally
                {
                    if (transaction != null)
                        transaction.Dispose();
                }
            }
        }

        public Worker GetNextWorker(string activityName)
        {
            return GetNextWorker(activityName, DateTime.MinValue);
        }

        /// <summary>
        /// Returns the lowest-numbered Waiting worker of the activity whose start time is unset or
        /// not earlier than afterTime, or null when none matches. It only reads;
        /// Workflow.GetNextWorker marks the worker InProcess. Example: row 5 starts before
        /// afterTime and row 7 has a NULL start, so worker 7 is returned, because row 5 fails the
        /// time test and NULL passes.
        /// </summary>
        public Worker GetNextWorker(string activityName, DateTime afterTime)
        {
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                string sql =
                    @"
                select top 1 w.worker_id, w.worker_name, w.start_time
                from adm.workers w
                where w.current_activity = @current_activity
                and w.state = @state
                and (w.start_time is null or w.start_time >= @after_time)
                order by w.worker_id";
                using (SqlCommand command = new SqlCommand(sql, sqlConnection))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.Add(new SqlParameter("@current_activity", SqlDbType.NVarChar)).Value = activityName;
                    command.Parameters.Add(new SqlParameter("@state", SqlDbType.NVarChar)).Value = ConvertStatusToString(WorkState.Waiting);
                    // DateTime.MinValue (year 1) lies below the SQL datetime range, which starts
                    // at 1753-01-01, so it is swapped for SqlDateTime.MinValue. That bound lets
                    // every non-null start_time pass the filter.
                    if (afterTime == DateTime.MinValue) afterTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    command.Parameters.Add("@after_time", SqlDbType.DateTime).Value = afterTime;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            DateTime startTime;
                            if (Convert.IsDBNull(reader["start_time"]))
                                startTime = DateTime.MinValue;
                            else
                                startTime = Convert.ToDateTime(reader["start_time"]);
                            // The where clause already fixes the state as Waiting, so the state
                            // column is not read.
                            return new Worker(Convert.ToInt32(reader["worker_id"], CultureInfo.InvariantCulture), Convert.ToString(reader["worker_name"]), activityName, WorkState.Waiting, new WorkerMetadataAdmin(this.connectionString), startTime);
                        }
                        else
                            return null;
                    }
                }
            }
        }

        public System.Collections.Generic.ICollection<Worker> GetWaitingWorkers(string activityName)
        {
            return GetWorkers(activityName, WorkState.Waiting, DateTime.MinValue);
        }

        public System.Collections.Generic.ICollection<Worker> GetWaitingWorkers(string activityName, DateTime afterTime)
        {
            return GetWorkers(activityName, WorkState.Waiting, afterTime);
        }

        public System.Collections.Generic.ICollection<Worker> GetWorkers(string activityName, WorkState state)
        {
            return GetWorkers(activityName, state, DateTime.MinValue);
        }

        /// <summary>
        /// Uses the same filter and order as GetNextWorker, but for any state, and returns all
        /// matches. The result is an empty list, not null, when nothing matches.
        /// </summary>
        public System.Collections.Generic.ICollection<Worker> GetWorkers(string activityName, WorkState state, DateTime afterTime)
        {
            System.Collections.Generic.List<Worker> workers = new System.Collections.Generic.List<Worker>();
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                string sql =
                    @"
                select w.worker_id, w.worker_name, w.start_time
                from adm.workers w
                where w.current_activity = @current_activity
                and w.state = @state
                and (w.start_time is null or w.start_time >= @after_time)
                order by w.worker_id";
                using (SqlCommand command = new SqlCommand(sql, sqlConnection))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@current_activity", activityName);
                    command.Parameters.AddWithValue("@state", ConvertStatusToString(state));
                    if (afterTime == DateTime.MinValue) afterTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    command.Parameters.Add("@after_time", SqlDbType.DateTime).Value = afterTime;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DateTime startTime;
                            if (Convert.IsDBNull(reader["start_time"]))
                                startTime = DateTime.MinValue;
                            else
                                startTime = Convert.ToDateTime(reader["start_time"]);
                            // The activity and state come from the arguments rather than the row,
                            // because the where clause guarantees they match.
                            Worker worker = new Worker(Convert.ToInt32(reader["worker_id"], CultureInfo.InvariantCulture), Convert.ToString(reader["worker_name"]), activityName, state, new WorkerMetadataAdmin(this.connectionString), startTime);
                            workers.Add(worker);
                        }
                    }
                }
            }
            return workers;
        }

        /// <summary>
        /// Lists workers of every activity and state whose creation_date falls on the database
        /// server's current calendar day, oldest first. datediff(day, ...) counts day boundaries,
        /// so a row created at 23:59 yesterday gives 1 and is excluded even a minute later, while
        /// one from 00:01 today gives 0.
        /// </summary>
        public ICollection<Worker> GetTodaysWorkers()
        {
            List<Worker> workers = new List<Worker>();
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                string sql =
                    @"
                select w.worker_id, w.worker_name, w.current_activity, w.state, w.start_time
                from adm.workers w
                where datediff(day, w.creation_date, getdate()) = 0
                order by w.creation_date";
                using (SqlCommand command = new SqlCommand(sql, sqlConnection))
                {
                    command.CommandType = CommandType.Text;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DateTime startTime;
                            if (Convert.IsDBNull(reader["start_time"]))
                                startTime = DateTime.MinValue;
                            else
                                startTime = Convert.ToDateTime(reader["start_time"]);
                            // The state column holds the texts from stateExpressions, which
                            // are the enum names ConvertToStatus parses.
                            Worker worker = new Worker(Convert.ToInt32(reader["worker_id"], CultureInfo.InvariantCulture), Convert.ToString(reader["worker_name"]), Convert.ToString(reader["current_activity"]), ConvertToStatus(reader["state"]), new WorkerMetadataAdmin(this.connectionString), startTime);
                            workers.Add(worker);
                        }
                    }
                }
            }
            return workers;
        }

        /// <summary>
        /// Returns true when the first value of adm.update_worker's first result row is above zero,
        /// and false otherwise. A procedure that returns no result set gives null, which
        /// Convert.ToInt32 turns into 0, so the method returns false. Any exception is logged
        /// through LoggingManager and rethrown unchanged.
        /// </summary>
        public bool UpdateWorker(Worker worker)
        {
            try
            {
                using (SqlConnection dbConn = new SqlConnection(connectionString))
                {
                    dbConn.Open();
                    using (SqlCommand dbCmd = new SqlCommand("adm.update_worker", dbConn))
                    {
                        dbCmd.CommandType = CommandType.StoredProcedure;
                        dbCmd.Parameters.Add("@current_activity", SqlDbType.NVarChar).Value = worker.CurrentActivity;
                        dbCmd.Parameters.Add("@worker_id", SqlDbType.BigInt).Value = worker.Id;
                        dbCmd.Parameters.Add("@state", SqlDbType.NVarChar).Value = worker.Status;
                        if (worker.StartTime == DateTime.MinValue)
                            dbCmd.Parameters.Add("@start_time", SqlDbType.DateTime).Value = DBNull.Value;
                        else
                            dbCmd.Parameters.Add("@start_time", SqlDbType.DateTime).Value = worker.StartTime;
                        int rowsAffected = Convert.ToInt32(dbCmd.ExecuteScalar());
                        if (rowsAffected > 0)
                            return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Throws for a WorkState with no entry in stateExpressions, such as a number cast to the
        /// enum, so no unmapped text reaches a query.
        /// </summary>
        private static string ConvertStatusToString(WorkState workState)
        {
            if (DBWorkflowQueue.stateExpressions.ContainsKey(workState))
                return DBWorkflowQueue.stateExpressions[workState];
            throw new InvalidOperationException("Invalid work state.");
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for text that names no
        /// WorkState. Such text in any row makes GetTodaysWorkers fail as a whole.
        /// </summary>
        private static WorkState ConvertToStatus(object status)
        {
            string statusName = Convert.ToString(status);
            return (WorkState)Enum.Parse(typeof(WorkState), statusName);
        }

        /// <summary>
        /// Runs one text statement on its own connection, which the using block closes even when
        /// ExecuteNonQuery throws.
        /// </summary>
        private void RunNonQuerySql(string sql, SqlParameter[] parameters)
        {
            using (SqlConnection sqlConnection = new SqlConnection(this.connectionString))
            {
                sqlConnection.Open();
                using (SqlCommand command = new SqlCommand(sql, sqlConnection))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddRange(parameters);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
