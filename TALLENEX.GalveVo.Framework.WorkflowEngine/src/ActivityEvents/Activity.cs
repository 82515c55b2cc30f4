namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// A row of the activities table: the activity whose events run tasks.
    /// </summary>
    public class Activity : LookupBase
    {
        public int ActivityId { get { return (int)Id; } }
        public string ActivityName { get { return Name; } }

        internal Activity(int activityId, string activityName)
        {
            Id = activityId;
            Name = activityName;
        }
    }
}
