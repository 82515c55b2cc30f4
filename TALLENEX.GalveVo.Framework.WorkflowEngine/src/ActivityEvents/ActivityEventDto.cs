namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// An event of an activity (OnBegin, OnComplete, OnError) without its tasks.
    /// </summary>
    public class ActivityEventDto
    {
        public int Id { get; set; }
        public int ActivityId { get; set; }
        public Activity Activity { get; set; }
        public EventType Type { get; set; }
    }
}
