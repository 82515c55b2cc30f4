/*
 * Maps one day assigned to a plan task: its own id, the owning task id, a day id and a day
 * description. ScheduleTaskDayAdmin reads and writes these rows, and SchedulePlanTaskAdmin fills
 * them in as a task's Days list.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    [Serializable]
    public class ScheduleTaskDay
    {
        private long task_days_id;
        private long plan_task_id;
        private long day_id;
        private string day_desc;

        [DataFieldAttribute("task_days_id", true)]
        public long TaskDaysId
        {
            get { return task_days_id; }
            set { task_days_id = value; }
        }

        /// <summary>
        /// SchedulePlanTaskAdmin overwrites this with the owning task's id on every add and update,
        /// so a value set by the caller is not kept.
        /// </summary>
        [DataFieldAttribute("plan_task_id", true)]
        public long PlanTaskId
        {
            get { return plan_task_id; }
            set { plan_task_id = value; }
        }

        [DataFieldAttribute("day_id", true)]
        public long DayId
        {
            get { return day_id; }
            set { day_id = value; }
        }

        [DataFieldAttribute("day_desc", false)]
        public string DayDesc
        {
            get { return day_desc; }
            set { day_desc = value; }
        }
    }
}
