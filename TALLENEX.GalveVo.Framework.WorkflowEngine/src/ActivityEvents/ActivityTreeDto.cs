namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// A node of the activity/event tree; GetActivityEventTree builds its nodes as
    /// ActivityEventsTreeView.
    /// </summary>
    public class ActivityTreeDto
    {
    }
}
