/*
 * Exception for a task that fails while an activity event runs. It keeps the event and the task,
 * and when no message is passed, it builds one from their names.
 */
using System;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class ActivityEventTaskException : Exception
    {
        public const long CANCEL_ACTIVITY_CODE = -1;

        public ActivityEvent ActivityEvent { get; private set; }

        public Task Task { get; private set; }

        protected bool MessageProvided { get; set; }

        public override string Message
        {
            get
            {
                // The built message is used only when the constructor got a null message, so an
                // empty string still counts as provided and is returned unchanged.
                return MessageProvided
                           ? base.Message
                           : string.Format("Execution of '{0}' failed during '{1}' task as part of '{2}' event.",
                                           ActivityEvent.Activity.ActivityName, Task.Name, ActivityEvent.Type.Name);
            }
        }

        public ActivityEventTaskException(ActivityEvent activityEvent, Task task)
            : this(activityEvent, task, null, null)
        {
        }

        public ActivityEventTaskException(ActivityEvent activityEvent, Task task, string message)
            : this(activityEvent, task, message, null)
        {
        }

        public ActivityEventTaskException(ActivityEvent activityEvent, Task task, string message, Exception inner)
            : base(message, inner)
        {
            MessageProvided = !(message == null);
            Task = task;
            ActivityEvent = activityEvent;
        }
    }
}
