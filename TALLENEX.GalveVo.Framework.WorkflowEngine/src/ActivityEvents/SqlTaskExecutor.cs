using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// Runs a task's command on the connection of the task's repository and stores the result in
    /// task.ReturnValue: the first column of the first row for a script, the procedure's return
    /// value for a stored procedure.
    /// </summary>
    public class SqlTaskExecutor
    {
        private readonly CommandType _commandType;

        public SqlTaskExecutor(CommandType commandType)
        {
            _commandType = commandType;
        }

        public void Execute(Task task, Dictionary<string, object> parameters)
        {
            var repository = new DDLService().Repositories.GetByID(task.RepositoryId);

            using (var connection = new SqlConnection(repository.ConnectionString))
            {
                connection.Open();
                using (var command = CreateCommand(task, parameters))
                {
                    command.Connection = connection;
                    if (_commandType == CommandType.StoredProcedure)
                    {
                        var returnValue = command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                        returnValue.Direction = ParameterDirection.ReturnValue;
                        command.ExecuteNonQuery();
                        task.ReturnValue = returnValue.Value;
                    }
                    else
                    {
                        task.ReturnValue = command.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// One parameter per task parameter, typed by its data type. A literal parameter passes its
        /// own value; a variable parameter's value names the entry of the event's parameters
        /// (e.g. "{Composition.WorkerId}") whose value is passed.
        /// </summary>
        public SqlCommand CreateCommand(Task task, Dictionary<string, object> parameters)
        {
            var command = new SqlCommand(task.Command);
            command.CommandType = _commandType;
            command.CommandTimeout = 0;

            if (task.Parameters != null)
            {
                foreach (var parameter in task.Parameters)
                {
                    object value = parameter.Value;
                    if (parameter.Type != null && parameter.Type.IsVariable())
                        value = parameters[(string)parameter.Value];

                    var sqlParameter = command.Parameters.Add(parameter.Name, parameter.DataType.GetSqlType());
                    sqlParameter.Value = value ?? DBNull.Value;
                }
            }

            return command;
        }
    }
}
