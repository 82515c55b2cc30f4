/*
 * Builds Task objects in memory and asks ExecutorFactory for the executor of each task type, then
 * inspects the SqlCommand that CreateCommand makes from the task and a dictionary of event values.
 * The last test checks how ActivityEventManager renumbers a task's parameters. No command is
 * executed.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using Xunit;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.Tests
{
    /// <summary>
    /// How an activity event's task is run, without running it: the executor its type picks and the command it builds.
    /// </summary>
    public class ActivityEventTests
    {
        /// <summary>
        /// Each task starts with an empty parameter list, so CreateCommand never meets a null list.
        /// </summary>
        private static Task NewTask(int taskTypeId, string command)
        {
            return new Task { Type = new TaskType(taskTypeId, "type " + taskTypeId), Command = command, Parameters = new List<TaskParameter>() };
        }

        [Fact]
        public void TaskTypePicksTheExecutor()
        {
            var parameters = new Dictionary<string, object>();

            // Type 1 gives a text command and type 2 a stored procedure, with the task's Command
            // as the text.
            Assert.Equal(CommandType.Text, ExecutorFactory.GetExecutor(NewTask(1, "select 1")).CreateCommand(NewTask(1, "select 1"), parameters).CommandType);
            Assert.Equal(CommandType.StoredProcedure, ExecutorFactory.GetExecutor(NewTask(2, "adm.p")).CreateCommand(NewTask(2, "adm.p"), parameters).CommandType);
            // A type with no executor gives null, not an exception.
            Assert.Null(ExecutorFactory.GetExecutor(NewTask(3, "x")));
        }

        // A literal parameter passes its own value; a variable one names the event's value it passes.
        [Fact]
        public void LiteralPassesItsValueAndVariableTheEventsValue()
        {
            Task task = NewTask(1, "select @limit - @worker_id");
            task.Parameters.Add(new TaskParameter("@limit", 1, "100", new ParameterType(1, "Literal"), new DataType(3, "Number")));
            task.Parameters.Add(new TaskParameter("@worker_id", 2, "{Composition.WorkerId}", new ParameterType(2, "Variable"), new DataType(3, "Number")));

            // The dictionary key is the variable parameter's value, braces included.
            SqlCommand command = ExecutorFactory.GetExecutor(task).CreateCommand(task, new Dictionary<string, object> { { "{Composition.WorkerId}", 42 } });

            Assert.Equal("select @limit - @worker_id", command.CommandText);
            // The literal is passed as the text "100" even though its data type is Number. Only
            // the variable takes its typed value from the dictionary.
            Assert.Equal("100", command.Parameters["@limit"].Value);
            Assert.Equal(42, command.Parameters["@worker_id"].Value);
            Assert.Equal(SqlDbType.BigInt, command.Parameters["@worker_id"].SqlDbType);
        }

        [Fact]
        public void ResyncSortsParametersByOrderAndNumbersThemFromOne()
        {
            // The orders 9, 2 and 5 sort into a, b, c and are renumbered 1, 2, 3, so gaps and the
            // starting value both disappear.
            var parameters = new List<TaskParameter> { new TaskParameter { Name = "c", Order = 9 }, new TaskParameter { Name = "a", Order = 2 }, new TaskParameter { Name = "b", Order = 5 } };

            new ActivityEventManager("unused").ResyncParamColOrder(parameters);

            Assert.Equal(new[] { "a", "b", "c" }, parameters.ConvertAll(p => p.Name));
            Assert.Equal(new[] { 1, 2, 3 }, parameters.ConvertAll(p => p.Order));
        }
    }
}
