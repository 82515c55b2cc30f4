// Stands in for DevExpress ASPxGridViewExporter (DevExpress.Web.ASPxGridView.Export): writes the filtered,
// sorted rows of the grid named by GridViewID (visible data columns, display texts) as CSV, XLS (tab-separated
// text), XLSX, PDF or RTF, to a stream or as a file download in the response.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;
using DevExpress.XtraPrinting;

namespace DevExpress.Web.ASPxGridView.Export
{
    public class GridViewExportStyles
    {
        public GridViewExportStyles()
        {
            Default = new AppearanceStyle();
            Header = new AppearanceStyle();
            Cell = new AppearanceStyle();
            Footer = new AppearanceStyle();
            GroupRow = new AppearanceStyle();
            Title = new AppearanceStyle();
        }

        public AppearanceStyle Default { get; private set; }
        public AppearanceStyle Header { get; private set; }
        public AppearanceStyle Cell { get; private set; }
        public AppearanceStyle Footer { get; private set; }
        public AppearanceStyle GroupRow { get; private set; }
        public AppearanceStyle Title { get; private set; }
    }

    /// <summary>A non-visual control that exports a grid's rows.</summary>
    public class ASPxGridViewExporter : Control
    {
        readonly GridViewExportStyles styles = new GridViewExportStyles();

        public ASPxGridViewExporter()
        {
            LeftMargin = RightMargin = TopMargin = BottomMargin = 50;
        }

        public string GridViewID { get; set; }
        public string FileName { get; set; }
        public bool Landscape { get; set; }
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
        public bool PreserveGroupRowStates { get; set; }
        public string ReportHeader { get; set; }
        public string ReportFooter { get; set; }
        public int MaxColumnWidth { get; set; }
        public GridViewExportStyles Styles { get { return styles; } }

        /// <summary>The grid to export, found by GridViewID in the naming containers above this control.</summary>
        public ASPxGridView GridView
        {
            get
            {
                if (string.IsNullOrEmpty(GridViewID))
                    return null;
                for (Control container = NamingContainer; container != null; container = container.NamingContainer)
                {
                    var grid = container.FindControl(GridViewID) as ASPxGridView;
                    if (grid != null)
                        return grid;
                }
                return null;
            }
        }

        TableText CreateTable()
        {
            var grid = GridView;
            if (grid == null)
                throw new InvalidOperationException("The exporter '" + ID + "' does not find the grid '" + GridViewID + "'.");
            var columns = grid.GetVisibleDataColumns();
            var header = columns.Select(c => c.ToString()).ToArray();
            var rows = grid.GetExportRows().Select(row => columns.Select(c => grid.GetDisplayText(c, row)).ToArray()).ToList();
            if (!string.IsNullOrEmpty(ReportHeader))
                rows.Insert(0, new[] { ReportHeader });
            if (!string.IsNullOrEmpty(ReportFooter))
                rows.Add(new[] { ReportFooter });
            return new TableText(header, rows);
        }

        float FontSize
        {
            get
            {
                // Only the Default font size in points reaches the output, and only the PDF. The
                // other export styles are stored but never applied in this stub, while DevExpress
                // formats headers, cells, footers and group rows with them.
                var size = styles.Default.Font.Size;
                return size.Unit.IsEmpty || size.Unit.Type != UnitType.Point ? 10f : (float)size.Unit.Value;
            }
        }

        public void WriteCsv(Stream stream) { TableWriter.WriteCsv(stream, CreateTable(), ","); }
        /// <summary>
        /// XLS here is tab-separated text, unlike DevExpress, which writes a binary Excel workbook.
        /// </summary>
        public void WriteXls(Stream stream) { TableWriter.WriteText(stream, CreateTable(), "\t"); }
        public void WriteXlsx(Stream stream) { TableWriter.WriteXlsx(stream, CreateTable(), FileName); }
        /// <summary>
        /// One margin, the larger of LeftMargin and TopMargin, is used on every side. RightMargin
        /// and BottomMargin are ignored here, while DevExpress applies each margin separately.
        /// </summary>
        public void WritePdf(Stream stream) { TableWriter.WritePdf(stream, CreateTable(), Landscape, FontSize, Math.Max(LeftMargin, TopMargin)); }

        public void WriteCsvToResponse() { WriteToResponse("csv", "text/csv", WriteCsv); }
        public void WriteXlsToResponse() { WriteToResponse("xls", "application/vnd.ms-excel", WriteXls); }
        public void WriteXlsxToResponse() { WriteToResponse("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", WriteXlsx); }
        public void WritePdfToResponse() { WriteToResponse("pdf", "application/pdf", WritePdf); }

        /// <summary>Sends the export as a file download and ends the response.</summary>
        void WriteToResponse(string extension, string contentType, Action<Stream> write)
        {
            var buffer = new MemoryStream();
            write(buffer);
            var response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + (string.IsNullOrEmpty(FileName) ? ID ?? "export" : FileName) + "." + extension + "\"");
            response.BinaryWrite(buffer.ToArray());
            response.End();
        }

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }
}
