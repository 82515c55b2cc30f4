/*
 * Holds one schedule plan row (an id, a description and a type string), each property tagged with
 * its column name. SchedulePlanAdmin relies on these tags to fill an instance from stored
 * procedure results and to send it to update and insert procedures.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Schedule.Helpers
{
    [Serializable]
    public class SchedulePlan
    {
       private long schedule_plan_id;
       private string schedule_plan_desc;
       private string schedule_plan_type;

	    [ DataFieldAttribute("schedule_plan_id", true)]
	    public long SchedulePlanId
	    { 
		    get{return schedule_plan_id;}
		    set{ schedule_plan_id = value;}
	    }

	    [ DataFieldAttribute("schedule_plan_desc", true)]
	    public string SchedulePlanDesc
	    { 
		    get{return schedule_plan_desc;}
		    set{ schedule_plan_desc = value;}
	    }

	    [ DataFieldAttribute("schedule_plan_type", true)]
	    public string SchedulePlanType
	    { 
		    get{return schedule_plan_type;}
		    set{ schedule_plan_type = value;}
	    }
    }
}
