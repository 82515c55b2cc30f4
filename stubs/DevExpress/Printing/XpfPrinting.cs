// Stands in for DevExpress Xpf.Printing (DevExpress.Xpf.Printing, the WPF side of the printing library): a WPF
// paginator over a printing system's document (each page drawn as its lines of text) and an exporter that
// writes a paginator's pages as an XPS package.
using System;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Printing
{
    /// <summary>Pages of a printing system's document for WPF: A4 (landscape when the page settings say so), text lines in a monospaced font.</summary>
    public class WebDynamicDocumentPaginator : DocumentPaginator
    {
        readonly PrintingSystemBase printingSystem;
        Size pageSize;

        public WebDynamicDocumentPaginator(PrintingSystemBase printingSystem)
        {
            this.printingSystem = printingSystem;
            var a4 = new Size(96 * 8.27, 96 * 11.69);
            pageSize = printingSystem.PageSettings.Landscape ? new Size(a4.Height, a4.Width) : a4;
        }

        public override bool IsPageCountValid { get { return true; } }
        public override int PageCount { get { return printingSystem.Document.PageCount; } }
        public override Size PageSize { get { return pageSize; } set { pageSize = value; } }
        public override IDocumentPaginatorSource Source { get { return null; } }

        public override DocumentPage GetPage(int pageNumber)
        {
            var page = printingSystem.Document.Pages[pageNumber];
            double margin = printingSystem.PageSettings.LeftMargin * 96 / 100.0;
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                var typeface = new Typeface("Courier New");
                double y = margin;
                foreach (var line in page.Lines)
                {
                    var text = new FormattedText(line.Replace('\t', ' '), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, Brushes.Black);
                    context.DrawText(text, new Point(margin, y));
                    y += text.Height;
                }
            }
            var bounds = new Rect(pageSize);
            return new DocumentPage(visual, pageSize, bounds, bounds);
        }
    }

    /// <summary>Writes a paginator's pages to an XPS package; ProgressChanged follows the pages written.</summary>
    public class XpsExporter
    {
        public event EventHandler ProgressChanged;

        public void CreateDocument(DocumentPaginator paginator, Stream stream, XpsExportOptions options)
        {
            using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
            using (var document = new XpsDocument(package))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(document);
                writer.WritingProgressChanged += (sender, e) =>
                {
                    if (ProgressChanged != null)
                        ProgressChanged(this, EventArgs.Empty);
                };
                writer.Write(paginator);
            }
        }
    }
}
