using System;
using System.IO;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Common.Mediators {
    /// <summary>
    /// Reads and changes the ExportedDocument of one export id in the given session.
    /// </summary>
    public class ExportMediator : IExportMediator {
        readonly ExportedDocument exportedDocument;
        /// <summary>
        /// An unknown id throws a FaultException unless shouldCreateExportDocument asks for a new
        /// record.
        /// </summary>
        public ExportMediator(ExportId exportId, Session session, bool shouldCreateExportDocument) {
            if(!shouldCreateExportDocument) {
                exportedDocument = ExportedDocument.GetById(exportId, session);
                return;
            }
            exportedDocument = ExportedDocument.FindById(exportId, session) ?? new ExportedDocument(session) { ExportId = exportId.Value, Created = DateTime.UtcNow };
        }
        public int ProgressPosition {
            get { return exportedDocument.ProgressPosition; }
            set { exportedDocument.ProgressPosition = value; }
        }
        public TaskStatus Status {
            get { return exportedDocument.Status; }
            set { exportedDocument.Status = value; }
        }
        /// <summary>
        /// Setting reads the stream from its current position to the end; getting returns a new
        /// read-only stream over the stored bytes, or null when none are stored.
        /// </summary>
        public Stream Content {
            get { return exportedDocument.Content == null ? null : new MemoryStream(exportedDocument.Content, false); }
            set {
                if(value == null) {
                    exportedDocument.Content = null;
                    return;
                }
                using(var buffer = new MemoryStream()) {
                    value.CopyTo(buffer);
                    exportedDocument.Content = buffer.ToArray();
                }
            }
        }
        public string ContentType {
            get { return exportedDocument.ContentType; }
            set { exportedDocument.ContentType = value; }
        }
        public long ContentLength {
            get { return exportedDocument.Content == null ? 0 : exportedDocument.Content.LongLength; }
        }
        public string FileName {
            get { return exportedDocument.FileName; }
            set { exportedDocument.FileName = value; }
        }
        public ServiceFault Fault {
            get { return exportedDocument.Fault; }
            set { exportedDocument.Fault = value; }
        }
        public void Save() {
            exportedDocument.Save();
        }
        public void Delete() {
            exportedDocument.Delete();
        }
    }
}
