/*
 * Extends TaskDto with the parameter list and with the return value that ProcessEvent reads after
 * the executor runs. The copy constructor takes the six TaskDto fields and leaves Parameters and
 * ReturnValue null.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class Task : TaskDto
    {
        public List<TaskParameter> Parameters { get; set; }

        public object ReturnValue { get; set; }

        public Task()
        {
        }

        public Task(TaskDto taskDto) : base(
            taskDto.Id
            , taskDto.Name
            , taskDto.Type
            , taskDto.Asynchronous
            , taskDto.Command
            , taskDto.RepositoryId
            )
        {
        }
    }
}
