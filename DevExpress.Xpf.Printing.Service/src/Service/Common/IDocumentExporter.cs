/*
 * Contract for running an export from a given set of options.
 */
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.XtraPrinting;
namespace DevExpress.Xpf.Printing.Service.Common {
    public interface IDocumentExporter {
        void Export(ExportOptionsBase exportOptions);
    }
}
