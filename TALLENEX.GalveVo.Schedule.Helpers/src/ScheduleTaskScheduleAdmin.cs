/*
 * Reads, updates and inserts task time schedules through adm stored procedures, opening a
 * SimpleDataAccess over the DDLService connection for each call. SchedulePlanTaskAdmin creates it
 * with its own DDLService and calls the list reader and Add while loading and saving tasks.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    public class ScheduleTaskScheduleAdmin
    {
        private DDLService _ddlService;
        public ScheduleTaskScheduleAdmin()
        {
            _ddlService = new DDLService();
        }

        public ScheduleTaskScheduleAdmin(DDLService ddlService)
        {
            _ddlService = ddlService;
        }

        /// <summary>
        /// Returns a single schedule object for a task via its own procedure, never null; fields
        /// not filled keep their defaults. Use TaskSchedulesByPlanTaskId when a task may have
        /// several schedules.
        /// </summary>
        public ScheduleTaskSchedule GetScheduleTaskScheduleByPlanTaskId(long planTaskId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                ScheduleTaskSchedule scheduleTaskSchedule = new ScheduleTaskSchedule();

                string[] paramPropertyNames = new string[]{
                "@plan_task_id"
                };

                object[] paramValues = new object[] 
                {
                planTaskId
                };

                DataAccessGenericHelper.GenericRetrieve(scheduleTaskSchedule, typeof(ScheduleTaskSchedule), "adm.sp_helper_schedule_get_TaskScheduleByPlanId", paramPropertyNames, paramValues, sda.Connection);


                return scheduleTaskSchedule;
            }

        }


        /// <summary>
        /// Returns all schedules of one task, or an empty list when there are none; this list is
        /// what SchedulePlanTaskAdmin assigns to TaskSchedules.
        /// </summary>
        public List<ScheduleTaskSchedule> TaskSchedulesByPlanTaskId(long planTaskId)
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
                List<ScheduleTaskSchedule> taskSchedules = new List<ScheduleTaskSchedule>();

                DataAccessGenericHelper.GenericRetrieve(taskSchedules, typeof(ScheduleTaskSchedule), "adm.sp_helper_schedule_get_TaskScheduleByPlanTaskId", paramPropertyNames, paramValues, sda.Connection);


                return taskSchedules;
            }
        }
        /// <summary>
        /// Updates one schedule row in place by its tagged properties; task updates replace
        /// schedules through delete and Add instead.
        /// </summary>
        public void Update(ScheduleTaskSchedule scheduleTaskSchedule)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                DataAccessGenericHelper.GenericModify(scheduleTaskSchedule, typeof(ScheduleTaskSchedule), "adm.sp_helper_schedule_update_TaskSchedule", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, sda.Connection);
            }
        }

        /// <summary>
        /// Returns the insert procedure's scalar as a long; SchedulePlanTaskAdmin calls this once
        /// per schedule and ignores the result.
        /// </summary>
        public long Add(ScheduleTaskSchedule scheduleTaskSchedule)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                return DataAccessGenericHelper.GenericModify(scheduleTaskSchedule, typeof(ScheduleTaskSchedule), "adm.sp_helper_schedule_insert_TaskSchedule", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, sda.Connection);
            }
        }

    }
}
