/*
 * Pairs an activity's name with the name of the activity that follows it; both are fixed at
 * construction.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class ActivityDescription
    {
        public ActivityDescription(string activityName, string nextActivity)
        {
            Name = activityName;
            NextActivity = nextActivity;
        }
        public string Name { get; private set; }
        public string NextActivity { get; private set; }
    }
}
