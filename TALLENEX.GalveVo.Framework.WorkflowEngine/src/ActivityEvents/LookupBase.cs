namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    /// <summary>
    /// Id and name of one row of a lookup table; the derived lookups expose them under their own
    /// names (EventTypeId, TaskTypeName, ...).
    /// </summary>
    public abstract class LookupBase
    {
        public long Id { get; protected set; }
        public string Name { get; protected set; }
    }
}
