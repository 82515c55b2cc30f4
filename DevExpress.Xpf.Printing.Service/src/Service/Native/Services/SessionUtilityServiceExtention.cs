/*
 * Shorthand overloads that create document and export mediators with the create flag set to false,
 * as RestUtilityService does when opening an export by id.
 */
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Native.Services {
    public static class SessionUtilityServiceExtention {
        public static IDocumentMediator CreateDocumentMediator(this ISessionUtilityService service, DataContracts.DocumentId documentId, Session session) {
            return service.CreateDocumentMediator(documentId, session, false);
        }
        public static IExportMediator CreateExportMediator(this ISessionUtilityService service, DataContracts.ExportId exportId, Session session) {
            return service.CreateExportMediator(exportId, session, false);
        }
    }
}
