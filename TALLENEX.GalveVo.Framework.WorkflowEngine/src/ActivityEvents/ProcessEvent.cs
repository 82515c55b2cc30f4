/*
 * Runs the tasks configured for an activity and event pair. Both names are resolved through
 * LookupHelper, and ActivityEventManager supplies the configured event. Each task then runs in
 * turn through the executor that ExecutorFactory picks, and the same parameters dictionary is
 * passed to every task. Empty or unknown names, or an event with no tasks, end the call without
 * running anything.
 */
using System.Collections.Generic;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class ProcessEvent
    {
        public static void RaiseEvent(string activityName, string eventName, Dictionary<string, object> parameters)
        {
            if (string.IsNullOrEmpty(activityName) || string.IsNullOrEmpty(eventName))
                return;

            var activity = LookupHelper.Instance.GetActivity(activityName);

            var eventType = LookupHelper.Instance.GetEventType(eventName);

            if (activity == null || eventType == null)
                return;

            var manager = new ActivityEventManager();

            var activityEvent = manager.GetActivityEvent(activity, eventType);

            if ( activityEvent == null || activityEvent.Tasks == null )
                return;

            foreach (var task in activityEvent.Tasks)
            {
                var executor = ExecutorFactory.GetExecutor(task);

                if (executor == null)
                {
                    // A task without an executor is logged and skipped, and the remaining tasks
                    // still run.
                    LoggingManager.LogGalveVoSystemError(string.Format("Failed to execute process event. Task Id: {0} is missing executor", task.Id), null);
                    continue;
                }

                executor.Execute(task, parameters);

                long returnValue;
                // ReturnValue is compared as text. For example, the number or the string form of
                // the cancel code both match, while null or non-numeric text is ignored. The throw
                // skips every later task, as any uncaught exception from Execute does.
                if ( task.ReturnValue != null && long.TryParse(task.ReturnValue.ToString(), out returnValue) )
                {
                    if( returnValue == ActivityEventTaskException.CANCEL_ACTIVITY_CODE )
                        throw new ActivityEventCancelledException(activityEvent, task);
                }
            }
        }
    }
}
