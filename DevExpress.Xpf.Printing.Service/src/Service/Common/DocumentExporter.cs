/*
 * Exports one stored document to a file inside a single transactional session. The export record
 * is fetched first. The document is then loaded through a document mediator and rendered by its
 * printing system into a memory stream, and the bytes, content type and file name are handed to
 * the export record. Any exception along the way, including a refused export, becomes a Fault
 * status carrying its message. Either way the record is saved and the session committed.
 */
using System;
using System.IO;
using System.ServiceModel;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.Xpf.Printing.Service.Native.Services;
using DevExpress.XtraPrinting;
namespace DevExpress.Xpf.Printing.Service.Common {
    /// <summary>
    /// Runs one export started by DocumentExportService: loads the stored document, exports it with
    /// the given options and stores the file, or the fault, in the export record.
    /// </summary>
    public class DocumentExporter : IDocumentExporter {
        /// <summary>
        /// Both ids are fixed at construction and are resolved against the session only when Export
        /// runs.
        /// </summary>
        readonly DocumentId documentId;
        readonly ExportId exportId;
        public DocumentExporter(DocumentId documentId, ExportId exportId) {
            this.documentId = documentId;
            this.exportId = exportId;
        }
        public void Export(ExportOptionsBase exportOptions) {
            // All reads and writes below share this one session, so the export result and the
            // document load commit together at the end.
            using(var session = ServiceContainer.SessionUtility.CreateTransactionDALSession()) {
                // Created outside the try so the catch block can record a fault on the same
                // record; if this call itself throws, nothing is caught and nothing is committed.
                var exportMediator = ServiceContainer.SessionUtility.CreateExportMediator(exportId, session);
                try {
                    using(var documentMediator = ServiceContainer.SessionUtility.CreateDocumentMediator(documentId, session)) {
                        Document document = documentMediator.LoadDocument();
                        using(var stream = new MemoryStream()) {
                            string fileExt;
                            string contentType;
                            // ExportDocument reports through its return value whether these
                            // options can be exported; false is turned into an exception so it
                            // takes the same fault path as any other failure.
                            if(!document.PrintingSystem.ExportDocument(stream, exportOptions, out fileExt, out contentType))
                                throw new FaultException(Messages.CannotExportWithExportOptions);
                            // Rewinds past the bytes the export just wrote, so a reader of Content
                            // starts at the first byte.
                            stream.Position = 0;
                            exportMediator.Content = stream;
                            exportMediator.ContentType = contentType;
                            // For example, a document named Report exported with the extension pdf
                            // gets the file name Report.pdf.
                            exportMediator.FileName = document.Name + "." + fileExt;
                        }
                    }
                    // Progress is kept in percent.
                    exportMediator.ProgressPosition = 100;
                    exportMediator.Status = TaskStatus.Complete;
                    ServiceContainer.Logger.Write("({0}) Document is exported ({1})", exportId.Value, documentId.Value);
                } catch(Exception fail) {
                    exportMediator.Status = TaskStatus.Fault;
                    // The record keeps only the message, while the log line below gets the full
                    // exception.
                    exportMediator.Fault = new ServiceFault { Message = fail.Message };
                    ServiceContainer.Logger.Write("({0}) Export failed - {1}", exportId.Value, fail);
                }
                // Runs on both the success and the fault path, so the export record always ends
                // with a final status.
                exportMediator.Save();
                session.CommitChanges();
            }
        }
    }
}
