/*
 * Checks whether any worker named like 'equity_euro.px.%' has finished the Matching activity in
 * state ProcessingSucceeded. If one has, it moves the start times of task schedules 18 and 19 to
 * two and four minutes from now. It then signals the AutoResetEvent passed in as stateInfo, so the
 * argument must be that type. When no such worker exists, nothing is updated and the event is not
 * set.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Schedule.Helpers;

namespace TALLENEX.GalveVo.WindowsServices
{
    public class WorkersWatcher
    {
        public static void Watch(object stateInfo)
        {
            using (SqlConnection cn = new SqlConnection(TM.Framework.DDL.DDLService.GetDefaultConnectionString()))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = cn;
                    // ExecuteScalar returns the first column of the first row, or null when no row
                    // matches, so the updates run only if at least one matching worker exists.
                    cmd.CommandText = "select * from adm.workers where worker_name like 'equity_euro.px.%' and current_activity = 'Matching' and state='ProcessingSucceeded'";
                    cmd.CommandType = System.Data.CommandType.Text;
                    if (cmd.ExecuteScalar() != null )
                    {
                        cmd.CommandText = "update adm.Task_Schedule set start_time = @start_time where task_schedule_id = 18";
                        // The start time is stored as an en-US short time string, not a DateTime;
                        // at 2:05 PM this writes "2:07 PM".
                        cmd.Parameters.AddWithValue("@start_time", System.DateTime.Now.AddMinutes(2).ToString("t", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "update adm.Task_Schedule set start_time = @start_time where task_schedule_id = 19";
                        // This reuses the parameter added above and only changes its value, so
                        // both updates share one parameter; at 2:05 PM this writes "2:09 PM".
                        cmd.Parameters["@start_time"].Value = System.DateTime.Now.AddMinutes(4).ToString("t", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
                        cmd.ExecuteNonQuery();
                        ((AutoResetEvent)stateInfo).Set();
                    }
                }
                cn.Close();

            }
             
        }
    }
}
