/*
 * Loads and edits activity events, their ordered tasks and each task's ordered parameters through
 * a LINQ to SQL data context, turning the rows into objects built from LookupHelper values found
 * by name. Every public method opens its own short-lived context from the stored connection
 * string, so no tracked rows or pending changes carry over between calls. Read paths go from event
 * to linked tasks to parameters. SaveTask either updates a task and matches its parameter list
 * against the database, or inserts a task, its parameters and a link row at the end of the event's
 * task order. Other methods move one link row or parameter one place up or down by swapping order
 * numbers with the neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class ActivityEventManager : IActivityEventManager 
    {
        /// <summary>
        /// Set once by a constructor; every method builds a fresh ActivityEventsModelDataContext
        /// from it.
        /// </summary>
        private string _connectionString;

         /// <summary>
         /// Falls back to the default connection string that DDLService supplies.
         /// </summary>
         public ActivityEventManager()
             : this(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString())
        {
        }

        public ActivityEventManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns one object per row of the activity event table, with no filter or ordering. Each
        /// row's activity and event type are read through its associations while the context is
        /// still open.
        /// </summary>
        public List<ActivityEventDto> GetAllActivityEvent()
        {
            List<ActivityEventDto> rt = new List<ActivityEventDto>();

            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                ActivityEventDto act;
                // GetActivityEventDto only returns null for a null row, so in practice every row
                // is added.
                foreach (m_activity_event item in dc.m_activity_events)
                {
                    act = GetActivityEventDto(item);
                    if (act != null)
                    {
                        rt.Add(act);
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// Builds a flat list of tree nodes, with each activity followed straight away by its
        /// events. Children point at their parent through ParentId, and
        /// GetActivityEventsByActivityId opens one more data context for each activity.
        /// </summary>
        public List<ActivityEventsTreeView> GetActivityEventTree()
        {
            List<ActivityTreeDto> rt = new List<ActivityTreeDto>();
            List<Activity> lsActivities = LookupHelper.Instance.GetAllActivity();

            List<ActivityEventsTreeView> tree = new List<ActivityEventsTreeView>();
            ActivityEventsTreeView root;
            foreach(Activity ac in lsActivities)
            {
                root = new ActivityEventsTreeView();
                // Root keys carry a "0_" prefix, so activity 5 becomes "0_5", and its event 12
                // then becomes "0_5_12" further down.
                root.UniqueId = "0_"+ac.ActivityId.ToString();
                // An empty ParentId is what marks a node as top level.
                root.ParentId = "";
                root.FieldId = ac.ActivityId; ;
                root.FieldName=ac.ActivityName;
                tree.Add(root);

                List<ActivityEventDto> lsEvents = GetActivityEventsByActivityId(ac.ActivityId);
                ActivityEventsTreeView child;
                foreach (ActivityEventDto ev in lsEvents)
                {
                    child = new ActivityEventsTreeView();
                    child.UniqueId = root.UniqueId + "_" + ev.Id.ToString();
                    child.FieldId = ev.Id;
                    // The child node is labelled with its event type's name, not with the
                    // activity's name.
                    child.FieldName = ev.Type.EventTypeName;
                    child.ParentId = root.UniqueId;
                    tree.Add(child);
                }
            }

            return tree;
        }

        /// <summary>
        /// Same mapping as GetAllActivityEvent, limited to the rows whose activity_id matches. An
        /// unknown id gives an empty list.
        /// </summary>
        public List<ActivityEventDto> GetActivityEventsByActivityId(int activityId)
        {
            List<ActivityEventDto> rt = new List<ActivityEventDto>();

            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {

                var activityEvent = from e in dc.m_activity_events
                                    where e.activity_id == activityId
                                    select e;

                ActivityEventDto act;
                foreach (m_activity_event item in activityEvent)
                {
                    act = GetActivityEventDto(item);
                    if (act != null)
                    {
                        rt.Add(act);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Has to run while the row's data context is still open, because it follows the m_activity
        /// and m_event_type associations. The lookup objects are resolved by name through
        /// LookupHelper, not by id.
        /// </summary>
        private ActivityEventDto GetActivityEventDto(m_activity_event item)
        {
            if (item == null)
            {
                return null;
            }

            return new ActivityEventDto()
                                      {
                                          Id = item.activity_event_id,
                                          Activity = LookupHelper.Instance.GetActivity(item.m_activity.activity_name),
                                          Type = LookupHelper.Instance.GetEventType(item.m_event_type.event_type_name),
                                          ActivityId = item.m_activity.activity_id
                                      };
        }

        /// <summary>
        /// Joins the link table to the task table and sorts on the link's task_order, so tasks come
        /// back in the order stored for this event. Only task fields are mapped, so the order
        /// number itself is not returned.
        /// </summary>
        public List<TaskDto> GetAllActivityEventTasks(int activityEventId)
        {
            List<TaskDto> rt = new List<TaskDto>();

            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                var tasks = from ae in dc.m_activity_event_tasks
                            join t in dc.m_tasks
                            on ae.task_id equals t.task_id
                            where ae.activity_event_id == activityEventId
                            orderby ae.task_order
                            select t;

                TaskDto task;
                foreach (m_task item in tasks)
                {
                    task = GetTaskDto(item);
                    if (task != null)
                    {
                        rt.Add(task);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// The task type is resolved by name through the m_task_type association, so the row's
        /// context must still be open.
        /// </summary>
        private TaskDto GetTaskDto(m_task item)
        {
            if (item == null)
            {
                return null;
            }

            return new TaskDto()
                               {
                                   Id = item.task_id,
                                   Name = item.task_name,
                                   Type = LookupHelper.Instance.GetTaskType(item.m_task_type.task_type_name),
                                   Asynchronous = item.asynchronous,
                                   Command = item.command,
                                   RepositoryId = item.repository_id
                               };
        }

        /// <summary>
        /// Returns the parameters of one task with no orderby, so the order depends on the
        /// database. GetTaskParameters is the sorted version of this query.
        /// </summary>
        public List<TaskParameter> GetAllTaskDetails(int taskId)
        {
            List<TaskParameter> rt = new List<TaskParameter>();

            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                var parms = from t in dc.m_task_parameters
                           where t.task_id == taskId
                            select t;

                TaskParameter parm;
                foreach (m_task_parameter item in parms)
                {
                    parm = GetTaskParameter(item);
                    if (parm != null)
                    {
                        rt.Add(parm);
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// Converts a parameter row, resolving data type and parameter type by name through
        /// LookupHelper. Value is copied from the stored string as it is.
        /// </summary>
        private TaskParameter GetTaskParameter(m_task_parameter item)
        {
            if (item == null)
            {
                return null;
            }

            return new TaskParameter()
                                          {
                                              Id = item.task_parameter_id,
                                              DataType = LookupHelper.Instance.GetDataType(item.m_data_type.data_type_name),
                                              Name = item.task_parameter_name,
                                              Order = item.parameter_order,
                                              TaskId = item.task_id,
                                              Type = LookupHelper.Instance.GetParameterType(item.m_parameter_type.parameter_type_name),
                                              Value = item.parameter_value
                                          };
        }

        /// <summary>
        /// Does nothing when no task has this id. Otherwise it queues deletion of the task's
        /// parameters, its links to activity events and the task itself, then submits them all in
        /// one SubmitChanges call.
        /// </summary>
        public void DeleteTask(int taskId)
        {
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                var cTask = (from t in dc.m_tasks
                             where t.task_id == taskId
                             select t).FirstOrDefault();

                if (cTask != null)
                {
                    //delete parameters
                    var oldParams = from t in dc.m_task_parameters
                                    where t.task_id == taskId
                                    select t;
                    foreach (m_task_parameter old in oldParams)
                    {
                        dc.m_task_parameters.DeleteOnSubmit(old);
                    }

                    //delete activity event links
                    var oldTasks = from t in dc.m_activity_event_tasks
                                   where t.task_id == taskId
                                   select t;
                    foreach (m_activity_event_task old in oldTasks)
                    {
                        dc.m_activity_event_tasks.DeleteOnSubmit(old);
                    }

                    dc.m_tasks.DeleteOnSubmit(cTask);
                    dc.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Returns null when either argument is null or no event row matches that activity and
        /// event type pair. The returned object reuses the caller's activity and eventType
        /// instances instead of looking them up again.
        /// </summary>
        public ActivityEvent GetActivityEvent(Activity activity, EventType eventType)
        {
            if (activity == null || eventType == null)
            {
                return null;
            }

            ActivityEvent rt = null;
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                var ae = (from e in dc.m_activity_events
                          where e.activity_id == activity.ActivityId
                              && e.event_type_id == eventType.EventTypeId
                          select e).FirstOrDefault();

                if (ae != null)
                {
                    rt = new ActivityEvent();
                    rt.Id = ae.activity_event_id;
                    rt.Activity = activity;
                    rt.Type = eventType;

                    //get tasks
                    rt.Tasks = GetTasks(ae.activity_event_id);
                }
            }

            return rt;
        }

        /// <summary>
        /// Wraps each linked task, in task_order order, in a Task and attaches its parameters
        /// sorted by parameter_order. GetAllActivityEventTasks and GetTaskParameters each open a
        /// data context of their own.
        /// </summary>
        private List<Task> GetTasks(int activityEventId)
        {
            List<Task> rt = new List<Task>();

            //get the tasks
            List<TaskDto> tasks = GetAllActivityEventTasks(activityEventId);
            if (tasks==null && tasks.Count == 0)
            {
                return rt;
            }
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {

                //look for parameters
                Task task;
                foreach (TaskDto item in tasks)
                {
                    task = new Task(item);
                    if (task != null)
                    {
                        task.Parameters = GetTaskParameters(task.Id);
                        rt.Add(task);
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Returns null when no task has this id. Otherwise it returns a Task with its parameters
        /// sorted by parameter_order.
        /// </summary>
        public Task GetTask(int taskId)
        {

            Task rt = null;
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString ))
            {
                TaskDto t = (from tk in dc.m_tasks
                             where tk.task_id == taskId
                             select GetTaskDto(tk)).FirstOrDefault();
                if (t == null)
                {
                    return rt;
                }

                rt = new Task(t);
                if ( rt!=null)
                {
                    rt.Parameters = GetTaskParameters(rt.Id);
                }
            }

            return rt;
        }

        /// <summary>
        /// Same as GetAllTaskDetails, except the rows are sorted by parameter_order.
        /// </summary>
        public List<TaskParameter> GetTaskParameters(int taskId)
        {
            List<TaskParameter> rt = new List<TaskParameter>();

            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString ))
            {
                var parms = from t in dc.m_task_parameters
                            where t.task_id == taskId
                            orderby t.parameter_order
                            select t;

                TaskParameter parm;
                foreach (m_task_parameter item in parms)
                {
                    parm = GetTaskParameter(item);
                    if (parm != null)
                    {
                        rt.Add(parm);
                    }
                }
            }
            return rt;
        }
        /// <summary>
        /// The list passed in becomes the task's full parameter set. Because the task already
        /// exists, SaveTask takes its update path, where any stored parameter whose id is missing
        /// from the list is deleted, so the caller passes the parameters to keep.
        /// </summary>
        public void MarkforDeleteParameters(int activityEventId, int taskId, List<TaskParameter> taskParameters)
        {
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                //delete the marked items
                Task task = GetTask(taskId);
                task.Parameters.Clear();
                task.Parameters.AddRange(taskParameters);

                SaveTask(activityEventId, task);
            }

        }

        /// <summary>
        /// Returns -1 for a null task. If a row with task.Id exists, the task and its parameters
        /// are updated and the activity event link is left as it is, so activityEventId is used
        /// only when a new task is inserted. The method returns the id of the updated or inserted
        /// task.
        /// </summary>
        public int SaveTask(int activityEventId, Task task)
        {
            if (task == null)
            {
                return -1;
            }

            int taskId = -1;
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                var curTask = (from t in dc.m_tasks
                               where t.task_id == task.Id
                               select t).FirstOrDefault();
                if ( curTask !=null)
                {
                    //udpate it
                    taskId = curTask.task_id;
                    curTask.task_name = task.Name;
                    curTask.task_type_id = task.Type.TaskTypeId;
                    curTask.asynchronous = task.Asynchronous;
                    curTask.command = task.Command;
                    curTask.repository_id = task.RepositoryId;

                    //save params-replace
                    foreach (TaskParameter item in task.Parameters ?? new List<TaskParameter>())
                    {
                        //check if exists
                        var curParm = (from t in dc.m_task_parameters
                                       where t.task_parameter_id == item.Id
                                       select t).FirstOrDefault();

                        int parmId = -1;
                        if (curParm != null)
                        {
                            //update existing
                            curParm.parameter_data_type_id = item.DataType.DataTypeId;
                            curParm.task_parameter_name = item.Name;
                            curParm.parameter_order = item.Order;
                            curParm.parameter_type_id = item.Type.ParameterTypeId;
                            // On update, Value must be a string or null, otherwise the cast
                            // throws. CreateTaskParameter calls ToString instead.
                            curParm.parameter_value = (string)item.Value;
                        }
                        else
                        {
                            //create new parm
                            // save parm
                            m_task_parameter parm = CreateTaskParameter(taskId, item);
                            dc.m_task_parameters.InsertOnSubmit(parm);
                            // Submits right away so the generated id is known. It is written back
                            // to item.Id, and without it the new parameter would be missing from
                            // tpIds below and deleted again in the same save.
                            dc.SubmitChanges();

                            parmId = parm.task_parameter_id;
                            item.Id = parmId;
                        }
                    }

                    //onelast thing, delete all param geted as deleted
                    //loop thru db values and find in the current list, if equal, keep else delete
                    IQueryable<m_task_parameter> oldParams;
                    // An empty or null list means every stored parameter of this task is deleted.
                    if (task.Parameters == null || task.Parameters.Count == 0)
                    {
                        oldParams = from t in dc.m_task_parameters
                                    where t.task_id == taskId
                                    select t;
                    }
                    else
                    {
                        // The ids are collected into a local list so the query can turn Contains
                        // into a NOT IN filter. For example, ids {3, 7} delete every other
                        // parameter of the task.
                        List<int> tpIds = (from a in task.Parameters
                                           select a.Id).ToList();

                        oldParams = from a in dc.m_task_parameters
                                    where a.task_id == taskId
                                        && !tpIds.Contains(a.task_parameter_id)
                                    select a;
                    }

                    //delete it
                    foreach (var old in oldParams)
                    {
                        dc.m_task_parameters.DeleteOnSubmit(old);
                    }
                }
                else
                {
                    //save task
                    // save task
                    m_task nTask = new m_task();
                    nTask.task_name = task.Name;
                    nTask.task_type_id = task.Type.TaskTypeId;
                    nTask.asynchronous = task.Asynchronous;
                    nTask.command = task.Command;
                    nTask.repository_id = task.RepositoryId;
                    dc.m_tasks.InsertOnSubmit(nTask);
                    // Submits early because the new task_id is needed as the foreign key for the
                    // parameters and the link row. It is also copied back into task.Id for the
                    // caller.
                    dc.SubmitChanges();
                    taskId = nTask.task_id;
                    task.Id = taskId;  //reflect new id

                    //save params
                    if (task.Parameters!=null && task.Parameters.Count>0)
                    {
                        foreach (TaskParameter item in task.Parameters)
                        {
                            m_task_parameter parm = CreateTaskParameter(taskId, item);
                            dc.m_task_parameters.InsertOnSubmit(parm);
                        }
                    }
                    // save activity event task
                    m_activity_event_task et = new m_activity_event_task();
                    et.activity_event_id = activityEventId;
                    et.task_id = taskId;
                    // Appends the task after the existing links of this event. With 3 links
                    // already present the new one gets order 4, so orders start at 1.
                    et.task_order = (from v in dc.m_activity_event_tasks
                                     where v.activity_event_id == activityEventId
                                     select v).Count() + 1;
                    dc.m_activity_event_tasks.InsertOnSubmit(et);

                }

                // Sends the queued updates, inserts or deletes in one final submit.
                dc.SubmitChanges();
            }

            return taskId;
        }

        /// <summary>
        /// Builds an unsaved parameter row for the given task id. The caller must insert it, and a
        /// null DataType, Type or Value throws here.
        /// </summary>
        private m_task_parameter CreateTaskParameter(int taskId, TaskParameter taskParameter)
        {
            m_task_parameter parm = new m_task_parameter();
            parm.parameter_data_type_id = taskParameter.DataType.DataTypeId;
            parm.task_parameter_name = taskParameter.Name;
            parm.parameter_order = taskParameter.Order;
            parm.task_id = taskId;
            parm.parameter_type_id = taskParameter.Type.ParameterTypeId;
            parm.parameter_value = taskParameter.Value.ToString();

            return parm;
        }

        /// <summary>
        /// Swaps the task's order with the link whose order is exactly one lower (up) or one higher
        /// (down). If there is a gap or no such neighbour nothing changes, and an unknown link
        /// returns at once.
        /// </summary>
        public void ChangeActivityEventTaskOrder(int activityEventId, int taskId, bool up)
        {
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                var curEventTask = (from v in dc.m_activity_event_tasks
                                    where v.activity_event_id == activityEventId
                                        && v.task_id == taskId
                                    select v).FirstOrDefault();
                if (curEventTask == null)
                {
                    return;
                }

                // With up set and order 0, neither branch runs, so the call changes nothing.
                if (up && curEventTask.task_order != 0)
                {
                    //up
                    //find the previous order, exact
                    int order = curEventTask.task_order;
                    order--;

                    // For example, a task at order 3 moving up: the link at order 2 becomes 3 and
                    // this one becomes 2, and both are saved in one submit.
                    var exactPrevOrder = (from v in dc.m_activity_event_tasks
                                          where v.activity_event_id == activityEventId
                                                && v.task_order == order
                                          select v).FirstOrDefault();
                    if (exactPrevOrder != null)
                    {
                        exactPrevOrder.task_order = exactPrevOrder.task_order + 1;
                        curEventTask.task_order = curEventTask.task_order - 1;

                        dc.SubmitChanges();
                    }
                    return;
                }

                if (!up)
                {
                    //down
                    int order = curEventTask.task_order;
                    order++;

                    // The neighbour one place below moves up by one while this link moves down by
                    // one. If this is already the last link nothing is found.
                    var exactPrevOrder = (from v in dc.m_activity_event_tasks
                                          where v.activity_event_id == activityEventId
                                                && v.task_order == order
                                          select v).FirstOrDefault();
                    if (exactPrevOrder != null)
                    {
                        exactPrevOrder.task_order = exactPrevOrder.task_order - 1;
                        curEventTask.task_order = curEventTask.task_order + 1;

                        dc.SubmitChanges();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Works like ChangeActivityEventTaskOrder, but on the parameter_order of a task's
        /// parameters. A parameter id that belongs to another task is not found, so nothing
        /// changes.
        /// </summary>
        public void ChangeTaskParameterOrder(int taskId, int parameterId, bool up)
        {
            using (ActivityEventsModelDataContext dc = new ActivityEventsModelDataContext(_connectionString))
            {
                //for parameters
                var curParams = (from v in dc.m_task_parameters
                                 where v.task_id == taskId
                                     && v.task_parameter_id == parameterId
                                 select v).FirstOrDefault();
                if (curParams == null)
                {
                    return;
                }

                if (up && curParams.parameter_order != 0)
                {
                    //up
                    //find the previous order
                    int order = curParams.parameter_order;
                    order--;

                    // For example, parameter order 2 moving up swaps with the one at order 1,
                    // giving 1 and 2 the other way round.
                    var exactPrevOrder = (from v in dc.m_task_parameters
                                          where v.task_id == taskId
                                                && v.parameter_order == order
                                          select v).FirstOrDefault();
                    if (exactPrevOrder != null)
                    {
                        exactPrevOrder.parameter_order = exactPrevOrder.parameter_order + 1;
                        curParams.parameter_order = curParams.parameter_order - 1;

                        dc.SubmitChanges();
                    }
                    return;
                }

                if (!up)
                {
                    //down
                    int order = curParams.parameter_order;
                    order++;

                    // Swaps with the parameter exactly one position lower down. A gap in the
                    // numbering stops the move.
                    var exactPrevOrder = (from v in dc.m_task_parameters
                                          where v.task_id == taskId
                                                && v.parameter_order == order
                                          select v).FirstOrDefault();
                    if (exactPrevOrder != null)
                    {
                        exactPrevOrder.parameter_order = exactPrevOrder.parameter_order - 1;
                        curParams.parameter_order = curParams.parameter_order + 1;

                        dc.SubmitChanges();
                    }
                    return;
                }
            }

        }

        /// <summary>
        /// Sorts the caller's list in place by Order and renumbers it 1..n, and does not touch the
        /// database. For example, orders 4, 2, 9 become 2, 1, 3 in their new positions. The same
        /// list instance is returned, and a null list throws.
        /// </summary>
        public List<TaskParameter> ResyncParamColOrder(List<TaskParameter> parameters)
        {
            List<TaskParameter> rt = parameters;
            rt.Sort(delegate(TaskParameter x, TaskParameter y) { return x.Order.CompareTo(y.Order); });

            int count = rt.Count;
            for (int i = 0; i < count; i++)
            {
                rt[i].Order = i + 1;
            }
            return rt;
        }

        /// <summary>
        /// One node of the flat tree from GetActivityEventTree. FieldId holds an activity id for
        /// roots and an activity event id for children.
        /// </summary>
        public class ActivityEventsTreeView
        {
            public string UniqueId { get; set; }
            public int FieldId { get; set; }
            public string FieldName { get; set; }

            public string ParentId { get; set; }
        
        }
    }
}
