/*
 * Exports a paginated WPF document to XPS and reports progress. Export sizes the progress range,
 * then runs an XpsExporter over the stored paginator. Each ProgressChanged event from the exporter
 * advances the reflector by one step. The reflector is kept in a field so the event handler can
 * reach it.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Export;
using System.IO;
using System.Windows.Documents;
using System.Windows.Threading;
using Action = System.Action;
using EventArgs = System.EventArgs;
namespace DevExpress.Xpf.Printing.Exports {
    class XpsExportService : XpsExportServiceBase {
        ProgressReflector progressReflector;
        DocumentPaginator paginator;
        public DocumentPaginator Paginator { get { return paginator; } }
        public XpsExportService(DocumentPaginator paginator) {
            this.paginator = paginator;
        }
        public override void Export(Stream stream, XpsExportOptions options, ProgressReflector progressRelflector) {
            try {
                this.progressReflector = progressRelflector;
                // Two steps beyond the page count are reserved, so 5 pages give a range of 7; the
                // finally block fills whatever remains.
                int range = paginator.PageCount + 2;
                progressRelflector.InitializeRange(range);
                XpsExporter exporter = new XpsExporter();
                exporter.ProgressChanged += new System.EventHandler(exporter_ProgressChanged);
                exporter.CreateDocument(paginator, stream, options);
            } finally {
                progressReflector.MaximizeRange();
            }
        }
        void exporter_ProgressChanged(object sender, EventArgs e) {
            Dispatcher.CurrentDispatcher.Invoke(new Action(() => {
                progressReflector.RangeValue += 1;
            }), DispatcherPriority.Render);
        }
    }
}
