using System;
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Native.DAL {
    /// <summary>
    /// One document kept by the service: its serialized content and build state. Read and changed
    /// through a DocumentMediator.
    /// </summary>
    public class StoredDocument : XPObject {
        public StoredDocument(Session session) : base(session) { }
        public string DocumentId { get; set; }
        /// <summary>
        /// UTC; CleanService removes documents older than the keep interval.
        /// </summary>
        public DateTime Created { get; set; }
        public TaskStatus Status { get; set; }
        public RequestingAction RequestingAction { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FaultMessage { get; set; }
        public int PageCount { get; set; }
        public int ProgressPosition { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The document as PrintingSystemBase.SaveDocument writes it.
        /// </summary>
        public byte[] Data { get; set; }
        public byte[] SerializedPageData { get; set; }
        public byte[] SerializedExportOptions { get; set; }
        [Association("StoredDocument-HiddenOptions"), Aggregated]
        public XPCollection<ExportOptionKindContainer> HiddenOptions {
            get { return GetCollection<ExportOptionKindContainer>("HiddenOptions"); }
        }
        [Association("StoredDocument-PageRequests"), Aggregated]
        public XPCollection<PageRequestInformation> PageRequests {
            get { return GetCollection<PageRequestInformation>("PageRequests"); }
        }
        /// <summary>
        /// Null when no document has this id.
        /// </summary>
        public static StoredDocument FindById(DocumentId documentId, Session session) {
            return session.FindObject<StoredDocument>(CriteriaOperator.Parse("DocumentId = ?", documentId.Value));
        }
        public static ICollection FindOutdated(DateTime criteria, Session session) {
            return new XPCollection<StoredDocument>(session, CriteriaOperator.Parse("Created < ?", criteria));
        }
    }
}
