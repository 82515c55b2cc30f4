/*
 * Carries one task of a schedule plan: its keys, ordering, retry and flag settings, and joined
 * display text such as the plan description and file names. It also holds two child lists, its
 * days and its time schedules, which have no column tag. SchedulePlanTaskAdmin fills and saves
 * those lists with separate calls after it has read or written the task row.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    [Serializable]
    public class SchedulePlanTask
    {
        private long plan_task_id;
        private long schedule_plan_id;
        private int sequence;
        /// <summary>
        /// Both file ids are nullable and start as null, so a task can exist with neither, one or
        /// both set.
        /// </summary>
        private long? file_definition_id = null;
        private long? file_distribution_id = null;
        private int interval;
        private int retries;
        private bool enabled;
        private bool immediate;
        private bool deleted;
        private bool autoadjusted_dl_saving;
        private string file_import_definition;
        private string file_distribution_name;
        private string schedule_plan_desc;
        private string import_distribution;
        private string start_time;
        private string load_time;
        private string timezone;
        private string GMT_start_time;
        private int task_schedule_type;

        /// <summary>
        /// Days and TaskSchedules are not tagged, so the generic helper does not map them; they
        /// stay null until SchedulePlanTaskAdmin assigns them. A null list is treated differently
        /// from an empty one when saving.
        /// </summary>
        public List<ScheduleTaskDay> Days { get; set; }
        public List<ScheduleTaskSchedule> TaskSchedules { get; set; }

	    [ DataFieldAttribute("plan_task_id", true)]
	    public long PlanTaskId
	    { 
		    get{return plan_task_id;}
		    set{ plan_task_id = value;}
	    }

	    [ DataFieldAttribute("schedule_plan_id", true)]
	    public long SchedulePlanId
	    { 
		    get{return schedule_plan_id;}
		    set{ schedule_plan_id = value;}
	    }

	    [ DataFieldAttribute("sequence", true)]
	    public int Sequence
	    { 
		    get{return sequence;}
		    set{ sequence = value;}
	    }

	    [ DataFieldAttribute("file_definition_id", true)]
        public long? FileDefinitionId
	    { 
		    get{return file_definition_id;}
		    set{ file_definition_id = value;}
	    }

	    [ DataFieldAttribute("file_distribution_id", true)]
        public long? FileDistributionId
	    { 
		    get{return file_distribution_id;}
		    set{ file_distribution_id = value;}
	    }

	    [ DataFieldAttribute("interval", true)]
	    public int Interval
	    { 
		    get{return interval;}
		    set{ interval = value;}
	    }

	    [ DataFieldAttribute("retries", true)]
	    public int Retries
	    { 
		    get{return retries;}
		    set{ retries = value;}
	    }

	    [ DataFieldAttribute("enabled", true)]
	    public bool Enabled
	    { 
		    get{return enabled;}
		    set{ enabled = value;}
	    }

	    [ DataFieldAttribute("immediate", true)]
	    public bool Immediate
	    { 
		    get{return immediate;}
		    set{ immediate = value;}
	    }

	    [ DataFieldAttribute("deleted", true)]
	    public bool Deleted
	    { 
		    get{return deleted;}
		    set{ deleted = value;}
	    }

	    /// <summary>
	    /// From here on the properties are tagged with false, while the first ten carry true.
	    /// ScheduleTaskSchedule tags its columns of the same names with true, so a new property
	    /// must follow the pattern of its own class.
	    /// </summary>
	    [ DataFieldAttribute("autoadjusted_dl_saving", false)]
	    public bool AutoAdjustedDLSaving
	    { 
		    get{return autoadjusted_dl_saving;}
		    set{ autoadjusted_dl_saving = value;}
	    }

	    [ DataFieldAttribute("file_import_definition", false)]
	    public string FileImportDefinition
	    { 
		    get{return file_import_definition;}
		    set{ file_import_definition = value;}
	    }

	    [ DataFieldAttribute("file_distribution_name", false)]
	    public string FileDistributionName
	    { 
		    get{return file_distribution_name;}
		    set{ file_distribution_name = value;}
	    }

	    [ DataFieldAttribute("schedule_plan_desc", false)]
	    public string SchedulePlanDesc
	    { 
		    get{return schedule_plan_desc;}
		    set{ schedule_plan_desc = value;}
	    }

	    [ DataFieldAttribute("import_distribution", false)]
	    public string ImportOrDistribution
	    { 
		    get{return import_distribution;}
		    set{ import_distribution = value;}
	    }

	    /// <summary>
	    /// Times are kept as strings here and in ScheduleTaskSchedule; nothing shown parses or
	    /// checks their format.
	    /// </summary>
	    [ DataFieldAttribute("start_time", false)]
	    public string StartTime
	    { 
		    get{return start_time;}
		    set{ start_time = value;}
	    }

	    [ DataFieldAttribute("load_time", false)]
	    public string LoadTime
	    { 
		    get{return load_time;}
		    set{ load_time = value;}
	    }

	    [ DataFieldAttribute("timezone", false)]
	    public string Timezone
	    { 
		    get{return timezone;}
		    set{ timezone = value;}
	    }

	    [ DataFieldAttribute("GMT_start_time", false)]
	    public string GMTStartTime
	    { 
		    get{return GMT_start_time;}
		    set{ GMT_start_time = value;}
	    }

        [DataFieldAttribute("task_schedule_type", false)]
        public int TaskScheduleType
        {
            get { return task_schedule_type; }
            set { task_schedule_type = value; }
        }
    }
}
