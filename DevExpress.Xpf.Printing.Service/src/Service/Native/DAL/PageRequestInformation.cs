using DevExpress.Xpo;
using DevExpress.XtraPrinting.XamlExport;
namespace DevExpress.Xpf.Printing.Service.Native.DAL {
    /// <summary>
    /// A client's request for the XAML of one page of a stored document; it stays pending until
    /// the page XAML is pushed back.
    /// </summary>
    public class PageRequestInformation : XPObject {
        public PageRequestInformation(Session session) : base(session) { }
        [Association("StoredDocument-PageRequests")]
        public StoredDocument Document { get; set; }
        public int PageIndex { get; set; }
        public XamlCompatibility XamlCompatibility { get; set; }
        /// <summary>
        /// Null while the request is pending.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Xaml { get; set; }
    }
}
