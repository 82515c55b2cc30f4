/*
 * Wraps one task type row, and IsSqlScript and IsSqlStoredProcedure test its Id against the fixed
 * ids. SqlScript and SqlStoredProcedure query the lookup table through LookupHelper.Instance on
 * every read. So each read gives a new object, or null if the row is missing.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class TaskType : LookupBase
    {
        public int TaskTypeId { get { return (int)Id; } }
        public string TaskTypeName { get { return Name; } }

        internal TaskType(int taskTypeId, string taskTypeName)
        {
            Id = taskTypeId;
            Name = taskTypeName;
        }

        public bool IsSqlScript()
        {
            return Id == (int)TaskTypeFixedId.SqlScript;
        }

        public bool IsSqlStoredProcedure()
        {
            return Id == (int)TaskTypeFixedId.SqlStoredProcedure;
        }

        public static TaskType SqlScript
        {
            get { return LookupHelper.Instance.GetTaskType((int)TaskTypeFixedId.SqlScript); }
        }

        public static TaskType SqlStoredProcedure
        {
            get { return LookupHelper.Instance.GetTaskType((int)TaskTypeFixedId.SqlStoredProcedure); }
        }
    }
}
