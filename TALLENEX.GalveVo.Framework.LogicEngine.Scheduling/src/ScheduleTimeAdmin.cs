/*
 * Loads and saves schedule-time rows in dbo.cfg_schedule_times, opening a new SQL connection for
 * each call. Every read goes through CreateScheduleDetails, which returns a plain ScheduleDetails
 * when end_time is NULL and a RetryScheduleDetails otherwise. SetTime writes end_time and
 * retry_interval only for the retry subtype, so the subtype survives being saved and loaded again.
 * Lookup by name and the full list see only enabled rows, while lookup by id sees any row. Saving
 * disables the enabled row with the same name and inserts a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class ScheduleTimeAdmin
    {
        private string connectionString;

        private const string SelectSql = "select time_id, name, time_zone, start_time, end_time, retry_interval from dbo.cfg_schedule_times ";

        public ScheduleTimeAdmin(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no enabled row has this name. If several enabled rows share the name,
        /// the first one read is used.
        /// </summary>
        public ScheduleDetails GetTimeInfo(string name)
        {
            ScheduleDetails details = null;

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
                            details = CreateScheduleDetails(reader);
                        }
                    }
                }
            }

            return details;
        }

        /// <summary>
        /// Ignores the enabled flag, so rows that an earlier SetTime disabled are still found.
        /// Returns null for an unknown id.
        /// </summary>
        public ScheduleDetails GetTimeInfoById(int id)
        {
            ScheduleDetails details = null;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(SelectSql + " where time_id = @time_id", connection))
                {
                    connection.Open();
                    command.Parameters.Add("@time_id", SqlDbType.Int).Value = id;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            details = CreateScheduleDetails(reader);
                        }
                    }
                }
            }

            return details;
        }

        /// <summary>
        /// Returns an empty list, not null, when no rows are enabled.
        /// </summary>
        public List<ScheduleDetails> GetTimes()
        {
            List<ScheduleDetails> detailsList = new List<ScheduleDetails>();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(SelectSql + " where enabled = 1", connection))
                {
                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            detailsList.Add(CreateScheduleDetails(reader));
                        }
                    }
                }
            }

            return detailsList;
        }

        /// <summary>
        /// A single batch disables the enabled row of the same name, inserts the new row as
        /// enabled, and selects scope_identity(), which becomes time.Id and the return value.
        /// RunTime must fall within the SQL datetime range, which starts in 1753, or the parameter
        /// cannot be sent.
        /// </summary>
        public int SetTime(ScheduleDetails time)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                update dbo.cfg_schedule_times set enabled = 0 where name = @name and enabled = 1

                insert into dbo.cfg_schedule_times (name, time_zone, start_time, end_time, retry_interval, enabled)
                values (@name, @time_zone, @start_time, @end_time, @retry_interval, 1)
                
                select scope_identity() as time_id", connection))
                {
                    connection.Open();
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = time.Name;
                    command.Parameters.Add("@time_zone", SqlDbType.NVarChar).Value = time.TimeZone;
                    command.Parameters.Add("@start_time", SqlDbType.DateTime).Value = time.RunTime;
                    // Both columns start as NULL, so a plain ScheduleDetails is stored without
                    // retry data and is read back as a plain ScheduleDetails.
                    command.Parameters.Add("@end_time", SqlDbType.DateTime).Value = DBNull.Value;
                    command.Parameters.Add("@retry_interval", SqlDbType.Int).Value = DBNull.Value;
                    // For example, a RetryScheduleDetails with RetryInterval 15 stores its EndTime
                    // and 15. Because end_time is then not NULL, reading the row yields a
                    // RetryScheduleDetails with RetryInterval 15.
                    if (time is RetryScheduleDetails)
                    {
                        RetryScheduleDetails retryTime = (RetryScheduleDetails)time;
                        command.Parameters["@end_time"].Value = retryTime.EndTime;
                        command.Parameters["@retry_interval"].Value = retryTime.RetryInterval;
                    }

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // scope_identity() returns a SQL numeric value, so Convert.ToInt32
                            // performs the conversion.
                            time.Id = Convert.ToInt32(reader["time_id"]);
                        }
                    }
                }
            }

            return time.Id;
        }

        /// <summary>
        /// The NULL state of end_time alone decides the subtype. A row with an end_time but a NULL
        /// retry_interval makes Convert.ToByte throw, and so does a stored interval above 255.
        /// </summary>
        private ScheduleDetails CreateScheduleDetails(SqlDataReader reader)
        {
            if (Convert.IsDBNull(reader["end_time"]))
            {
                return new ScheduleDetails(
                    Convert.ToInt32(reader["time_id"]),
                    Convert.ToString(reader["name"]),
                    Convert.ToDateTime(reader["start_time"]),
                    Convert.ToString(reader["time_zone"]));
            }
            return new RetryScheduleDetails(
                Convert.ToInt32(reader["time_id"]),
                Convert.ToString(reader["name"]),
                Convert.ToDateTime(reader["start_time"]),
                Convert.ToDateTime(reader["end_time"]),
                Convert.ToByte(reader["retry_interval"]),
                Convert.ToString(reader["time_zone"]));
        }
    }
}
