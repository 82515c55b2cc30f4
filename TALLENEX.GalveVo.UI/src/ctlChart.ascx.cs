/*
 * Builds a dashboard chart on each page load. The control finds the dashboard_script row for
 * SourceDataID, runs the SQL stored in that row, and turns the result into one DevExpress chart
 * series, or two. Result columns are picked by prefix: "[L]" gives each point's argument, "[X]"
 * gives its value and the first series name, and an optional "[X1]" gives a second value series.
 * Properties set by the host (ChartType, ChartStyle, ChartPalette, the sizes, ShowLabels,
 * ShowLegend and the titles) are read only inside Page_Load, so they must be assigned before it
 * runs.
 */
namespace TALLENEX.GalveVo.UI
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using System.Web;
    using System.Web.UI.HtmlControls;
    using System.Drawing;
    using DevExpress.XtraCharts.Web;
    using DevExpress.XtraCharts;
    using DevExpress.Data;
    using DevExpress.XtraCharts.Native;
    using DevExpress.XtraPrinting;
    using DevExpress.Web.ASPxCallbackPanel;

    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.ASPxGridView.Export;
    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxMenu;
    using DevExpress.Web.ASPxRoundPanel;

    public partial class ctlChart : BaseControl
    {
        /// <summary>
        /// Resolved once, when the control instance is constructed; both queries in Page_Load open
        /// their connections with it.
        /// </summary>
        private readonly string ConnectionString = TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString();

        private DataTable _SourceData;
        /// <summary>
        /// Key for the dashboard_script lookup; if the host never sets it, the lookup uses 0.
        /// </summary>
        private int _SourceDataID;
        private string _ChartTitle;
        private string _ChartSubTitle;
        /// <summary>
        /// Style and palette are passed to DevExpress by name, and null keeps the chart's own
        /// defaults.
        /// </summary>
        private string _ChartStyle;
        private string _ChartPalette;
        /// <summary>
        /// Compared case-sensitively against fixed view names in Page_Load; null or any other text
        /// gives a line chart.
        /// </summary>
        private string _ChartType;
        /// <summary>
        /// Zero, the default, keeps the 100-pixel size set in Page_Load.
        /// </summary>
        private int _ChartHeight;
        private int _ChartWidth;
        private string _ChartURL;
        private bool _ShowLegend;
        private bool _ShowLabels;
        /// <summary>
        /// Overwritten in Page_Load with the "[X]" column name minus its prefix, and used as the
        /// first series name.
        /// </summary>
        public string _RecordDesc;

        public DataTable SourceData
        {
            get
            {
                return this._SourceData;
            }
            set
            {
                _SourceData = value;
            }
        }

        public int SourceDataID
        {
            get
            {
                return this._SourceDataID;
            }
            set
            {
                _SourceDataID = value;
            }
        }

        public string ChartTitle
        {
            get
            {
                return this._ChartTitle;
            }
            set
            {
                _ChartTitle = value;
            }
        }

        public string ChartSubTitle
        {
            get
            {
                return this._ChartSubTitle;
            }
            set
            {
                _ChartSubTitle = value;
            }
        }

        public int ChartWidth
        {
            get
            {
                return this._ChartWidth;
            }
            set
            {
                _ChartWidth = value;
            }
        }

        public int ChartHeight
        {
            get
            {
                return this._ChartHeight;
            }
            set
            {
                _ChartHeight = value;
            }
        }

        public string ChartStyle
        {
            get
            {
                return this._ChartStyle;
            }
            set
            {
                _ChartStyle = value;
            }
        }

        public string ChartPalette
        {
            get
            {
                return this._ChartPalette;
            }
            set
            {
                _ChartPalette = value;
            }
        }

        public string ChartType
        {
            get
            {
                return this._ChartType;
            }
            set
            {
                _ChartType = value;
            }
        }

        public string RecordDesc
        {
            get
            {
                return this._RecordDesc;
            }
            set
            {
                _RecordDesc = value;
            }
        }

        public string ChartURL
        {
            get
            {
                return this._ChartURL;
            }
            set
            {
                _ChartURL = value;
            }
        }

        public bool ShowLabels
        {
            get
            {
                return this._ShowLabels;
            }
            set
            {
                _ShowLabels = value;
            }
        }

        public bool ShowLegend
        {
            get
            {
                return this._ShowLegend;
            }
            set
            {
                _ShowLegend = value;
            }
        }

        public override void InitControl()
        {
            base.InitControl();
        }

        /// <summary>
        /// Runs the two queries in order, because the second query's text comes from the first
        /// query's row. Rows[0] and named columns are read without checks, so a missing row or
        /// column throws before anything is drawn.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Name of the second series, taken from the "[X1]" column; it stays empty when there
            // is no such column.
            string yearLabel = "";
            // A new chart is created and the panel is cleared on every load, so nothing from an
            // earlier request remains.
            WebChartControl chartRoot = new WebChartControl();

            // The panel is emptied before the new chart is added, so only one chart is ever shown.
            pnlChart.Controls.Clear();
            pnlChart.Controls.Add(chartRoot);

            // SourceDataID is an int, so the concatenated query can only hold a number.
            string argScript = "SELECT * FROM adm.dashboard_script where DashboardDataID = " + this.SourceDataID;

            System.Data.DataTable myTableManSc = new DataTable();
            System.Data.DataTable myTableResSc = new DataTable();
            // SqlDataAdapter.Fill opens and closes a closed connection by itself, so no explicit
            // Open is needed.
            SqlConnection OConnSc = new SqlConnection(ConnectionString);

            SqlDataAdapter OCmdSc = new SqlDataAdapter(argScript, OConnSc);
            // Only the first row is used; a missing dashboard_script row throws at Rows[0].
            OCmdSc.Fill(myTableManSc);

            // Titles set by the host page take precedence, and the stored titles fill only what is
            // still null.
            if (this.ChartTitle == null)
            {
                // A database NULL becomes an empty string through ToString, so after this the
                // title is no longer null.
                this.ChartTitle = myTableManSc.Rows[0]["DashboardTitle"].ToString();
            }

            if (this.ChartSubTitle == null)
            {
                this.ChartSubTitle = myTableManSc.Rows[0]["DashboardSubTitle"].ToString();
            }

            // DashboardSQL is stored SQL that is run as it stands; its column names decide how the
            // chart is built.
            string sql = myTableManSc.Rows[0]["DashboardSQL"].ToString();

            SqlConnection OConn = new SqlConnection(ConnectionString);

            System.Data.DataTable myTableMan = new DataTable();

            SqlDataAdapter OCmd = new SqlDataAdapter(sql, OConn);
            // The stored SQL runs here; every result row becomes one chart point.
            OCmd.Fill(myTableMan);

            // These stay empty when the matching prefixed column is absent.
            string XColumnName = "";
            string X1ColumnName = "";
            string LColumnName = "";
            // Set only when an "[X1]" column is found; the pie cases clear it again.
            bool DoublePlotDataType = false;

            // Build Query Resultset - Titles

            if (this.ChartTitle == null)
            {
                this.ChartTitle = myTableMan.Rows[0]["DashboardTitle"].ToString();
            }

            if (this.ChartSubTitle == null)
            {
                this.ChartSubTitle = myTableMan.Rows[0]["DashboardSubTitle"].ToString();
            }
            // Loop REsultset - Get Columns
            foreach (DataColumn item in myTableMan.Columns)
            {
                // The ordinal prefix match is case-sensitive, so "[x]Sales" is not picked up. If
                // several "[X]" columns exist, the last one wins.
                if (item.ColumnName.StartsWith("[X]", StringComparison.Ordinal))
                {
                    XColumnName = item.ColumnName.ToString();
                    // Drops the three-character prefix, for example "[X]Sales" (8 characters)
                    // gives Substring(3, 5) = "Sales".
                    this.RecordDesc = item.ColumnName.Substring(3, item.ColumnName.Length - 3);
                }

                // If no "[L]" column exists, LColumnName stays empty and reading the row by it
                // throws.
                if (item.ColumnName.StartsWith("[L]", StringComparison.Ordinal))
                {
                    LColumnName = item.ColumnName.ToString();
                }

                // "[X1]" never matches the "[X]" test above, because its third character is '1',
                // not ']', so the two checks do not overlap.
                if (item.ColumnName.StartsWith("[X1]", StringComparison.Ordinal))
                {
                    X1ColumnName = item.ColumnName.ToString();
                    // Drops the four-character prefix, for example "[X1]Target" gives "Target".
                    yearLabel = item.ColumnName.Substring(4, item.ColumnName.Length - 4);
                    DoublePlotDataType = true;
                }
            }

            // Build Chart Object 
            Series series = new Series();
            // Stays an empty, unnamed series unless a case below replaces it; it is added to the
            // chart only when DoublePlotDataType is true.
            Series series1 = new Series();


            {
                // Pie types never build a second series, so an "[X1]" column is ignored for them.
                switch (ChartType)
                {
                    // Each case names the main series after RecordDesc; ChartType is matched
                    // case-sensitively, so "bar" falls through to the default.
                    case ("Line"): series = new Series(RecordDesc, ViewType.Line);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line);
                        break;

                    case "Area": series = new Series(RecordDesc, ViewType.Area);
                        // The second series is drawn as a line over the area or bar types, and as
                        // the same type for stacked types.
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line);
                        break;

                    case "Bar": series = new Series(RecordDesc, ViewType.Bar);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line);
                        break;

                    case "StackedBar": series = new Series(RecordDesc, ViewType.StackedBar);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.StackedBar);
                        break;

                    case "Pie": series = new Series(RecordDesc, ViewType.Pie);
                        // Clearing the flag also stops the point loop from reading the "[X1]"
                        // column and keeps series1 off the chart.
                        DoublePlotDataType = false;
                        break;

                    case "StackedArea": series = new Series(RecordDesc, ViewType.StackedArea);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.StackedArea);

                        break;

                    case "StackedArea3D": series = new Series(RecordDesc, ViewType.StackedArea3D);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.StackedArea3D);

                        break;

                    case "Pie3D": series = new Series(RecordDesc, ViewType.Pie3D);
                        DoublePlotDataType = false;
                        break;

                    case "Line3D": series = new Series(RecordDesc, ViewType.Line3D);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line3D);
                        break;

                    case "Area3D": series = new Series(RecordDesc, ViewType.Area3D);
                        // 3D area and bar charts get a Line3D second series, which matches the 2D
                        // rule of a line over the main type.
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line3D);
                        break;

                    case "Bar3D": series = new Series(RecordDesc, ViewType.Bar3D);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line3D);
                        break;

                    case "StackedBar3D": series = new Series(RecordDesc, ViewType.StackedBar3D);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.StackedBar3D);
                        break;

                    // Reached for a null or unrecognised ChartType.
                    default: series = new Series(RecordDesc, ViewType.Line);
                        if (DoublePlotDataType) series1 = new Series(yearLabel, ViewType.Line);
                        break;
                }

                // Building Series
                foreach (DataRow dataRow in myTableMan.Rows)
                {
                    // Values are converted with Convert.ToInt32, so fractional values are rounded
                    // to whole numbers, for example 2.5 to 2 and 3.5 to 4.
                    series.Points.Add(new SeriesPoint(dataRow[LColumnName].ToString(), new double[] { Convert.ToInt32(dataRow[XColumnName]) }));

                    // Both series use the same "[L]" argument for each row, so their points line
                    // up per category.
                    if (DoublePlotDataType)
                    {
                        series1.Points.Add(new SeriesPoint(dataRow[LColumnName].ToString(), new double[] { Convert.ToInt32(dataRow[X1ColumnName]) }));
                    }
                }

                // Add the series to the chart.
                chartRoot.Series.Add(series);
                // Without a second series, only the main series goes on the chart.
                if (DoublePlotDataType)
                {
                    chartRoot.Series.Add(series1);
                }

                // Show the point labels.
                if (ShowLabels)
                {
                    // Point label formatting is applied to the first series only.
                    series.PointOptions.PointView = PointView.ArgumentAndValues;
                    // General format with precision 1 is applied to the point values.
                    series.PointOptions.ValueNumericOptions.Format = NumericFormat.General;
                    series.PointOptions.ValueNumericOptions.Precision = 1;
                }

     
                if (ChartStyle != null)
                {
                    // An appearance name is only applied when the host supplies one.
                    chartRoot.AppearanceName = ChartStyle;
                }

                if (ChartPalette != null)
                {
                    chartRoot.PaletteName = ChartPalette;
                }

                // The label visibility follows ShowLabels, even when it is false.
                series.Label.Visible = ShowLabels;
                // Set even without a second series, on the unused default series.
                series1.Label.Visible = ShowLabels;

                // ShowLegend defaults to false, so the legend is hidden unless the host turns it
                // on.
                chartRoot.Legend.Visible = ShowLegend;

                // Hide border
                chartRoot.BorderOptions.Visible = false;
                // Remove background
                chartRoot.BackColor = Color.Transparent;

                // Size
                chartRoot.Width = Unit.Pixel(100);
                // The default size is 100 by 100 pixels; a zero width or height means the default
                // is kept.
                if (ChartWidth != 0)
                {
                    // For example, ChartWidth 400 gives a 400-pixel chart width.
                    chartRoot.Width = Unit.Pixel(ChartWidth);
                }

                chartRoot.Height = Unit.Pixel(100);

                if (ChartHeight != 0)
                {
                    // A negative height is not filtered here and is passed on to Unit.Pixel as it
                    // is.
                    chartRoot.Height = Unit.Pixel(ChartHeight);
                }


                // Title
                lblChartTitle.Text = ChartTitle;
                // The subtitle appears only as the chart's tooltip; the title goes to the separate
                // label above.
                chartRoot.ToolTip = ChartSubTitle;

            }
        }
    }
}
