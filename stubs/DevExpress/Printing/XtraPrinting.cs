// Stands in for DevExpress XtraPrinting (DevExpress.XtraPrinting and its Export, Native, Drawing and XamlExport
// namespaces): a printing system holding a document of text pages, export options per format, and writers that
// put a table of text (grid rows or page lines) into CSV, XLS (tab-separated text), XLSX, HTML, MHT, RTF, text,
// PDF and image files; XPS goes through the registered XpsExportServiceBase service.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using DevExpress.XtraPrinting.Export;

namespace DevExpress.XtraPrinting
{
    public enum ExportFormat { Pdf, Html, Mht, Rtf, Xls, Xlsx, Csv, Text, Image, Xps, Prnx }

    /// <summary>Export options a document can hide from the client.</summary>
    public enum ExportOptionKind
    {
        PdfCompressed, PdfDocumentAuthor, PdfDocumentTitle, HtmlTitle, HtmlCharacterSet, MhtTitle, RtfPageRange,
        TextSeparator, TextEncoding, CsvSeparator, CsvEncoding, XlsSheetName, XlsxSheetName, ImageFormat, ImageResolution
    }

    public abstract class ExportOptionsBase
    {
        /// <summary>Copies the settable properties of another options object of the same type.</summary>
        public virtual void Assign(ExportOptionsBase source)
        {
            if (source == null || source.GetType() != GetType())
                return;
            foreach (var prop in GetType().GetProperties().Where(p => p.CanRead && p.CanWrite))
                prop.SetValue(this, prop.GetValue(source, null), null);
        }
    }

    public class PdfExportOptions : ExportOptionsBase
    {
        public PdfExportOptions() { Compressed = true; }
        public bool Compressed { get; set; }
        public string DocumentAuthor { get; set; }
        public string DocumentTitle { get; set; }
    }

    public class HtmlExportOptions : ExportOptionsBase
    {
        public HtmlExportOptions() { CharacterSet = "utf-8"; Title = "Document"; }
        public string Title { get; set; }
        public string CharacterSet { get; set; }
    }

    public class MhtExportOptions : HtmlExportOptions { }

    public class RtfExportOptions : ExportOptionsBase
    {
        public string PageRange { get; set; }
    }

    public class TextExportOptions : ExportOptionsBase
    {
        public TextExportOptions() { Separator = "\t"; }
        public string Separator { get; set; }
    }

    public class CsvExportOptions : TextExportOptions
    {
        public CsvExportOptions() { Separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator; }
    }

    public class XlsExportOptions : ExportOptionsBase
    {
        public XlsExportOptions() { SheetName = "Sheet1"; }
        public string SheetName { get; set; }
    }

    public class XlsxExportOptions : XlsExportOptions { }

    public class XpsExportOptions : ExportOptionsBase { }

    public class ImageExportOptions : ExportOptionsBase
    {
        public ImageExportOptions() { Format = ImageFormat.Png; Resolution = 96; }
        public ImageFormat Format { get; set; }
        public int Resolution { get; set; }
    }

    /// <summary>The options of every format together, and which option kinds are shown to the user.</summary>
    public class ExportOptions
    {
        readonly HashSet<ExportOptionKind> hiddenOptions = new HashSet<ExportOptionKind>();

        public ExportOptions()
        {
            Pdf = new PdfExportOptions();
            Html = new HtmlExportOptions();
            Mht = new MhtExportOptions();
            Rtf = new RtfExportOptions();
            Text = new TextExportOptions();
            Csv = new CsvExportOptions();
            Xls = new XlsExportOptions();
            Xlsx = new XlsxExportOptions();
            Image = new ImageExportOptions();
            Xps = new XpsExportOptions();
        }

        public PdfExportOptions Pdf { get; private set; }
        public HtmlExportOptions Html { get; private set; }
        public MhtExportOptions Mht { get; private set; }
        public RtfExportOptions Rtf { get; private set; }
        public TextExportOptions Text { get; private set; }
        public CsvExportOptions Csv { get; private set; }
        public XlsExportOptions Xls { get; private set; }
        public XlsxExportOptions Xlsx { get; private set; }
        public ImageExportOptions Image { get; private set; }
        public XpsExportOptions Xps { get; private set; }

