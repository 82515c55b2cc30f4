/*
 * Loads a single Activity row by id from adm.activities, opening and disposing its own connection
 * on each call, and returns null when no row matches.
 */
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    public class ActivityHelper
    {
        public static Activity GetActivityById(Int32 activityId)
        {
            Activity result = null;
            const String query = @"SELECT activity_id, activity_name FROM adm.activities WHERE activity_id = @activityId";

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.Add("@activityId", SqlDbType.Int).Value = activityId;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Column positions are looked up once before reading, so the typed getters
                        // below index by ordinal rather than by name.
                        int activityIdPosition = reader.GetOrdinal("activity_id");
                        int activityNamePosition = reader.GetOrdinal("activity_name");

                        // Only the first row is read, since activity_id is expected to identify at
                        // most one row; activity_name must be non-NULL, or GetString throws.
                        if (reader.Read())
                        {
                            result = new Activity();
                            result.ActivityId = reader.GetInt32(activityIdPosition);
                            result.ActivityName = reader.GetString(activityNamePosition);
                        }
                    }
                }
            }

            return result;
        }
    }
}
