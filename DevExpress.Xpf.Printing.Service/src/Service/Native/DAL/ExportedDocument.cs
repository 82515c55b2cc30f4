using System;
using System.Collections;
using System.ServiceModel;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Native.DAL {
    /// <summary>
    /// One export job and, once it is complete, the exported file. Read and changed through an
    /// ExportMediator.
    /// </summary>
    public class ExportedDocument : XPObject {
        public ExportedDocument(Session session) : base(session) { }
        public string ExportId { get; set; }
        /// <summary>
        /// UTC; CleanService removes exports older than the keep interval.
        /// </summary>
        public DateTime Created { get; set; }
        public TaskStatus Status { get; set; }
        public int ProgressPosition { get; set; }
        public byte[] Content { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FaultMessage { get; set; }
        /// <summary>
        /// Null while no fault is stored.
        /// </summary>
        [NonPersistent]
        public ServiceFault Fault {
            get { return FaultMessage == null ? null : new ServiceFault { Message = FaultMessage }; }
            set { FaultMessage = value == null ? null : value.Message; }
        }
        /// <summary>
        /// Null when no export has this id.
        /// </summary>
        public static ExportedDocument FindById(ExportId exportId, Session session) {
            return session.FindObject<ExportedDocument>(CriteriaOperator.Parse("ExportId = ?", exportId.Value));
        }
        public static ExportedDocument GetById(ExportId exportId, Session session) {
            var exportedDocument = FindById(exportId, session);
            if(exportedDocument == null)
                throw new FaultException(Messages.NoExportDocument);
            return exportedDocument;
        }
        public static ICollection FindOutdated(DateTime criteria, Session session) {
            return new XPCollection<ExportedDocument>(session, CriteriaOperator.Parse("Created < ?", criteria));
        }
    }
}
