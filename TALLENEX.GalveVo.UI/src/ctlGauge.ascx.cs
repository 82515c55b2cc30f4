/*
 * Builds a single-value circular gauge from a dashboard query. Page_Load loads a gauge layout from
 * an XML style file and sets the first arc scale's range from MinVal and MaxVal. It then finds the
 * dashboard_script row for SourceDataID, runs that row's stored SQL, and reads only the first
 * result row. An "[X]" column gives the needle value and the label text, and a "[Y]" column
 * replaces the scale maximum. Host properties are read once, inside Page_Load, so they must be set
 * before it runs.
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
    
    using DevExpress.Web.ASPxGauges;


    using DevExpress.XtraGauges.Core.Base;

    using DevExpress.Web.ASPxGauges.Gauges.Circular;
    using DevExpress.Web.ASPxGauges.Gauges;

    using DevExpress.XtraGauges.Base;
    using DevExpress.Web.ASPxGauges.Base;
    using DevExpress.XtraGauges.Core.Drawing;
    using DevExpress.XtraGauges.Core.Model;

    using DevExpress.Web.ASPxCallbackPanel;

    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.ASPxGridView.Export;
    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxMenu;
    using DevExpress.Web.ASPxRoundPanel;

    public partial class ctlGauge : BaseControl
    {
        /// <summary>
        /// Resolved once, when the control instance is constructed, and used for both queries.
        /// </summary>
        private readonly string ConnectionString = TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString();
        
        private DataTable _SourceData;
        /// <summary>
        /// Key for the dashboard_script lookup; the lookup uses 0 if the host never sets it.
        /// </summary>
        private int _SourceDataID;
        private string _GaugeTitle;
        private string _GaugeSubTitle;
        private string _GaugeStyle;
        private int _GaugeHeight;
        private int _GaugeWidth;
        private string _GaugeURL;
        public string _RecordDesc;
        /// <summary>
        /// Both bounds default to 0, so without host values or a "[Y]" column the scale runs from 0
        /// to 0.
        /// </summary>
        public float _MinVal;
        public float _MaxVal;
        /// <summary>
        /// Reset to 0 on every load, then filled from the "[X]" column.
        /// </summary>
        public double _RecordVal;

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

        public string GaugeTitle
        {
            get
            {
                return this._GaugeTitle;
            }
            set
            {
                _GaugeTitle = value;
            }
        }

        public string GaugeSubTitle
        {
            get
            {
                return this._GaugeSubTitle;
            }
            set
            {
                _GaugeSubTitle = value;
            }
        }

        public int GaugeWidth
        {
            get
            {
                return this._GaugeWidth;
            }
            set
            {
                _GaugeWidth = value;
            }
        }

        public int GaugeHeight
        {
            get
            {
                return this._GaugeHeight;
            }
            set
            {
                _GaugeHeight = value;
            }
        }

        public string GaugeStyle
        {
            get
            {
                return this._GaugeStyle;
            }
            set
            {
                _GaugeStyle = value;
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

        public string GaugeURL
        {
            get
            {
                return this._GaugeURL;
            }
            set
            {
                _GaugeURL = value;
            }
        }

        public float MinVal
        {
            get
            {
                return this._MinVal;
            }
            set
            {
                _MinVal = value;
            }
        }

        public float MaxVal
        {
            get
            {
                return this._MaxVal;
            }
            set
            {
                _MaxVal = value;
            }
        }

        public double RecordVal
        {
            get
            {
                return this._RecordVal;
            }
            set
            {
                _RecordVal = value;
            }
        }

        public override void InitControl()
        {
            base.InitControl();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A fresh gauge is built on every load; nothing from an earlier request is reused.
            ASPxGaugeControl gauge = new ASPxGaugeControl();

            // Without a style the gauge has no layout, and reading Gauges[0] below fails.
            if (GaugeStyle != null)
            {
                // The "~" path is resolved from the application root, for example style "Dark"
                // loads ~/images/GaugeStyles/Dark.xml.
                gauge.RestoreLayoutFromXml(MapPath("~/images/GaugeStyles/" + GaugeStyle + ".xml"));
            }

            // The style layout must define a circular gauge first, with at least one background
            // layer and one arc scale.
            CircularGauge circularGauge = (CircularGauge)gauge.Gauges[0];

            ArcScaleBackgroundLayerComponent background = circularGauge.BackgroundLayers[0];

            gauge.BackColor = Color.Transparent;

            // Later changes to the maximum and the needle value go through this scale reference.
            ArcScaleComponent xscale = circularGauge.Scales[0];
            // The host-supplied MinVal and MaxVal set the scale; a "[Y]" column in the result can
            // override the maximum.
            xscale.MinValue = MinVal;
            xscale.MaxValue = MaxVal;

            // SourceDataID is an int, so the concatenated query can only hold a number.
            string argScript = "SELECT * FROM adm.dashboard_script where DashboardDataID = " + this.SourceDataID;

            
            string sql;

            System.Data.DataTable myTableManSc = new DataTable();
            System.Data.DataTable myTableResSc = new DataTable();
            SqlConnection OConnSc = new SqlConnection(ConnectionString);

            SqlDataAdapter OCmdSc = new SqlDataAdapter(argScript, OConnSc);
            // The first dashboard_script row gives the titles and SQL; a missing row throws at
            // Rows[0].
            OCmdSc.Fill(myTableManSc);

            if (this.GaugeTitle == null)
            {
                // A database NULL becomes an empty string through ToString, so the title is no
                // longer null after this.
                this.GaugeTitle = myTableManSc.Rows[0]["DashboardTitle"].ToString();
            }

            if (this.GaugeSubTitle == null)
            {
                this.GaugeSubTitle = myTableManSc.Rows[0]["DashboardSubTitle"].ToString();
            }

            // This stored SQL decides the gauge value through its column names.
            sql = myTableManSc.Rows[0]["DashboardSQL"].ToString();

            System.Data.DataTable myTable = new DataTable();

            SqlConnection OConn = new SqlConnection(ConnectionString);
            SqlDataAdapter OCmd = new SqlDataAdapter(sql, OConn);
            // Fill opens and closes the connection by itself.
            OCmd.Fill(myTable);    
            
            // Get Scale
            RecordVal = 0;

            // Both "[X]" and "[Y]" read Rows[0], so an empty result throws as soon as either
            // column is seen.
            foreach (DataColumn col in myTable.Columns)
            {
                // Only the first row of the
                // result is read.
                if (col.ColumnName.StartsWith("[X]", StringComparison.Ordinal))
                {
                    String ColumnName = col.ColumnName.ToString();
                    // Drops the three-character prefix, for example "[X]Speed" gives "Speed".
                    RecordDesc = col.ColumnName.Substring(3, col.ColumnName.Length - 3);
                    // If several "[X]" columns exist, the last one sets the label and value.
                    RecordVal = Convert.ToDouble(myTable.Rows[0][ColumnName]);

                    if (GaugeTitle == null)
                    {
                        GaugeTitle = myTable.Rows[0]["DashboardTitle"].ToString();
                    }
                    if (GaugeSubTitle == null)
                    {
                        this.GaugeSubTitle = myTable.Rows[0]["DashboardSubTitle"].ToString();
                    }

               }

               // The ordinal match is case-sensitive; "[y]" is not recognised.
               if (col.ColumnName.StartsWith("[Y]", StringComparison.Ordinal))
               {
                   String ColumnName = col.ColumnName.ToString();
                   
                   // Converted with Convert.ToInt32, so a fractional maximum is rounded, for
                   // example 99.6 to 100.
                   MaxVal = Convert.ToInt32(myTable.Rows[0][ColumnName]);
                   // Updates the scale directly, because xscale was already given the host's
                   // MaxVal above.
                   xscale.MaxValue = MaxVal;
               }

            }

            // The value is not clamped to the scale range.
            xscale.Value = (Single)RecordVal; 
         

           // Add a label.
            LabelComponent label = new LabelComponent();
            // Set the text of the label.
            label.Text = RecordDesc;
            // The label text runs top to bottom.
            label.TextOrientation = LabelOrientation.TopToBottom;
            // Add this label to the circular gauge's collection.
            circularGauge.Labels.Add(label);

            // Size of gauge
            gauge.Width = Unit.Percentage(100);
            // The default is the full container width; for example, GaugeWidth 300 gives 300
            // pixels.
            if (GaugeWidth!=0)
            {
                gauge.Width = Unit.Pixel (GaugeWidth);
            }
            
            gauge.Height = Unit.Percentage(100);
            if (GaugeHeight != 0)
            {
                gauge.Height = Unit.Pixel(GaugeHeight);
            }
            
            // With AutoLayout on, the gauge lays out its elements within the size set above.
            gauge.AutoLayout = true;

            // The panel is cleared first, so only this gauge is shown.
            pnlGauge.Controls.Clear();
            pnlGauge.Controls.Add(gauge);

            // Title
            lblGaugeTitle.Text = GaugeTitle;
            // The subtitle appears only as the gauge's tooltip; the title goes to the label.
            gauge.ToolTip = GaugeSubTitle;

        }
    }
}
