/*
 * Declares the shared contracts for tracking one export and describing the HTTP reply that
 * delivers it. An export carries its progress, TaskStatus, produced stream, file name and any
 * ServiceFault, and it is persisted or removed as a whole through Save and Delete. The reply
 * context holds the status code and content headers that go with that stream. RequestingAction
 * lists the actions a caller can ask for.
 */
using System.IO;
using System.Net;
using System.Windows.Markup;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.XamlExport;
using DevExpress.Xpf.Printing.Service.ConfigSections;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpf.Printing.Service.Native.Services;
using DevExpress.Xpf.Printing.Service.HostServices;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.Runtime.ExceptionServices;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.XtraPrinting.Export;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpf.Printing.Service.Native;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.Xpf.Printing.Service.Native.DAL.Collections;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using DevExpress.Xpf.Printing.Service.Native.DAL.DataStoreCreators;
using DevExpress.Xpf.Printing.Service.Common.WebResponse;
using System.Linq.Expressions;
using DevExpress.Xpf.Printing.Service.Common.Mediators;
using DevExpress.Xpf.Printing.Service.Native.DAL.Persistent;

namespace DevExpress.Xpf.Printing.Service.Common {
	public enum RequestingAction {
		None,
		Stop,
		Delete
	}
	/// <summary>
	/// Progress, status, content and fault are settable one by one, while Save and Delete act on
	/// the whole record.
	/// </summary>
	public interface IExportMediator {
		int ProgressPosition { get; set; }
		TaskStatus Status { get; set; }
		Stream Content { get; set; }
		string ContentType { get; set; }
		/// <summary>
		/// ContentLength has no setter here, so callers can read the length but cannot assign it,
		/// unlike the other content fields.
		/// </summary>
		long ContentLength { get; }
		string FileName { get; set; }
		ServiceFault Fault { get; set; }
		void Save();
		void Delete();
	}
	public interface IWebResponseContext {
		HttpStatusCode StatusCode { get; set; }
		string ContentType { get; set; }
		string ContentDisposition { get; set; }
		/// <summary>
		/// Unlike IExportMediator.ContentLength, this length is writable.
		/// </summary>
		long ContentLength { get; set; }
	}
}
