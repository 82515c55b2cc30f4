/*
 * Contract for a disposable mediator between the service and one stored document. It carries the
 * document's request action, status, fault, page count and progress position. It accepts the
 * document either as a stream or as a Document object, loads it back, and runs actions on single
 * pages. It also exposes name, map, serialized page data and export options, and a queue of page
 * requests whose XAML answers are pushed back together with the request. Save persists it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.Xpf.Printing.Native;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.XamlExport;
using DevExpress.XtraPrinting.Native;
namespace DevExpress.Xpf.Printing.Service.Common {
    public interface IDocumentMediator : IDisposable {
        RequestingAction DocumentRequestingAction { get; set; }
        TaskStatus DocumentStatus { get; set; }
        ServiceFault DocumentFault { get; set; }
        int PageCount { get; set; }
        int ProgressPosition { get; set; }
        void SetDocument(Stream stream);
        void SetDocument(Document document);
        Document LoadDocument();
        void DoPageAction(int pageIndex, Action<Page> pageAction);
        void DeleteDocument();
        void SetExportOptions(ExportOptions exportOptions);
        string DocumentName { get; }
        DocumentMapTreeViewNode DocumentMap { get; }
        byte[] SerializedPageData { get; }
        byte[] SerializedExportOptions { get; }
        AvailableExportModes DocumentAvailableExportModes { get; }
        IEnumerable<ExportOptionKind> DocumentHiddenOptions { get; }
        PageRequestInformation EnqueuePageRequest(int pageIndex, XamlCompatibility xamlCompatibility);
        PageRequestInformation DequeuePageRequest();
        void PushPageResponse(PageRequestInformation request, int pageIndex, string xaml);
        int PageRequestCount { get; }
        void Save();
    }
}
