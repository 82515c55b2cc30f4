using System;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// Task is returning cancel activity code (-1), which indicates whole activity is to be cancelled and stopped
    /// </summary>
    public class ActivityEventCancelledException : ActivityEventTaskException
    {
        /// <summary>
        /// The text is rebuilt on every read, so it shows the names as they are when read. The
        /// default text reads ActivityEvent.Activity, ActivityEvent.Type and Task, so all three
        /// must be set.
        /// </summary>
        public override string Message
        {
            get
            {
                // The cancel code in the default text is fixed at -1, the value the class
                // describes.
                if (!MessageProvided)
                {
                    // set default message, if not provided
                    return string.Format("Execution of '{0}' cancelled.  CANCEL_ACTIVITY_CODE (-1) returned from '{1}' task as part of '{2}' event.", this.ActivityEvent.Activity.ActivityName, this.Task.Name, this.ActivityEvent.Type.Name);
                }
                else
                {
                    // try and use the provided detailed message
                    return base.Message;
                }
            }
        }
        public ActivityEventCancelledException(ActivityEvent activityEvent, Task task) : base(activityEvent, task) {}
        public ActivityEventCancelledException(ActivityEvent activityEvent, Task task, string message) : base(activityEvent, task, message) { }
        public ActivityEventCancelledException(ActivityEvent activityEvent, Task task, string message, System.Exception inner) : base(activityEvent, task, message, inner) { }
    }
}
