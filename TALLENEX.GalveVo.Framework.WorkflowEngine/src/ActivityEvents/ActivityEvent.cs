using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// An activity event with the tasks it runs, in task order.
    /// </summary>
    public class ActivityEvent : ActivityEventDto
    {
        public List<Task> Tasks { get; set; }
    }
}
