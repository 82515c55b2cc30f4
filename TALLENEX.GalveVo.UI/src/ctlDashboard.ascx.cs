/*
 * Renders a dashboard of exception data: a pivot grid and an activities grid fed by LINQ
 * server-mode sources, plus two bar charts rebuilt on every load. Page_Init hooks each data
 * source's Selecting event to a DashBoardHelper query, so a grid's data is produced when the grid
 * asks for it. Page_Load expands the pivot grid outside its own callbacks. It then fetches status
 * and severity exception counts in one call and hands each set to BuildCharts, along with a
 * template diagram, titles and legend categories. InitControl and Page_Load share a FirstLoad flag
 * in session, which must already hold a bool when Page_Load runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Data.Linq;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Web.ASPxEditors;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Web;
using System.Drawing;
using System.Collections.Generic;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Framework.ContractModel;
namespace TALLENEX.GalveVo.UI
{
    public class ctlDashboard : BaseControl
    {
        /// <summary>
        /// Server control references that ASP.NET binds to the markup controls with matching IDs;
        /// the handlers below work through them.
        /// </summary>
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rplTotals;
        protected DevExpress.Web.ASPxPanel.PanelContent pnlExceptionTotalsContent;
        protected DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gridExportTotals;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblTitle;
        protected DevExpress.Web.ASPxPivotGrid.ASPxPivotGrid pvtGridExceptions;
        protected DevExpress.Web.ASPxPivotGrid.PivotGridField PivotGridField1;
        protected DevExpress.Web.ASPxPivotGrid.PivotGridField fieldProcess;
        protected DevExpress.Web.ASPxPivotGrid.PivotGridField fieldSeverity;
        protected DevExpress.Web.ASPxPivotGrid.PivotGridField fTotals;
        protected DevExpress.Web.ASPxPivotGrid.PivotGridField fOverwrites;
        protected DevExpress.Data.Linq.LinqServerModeDataSource dsExceptionsPivotGrid;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRefreshChart;
        protected DevExpress.XtraCharts.Web.WebChartControl dynamicChart1;
        protected DevExpress.XtraCharts.Web.WebChartControl dynamicChart2;
        protected DevExpress.XtraCharts.Web.WebChartControl dynamicChart3;
        protected DevExpress.Web.ASPxTabControl.ASPxPageControl pgcDashboard;
        protected DevExpress.Web.ASPxClasses.ContentControl ContentControl2;
        protected DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter gridExportOutbound;
        protected DevExpress.Web.ASPxGridView.ASPxGridView gvwOutboundDashbound;
        protected DevExpress.Data.Linq.LinqServerModeDataSource dsActivities;
        protected DevExpress.Web.ASPxClasses.ContentControl inboxContent;
        protected ProcessMgmtInbox procMgmtInbox;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popup;
        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cpPopup;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent3;

        public ctlDashboard()
            : base()
        {
        }
        /// <summary>
        /// Stores param in session under paramDashboardId, so the value outlives this control
        /// instance and stays readable on later requests in the same session.
        /// </summary>
        public ctlDashboard(string param)
            : base()
        {
            Session["paramDashboardId"] = param;
        }
        public override void InitControl()
        {
            base.InitControl();
            // FirstLoad becomes false when the previously loaded tab was already the Dashboard and
            // true otherwise; the hosting page must be a pagACInvest or this cast throws.
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.Dashboard)
            {
                Session["FirstLoad"] = false;
            }
            else
            {
                Session["FirstLoad"] = true;
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // Supplying the queryable in Selecting lets the server-mode source apply paging,
            // sorting and grouping to it on demand rather than loading every row up front.
            dsExceptionsPivotGrid.Selecting +=
                new EventHandler<LinqServerModeDataSourceSelectEventArgs>(ExceptionsSummary_Selecting);
            dsActivities.Selecting += new EventHandler<LinqServerModeDataSourceSelectEventArgs>(ActivitiesLog_Selecting);
            GlobalizationUtil.setThreadCulture(System.Web.HttpContext.Current.Request);
        }

        protected void ExceptionsSummary_Selecting(object sender, LinqServerModeDataSourceSelectEventArgs e)
        {
            // KeyExpression names the column the server-mode source treats as the unique row key:
            // category here, log_ID for the activities log.
            e.KeyExpression = "category";
            e.QueryableSource = DashBoardHelper.GetExceptionPivotGridDataSource();
        }

        protected void ActivitiesLog_Selecting(object sender, LinqServerModeDataSourceSelectEventArgs e)
        {
            e.KeyExpression = "log_ID";
            e.QueryableSource = DashBoardHelper.GetActivitiesLog();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Unboxing throws if FirstLoad was never set in this session, so InitControl has to
            // run first; a true value is consumed here and reset to false.
            if ((bool)Session["FirstLoad"])
            {
                Session["FirstLoad"] = false;
            }

            // Expanding only on non-callback requests keeps groups that a user collapsed through
            // pivot grid callbacks from reopening.
            if (!pvtGridExceptions.IsCallback)
            {
                pvtGridExceptions.ExpandAll();
            }

            // Template whose settings BuildCharts copies onto the chart's own diagram; this object
            // is only read and is not attached to any chart.
            XYDiagram diagram = new XYDiagram();
            diagram.AxisX.Range.SideMarginsEnabled = true;
            diagram.AxisY.Title.Text = "Number of exceptions";
            diagram.AxisY.Title.Visible = true;
            diagram.AxisY.GridSpacingAuto = false;
            diagram.AxisY.GridLines.Visible = true;
            diagram.AxisY.Interlaced = true;
            diagram.AxisY.Range.SideMarginsEnabled = true;
            diagram.Rotated = false;
            diagram.Margins.All = 2;
            diagram.ZoomingOptions.UseMouseWheel = true;

            // These titles go to dynamicChart1 together with the severity data, while
            // chTitlesStatus below goes to dynamicChart2 with the status data.
            List<ChartTitle> chTitlesSeverity = new List<ChartTitle>()
			{
				new ChartTitle(){
					Text = "Pending Exceptions by Process/Status",
					Font = new Font(new FontFamily("Tahoma"), 12)
				},
				new ChartTitle(){
					Text = "Exceptions are grouped by process",
					Font = new Font(new FontFamily("Tahoma"), 8),
					Alignment =StringAlignment.Far,
					Dock = ChartTitleDockStyle.Bottom,
					TextColor = Color.Gray
				}
			};

            XYDiagram diagramSeverity = new XYDiagram();
            diagramSeverity.AxisX.Range.SideMarginsEnabled = true;
            diagramSeverity.AxisY.Title.Text = "Number of exceptions";
            diagramSeverity.AxisY.Title.Visible = true;
            diagramSeverity.AxisY.GridSpacingAuto = false;
            diagramSeverity.AxisY.GridLines.Visible = true;
            diagramSeverity.AxisY.Interlaced = true;
            diagramSeverity.AxisY.Range.SideMarginsEnabled = true;
            diagramSeverity.Rotated = false;
            diagramSeverity.Margins.All = 2;
            diagramSeverity.ZoomingOptions.UseMouseWheel = true;

            List<ChartTitle> chTitlesStatus = new List<ChartTitle>()
			{
				new ChartTitle(){
					Text = "Pending Exceptions by Process/Severity",
					Font = new Font(new FontFamily("Tahoma"), 12)
				},
				new ChartTitle(){
					Text = "Exceptions are grouped by process",
					Font = new Font(new FontFamily("Tahoma"), 8),
					Alignment =StringAlignment.Far,
					Dock = ChartTitleDockStyle.Bottom,
					TextColor = Color.Gray
				}
			};

            IEnumerable<ExceptionChart> statusExceptions;
            IEnumerable<ExceptionChart> severityExceptions;
            // One helper call fills both sequences through out parameters, so both charts draw
            // from the same fetch.
            DashBoardHelper.GetExcByProcDatasource(out statusExceptions, out severityExceptions);

            // GetLegendTitles(false) and GetLegendTitles(true) supply the category lists, and each
            // category becomes one series; a category with no matching rows yields an empty
            // series.
            BuildCharts(dynamicChart1, ViewType.Bar, diagram, chTitlesSeverity.ToArray(), severityExceptions, DashBoardHelper.GetLegendTitles(false));
            BuildCharts(dynamicChart2, ViewType.Bar, diagramSeverity, chTitlesStatus.ToArray(), statusExceptions, DashBoardHelper.GetLegendTitles(true));


            // The third chart is hidden on every load.
            dynamicChart3.Visible = false;
        }

        protected void RefreshChart_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
        }
        protected void GridExceptions_FieldValueDisplayText(object sender, PivotFieldDisplayTextEventArgs e)
        {
            if (e.Field != null)
            if (e.Field.FieldName != "id")
            { 
            }
        }
        
        /// <summary>
        /// Adds one bar series per legend category to chart, copies axis and layout settings from
        /// the template diagram, and sizes the Y grid spacing from the largest count. It then sets
        /// titles and display options. Series and titles are added without clearing what the chart
        /// already holds.
        /// </summary>
        private void BuildCharts(WebChartControl chart, ViewType _view, XYDiagram _diagram, ChartTitle[] _titles, IEnumerable<ExceptionChart> exceptions, List<string> legendCategories)
        {
            #region build exceptionCharts
            (legendCategories).All( v => {

                Series severSerie = new Series(v, _view);

                exceptions.Where(w => w.CategoryName == v).All(x => {
                    severSerie.Points.Add(new SeriesPoint(x.ProcessName, new double[] { x.Count }));
                    return true;
                });

                chart.Series.Add(severSerie);
                return true;
            });
          
            // Read after the series are added; the cast requires the chart's diagram to be an
            // XYDiagram.
            XYDiagram diag = (XYDiagram)chart.Diagram;

            #region diagrams

            diag.AxisX.Range.SideMarginsEnabled = _diagram.AxisX.Range.SideMarginsEnabled;
            diag.AxisY.Title.Text = _diagram.AxisY.Title.Text;
            diag.AxisY.Title.Visible = _diagram.AxisY.Title.Visible;
            diag.AxisY.GridSpacingAuto = _diagram.AxisY.GridSpacingAuto;

            // The Count() check guards Max, which throws on an empty sequence; with no data the
            // spacing below falls to 1.
            int maxGridNumber = (exceptions.Count() > 0) ? exceptions.Max(v => v.Count) : 0;
            // Maxima above 7 use integer division by 4 when rotated or by 7 when upright; smaller
            // maxima are halved and rounded up. Upright examples: max 20 gives 20/7 = 2, max 5
            // gives ceil(2.5) = 3, and max 0 or 1 gives 1. Both diagrams built in Page_Load are
            // upright, so only the division by 7 runs from there.
            if (_diagram.Rotated)
            {
                diag.AxisY.GridSpacing = (maxGridNumber > 7) ? (maxGridNumber / 4) : (maxGridNumber > 1) ? Math.Ceiling(((double)maxGridNumber / 2)) : 1d;
            }
            else
            {
                diag.AxisY.GridSpacing = (maxGridNumber > 7) ? (maxGridNumber / 7) : (maxGridNumber > 1) ? Math.Ceiling(((double)maxGridNumber / 2)) : 1d;
            }
            diag.AxisY.GridLines.Visible = _diagram.AxisY.GridLines.Visible;
            diag.AxisY.Interlaced = _diagram.AxisY.Interlaced;
            diag.AxisY.Range.SideMarginsEnabled = _diagram.AxisY.Range.SideMarginsEnabled;
            diag.Rotated = _diagram.Rotated;
            diag.Margins.All = _diagram.Margins.All;
            diag.ZoomingOptions.UseMouseWheel = _diagram.ZoomingOptions.UseMouseWheel;
            diag.PaneLayoutDirection = _diagram.PaneLayoutDirection;
            #endregion
            // View state is off because Page_Load rebuilds the series on every request.
            chart.EnableViewState = false;
            // Text the chart shows when it has no points to draw.
            chart.EmptyChartText.Text = "No available data.";
            chart.EnableClientSidePointToDiagram = true;
            chart.Titles.AddRange(_titles);
            chart.BorderOptions.Visible = true;
            #endregion
        }
    }
}
