/*
 * Loads and saves processing-task rows in dbo.cfg_processing_tasks, opening a new SQL connection
 * for each call from the connection string given at construction. Every read uses the same column
 * list and turns each row into an object through CreateProcessingTask. Lookup by name and the full
 * list return only enabled rows, while lookup by id returns any row. Saving never edits a row in
 * place: it disables the enabled row with the same name and inserts a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class ProcessingTaskAdmin
    {
        private string connectionString;

        private const string SelectSql = "select task_id, name, task_name, decryption_key from dbo.cfg_processing_tasks ";

        public ProcessingTaskAdmin(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no enabled row has this name. If several enabled rows share the name,
        /// only the first row the reader returns is used.
        /// </summary>
        public ProcessingTask GetTask(string name)
        {
            ProcessingTask task = null;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(SelectSql + " where name = @name and enabled = 1", connection))
                {
                    connection.Open();
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            task = CreateProcessingTask(reader);
                        }
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// Ignores the enabled flag, so the ids of rows that SetTask disabled can still be looked
        /// up. Returns null when the id is absent.
        /// </summary>
        public ProcessingTask GetTaskById(int id)
        {
            ProcessingTask task = null;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(SelectSql + " where task_id = @task_id", connection))
                {
                    connection.Open();
                    command.Parameters.Add("@task_id", SqlDbType.Int).Value = id;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            task = CreateProcessingTask(reader);
                        }
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// Returns an empty list, not null, when no rows are enabled.
        /// </summary>
        public List<ProcessingTask> GetTasks()
        {
            List<ProcessingTask> taskList = new List<ProcessingTask>();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(SelectSql + " where enabled = 1", connection))
                {
                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            taskList.Add(CreateProcessingTask(reader));
                        }
                    }
                }
            }

            return taskList;
        }

        /// <summary>
        /// Runs one batch that disables the current enabled row with this name, inserts the new row
        /// as enabled, then selects scope_identity(), so the reader's first result set holds the
        /// new id. That id is written back onto task and returned. For example, saving a task while
        /// id 7 is enabled under its name leaves 7 disabled and returns the new id. GetTask by name
        /// then finds the new row, and GetTaskById(7) still finds the old one.
        /// </summary>
        public int SetTask(ProcessingTask task)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                update dbo.cfg_processing_tasks set enabled = 0 where name = @name and enabled = 1

                insert into dbo.cfg_processing_tasks (name, task_name, decryption_key, enabled)
                values (@name, @task_name, @decryption_key, 1)
                
                select scope_identity() as task_id", connection))
                {
                    connection.Open();
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = task.Name;
                    command.Parameters.Add("@task_name", SqlDbType.NVarChar).Value = task.TaskName;
                    // A task whose TaskName is "Decrypt" must be a DecryptionProcessingTask, or
                    // the cast throws InvalidCastException.
                    if ("Decrypt" == task.TaskName)
                    {
                        DecryptionProcessingTask decryptTask = (DecryptionProcessingTask)task;
                        command.Parameters.Add("@decryption_key", SqlDbType.NVarChar).Value = decryptTask.Key;
                    }
                    else
                    {
                        command.Parameters.Add("@decryption_key", SqlDbType.NVarChar).Value = "";
                    }

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // scope_identity() comes back as a SQL numeric value, which is why
                            // Convert.ToInt32 is used instead of a direct cast.
                            task.Id = Convert.ToInt32(reader["task_id"]);
                        }
                    }
                }
            }

            return task.Id;
        }

        /// <summary>
        /// The task_name column chooses the type. For rows that are not "Decrypt", the
        /// decryption_key column is read but not used.
        /// </summary>
        private static ProcessingTask CreateProcessingTask(SqlDataReader reader)
        {
            string taskName = Convert.ToString(reader["task_name"]);
            switch (taskName)
            {
                case "Decrypt":
                    return new DecryptionProcessingTask(
                        Convert.ToInt32(reader["task_id"]),
                        Convert.ToString(reader["name"]),
                        Convert.ToString(reader["decryption_key"]));
                default:
                    return new ProcessingTask(
                        Convert.ToInt32(reader["task_id"]),
                        Convert.ToString(reader["name"]),
                        taskName);
            }
        }
    }
}
