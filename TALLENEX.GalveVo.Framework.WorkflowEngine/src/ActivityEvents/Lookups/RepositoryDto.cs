namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents.Lookups
{
    /// <summary>
    /// A metadata repository a task can run against (task.RepositoryId).
    /// </summary>
    public class RepositoryDto : LookupBase
    {
        public long RepositoryId { get { return Id; } }
        public string RepositoryName { get { return Name; } }

        public RepositoryDto(long repositoryId, string repositoryName)
        {
            Id = repositoryId;
            Name = repositoryName;
        }
    }
}
