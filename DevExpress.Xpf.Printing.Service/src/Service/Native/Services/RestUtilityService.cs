/*
 * Serves a finished export over REST. It opens the export's record through the session utility
 * and, unless its status is Complete, answers 404 with no body.
 */
using System.Net;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpf.Printing.Service.Native.Services;
using System.IO;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public class RestUtilityService : IRestUtilityService {
        public Stream GetExportingDocument(ExportId exportId, IWebResponseContext context, Session session) {
            IExportMediator exportMediator = ServiceContainer.SessionUtility.CreateExportMediator(exportId, session);
            if(exportMediator.Status != TaskStatus.Complete) {
                context.StatusCode = HttpStatusCode.NotFound;
                return null;
            }
            // The response headers come from the export record, with the file name sent as a bare
            // filename= disposition, and the stored content stream is returned as the body.
            context.ContentType = exportMediator.ContentType;
            context.ContentDisposition = "filename=" + exportMediator.FileName;
            context.ContentLength = exportMediator.ContentLength;
            return exportMediator.Content;
        }
    }
}
