/*
 * Reads and writes plan tasks together with their child day and time-schedule rows. Reads fetch
 * the task rows by stored procedure and then issue one further query per child list per task,
 * using ScheduleTaskDayAdmin and ScheduleTaskScheduleAdmin built on the same DDLService. Writes
 * save the task row first and then the children, stamping each child with the task id: on insert
 * with the new id returned by the procedure, and on update by replacing the stored children
 * wholesale. Whether a child list is null decides whether its stored rows are touched at all.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    public class SchedulePlanTaskAdmin
    {
        private DDLService _ddlService;
        public SchedulePlanTaskAdmin()
        {
            _ddlService = new DDLService();
        }

        public SchedulePlanTaskAdmin(DDLService ddlService)
        {
            _ddlService = ddlService;
        }

        /// <summary>
        /// Loads every task the procedure returns together with both child lists. For 5 tasks this
        /// makes 1 + 5 × 2 = 11 database calls.
        /// </summary>
        public List<SchedulePlanTask> GetSchedulePlansTasksNoRank()
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                List<SchedulePlanTask> schedulePlanTasks = new List<SchedulePlanTask>();

                // The procedure takes no parameters, so null is passed for both the name and value
                // arrays.
                DataAccessGenericHelper.GenericRetrieve(schedulePlanTasks, typeof(SchedulePlanTask), "adm.sp_helper_schedule_get_PlanTasksNotRank", null, null, sda.Connection);

                ScheduleTaskScheduleAdmin scheduleAdimin = new ScheduleTaskScheduleAdmin(_ddlService);
                ScheduleTaskDayAdmin scheduleDayAdmin = new ScheduleTaskDayAdmin(_ddlService);

                foreach (SchedulePlanTask task in schedulePlanTasks)
                {
                    task.Days = scheduleDayAdmin.GetScheduleTaskDays(task.PlanTaskId);

                    task.TaskSchedules = scheduleAdimin.TaskSchedulesByPlanTaskId(task.PlanTaskId);
                }


                return schedulePlanTasks;
            }
        }

        /// <summary>
        /// The task is created before the lookup and never null; its Days and TaskSchedules are
        /// always assigned, using whatever PlanTaskId the lookup left, including 0.
        /// </summary>
        public SchedulePlanTask GetSchedulePlanTaskById(long schedulePlanTaskId)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                SchedulePlanTask schedulePlanTask = new SchedulePlanTask();

                string[] paramPropertyNames = new string[]{
                "@plan_task_id"
                };

                object[] paramValues = new object[] 
                {
                    schedulePlanTaskId
                };

                DataAccessGenericHelper.GenericRetrieve(schedulePlanTask, typeof(SchedulePlanTask), "adm.sp_helper_schedule_get_PlanTask", paramPropertyNames, paramValues, sda.Connection);

                ScheduleTaskDayAdmin dayAdmin = new ScheduleTaskDayAdmin(_ddlService);
                schedulePlanTask.Days = dayAdmin.GetScheduleTaskDays(schedulePlanTask.PlanTaskId);

                ScheduleTaskScheduleAdmin scheduleAdimin = new ScheduleTaskScheduleAdmin(_ddlService);
                schedulePlanTask.TaskSchedules = scheduleAdimin.TaskSchedulesByPlanTaskId(schedulePlanTask.PlanTaskId);


                return schedulePlanTask;
            }
        }

        /// <summary>
        /// The inactive flag is passed straight to the procedure, which decides what it filters.
        /// Only TaskSchedules is loaded here, so Days stays null on the returned tasks.
        /// </summary>
        public List<SchedulePlanTask> GetSchedulePlanTasksByPlanId(long schedulePlanId, bool inactive)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                List<SchedulePlanTask> schedulePlanTasks = new List<SchedulePlanTask>();

                string[] paramPropertyNames = new string[]
                {
                    "@schedule_plan_id",
                    "@inactive"
                };

                object[] paramValues = new object[] 
                {
                    schedulePlanId,
                    inactive
                };

                DataAccessGenericHelper.GenericRetrieve(schedulePlanTasks, typeof(SchedulePlanTask), "adm.sp_helper_schedule_get_PlanTasksBySchedulePlanId", paramPropertyNames, paramValues, sda.Connection);

                // One schedule query runs per task, so n tasks cost n + 1 calls.
                ScheduleTaskScheduleAdmin scheduleAdimin = new ScheduleTaskScheduleAdmin(_ddlService);

                foreach (SchedulePlanTask task in schedulePlanTasks)
                {
                    task.TaskSchedules = scheduleAdimin.TaskSchedulesByPlanTaskId(task.PlanTaskId);
                }

                return schedulePlanTasks;
            }
        }
        /// <summary>
        /// Writes the task row, then rebuilds each child list that is not null. A list that is
        /// empty but not null deletes all stored children and adds none.
        /// </summary>
        public void Update(SchedulePlanTask schedulePlanTask)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                DataAccessGenericHelper.GenericModify(schedulePlanTask, typeof(SchedulePlanTask), "adm.sp_helper_schedule_update_PlanTask", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, sda.Connection);
                ScheduleTaskDayAdmin dayAdmin = new ScheduleTaskDayAdmin(_ddlService);
                if (schedulePlanTask.Days != null)
                {
                    // Stored days are deleted only when a list is supplied; a task saved with
                    // Days null keeps its days.
                    dayAdmin.DeletePlanDaysByPlanId(schedulePlanTask.PlanTaskId);
                    foreach (ScheduleTaskDay day in schedulePlanTask.Days)
                    {
                        // Each day is restamped with the task id, overwriting whatever PlanTaskId
                        // the caller set.
                        day.PlanTaskId = schedulePlanTask.PlanTaskId;
                        dayAdmin.Add(day);
                    }
                }

                // Schedules are replaced by deleting every adm.Task_Schedule row of the task with
                // plain SQL text, then adding each supplied schedule again. Stored rows therefore
                // get new ids on every update; ScheduleTaskScheduleAdmin.Update is not used for
                // this.
                if (schedulePlanTask.TaskSchedules != null)
                {
                    
                    // The id is formatted into the statement text; as a long it renders as digits,
                    // such as 42 giving plan_task_id = 42.
                    string q = string.Format("DELETE FROM adm.Task_Schedule WHERE plan_task_id = {0}", schedulePlanTask.PlanTaskId);
                    DataAccessGenericHelper.GenericModify(q, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, sda.Connection);
                    ScheduleTaskScheduleAdmin schedulesAdmin = new ScheduleTaskScheduleAdmin(_ddlService);
                    foreach (ScheduleTaskSchedule schedule in schedulePlanTask.TaskSchedules)
                    {
                        schedule.PlanTaskId = schedulePlanTask.PlanTaskId;
                        schedulesAdmin.Add(schedule);
                    }
                }

            }

        }

        /// <summary>
        /// Inserts the task and its children and returns the new task id.
        /// </summary>
        public long Add(SchedulePlanTask schedulePlanTask)
        {
            using (SimpleDataAccess sda = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // The scalar from the insert procedure becomes the id stamped on every child
                // below; the task object's own PlanTaskId is not set from it in this method.
                long result = DataAccessGenericHelper.GenericModify(schedulePlanTask, typeof(SchedulePlanTask), "adm.sp_helper_schedule_insert_PlanTask", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, sda.Connection);
                // Null lists are skipped, so a task can be inserted without days or schedules.
                if (schedulePlanTask.Days != null)
                {
                    ScheduleTaskDayAdmin dayAdmin = new ScheduleTaskDayAdmin(_ddlService);
                    foreach (ScheduleTaskDay day in schedulePlanTask.Days)
                    {
                        day.PlanTaskId = result;
                        dayAdmin.Add(day);
                    }
                }

                if (schedulePlanTask.TaskSchedules != null)
                {
                    ScheduleTaskScheduleAdmin schedulesAdmin = new ScheduleTaskScheduleAdmin(_ddlService);
                    foreach (ScheduleTaskSchedule schedule in schedulePlanTask.TaskSchedules)
                    {
                        schedule.PlanTaskId = result;
                        schedulesAdmin.Add(schedule);
                    }
                }


                return result;
            }
        }
    }
}
