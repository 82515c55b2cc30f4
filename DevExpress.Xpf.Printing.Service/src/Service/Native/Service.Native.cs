/*
 * Holds fixed English message texts as constants, which the compiler copies into every place that
 * reads them. Changing a text therefore needs every assembly that uses it to be rebuilt.
 */
using System.Windows.Markup;
using DevExpress.XtraPrinting.Native;
using DevExpress.Xpf.Printing.Service.Common;
using System.Linq.Expressions;
using DevExpress.Data.Utils;
using DevExpress.XtraPrinting.XamlExport;

namespace DevExpress.Xpf.Printing.Service.Native {
	static class Messages {
		public const string NoExportDocument = "There is no export document.";
		public const string FaultDocumentBuildingIsNotCompleted = "Document building was not completed.";
		public const string DocumentDoesNotExist = "Document does not exist";
		/// <summary>
		/// Text for an expression tree that holds something other than a property access.
		/// </summary>
		public const string CantGetPropertyFromExpressionTree = "Use expression with property only";
		public const string Timeout = "Timeout";
		public const string CannotExportWithExportOptions = "Can't export with specified export options";
		public const string DBSchemaCouldNotBeUpdated = "Database schema could not be updated";
	}
}
