/*
 * Holds one event type row as an Id and a Name, and only code in the same assembly can construct
 * one. Each read of a static property queries the lookup table by fixed id through
 * LookupHelper.Instance, and returns null if that row is absent.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class EventType : LookupBase
    {
        public int EventTypeId { get { return (int)Id; } }
        public string EventTypeName { get { return Name; } }

        internal EventType(int eventTypeId, string eventTypeName)
        {
            Id = eventTypeId;
            Name = eventTypeName;
        }

        public static EventType OnBegin
        {
            get { return LookupHelper.Instance.GetEventType((int)EventTypeFixedId.OnBegin); }
        }
        public static EventType OnComplete
        {
            get { return LookupHelper.Instance.GetEventType((int)EventTypeFixedId.OnComplete); }
        }
        public static EventType OnError
        {
            get { return LookupHelper.Instance.GetEventType((int)EventTypeFixedId.OnError); }
        }
    }
}
