/*
 * Builds an in-memory lookup from workflow activity names to their descriptions, loaded from a
 * database query that pairs each activity with its successor, and answers which activity follows a
 * worker's current one. CreateActivityMap fetches the rows, LoadActivities adds each row to the
 * map, and NextActivity reads the dictionary only for workers whose processing succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class ActivityMap
    {
        /// <summary>
        /// Keyed by activity name; Dictionary.Add throws ArgumentException on a repeated name, so
        /// an activity with two relationship rows fails the load.
        /// </summary>
        private readonly Dictionary<string,ActivityDescription> activityList = new Dictionary<string, ActivityDescription>();

        public ActivityMap()
        {
        }

        public ActivityDescription this[string activityName]
        {
            get
            {
                // An unknown name throws KeyNotFoundException rather than returning null.
                return activityList[activityName];
            }
        }

        public static ActivityMap CreateActivityMap(string connectionString)
        {
            using (DataSet activityMap = RetriveActivityMap(connectionString))
            {
                var map = new ActivityMap();
                // Only the first table is read; the DataSet is disposed once the descriptions are
                // built.
                LoadActivities(map, activityMap.Tables[0]);
                return map;
            }
        }

        public void AddActivity(ActivityDescription newActivity)
        {
            activityList.Add(newActivity.Name, newActivity);
        }

        public string NextActivity(Worker worker)
        {
            // Any other status returns null, which differs from the empty string produced for an
            // activity that has no successor.
            if(worker.Status != WorkState.ProcessingSucceeded)
            {
                return null;
            }
            return activityList[worker.CurrentActivity].NextActivity;
        }

        public static void LoadActivities(ActivityMap map, DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                // A NULL next_activity arrives as DBNull, which Convert.ToString turns into an
                // empty string.
                map.AddActivity(new ActivityDescription(Convert.ToString(row["activity_name"], CultureInfo.InvariantCulture), Convert.ToString(row["next_activity"], CultureInfo.InvariantCulture)));
            }
        }

        private static DataSet RetriveActivityMap(String connectionString)
        {
            var activityMap = new DataSet { Locale = CultureInfo.InvariantCulture };

            // The inner join drops activities with no relationship row; the left join leaves
            // next_activity NULL when next_activity_id matches no activity.
            using (var adapter = new SqlDataAdapter(@"
                select
                    a.activity_name, 
                    an.activity_name as [next_activity]
                from adm.activities a
                inner join adm.activity_relationships ar on a.activity_id = ar.activity_id
                left outer join adm.activities an on ar.next_activity_id = an.activity_id" , connectionString))
            {
                adapter.Fill(activityMap);                    
            }
            return activityMap;
        }
    }   
}
