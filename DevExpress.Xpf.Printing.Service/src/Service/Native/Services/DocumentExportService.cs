/*
 * Starts document exports, reports their progress, returns their results and renders single pages
 * as XAML. StartExport requires a fully built document, records a new export as in progress and
 * commits it. It then runs the exporter on a separate STA thread and returns the export id at
 * once. Callers poll GetExportStatus with that id and fetch the output through
 * GetExportedDocument, both of which read the stored export record by its id.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpo;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.XamlExport;

namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class DocumentExportService : IDocumentExportService {
        internal static ExportId CreateExportId() {
            return new ExportId { Value = Helper.GenerateRandomId() };
        }
        protected virtual IDocumentExporter CreateDocumentExporter(DocumentId documentId, ExportId exportId) {
            return new DocumentExporter(documentId, exportId);
        }
        /// <summary>
        /// Throws a FaultException unless the document has finished building, so an export never
        /// starts on a partial document.
        /// </summary>
        protected virtual ExportId StartExport(DocumentId documentId, Session session, ExportOptionsBase exportOptions, IDocumentMediator documentMediator) {
            if(documentMediator.DocumentStatus != TaskStatus.Complete)
                throw new FaultException("Document building was not completed.");
            var exportId = CreateExportId();
            var exportMediator = ServiceContainer.SessionUtility.CreateExportMediator(exportId, session, true);
            exportMediator.Status = TaskStatus.InProgress;
            exportMediator.Save();
            // Commits when the session is a unit of work, so the in-progress export record is
            // saved before the background exporter starts.
            if(session is UnitOfWork)
                ((UnitOfWork)session).CommitChanges();
            // The exporter runs on a new thread in a single-threaded apartment, and this method
            // returns without waiting for it to finish.
            ThreadHelper.StartThread(() => CreateDocumentExporter(documentId, exportId).Export(exportOptions), ApartmentState.STA);
            return exportId;
        }

        public virtual ExportId StartExport(DocumentId documentId, Session session, ExportOptionsBase exportOptions) {
            return StartExport(documentId, session, exportOptions, ServiceContainer.SessionUtility.CreateDocumentMediator(documentId, session));
        }
        public virtual ExportStatus GetExportStatus(ExportId exportId, Session session) {
            var exportedDocument = DAL.ExportedDocument.GetById(exportId, session);
            // Copies the stored status, progress position and fault into a new data contract,
            // together with the requested id.
            return new ExportStatus() {
                ExportId = exportId,
                Status = exportedDocument.Status,
                ProgressPosition = exportedDocument.ProgressPosition,
                Fault = exportedDocument.Fault,
            };
        }
        public virtual Stream GetExportedDocument(ExportId exportId, Session session) {
            var exportMediator = ServiceContainer.SessionUtility.CreateExportMediator(exportId, session);
            return exportMediator.Content;
        }

        public virtual String ExportPageToXaml(Page page, XamlCompatibility xamlCompatibility) {
            // Writes the XAML into a memory buffer and decodes the whole buffer as UTF-8 text.
            using(var stream = new MemoryStream()) {
                ExportPageToXaml(page, xamlCompatibility, stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
        public virtual void ExportPageToXaml(Page page, XamlCompatibility xamlCompatibility, Stream stream) {
            String ns;
            // The namespace string depends on the requested compatibility. WPF and any value not
            // listed share the default branch.
            switch(xamlCompatibility) {
                case XamlCompatibility.Silverlight:
                    ns = "DevExpress.Xpf.Printing.v10.2.Service";
                    break;
                case XamlCompatibility.WPF:
                default:
                    ns = "DevExpress.Xpf.Printing.v10.2";
                    break;
            }
            // The page index starts at zero, so one is added to get the page number. For example,
            // index 0 of a 5-page document is exported as page 1 of 5.
            new XamlExporter().Export(stream, page, page.Index + 1, page.Document.PageCount, xamlCompatibility, ns);
        }
    }
}
