// Stands in for DevExpress XtraCharts (DevExpress.XtraCharts, DevExpress.XtraCharts.Web): a chart holds its
// titles, series and points and the diagram settings; WebChartControl renders the data as an HTML table
// (one row per series, one column per argument) under its titles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.XtraCharts
{
    public enum ViewType { Bar, StackedBar, FullStackedBar, Line, StepLine, Area, StackedArea, Pie, Doughnut, Point, Bar3D, StackedBar3D, Line3D, Area3D, StackedArea3D, Pie3D }
    public enum ChartTitleDockStyle { Top, Bottom, Left, Right }
    public enum NumericFormat { General, Scientific, FixedPoint, Currency, Percent, Number }
    public enum PointView { Undefined, Argument, Values, ArgumentAndValues, SeriesName }
    public enum PaneLayoutDirection { Vertical, Horizontal }

    public class SeriesPoint
    {
        public SeriesPoint(object argument, params double[] values)
        {
            Argument = Convert.ToString(argument, CultureInfo.CurrentCulture);
            Values = values ?? new double[0];
        }

        public string Argument { get; private set; }
        public double[] Values { get; private set; }
    }

    public class SeriesPointCollection : Collection<SeriesPoint>
    {
        public void AddRange(IEnumerable<SeriesPoint> points)
        {
            foreach (var point in points)
                Add(point);
        }
    }

    public class NumericOptions
    {
        public NumericFormat Format { get; set; }
        public int Precision { get; set; }

        internal string Apply(double value)
        {
            string precision = Precision.ToString(CultureInfo.InvariantCulture);
            switch (Format)
            {
                case NumericFormat.Scientific: return value.ToString("E" + precision, CultureInfo.CurrentCulture);
                case NumericFormat.FixedPoint: return value.ToString("F" + precision, CultureInfo.CurrentCulture);
                case NumericFormat.Currency: return value.ToString("C" + precision, CultureInfo.CurrentCulture);
                case NumericFormat.Percent: return value.ToString("P" + precision, CultureInfo.CurrentCulture);
                case NumericFormat.Number: return value.ToString("N" + precision, CultureInfo.CurrentCulture);
                default: return value.ToString("G", CultureInfo.CurrentCulture);
            }
        }
    }

    public class PointOptions
    {
        readonly NumericOptions valueNumericOptions = new NumericOptions();

        public PointView PointView { get; set; }
        public NumericOptions ValueNumericOptions { get { return valueNumericOptions; } }
    }

    public class SeriesLabel
    {
        public bool Visible { get; set; }
    }

    public class Series
    {
        readonly SeriesPointCollection points = new SeriesPointCollection();
        readonly PointOptions pointOptions = new PointOptions();
        readonly SeriesLabel label = new SeriesLabel();

        public Series() : this(string.Empty, ViewType.Bar) { }

        public Series(string name, ViewType viewType)
        {
            Name = name;
            ViewType = viewType;
            Visible = true;
        }

        public string Name { get; set; }
        public ViewType ViewType { get; set; }
        public bool Visible { get; set; }
        public SeriesPointCollection Points { get { return points; } }
        public PointOptions PointOptions { get { return pointOptions; } }
        public SeriesLabel Label { get { return label; } }
    }

    public class SeriesCollection : Collection<Series>
    {
        public void AddRange(IEnumerable<Series> series)
        {
            foreach (var s in series)
                Add(s);
        }
    }

    public class ChartTitle
    {
        public ChartTitle() { Visible = true; Alignment = StringAlignment.Center; }

        public string Text { get; set; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public StringAlignment Alignment { get; set; }
        public ChartTitleDockStyle Dock { get; set; }
        public bool Visible { get; set; }
    }

    public class ChartTitleCollection : Collection<ChartTitle>
    {
        public void AddRange(IEnumerable<ChartTitle> titles)
        {
            foreach (var title in titles)
                Add(title);
        }
    }

    public class AxisTitle
    {
        public string Text { get; set; }
        public bool Visible { get; set; }
    }

    public class AxisRange
    {
        public bool SideMarginsEnabled { get; set; }
    }

    public class GridLines
    {
        public bool Visible { get; set; }
    }

    public class Axis
    {
        readonly AxisTitle title = new AxisTitle();
        readonly AxisRange range = new AxisRange();
        readonly GridLines gridLines = new GridLines();

        public Axis() { GridSpacingAuto = true; GridSpacing = 1; }

        public AxisTitle Title { get { return title; } }
        public AxisRange Range { get { return range; } }
        public GridLines GridLines { get { return gridLines; } }
        public bool GridSpacingAuto { get; set; }
        public double GridSpacing { get; set; }
        public bool Interlaced { get; set; }
    }

    public class RectangleIndents
    {
        public int All { get; set; }
    }

    public class ZoomingOptions
    {
        public bool UseMouseWheel { get; set; }
    }

    public abstract class Diagram { }

    /// <summary>The diagram of pie series.</summary>
    public class SimpleDiagram : Diagram { }

    /// <summary>The diagram of bar, line and area series: two axes and their settings.</summary>
    public class XYDiagram : Diagram
    {
        readonly Axis axisX = new Axis();
        readonly Axis axisY = new Axis();
        readonly RectangleIndents margins = new RectangleIndents();
        readonly ZoomingOptions zoomingOptions = new ZoomingOptions();

        public Axis AxisX { get { return axisX; } }
        public Axis AxisY { get { return axisY; } }
        public bool Rotated { get; set; }
        public RectangleIndents Margins { get { return margins; } }
        public ZoomingOptions ZoomingOptions { get { return zoomingOptions; } }
        public PaneLayoutDirection PaneLayoutDirection { get; set; }
    }

    public class Legend
    {
        public Legend() { Visible = true; }
        public bool Visible { get; set; }
    }

    public class BorderOptions
    {
        public BorderOptions() { Visible = true; }
        public bool Visible { get; set; }
        public Color Color { get; set; }
    }

    public class EmptyChartText
    {
        public string Text { get; set; }
    }
}

namespace DevExpress.XtraCharts.Native
{
    // The namespace is named by using directives in the callers; nothing in it is called.
    internal static class NamespaceMarker { }
}

namespace DevExpress.XtraCharts.Web
{
    /// <summary>A chart control: titles, then a table of the series values by argument.</summary>
    public class WebChartControl : WebControl
    {
        readonly SeriesCollection series = new SeriesCollection();
        readonly ChartTitleCollection titles = new ChartTitleCollection();
        readonly Legend legend = new Legend();
        readonly BorderOptions borderOptions = new BorderOptions();
        readonly EmptyChartText emptyChartText = new EmptyChartText();
        Diagram diagram;

        public WebChartControl() : base(HtmlTextWriterTag.Div) { }

        public SeriesCollection Series { get { return series; } }
        public ChartTitleCollection Titles { get { return titles; } }
        public Legend Legend { get { return legend; } }
        public BorderOptions BorderOptions { get { return borderOptions; } }
        public EmptyChartText EmptyChartText { get { return emptyChartText; } }
        public string AppearanceName { get; set; }
        public string PaletteName { get; set; }
        public bool EnableClientSidePointToDiagram { get; set; }
        public string ClientInstanceName { get; set; }

        /// <summary>The diagram of the series: a pie diagram for pie views, else an XY diagram (made on first use).</summary>
        public Diagram Diagram
        {
            get
            {
                if (diagram == null && series.Count > 0)
                {
                    var view = series[0].ViewType;
                    diagram = view == ViewType.Pie || view == ViewType.Pie3D || view == ViewType.Doughnut ? (Diagram)new SimpleDiagram() : new XYDiagram();
                }
                return diagram;
            }
            set { diagram = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (borderOptions.Visible)
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "solid");
        }

        /// <summary>
        /// DevExpress draws the series as a chart in the chosen view; this stub writes the titles
        /// around an HTML table of values, and the view type, diagram, palette, appearance and
        /// label settings change nothing in the output.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (var title in titles.Where(t => t.Visible && t.Dock == ChartTitleDockStyle.Top))
                RenderTitle(writer, title);
            var shown = series.Where(s => s.Visible).ToList();
            var arguments = shown.SelectMany(s => s.Points).Select(p => p.Argument).Distinct().ToList();
            if (arguments.Count == 0)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.P);
                writer.WriteEncodedText(emptyChartText.Text ?? string.Empty);
                writer.RenderEndTag();
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "dxchartTable");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.RenderEndTag();
                foreach (var argument in arguments)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.WriteEncodedText(argument);
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
                foreach (var s in shown)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    // Legend.Visible here only blanks the series names in the row headers; in
                    // DevExpress it shows or hides the legend box.
                    if (legend.Visible)
                        writer.WriteEncodedText(s.Name ?? string.Empty);
                    writer.RenderEndTag();
                    foreach (var argument in arguments)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        var point = s.Points.FirstOrDefault(p => p.Argument == argument);
                        if (point != null)
                            writer.WriteEncodedText(string.Join(", ", point.Values.Select(v => s.PointOptions.ValueNumericOptions.Apply(v))));
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            // Titles docked Left, Right or Bottom all come out below the table here; DevExpress
            // places Left and Right titles beside the chart.
            foreach (var title in titles.Where(t => t.Visible && t.Dock != ChartTitleDockStyle.Top))
                RenderTitle(writer, title);
        }

        static void RenderTitle(HtmlTextWriter writer, ChartTitle title)
        {
            if (title.Font != null)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, title.Font.FontFamily.Name);
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, title.Font.SizeInPoints.ToString(CultureInfo.InvariantCulture) + "pt");
            }
            if (!title.TextColor.IsEmpty)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, ColorTranslator.ToHtml(title.TextColor));
            writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, title.Alignment == StringAlignment.Near ? "left" : title.Alignment == StringAlignment.Far ? "right" : "center");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.WriteEncodedText(title.Text ?? string.Empty);
            writer.RenderEndTag();
        }
    }
}