        public bool GetOptionVisibility(ExportOptionKind optionKind)
        {
            return !hiddenOptions.Contains(optionKind);
        }

        public void SetOptionVisibility(ExportOptionKind optionKind, bool visible)
        {
            if (visible)
                hiddenOptions.Remove(optionKind);
            else
                hiddenOptions.Add(optionKind);
        }
    }

    /// <summary>Page size, orientation and margins of a printed document (margins in hundredths of an inch).</summary>
    public class XtraPageSettingsBase
    {
        public XtraPageSettingsBase()
        {
            PaperKind = System.Drawing.Printing.PaperKind.A4;
            LeftMargin = RightMargin = TopMargin = BottomMargin = 100;
        }

        public bool Landscape { get; set; }
        public System.Drawing.Printing.PaperKind PaperKind { get; set; }
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
    }

    /// <summary>A bookmark of a document: its text, the page it points to and its child bookmarks.</summary>
    public class BookmarkNode
    {
        readonly List<BookmarkNode> nodes = new List<BookmarkNode>();

        public BookmarkNode(string text, int pageIndex)
        {
            Text = text;
            PageIndex = pageIndex;
        }

        public string Text { get; private set; }
        public int PageIndex { get; private set; }
        public IList<BookmarkNode> Nodes { get { return nodes; } }
    }

    /// <summary>Progress of a long operation as a value within a range.</summary>
    public class ProgressReflector
    {
        float rangeValue;

        public event EventHandler PositionChanged;

        public int Maximum { get; private set; }

