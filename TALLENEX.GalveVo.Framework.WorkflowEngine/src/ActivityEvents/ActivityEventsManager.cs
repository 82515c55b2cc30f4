/*
 * Declares two contracts for activity events. IActivityEventManager lists an activity's events and
 * the tasks attached to an event, reads a task's parameters, and saves or deletes tasks.
 * IActivityEventLookupHelper lists activities, event types, parameter types and task types, or
 * fetches one of them by name.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    #region Model Interfaces

    public interface IActivityEventManager
    {
        List<ActivityEventDto> GetAllActivityEvent();
        List<ActivityEventDto> GetActivityEventsByActivityId(int activityId);
        /// <summary>
        /// Keyed by Activity and EventType objects, the same types that the lookup helper's
        /// name-based getters return.
        /// </summary>
        ActivityEvent GetActivityEvent(Activity activity, EventType eventType);
        List<TaskDto> GetAllActivityEventTasks(int activityEventId);
        List<TaskParameter> GetAllTaskDetails(int taskId);
        int SaveTask(int activityEventId, Task task);
        void DeleteTask(int taskId);
    }

    public interface IActivityEventLookupHelper
    {
        List<Activity> GetAllActivity();
        List<EventType> GetAllEventType();
        List<ParameterType> GetAllParameterType();
        List<TaskType> GetAllTaskType();

        Activity GetActivity(string activityName);
        EventType GetEventType(string eventTypeName);
        ParameterType GetParameterType(string parameterTypeName);
        TaskType GetTaskType(string taskTypeName);
    }

    #endregion Models
}
