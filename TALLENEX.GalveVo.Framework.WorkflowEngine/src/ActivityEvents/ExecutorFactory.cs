using System.Data;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// Picks the executor for a task by its task type: a SQL script runs as command text, a stored
    /// procedure by name. Any other type has no executor (null).
    /// </summary>
    public static class ExecutorFactory
    {
        public static SqlTaskExecutor GetExecutor(Task task)
        {
            if (task == null || task.Type == null)
                return null;

            if (task.Type.IsSqlScript())
                return new SqlTaskExecutor(CommandType.Text);

            if (task.Type.IsSqlStoredProcedure())
                return new SqlTaskExecutor(CommandType.StoredProcedure);

            return null;
        }
    }
}