        public float RangeValue
        {
            get { return rangeValue; }
            set
            {
                rangeValue = Math.Max(0, Maximum > 0 ? Math.Min(value, Maximum) : value);
                if (PositionChanged != null)
                    PositionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Progress in percent.</summary>
        public int Position { get { return Maximum <= 0 ? 0 : (int)(rangeValue * 100 / Maximum); } }

        public void InitializeRange(int maximum)
        {
            Maximum = maximum;
            RangeValue = 0;
        }

        public void MaximizeRange()
        {
            RangeValue = Maximum;
        }
    }

    /// <summary>A page of a document: its lines of text (cells separated by tabs).</summary>
    public class Page
    {
        readonly List<string> lines;

        public Page(Document document, IEnumerable<string> lines)
        {
            Document = document;
            this.lines = new List<string>(lines);
        }

        public Document Document { get; private set; }
        public IList<string> Lines { get { return lines; } }
        public int Index { get { return Document.Pages.IndexOf(this); } }
    }

    /// <summary>A document: its pages.</summary>
    public class Document
    {
        readonly List<Page> pages = new List<Page>();
        readonly List<BookmarkNode> bookmarkNodes = new List<BookmarkNode>();

        internal Document(PrintingSystemBase printingSystem)
        {
            PrintingSystem = printingSystem;
        }

        public PrintingSystemBase PrintingSystem { get; private set; }
        public string Name { get; set; }

        /// <summary>The text of the document map's root (the document name unless set).</summary>
        public string Bookmark
        {
            get { return bookmark ?? Name; }
            set { bookmark = value; }
        }

        string bookmark;

        public IList<BookmarkNode> BookmarkNodes { get { return bookmarkNodes; } }
        public List<Page> Pages { get { return pages; } }
        public int PageCount { get { return pages.Count; } }

        /// <summary>Rows of cells of every page, in order.</summary>
        internal IEnumerable<string[]> Rows
        {
            get { return pages.SelectMany(p => p.Lines).Select(l => l.Split('\t')); }
        }
    }

    /// <summary>
    /// Holds a document and exports it. A stored document is UTF-8 text whose pages are separated by a
    /// form feed and whose cells are separated by tabs.
    /// </summary>
    public class PrintingSystemBase : IServiceProvider, IDisposable
    {
        readonly ServiceContainer services = new ServiceContainer();
        readonly ProgressReflector progressReflector = new ProgressReflector();
        readonly Document document;

        public PrintingSystemBase()
        {
            document = new Document(this);
        }

        public Document Document { get { return document; } }
        public XtraPageSettingsBase PageSettings { get; } = new XtraPageSettingsBase();
        public IList<Page> Pages { get { return document.Pages; } }
        public ProgressReflector ProgressReflector { get { return progressReflector; } }
        public ExportOptions ExportOptions { get; } = new ExportOptions();

        public void AddService(Type serviceType, object serviceInstance)
        {
            services.AddService(serviceType, serviceInstance);
        }

        public void RemoveService(Type serviceType)
        {
            services.RemoveService(serviceType);
        }

        public object GetService(Type serviceType)
        {
            return services.GetService(serviceType);
        }

        /// <summary>
        /// Reads the stream as UTF-8 text, with pages split at form feeds and lines at newlines.
        /// DevExpress instead loads a document saved in its own PRNX format.
        /// </summary>
        public void LoadDocument(Stream stream)
        {
            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
                text = reader.ReadToEnd();
            document.Pages.Clear();
            foreach (var pageText in text.Split('\f'))
                document.Pages.Add(new Page(document, pageText.Replace("\r\n", "\n").Split('\n')));
        }

        /// <summary>
        /// Writes the pages back in the same layout as UTF-8 text without a byte-order mark. This
        /// is not a PRNX file as DevExpress saves.
        /// </summary>
        public void SaveDocument(Stream stream)
        {
            var text = string.Join("\f", document.Pages.Select(p => string.Join("\n", p.Lines)));
            var bytes = new UTF8Encoding(false).GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        TableText Table { get { return new TableText(null, document.Rows.ToList()); } }

        /// <summary>
        /// Always writes UTF-8 with a byte-order mark, since these stub options carry no encoding
        /// setting. DevExpress text and CSV options have an Encoding property that the export
        /// honours.
        /// </summary>
        public void ExportToCsv(Stream stream, CsvExportOptions options) { TableWriter.WriteCsv(stream, Table, options.Separator); }
        public void ExportToText(Stream stream, TextExportOptions options) { TableWriter.WriteText(stream, Table, options.Separator); }
        /// <summary>
        /// Writes tab-separated UTF-8 text and ignores the options, SheetName included. DevExpress
        /// writes a binary Excel workbook here.
        /// </summary>
        public void ExportToXls(Stream stream, XlsExportOptions options) { TableWriter.WriteText(stream, Table, "\t"); }
        public void ExportToXlsx(Stream stream, XlsxExportOptions options) { TableWriter.WriteXlsx(stream, Table, options.SheetName); }
        /// <summary>
        /// Always declares and writes UTF-8, so the CharacterSet option has no effect here.
        /// DevExpress encodes the page in the character set chosen in the options.
        /// </summary>
        public void ExportToHtml(Stream stream, HtmlExportOptions options) { TableWriter.WriteHtml(stream, Table, options.Title); }
        public void ExportToMht(Stream stream, MhtExportOptions options) { TableWriter.WriteMht(stream, Table, options.Title); }
        /// <summary>
        /// The PageRange option is ignored and every row is written. DevExpress exports only the
        /// pages named in PageRange.
        /// </summary>
        public void ExportToRtf(Stream stream, RtfExportOptions options) { TableWriter.WriteRtf(stream, Table); }
        /// <summary>
        /// Ignores the PDF options (compression, author, title) and the page settings' PaperKind,
        /// and always lays out A4 text in 10-point Courier. DevExpress applies these options and
        /// draws the pages' real content at their paper size.
        /// </summary>
        public void ExportToPdf(Stream stream, PdfExportOptions options) { TableWriter.WritePdf(stream, Table, PageSettings.Landscape, 10, PageSettings.LeftMargin * 72 / 100f); }
        /// <summary>
        /// Draws all rows of all pages as one image of monospaced text. DevExpress renders the
        /// pages' drawn content.
        /// </summary>
        public void ExportToImage(Stream stream, ImageExportOptions options) { TableWriter.WriteImage(stream, Table, options.Format, options.Resolution); }

        /// <summary>Exports through the registered XpsExportServiceBase.</summary>
        public void ExportToXps(Stream stream, XpsExportOptions options)
        {
            var service = GetService(typeof(XpsExportServiceBase)) as XpsExportServiceBase;
            if (service == null)
                throw new InvalidOperationException("No XPS export service is registered.");
            service.Export(stream, options, progressReflector);
        }

        public void Dispose()
        {
            services.Dispose();
        }
    }

    /// <summary>A table of text: optional header cells and rows of cells.</summary>
    internal sealed class TableText
    {
        public TableText(string[] header, List<string[]> rows)
        {
            Header = header;
            Rows = rows;
        }

        public string[] Header { get; private set; }
        public List<string[]> Rows { get; private set; }

        public IEnumerable<string[]> AllRows
        {
            get { return Header == null ? Rows : new[] { Header }.Concat(Rows); }
        }
    }

    /// <summary>Writes a text table in the export formats.</summary>
    internal static class TableWriter
    {
        static void Write(Stream stream, string text, Encoding encoding)
        {
            var bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteCsv(Stream stream, TableText table, string separator)
        {
            var sb = new StringBuilder();
            foreach (var row in table.AllRows)
                sb.Append(string.Join(separator, row.Select(c => Quote(c, separator)))).Append("\r\n");
            Write(stream, sb.ToString(), new UTF8Encoding(true));
        }

        static string Quote(string cell, string separator)
        {
            cell = cell ?? string.Empty;
            if (cell.Contains(separator) || cell.Contains("\"") || cell.Contains("\n") || cell.Contains("\r"))
                return "\"" + cell.Replace("\"", "\"\"") + "\"";
            return cell;
        }

        public static void WriteText(Stream stream, TableText table, string separator)
        {
            var sb = new StringBuilder();
            foreach (var row in table.AllRows)
                sb.Append(string.Join(separator, row.Select(c => (c ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace(separator, " ")))).Append("\r\n");
            Write(stream, sb.ToString(), new UTF8Encoding(true));
        }

        static string Html(string text)
        {
            return System.Net.WebUtility.HtmlEncode(text ?? string.Empty);
        }

        static string HtmlDocument(TableText table, string title)
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>").Append(Html(title)).Append("</title></head><body><table border=\"1\" cellspacing=\"0\">");
            if (table.Header != null)
                sb.Append("<tr>").Append(string.Concat(table.Header.Select(h => "<th>" + Html(h) + "</th>"))).Append("</tr>");
            foreach (var row in table.Rows)
                sb.Append("<tr>").Append(string.Concat(row.Select(c => "<td>" + Html(c) + "</td>"))).Append("</tr>");
            sb.Append("</table></body></html>");
            return sb.ToString();
        }

        public static void WriteHtml(Stream stream, TableText table, string title)
        {
            Write(stream, HtmlDocument(table, title), new UTF8Encoding(false));
        }

        public static void WriteMht(Stream stream, TableText table, string title)
        {
            string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            sb.Append("MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"").Append(boundary).Append("\"; type=\"text/html\"\r\n\r\n");
            sb.Append("--").Append(boundary).Append("\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(HtmlDocument(table, title)), Base64FormattingOptions.InsertLineBreaks));
            sb.Append("\r\n\r\n--").Append(boundary).Append("--\r\n");
            Write(stream, sb.ToString(), Encoding.ASCII);
        }

        static string Rtf(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c > 127) sb.Append("\\u").Append((short)c).Append('?');
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static void WriteRtf(Stream stream, TableText table)
        {
            var sb = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\fs18 ");
            foreach (var row in table.AllRows)
            {
                sb.Append("\\trowd");
                for (int i = 1; i <= row.Length; i++)
                    sb.Append("\\cellx").Append(i * 2000);
                foreach (var cell in row)
                    sb.Append("\\intbl ").Append(Rtf(cell)).Append("\\cell");
                sb.Append("\\row ");
            }
            sb.Append('}');
            Write(stream, sb.ToString(), Encoding.ASCII);
        }

        static string ColumnName(int index)
        {
            string name = string.Empty;
            for (index++; index > 0; index = (index - 1) / 26)
                name = (char)('A' + (index - 1) % 26) + name;
            return name;
        }

        /// <summary>An Office Open XML workbook with one sheet of inline strings.</summary>
        public static void WriteXlsx(Stream stream, TableText table, string sheetName)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                Entry(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                Entry(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Entry(zip, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"" + SecurityElement.Escape(string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName) + "\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Entry(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                var sheet = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
                int r = 1;
                foreach (var row in table.AllRows)
                {
                    sheet.Append("<row r=\"").Append(r).Append("\">");
                    for (int c = 0; c < row.Length; c++)
                        sheet.Append("<c r=\"").Append(ColumnName(c)).Append(r).Append("\" t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(SecurityElement.Escape(row[c] ?? string.Empty)).Append("</t></is></c>");
                    sheet.Append("</row>");
                    r++;
                }
                sheet.Append("</sheetData></worksheet>");
                Entry(zip, "xl/worksheets/sheet1.xml", sheet.ToString());
            }
        }

        static void Entry(ZipArchive zip, string name, string content)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write(content);
        }

        static List<string> Lines(TableText table)
        {
            var rows = table.AllRows.ToList();
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            var widths = Enumerable.Range(0, columns).Select(c => Math.Min(40, rows.Max(r => c < r.Length ? (r[c] ?? string.Empty).Length : 0))).ToArray();
            return rows.Select(r => string.Join("  ", r.Select((cell, c) => Fit(cell, widths[c])))).ToList();
        }

        static string Fit(string cell, int width)
        {
            cell = (cell ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
            return cell.Length > width ? cell.Substring(0, width) : cell.PadRight(width);
        }

        static string PdfText(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else sb.Append(c < 256 ? c : '?');
            }
            return sb.ToString();
        }

        /// <summary>A PDF of the table as monospaced text lines, paginated (A4, portrait or landscape).</summary>
        public static void WritePdf(Stream stream, TableText table, bool landscape, float fontSize, float margin)
        {
            float width = landscape ? 842 : 595, height = landscape ? 595 : 842;
            float leading = fontSize * 1.2f;
            int perPage = Math.Max(1, (int)((height - 2 * margin) / leading));
            var lines = Lines(table);
            var pages = new List<List<string>>();
            for (int i = 0; i < lines.Count || pages.Count == 0; i += perPage)
                pages.Add(lines.Skip(i).Take(perPage).ToList());

            var objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(null);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
            var kids = new List<int>();
            foreach (var page in pages)
            {
                var content = new StringBuilder();
                content.Append("BT /F1 ").Append(fontSize.ToString(CultureInfo.InvariantCulture)).Append(" Tf ")
                    .Append(leading.ToString(CultureInfo.InvariantCulture)).Append(" TL ")
                    .Append(margin.ToString(CultureInfo.InvariantCulture)).Append(' ').Append((height - margin - fontSize).ToString(CultureInfo.InvariantCulture)).Append(" Td\n");
                foreach (var line in page)
                    content.Append('(').Append(PdfText(line)).Append(") Tj T*\n");
                content.Append("ET");
                string body = content.ToString();
                objects.Add("<< /Length " + Encoding.GetEncoding(1252).GetByteCount(body) + " >>\nstream\n" + body + "\nendstream");
                int contentId = objects.Count;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width.ToString(CultureInfo.InvariantCulture) + " " + height.ToString(CultureInfo.InvariantCulture) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentId + " 0 R >>");
                kids.Add(objects.Count);
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] /Count " + kids.Count + " >>";

            var encoding = Encoding.GetEncoding(1252);
            var output = new MemoryStream();
            var offsets = new List<long>();
            Action<string> put = s => { var b = encoding.GetBytes(s); output.Write(b, 0, b.Length); };
            put("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(output.Length);
                put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = output.Length;
            put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                put(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            output.Position = 0;
            output.CopyTo(stream);
        }

        public static void WriteImage(Stream stream, TableText table, ImageFormat format, int resolution)
        {
            var lines = Lines(table);
            using (var font = new Font(FontFamily.GenericMonospace, 9f))
            {
                int lineHeight = (int)Math.Ceiling(font.GetHeight(resolution > 0 ? resolution : 96));
                int maxLength = lines.Count == 0 ? 1 : Math.Max(1, lines.Max(l => l.Length));
                using (var bitmap = new Bitmap(Math.Max(1, maxLength * lineHeight * 3 / 5 + 20), Math.Max(1, lines.Count * lineHeight + 20)))
                {
                    bitmap.SetResolution(resolution > 0 ? resolution : 96, resolution > 0 ? resolution : 96);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                        for (int i = 0; i < lines.Count; i++)
                            graphics.DrawString(lines[i], font, Brushes.Black, 10, 10 + i * lineHeight);
                    }
                    bitmap.Save(stream, format == null || format.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : format);
                }
            }
        }
    }
}

namespace DevExpress.XtraPrinting.Export
{
    /// <summary>The service a printing system uses to write XPS.</summary>
    public abstract class XpsExportServiceBase
    {
        public abstract void Export(Stream stream, XpsExportOptions options, ProgressReflector progressReflector);
    }
}

namespace DevExpress.XtraPrinting.Native
{
    /// <summary>The export formats a printing system can write (XPS only with an XPS service registered).</summary>
    public class AvailableExportModes
    {
        readonly List<ExportFormat> formats;

        public AvailableExportModes(PrintingSystemBase printingSystem)
        {
            formats = Enum.GetValues(typeof(ExportFormat)).Cast<ExportFormat>()
                .Where(f => f != ExportFormat.Prnx && (f != ExportFormat.Xps || printingSystem.GetService(typeof(DevExpress.XtraPrinting.Export.XpsExportServiceBase)) != null))
                .ToList();
        }

        public IList<ExportFormat> Formats { get { return formats; } }

        public bool Contains(ExportFormat format)
        {
            return formats.Contains(format);
        }
    }
}

namespace DevExpress.XtraPrinting.Native
{
    /// <summary>A node of a document map: a bookmark's text and page, with its child nodes.</summary>
    public class DocumentMapTreeViewNode
    {
        public DocumentMapTreeViewNode()
        {
            Nodes = new List<DocumentMapTreeViewNode>();
            PageIndex = -1;
        }

        /// <summary>The root node: the document's bookmark text over its bookmark tree.</summary>
        public DocumentMapTreeViewNode(string text, IEnumerable<BookmarkNode> nodes) : this()
        {
            Text = text;
            foreach (var node in nodes)
                Nodes.Add(new DocumentMapTreeViewNode(node));
        }

        DocumentMapTreeViewNode(BookmarkNode bookmark) : this(bookmark.Text, bookmark.Nodes)
        {
            PageIndex = bookmark.PageIndex;
        }

        public string Text { get; set; }
        public int PageIndex { get; set; }
        public List<DocumentMapTreeViewNode> Nodes { get; set; }
    }
}

namespace DevExpress.XtraPrinting.Drawing
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.XtraPrinting.XamlExport
{
    public enum XamlCompatibility { WPF, Silverlight }

    /// <summary>Writes a page as XAML: a canvas with one text block per line.</summary>
    public class XamlExporter
    {
        public void Export(Stream stream, Page page, int pageNumber, int pageCount, XamlCompatibility compatibility, string assemblyNamespace)
        {
            var sb = new StringBuilder();
            sb.Append("<Canvas xmlns=\"http://schemas.microsoft.com/").Append(compatibility == XamlCompatibility.Silverlight ? "client/2007" : "winfx/2006/xaml/presentation")
                .Append("\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns:dxp=\"clr-namespace:").Append(SecurityElement.Escape(assemblyNamespace ?? string.Empty))
                .Append("\" Tag=\"").Append(pageNumber).Append('/').Append(pageCount).Append("\">");
            for (int i = 0; i < page.Lines.Count; i++)
                sb.Append("<TextBlock Canvas.Left=\"0\" Canvas.Top=\"").Append(i * 16).Append("\" Text=\"").Append(SecurityElement.Escape(page.Lines[i] ?? string.Empty)).Append("\" />");
            sb.Append("</Canvas>");
            var bytes = new UTF8Encoding(false).GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
