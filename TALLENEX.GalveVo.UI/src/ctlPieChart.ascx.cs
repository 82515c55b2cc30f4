/*
 * Web user control intended to show a pie chart. It exposes title, size, palette, style, label and
 * legend settings and the source data as plain properties, and reads the default connection string
 * when it is created. The properties only store values in private fields, and InitControl only
 * defers to the base control, so nothing is drawn or queried here.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using DevExpress.XtraCharts;
using DevExpress.Utils;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPanel;
using DevExpress.Web.ASPxPopupControl;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public class ctlPieChart : BaseControl
    {
        /// <summary>
        /// Read once per control instance at construction, on every request that creates the
        /// control.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        protected ASPxCallbackPanel ASPxCallbackPanel1;
        protected Label lblChartTitle;
        protected ASPxPanel pnlChart;
        protected PanelContent PanelContent1;
        protected Label lblChartSubTitle;
        protected ASPxPopupControl popSearch;
        protected ASPxLabel ASPxLabel1;

        #region Properties

        /// <summary>
        /// Each property has no validation and no side effects. Unset values stay null, 0 or false.
        /// </summary>
        public DataTable SourceData
        {
            set { _SourceData = value; }
            get { return _SourceData; }
        }

        /// <summary>
        /// Stored alongside SourceData. Neither value is read anywhere in this control.
        /// </summary>
        public int SourceDataID
        {
            set { _SourceDataID = value; }
            get { return _SourceDataID; }
        }

        public string ChartTitle
        {
            set { _ChartTitle = value; }
            get { return _ChartTitle; }
        }

        public string ChartSubTitle
        {
            set { _ChartSubTitle = value; }
            get { return _ChartSubTitle; }
        }

        /// <summary>
        /// Width and height are stored as given. A zero or negative value is not rejected here.
        /// </summary>
        public int ChartWidth
        {
            set { _ChartWidth = value; }
            get { return _ChartWidth; }
        }

        public int ChartHeight
        {
            set { _ChartHeight = value; }
            get { return _ChartHeight; }
        }

        public string ChartPalette
        {
            set { _ChartPalette = value; }
            get { return _ChartPalette; }
        }

        public string ChartStyle
        {
            set { _ChartStyle = value; }
            get { return _ChartStyle; }
        }
        /// <summary>
        /// Backed by _RecordDesc, which is itself public, so the field and the property give two
        /// ways to the same value.
        /// </summary>
        public string RecordDesc
        {
            set { _RecordDesc = value; }
            get { return _RecordDesc; }
        }
        public string ChartURL
        {
            set { _ChartURL = value; }
            get { return _ChartURL; }
        }
        public bool ShowLabels
        {
            set { _ShowLabels = value; }
            get { return _ShowLabels; }
        }
        public bool ShowLegend
        {
            set { _ShowLegend = value; }
            get { return _ShowLegend; }
        }
        #endregion

        #region Private Attributes

        /// <summary>
        /// Backing fields for the properties above. They hold state for a single request only,
        /// since nothing persists them.
        /// </summary>
        private DataTable _SourceData;
        private int _SourceDataID;
        private string _ChartTitle;
        private string _ChartSubTitle;
        private string _ChartStyle;
        private string _ChartPalette;
        private int _ChartHeight;
        private int _ChartWidth;
        private string _ChartURL;
        public string _RecordDesc;
        private bool _ShowLegend;
        private bool _ShowLabels;
        #endregion


        /// <summary>
        /// Adds nothing beyond the base initialisation.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
        }

    }
}
