using System;
using System.IO;
using DevExpress.XtraPrinting;
namespace DevExpress.Xpf.Printing.Service.Native {
    /// <summary>
    /// How Helper.ExportDocument writes one options type: the export call, and the file extension
    /// and content type of its output (null for images, which take them from the image format).
    /// </summary>
    class ExportOptionsInfo {
        public ExportOptionsInfo(Action<PrintingSystemBase, Stream, ExportOptionsBase> exportAction)
            : this(null, null, exportAction) {
        }
        public ExportOptionsInfo(string fileExt, string contentType, Action<PrintingSystemBase, Stream, ExportOptionsBase> exportAction) {
            FileExt = fileExt;
            ContentType = contentType;
            ExportAction = exportAction;
        }
        public string FileExt { get; private set; }
        public string ContentType { get; private set; }
        public Action<PrintingSystemBase, Stream, ExportOptionsBase> ExportAction { get; private set; }
    }
}
