/*
 * Reads and writes the weekday rows of a plan task through stored procedures in the adm schema.
 * Each method takes the connection from the shared DDLService data context, wraps it in a
 * SimpleDataAccess for the length of the call, and passes parallel name and value arrays to
 * DataAccessGenericHelper. SchedulePlanTaskAdmin uses this class in order: DeletePlanDaysByPlanId
 * clears a task's days, then Add inserts each new day. Reads fill a list or object created here,
 * so results are never null.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    /// <summary>
    /// Data access for the weekday rows of a plan task.
    /// </summary>
    public class ScheduleTaskDayAdmin
    {
        /// <summary>
        /// Every method takes its connection from this service's DataContext, so instances built on
        /// one service share one connection.
        /// </summary>
        private DDLService _ddlService;
        /// <summary>
        /// Builds a separate DDLService, so this instance does not use any service a caller already
        /// holds.
        /// </summary>
        public ScheduleTaskDayAdmin()
        {
            _ddlService = new DDLService();
        }

        /// <summary>
        /// SchedulePlanTaskAdmin passes its own service through this constructor so day queries run
        /// on the same connection as the task query.
        /// </summary>
        public ScheduleTaskDayAdmin(DDLService ddlService)
        {
            _ddlService = ddlService;
        }

        /// <summary>
        /// GetScheduleTaskDays and GetScheduleDaysByPlanTaskId both take a plan task id but call
        /// different procedures, so their results may differ.
        /// </summary>
        public List<ScheduleTaskDay> GetScheduleTaskDays(long planTaskId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {

                // Names and values are matched by position, so this array and the next must keep
                // the same length and order.
                string[] paramPropertyNames = new string[]{
                "@plan_task_id"
                };

                object[] paramValues = new object[] 
                {
                    planTaskId
                };
                // The helper fills this list in place; with no rows it stays empty, and the method
                // still returns it.
                List<ScheduleTaskDay> scheduleTaskDayss = new List<ScheduleTaskDay>();

                DataAccessGenericHelper.GenericRetrieve(scheduleTaskDayss, typeof(ScheduleTaskDay), "adm.sp_helper_schedule_get_TaskDays", paramPropertyNames, paramValues, sda.Connection);


                return scheduleTaskDayss;
            }
        }

        public ScheduleTaskDay GetScheduleTaskDayById(long scheduleTaskDaysId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // An unmatched id returns this empty instance instead of null.
                ScheduleTaskDay scheduleTaskDays = new ScheduleTaskDay();

                // The key here is the day row's own id, not the plan task id used by the list
                // methods.
                string[] paramPropertyNames = new string[]{
                "@task_days_id"
                };

                object[] paramValues = new object[] 
                {
                    scheduleTaskDaysId
                };

                DataAccessGenericHelper.GenericRetrieve(scheduleTaskDays, typeof(ScheduleTaskDay), "adm.sp_helper_schedule_get_TaskDay", paramPropertyNames, paramValues, sda.Connection);


                return scheduleTaskDays;
            }
        }

        public List<ScheduleTaskDay> GetScheduleDaysByPlanTaskId(long planTaskId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                List<ScheduleTaskDay> scheduleTaskDayss = new List<ScheduleTaskDay>();

                string[] paramPropertyNames = new string[]{
                "@plan_task_id"
                };

                object[] paramValues = new object[] 
                {
                    planTaskId
                };

                // Same parameter as GetScheduleTaskDays, but this procedure is the other one named
                // in the summary above.
                DataAccessGenericHelper.GenericRetrieve(scheduleTaskDayss, typeof(ScheduleTaskDay), "adm.sp_helper_schedule_get_DaysByPlan", paramPropertyNames, paramValues, sda.Connection);


                return scheduleTaskDayss;
            }
        }

        public void Update(ScheduleTaskDay scheduleTaskDays)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // Runs as a non-query, so no count or id comes back to the caller.
                DataAccessGenericHelper.GenericModify(scheduleTaskDays, typeof(ScheduleTaskDay), "adm.sp_helper_schedule_update_TaskDay", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, sda.Connection);
            }

        }

        /// <summary>
        /// Inserts one day row and returns the scalar from the procedure as the new id.
        /// </summary>
        public long Add(ScheduleTaskDay scheduleTaskDays)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // Callers set PlanTaskId before this call, as SchedulePlanTaskAdmin does for each
                // day in Update and Add.
                return DataAccessGenericHelper.GenericModify(scheduleTaskDays, typeof(ScheduleTaskDay), "adm.sp_helper_schedule_insert_TaskDay", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, sda.Connection);
            }
        }

        /// <summary>
        /// Removes every day row for the given plan task id; SchedulePlanTaskAdmin.Update calls it
        /// before adding the new days.
        /// </summary>
        public void DeletePlanDaysByPlanId(long planTaskId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {

                string[] paramPropertyNames = new string[]{
                "@plan_task_id"
                };

                object[] paramValues = new object[] 
                {
                    planTaskId
                };

                // This overload takes only the procedure name and parameter arrays, and nothing is
                // read back.
                DataAccessGenericHelper.GenericModify("adm.sp_helper_schedule_delete_DaysByPlanId", paramPropertyNames, paramValues, sda.Connection);

            }
        }

    }
}
