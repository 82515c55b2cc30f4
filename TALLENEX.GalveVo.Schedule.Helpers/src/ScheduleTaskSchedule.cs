/*
 * Maps one time schedule of a plan task: its id, the owning task id, start, load and GMT start
 * times as strings, a timezone, a daylight-saving flag and a type number.
 * ScheduleTaskScheduleAdmin stores and reads these rows, and SchedulePlanTaskAdmin keeps a list of
 * them per task.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    [Serializable]
    public class ScheduleTaskSchedule
    {
        private long task_schedule_id;
        private long plan_task_id;
        /// <summary>
        /// These columns share names with SchedulePlanTask, which carries the same fields as joined
        /// values from a task's read procedures.
        /// </summary>
        private string start_time;
        private string load_time;
        private string timezone;
        private string GMT_start_time;
        private bool autoadjusted_dl_saving;
        private int task_schedule_type;

        [DataFieldAttribute("task_schedule_id", true)]
        public long TaskScheduleId
        {
            get { return task_schedule_id; }
            set { task_schedule_id = value; }
        }

        /// <summary>
        /// On task add and update this is replaced with the owning task's id before the row is
        /// inserted.
        /// </summary>
        [DataFieldAttribute("plan_task_id", true)]
        public long PlanTaskId
        {
            get { return plan_task_id; }
            set { plan_task_id = value; }
        }

        [DataFieldAttribute("start_time", true)]
        public string StartTime
        {
            get { return start_time; }
            set { start_time = value; }
        }

        [DataFieldAttribute("load_time", true)]
        public string LoadTime
        {
            get { return load_time; }
            set { load_time = value; }
        }

        [DataFieldAttribute("timezone", true)]
        public string Timezone
        {
            get { return timezone; }
            set { timezone = value; }
        }

        [DataFieldAttribute("GMT_start_time", true)]
        public string GMTStartTime
        {
            get { return GMT_start_time; }
            set { GMT_start_time = value; }
        }

        [DataFieldAttribute("autoadjusted_dl_saving", true)]
        public bool AutoadjustedDLSaving
        {
            get { return autoadjusted_dl_saving; }
            set { autoadjusted_dl_saving = value; }
        }

        [DataFieldAttribute("task_schedule_type", true)]
        public int TaskScheduleType
        {
            get { return task_schedule_type; }
            set { task_schedule_type = value; }
        }
    }
}
