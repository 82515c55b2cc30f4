/*
 * Reads the workflow lookup tables and turns each row into its wrapper object, and also lists
 * repositories from the DDL service. Each of the five tables follows the same pattern: a list-all
 * method, a lookup by name, a lookup by id, and a private converter. The converter maps a row to a
 * wrapper, or a null row to null. Every database method opens its own data context on the stored
 * connection string and disposes it before returning, so no context is shared between calls and
 * each call reads current rows. Callers reach the class through the static Instance.
 */
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents.Lookups;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class LookupHelper : IActivityEventLookupHelper
    {
        /// <summary>
        /// Set once in the constructor and passed to every data context this class opens.
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// Runs when the Instance field is initialized. It takes the connection string from
        /// DDLService at that moment, so a later change of that default does not reach Instance.
        /// </summary>
        private LookupHelper() : this(DDLService.GetDefaultConnectionString())
        {
        }

        private LookupHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The static properties of the lookup classes and ProcessEvent both use this shared
        /// instance. Because both constructors are private, outside code can only get a
        /// LookupHelper through this field.
        /// </summary>
        public static LookupHelper Instance = new LookupHelper();

        /// <summary>
        /// The table is enumerated and every wrapper is built inside the using block. So all rows
        /// are read before the context is disposed, and the returned list does not depend on the
        /// context.
        /// </summary>
        public List<EventType> GetAllEventType()
        {
            var list = new List<EventType>();

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                foreach (var item in db.m_event_types)
                {
                    var eventType = GetEventType(item);

                    if (eventType != null)
                        list.Add(eventType);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the first row whose name equals eventTypeName, or null when none does. The
        /// filter runs in the database query, so name matching follows the database's comparison
        /// rules. With duplicate names the row returned is not fixed, because no order is given.
        /// </summary>
        public EventType GetEventType(string eventTypeName)
        {
            EventType eventType = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var eventTypeData = db.m_event_types.Where(t => t.event_type_name == eventTypeName).FirstOrDefault();

                eventType = GetEventType(eventTypeData);
            }
            return eventType;
        }

        /// <summary>
        /// Keyed on the id instead of the name. The fixed-id static properties of EventType call
        /// this on every read.
        /// </summary>
        public EventType GetEventType(int eventTypeId)
        {
            EventType eventType = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var eventTypeData = db.m_event_types.Where(t => t.event_type_id == eventTypeId).FirstOrDefault();

                eventType = GetEventType(eventTypeData);
            }

            return eventType;
        }

        /// <summary>
        /// A null row, which FirstOrDefault gives when nothing matches, becomes a null result
        /// instead of an exception.
        /// </summary>
        private EventType GetEventType(m_event_type item)
        {
            if (item == null)
                return null;

            return new EventType(item.event_type_id, item.event_type_name);
        }

        public List<Activity> GetAllActivity()
        {
            var list = new List<Activity>();

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                foreach (var item in db.m_activities)
                {
                    var activity = GetActivity(item);

                    if (activity != null)
                        list.Add(activity);
                }
            }

            return list;
        }

        /// <summary>
        /// ProcessEvent.RaiseEvent calls this to resolve the activity name it is given. A null
        /// result here makes that method return without running any task.
        /// </summary>
        public Activity GetActivity(string activityName)
        {
            Activity activity = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var activityData = db.m_activities.Where(t => t.activity_name == activityName).FirstOrDefault();

                activity = GetActivity(activityData);
            }
            return activity;
        }

        public Activity GetActivity(int activityId)
        {
            Activity activity = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var activityData = db.m_activities.Where(t => t.activity_id == activityId).FirstOrDefault();

                activity = GetActivity(activityData);
            }

            return activity;
        }

        private Activity GetActivity(m_activity item)
        {
            if (item == null)
                return null;

            return new Activity(item.activity_id, item.activity_name);
        }


        /// <summary>
        /// TaskType.SqlScript and TaskType.SqlStoredProcedure call the id overload of this group.
        /// </summary>
        public List<TaskType> GetAllTaskType()
        {
            var list = new List<TaskType>();

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                foreach (var item in db.m_task_types)
                {
                    var taskType = GetTaskType(item);

                    if (taskType != null)
                        list.Add(taskType);
                }
            }

            return list;
        }

        public TaskType GetTaskType(string taskTypeName)
        {
            TaskType taskType = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var taskTypeData = db.m_task_types.Where(t => t.task_type_name == taskTypeName).FirstOrDefault();

                taskType = GetTaskType(taskTypeData);
            }
            return taskType;
        }

        public TaskType GetTaskType(int taskTypeId)
        {
            TaskType taskType = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var taskTypeData = db.m_task_types.Where(t => t.task_type_id == taskTypeId).FirstOrDefault();

                taskType = GetTaskType(taskTypeData);
            }

            return taskType;
        }

        private TaskType GetTaskType(m_task_type item)
        {
            if (item == null)
                return null;

            return new TaskType(item.task_type_id, item.task_type_name);
        }

        /// <summary>
        /// ParameterType.Literal and ParameterType.Variable call the id overload of this group on
        /// each read.
        /// </summary>
        public List<ParameterType> GetAllParameterType()
        {
            var list = new List<ParameterType>();

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                foreach (var item in db.m_parameter_types)
                {
                    var parameterType = GetParameterType(item);

                    if (parameterType != null)
                        list.Add(parameterType);
                }
            }

            return list;
        }

        public ParameterType GetParameterType(string parameterTypeName)
        {
            ParameterType parameterType = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var parameterTypeData = db.m_parameter_types.Where(t => t.parameter_type_name == parameterTypeName).FirstOrDefault();

                parameterType = GetParameterType(parameterTypeData);
            }
            return parameterType;
        }

        public ParameterType GetParameterType(int parameterTypeId)
        {
            ParameterType parameterType = null;

            using (var db = new ActivityEventsModelDataContext(_connectionString))
            {
                var parameterTypeData = db.m_parameter_types.Where(t => t.parameter_type_id == parameterTypeId).FirstOrDefault();

                parameterType = GetParameterType(parameterTypeData);
            }

            return parameterType;
        }

        private ParameterType GetParameterType(m_parameter_type item)
        {
            if (item == null)
                return null;

            return new ParameterType(item.parameter_type_id, item.parameter_type_name);
        }

        /// <summary>
        /// The DataType static properties call the id overload of this group, and GetSqlType later
        /// maps the Id of the returned object.
        /// </summary>
        public List<DataType> GetAllDataType()
        {
            var list = new List<DataType>();

            using (ActivityEventsModelDataContext db = new ActivityEventsModelDataContext(_connectionString))
            {
                foreach (var item in db.m_data_types)
                {
                    var dataType = GetDataType(item);

                    if (dataType != null)
                        list.Add(dataType);
                }
            }

            return list;
        }

        public DataType GetDataType(string dataTypeName)
        {
            DataType type = null;

            using (ActivityEventsModelDataContext db = new ActivityEventsModelDataContext(_connectionString))
            {
                var item = db.m_data_types.Where(t => t.data_type_name == dataTypeName).FirstOrDefault();

                type = GetDataType(item);
            }
            return type;
        }

        public DataType GetDataType(int dataTypeId)
        {
            DataType type = null;

            using (ActivityEventsModelDataContext db = new ActivityEventsModelDataContext(_connectionString))
            {
                var item = db.m_data_types.Where(t => t.data_type_id == dataTypeId).FirstOrDefault();

                type = GetDataType(item);
            }

            return type;
        }

        /// <summary>
        /// Because a null row gives null, DataType.Date and the other static properties return null
        /// when their fixed id has no row.
        /// </summary>
        private DataType GetDataType(m_data_type item)
        {
            if (item == null)
                return null;

            return new DataType(item.data_type_id, item.data_type_name);
        }

        /// <summary>
        /// Does not touch the lookup data context or the stored connection string. It builds a new
        /// DDLService and copies each repository's ID and Name into a RepositoryDto, in the order
        /// the service enumerates them.
        /// </summary>
        public List<RepositoryDto> GetAllRepositories()
        {
            var list = new List<RepositoryDto>();

            var ddlRepository = new DDLService();

            foreach (var repo in ddlRepository.Repositories)
            {
                list.Add(new RepositoryDto(repo.ID, repo.Name));
            }

            return list;
        }
    }
}
