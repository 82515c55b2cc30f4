/*
 * Declares the contracts the printing host is assembled from: configuration lookup, document
 * storage, export, REST delivery, logging, timeouts, cleanup, and creation of sessions and
 * mediators. ISessionUtilityService creates the XPO sessions that the store, export and REST
 * methods take as a parameter, so a caller opens a session there and passes it through. It exposes
 * IsInitialized and CheckIsInitialized beside Initialize, separating setup from use.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel.Description;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.Windows.Media.Effects;
using DevExpress.Xpo.DB;
using DevExpress.XtraPrinting;
using DevExpress.Xpo;
using DevExpress.XtraPrinting.XamlExport;
using DevExpress.XtraPrinting.Export;
using DevExpress.Xpf.Printing.Service.Common.Mediators;
using DevExpress.Xpf.Printing.Service.ConfigSections;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.Xpf.Printing.Service.Native.DAL.Persistent;
using DevExpress.Xpf.Printing.Service.Common.WebResponse;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.Xpf.Printing.Service.Native.DAL;

namespace DevExpress.Xpf.Printing.Service.Native.Services {
	public interface ICleanService {
		void Start();
	}
	public interface IConfigurationService {
		IDocumentStoreConfiguration DocumentStore { get; }
		string ConnectionString { get; }
	}
	interface IConfigurationSettings {
		object GetSection(string sectionGroupName, string sectionName);
		ConnectionStringSettingsCollection ConnectionStrings { get; }
	}
	/// <summary>
	/// StartExport returns an ExportId that GetExportStatus and GetExportedDocument take with a
	/// session, giving a start, poll, then fetch sequence.
	/// </summary>
	public interface IDocumentExportService {
		ExportId StartExport(DocumentId documentId, Session session, ExportOptionsBase exportOptions);
		ExportStatus GetExportStatus(ExportId exportId, Session session);
		string ExportPageToXaml(Page page, XamlCompatibility xamlCompatibility);
		/// <summary>
		/// This overload writes the XAML into a caller-supplied stream, while the other returns it
		/// as a string.
		/// </summary>
		void ExportPageToXaml(Page page, XamlCompatibility xamlCompatibility, Stream stream);
		Stream GetExportedDocument(ExportId exportId, Session session);
	}
	public interface IDocumentStoreService {
		/// <summary>
		/// Takes the initial TaskStatus for the new document and returns its ID.
		/// </summary>
		DocumentId CreateEmptyDocument(TaskStatus defaultDocumentStatus, Session session);
		DocumentId AddDocument(Stream documentStream, Session session);
		void ClearDocument(DocumentId documentId, Session session);
	}
	public interface ILoggingService {
		void Write(string message, bool shouldPlaceTimeStamp);
	}
	public interface IRestUtilityService {
		/// <summary>
		/// The IWebResponseContext passed in has writable status, type, disposition and length
		/// fields describing the HTTP reply.
		/// </summary>
		Stream GetExportingDocument(ExportId exportId, IWebResponseContext context, Session session);
	}
	public interface ISessionUtilityService {
		bool IsInitialized { get; }
		void Initialize();
		void CheckIsInitialized();
		/// <summary>
		/// UnitOfWork is XPO's transactional session, whose changes are committed together, while
		/// the next method returns a plain Session.
		/// </summary>
		UnitOfWork CreateTransactionDALSession();
		Session CreateDALSession();
		IDocumentMediator CreateDocumentMediator(DocumentId documentId, Session session, bool shouldCreateStoredDocument);
		IExportMediator CreateExportMediator(ExportId exportId, Session session, bool shouldCreateExportDocument);
		IWebResponseContext CreateWebResponseContext();
		PrintingSystemBase CreatePrintingSystem();
	}
	public interface ITimeoutService {
		/// <summary>
		/// The condition arrives as a delegate, so it can be evaluated repeatedly rather than once
		/// at the call site.
		/// </summary>
		void Do(Func<bool> contitional);
	}
}
