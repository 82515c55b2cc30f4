/*
 * Plain holder for a task's stored settings, with no behaviour of its own. The parameterless
 * constructor leaves every field at its default, such as a null Type and a zero RepositoryId. The
 * other constructor sets all six fields.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class TaskDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public TaskType Type { get; set; }
        public bool Asynchronous { get; set; }
        public string Command { get; set; }
        public long RepositoryId { get; set; }

        public TaskDto()
        {
        }

        public TaskDto(int id, string name, TaskType type, bool asynchronous, string command, long repositoryId)
        {
            Id = id;
            Name = name;
            Type = type;
            Asynchronous = asynchronous;
            Command = command;
            RepositoryId = repositoryId;

        }
    }
}
