using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Native.DAL {
    /// <summary>
    /// A persistent box around one value, so lists of plain values can be kept in the store
    /// (see Helper.Assign).
    /// </summary>
    [NonPersistent]
    public abstract class BoxedXPObject<T> : XPObject {
        protected BoxedXPObject(Session session) : base(session) { }
        public T Value { get; set; }
    }
}
