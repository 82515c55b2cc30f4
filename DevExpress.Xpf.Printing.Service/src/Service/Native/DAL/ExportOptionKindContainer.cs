using DevExpress.Xpo;
using DevExpress.XtraPrinting;
namespace DevExpress.Xpf.Printing.Service.Native.DAL {
    /// <summary>
    /// One export option hidden from the client for a stored document.
    /// </summary>
    public class ExportOptionKindContainer : XPObject {
        public ExportOptionKindContainer(Session session) : base(session) { }
        [Association("StoredDocument-HiddenOptions")]
        public StoredDocument Document { get; set; }
        public ExportOptionKind ExportOptionKind { get; set; }
    }
}
