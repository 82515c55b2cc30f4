using System.IO;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.Xpf.Printing.Service.Native.Services;
using DevExpress.XtraPrinting;
namespace DevExpress.Xpf.Printing.Service {
    /// <summary>
    /// The document-export service behind IExportService and IExportServiceRest (ExportService.svc).
    /// Each operation runs in a session of its own and hands the work to the services registered
    /// in ServiceContainer.
    /// </summary>
    public class ExportService : IExportService, IExportServiceRest {
        /// <summary>
        /// The first instance creates the store schema, and every instance tries again while that
        /// has not succeeded; the cleaner starts once.
        /// </summary>
        public ExportService() {
            if(!ServiceContainer.SessionUtility.IsInitialized)
                ServiceContainer.SessionUtility.Initialize();
            ServiceContainer.Cleaner.Start();
        }

        #region IExportService Members
        public DocumentId UploadDocument(Stream stream) {
            using(var session = ServiceContainer.SessionUtility.CreateTransactionDALSession()) {
                var documentId = ServiceContainer.Store.AddDocument(stream, session);
                session.CommitChanges();
                return documentId;
            }
        }
        public void ClearDocument(DocumentId documentId) {
            using(var session = ServiceContainer.SessionUtility.CreateTransactionDALSession()) {
                ServiceContainer.Store.ClearDocument(documentId, session);
                session.CommitChanges();
            }
        }
        public ExportId StartExport(DocumentId documentId, ExportFormat format, byte[] serializedExportOptions) {
            var exportOptions = format.DeserializeExportOptions(serializedExportOptions);
            using(var session = ServiceContainer.SessionUtility.CreateTransactionDALSession()) {
                var exportId = ServiceContainer.Exporter.StartExport(documentId, session, exportOptions);
                session.CommitChanges();
                return exportId;
            }
        }
        public ExportStatus GetExportStatus(ExportId exportId) {
            using(var session = ServiceContainer.SessionUtility.CreateDALSession()) {
                return ServiceContainer.Exporter.GetExportStatus(exportId, session);
            }
        }
        public Stream GetExportedDocument(ExportId exportId) {
            using(var session = ServiceContainer.SessionUtility.CreateDALSession()) {
                return ServiceContainer.Exporter.GetExportedDocument(exportId, session);
            }
        }
        #endregion

        #region IExportServiceRest Members
        public Stream GetExportingDocument(string exportIdValue) {
            using(var session = ServiceContainer.SessionUtility.CreateDALSession()) {
                return ServiceContainer.RestUtility.GetExportingDocument(new ExportId { Value = exportIdValue }, ServiceContainer.SessionUtility.CreateWebResponseContext(), session);
            }
        }
        #endregion

        /// <summary>
        /// Every operation disposes its own session, so an instance holds nothing to release.
        /// </summary>
        public void Dispose() {
        }
    }
}
