/*
 * WCF contract for remote exporting. A client uploads a document stream to get a DocumentId, then
 * starts an export of that id with a format and serialized options to get an ExportId. It checks
 * that ExportId's status and downloads the result as a stream. ClearDocument takes a DocumentId.
 * Extra serializable types come from PrintingServiceKnownTypeContainer.GetKnownTypes.
 */
using System;
using System.IO;
using System.ServiceModel;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.XtraPrinting;
namespace DevExpress.Xpf.Printing.Service {
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(PrintingServiceKnownTypeContainer))]
    public interface IExportService : IDisposable {
        [OperationContract]
        [FaultContract(typeof(FaultException))]
        DocumentId UploadDocument(Stream stream);
        [OperationContract]
        [FaultContract(typeof(FaultException))]
        void ClearDocument(DocumentId documentId);
        [OperationContract]
        [FaultContract(typeof(FaultException))]
        ExportId StartExport(DocumentId documentId, ExportFormat format, byte[] serializedExportOptions);
        [OperationContract]
        [FaultContract(typeof(FaultException))]
        ExportStatus GetExportStatus(ExportId exportId);
        [OperationContract]
        [FaultContract(typeof(FaultException))]
        Stream GetExportedDocument(ExportId exportId);
    }
}
