/*
 * Gives service code one object over a single StoredDocument record for a document's status,
 * progress, fault, content, page settings, export options and page requests, all within the
 * caller's session. Content is kept as the bytes a printing system saves. LoadDocument turns those
 * bytes back into a document and caches the printing system, and every content change drops that
 * cache so the next load sees the new bytes. Page requests are child records of the document: one
 * is pending while its Xaml is null, and PushPageResponse answers it. Record changes persist only
 * through Save and the caller's commit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpf.Printing.Service.Native.Services;
using DevExpress.Xpo;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraPrinting.XamlExport;
namespace DevExpress.Xpf.Printing.Service.Common.Mediators {
    /// <summary>
    /// Reads and changes the StoredDocument of one document id in the given session. The document
    /// is loaded into a printing system once, on first need, and that printing system is disposed
    /// with the mediator.
    /// </summary>
    public class DocumentMediator : IDocumentMediator {
        readonly Session session;
        readonly StoredDocument storedDocument;
        /// <summary>
        /// Cached result of LoadDocument; null before the first load and again after SetDocument or
        /// DisposePrintingSystem.
        /// </summary>
        PrintingSystemBase printingSystem;
        /// <summary>
        /// An unknown id throws a FaultException unless shouldCreateStoredDocument asks for a new
        /// record.
        /// </summary>
        public DocumentMediator(DocumentId documentId, Session session, bool shouldCreateStoredDocument) {
            this.session = session;
            storedDocument = StoredDocument.FindById(documentId, session);
            if(storedDocument == null) {
                if(!shouldCreateStoredDocument)
                    throw new FaultException(Messages.DocumentDoesNotExist);
                // A new record gets its creation time in UTC and no Data, so LoadDocument faults
                // on it until content is set.
                storedDocument = new StoredDocument(session) { DocumentId = documentId.Value, Created = DateTime.UtcNow };
            }
        }
        public RequestingAction DocumentRequestingAction {
            get { return storedDocument.RequestingAction; }
            set { storedDocument.RequestingAction = value; }
        }
        public TaskStatus DocumentStatus {
            get { return storedDocument.Status; }
            set { storedDocument.Status = value; }
        }
        public ServiceFault DocumentFault {
            // The fault is stored as its message text only: a null message means no fault, and
            // each read builds a new ServiceFault.
            get { return storedDocument.FaultMessage == null ? null : new ServiceFault { Message = storedDocument.FaultMessage }; }
            set { storedDocument.FaultMessage = value == null ? null : value.Message; }
        }
        public int PageCount {
            get { return storedDocument.PageCount; }
            set { storedDocument.PageCount = value; }
        }
        public int ProgressPosition {
            get { return storedDocument.ProgressPosition; }
            set { storedDocument.ProgressPosition = value; }
        }
        /// <summary>
        /// Keeps the stream from its current position to the end as the document content.
        /// </summary>
        public void SetDocument(Stream stream) {
            using(var buffer = new MemoryStream()) {
                // Callers must rewind the stream first, as SetDocument(Document) does, or the
                // stored content will be cut short.
                stream.CopyTo(buffer);
                storedDocument.Data = buffer.ToArray();
            }
            // The cached printing system was built from the old bytes; dropping it makes the next
            // LoadDocument rebuild from Data.
            DisposePrintingSystem();
        }
        /// <summary>
        /// Keeps a built document: its page settings, name, page count and its content as its
        /// printing system saves it.
        /// </summary>
        public void SetDocument(Document document) {
            using(var buffer = new MemoryStream()) {
                // Page settings go to their own field, so SerializedPageData can be read back
                // without loading the document.
                Helper.Serializer.SerializeObject(document.PrintingSystem.PageSettings, buffer, "PageSettings");
                storedDocument.SerializedPageData = buffer.ToArray();
            }
            storedDocument.Name = document.Name;
            storedDocument.PageCount = document.PageCount;
            using(var buffer = new MemoryStream()) {
                document.PrintingSystem.SaveDocument(buffer);
                buffer.Position = 0;
                // Goes through the stream overload so the cached printing system is dropped as
                // well.
                SetDocument(buffer);
            }
        }
        /// <summary>
        /// A document whose content is not stored yet (still building) throws a FaultException.
        /// </summary>
        public Document LoadDocument() {
            if(printingSystem == null) {
                if(storedDocument.Data == null)
                    throw new FaultException(Messages.FaultDocumentBuildingIsNotCompleted);
                printingSystem = ServiceContainer.SessionUtility.CreatePrintingSystem();
                // A read-only stream over the stored bytes; the printing system is kept, the
                // stream is not.
                using(var stream = new MemoryStream(storedDocument.Data, false))
                    printingSystem.LoadDocument(stream);
            }
            return printingSystem.Document;
        }
        public void DoPageAction(int pageIndex, Action<Page> pageAction) {
            // Loads the document first if needed, so a document that is still building faults here
            // too.
            pageAction(LoadDocument().Pages[pageIndex]);
        }
        public void DeleteDocument() {
            // The cached printing system is not released here; that happens in Dispose.
            storedDocument.Delete();
        }
        /// <summary>
        /// Keeps the options serialized as Helper.DeserializeExportOptions reads them, and the
        /// option kinds they hide.
        /// </summary>
        public void SetExportOptions(ExportOptions exportOptions) {
            using(var buffer = new MemoryStream()) {
                Helper.Serializer.SerializeObject(exportOptions, buffer, typeof(ExportOptions).Name);
                storedDocument.SerializedExportOptions = buffer.ToArray();
            }
            // Every ExportOptionKind the options report as not visible is collected; for example,
            // if exactly two kinds are invisible, those two are stored as hidden.
            var hiddenOptions = Enum.GetValues(typeof(ExportOptionKind)).Cast<ExportOptionKind>().Where(kind => !exportOptions.GetOptionVisibility(kind));
            storedDocument.HiddenOptions.Assign(hiddenOptions.ToGeneric(session));
        }
        public string DocumentName {
            get { return storedDocument.Name; }
        }
        public DocumentMapTreeViewNode DocumentMap {
            get {
                var document = LoadDocument();
                // Built anew on each read from the loaded document's bookmark and bookmark nodes.
                return new DocumentMapTreeViewNode(document.Bookmark, document.BookmarkNodes);
            }
        }
        public byte[] SerializedPageData {
            get { return storedDocument.SerializedPageData; }
        }
        public byte[] SerializedExportOptions {
            get { return storedDocument.SerializedExportOptions; }
        }
        public AvailableExportModes DocumentAvailableExportModes {
            // Needs the document loaded, so it faults while building is not complete.
            get { return new AvailableExportModes(LoadDocument().PrintingSystem); }
        }
        public IEnumerable<ExportOptionKind> DocumentHiddenOptions {
            get { return storedDocument.HiddenOptions.ToClient(); }
        }
        public PageRequestInformation EnqueuePageRequest(int pageIndex, XamlCompatibility xamlCompatibility) {
            // The new request has no Xaml yet, which is what makes it pending.
            var request = new PageRequestInformation(session) { PageIndex = pageIndex, XamlCompatibility = xamlCompatibility };
            storedDocument.PageRequests.Add(request);
            request.Save();
            return request;
        }
        /// <summary>
        /// The oldest pending request, or null when none is pending.
        /// </summary>
        public PageRequestInformation DequeuePageRequest() {
            // Orders by Oid, so requests come out in key order; a request stays pending, and is
            // returned again on the next call, until PushPageResponse sets its Xaml.
            return PendingPageRequests.OrderBy(request => request.Oid).FirstOrDefault();
        }
        public void PushPageResponse(PageRequestInformation request, int pageIndex, string xaml) {
            // Overwrites the requested index with the index actually answered; setting Xaml takes
            // the request out of the pending set.
            request.PageIndex = pageIndex;
            request.Xaml = xaml;
            request.Save();
        }
        public int PageRequestCount {
            // Counts only pending requests; answered ones remain in PageRequests.
            get { return PendingPageRequests.Count(); }
        }
        IEnumerable<PageRequestInformation> PendingPageRequests {
            // Pending means no Xaml has been pushed yet.
            get { return storedDocument.PageRequests.Where(request => request.Xaml == null); }
        }
        public void Save() {
            // Saves the document record only; page requests are saved on their own when queued or
            // answered.
            storedDocument.Save();
        }
        void DisposePrintingSystem() {
            if(printingSystem != null) {
                printingSystem.Dispose();
                printingSystem = null;
            }
        }
        /// <summary>
        /// Releases only the cached printing system; the stored record and the session are left as
        /// they are.
        /// </summary>
        public void Dispose() {
            DisposePrintingSystem();
        }
    }
}
