/*
 * Shows audit records from a SQL data source in a grid and exports them. On the first request it
 * filters by the cvdetailID query-string value, or by a fixed list of audit IDs when that yields
 * no rows. The chosen filter is saved in view state and reapplied on each postback, so later
 * requests query the same rows. Data rows with an expanded detail row are highlighted, and a
 * toolbar menu writes the grid to the response as PDF, CSV or Excel.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;

using DevExpress.Web.ASPxGridView.Export;
using DevExpress.XtraPrinting;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxPopupControl;

using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxPanel;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlAuditSummary : BaseControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Filtering and binding happen on the first request; postbacks reapply the stored
            // filter to the grid's existing binding.
            if (!Page.IsPostBack)
            {
                if (Request.QueryString["cvdetailID"] != null)
                {
                    // Single quotes are doubled so the value stays inside the filter's string
                    // literal. For example, O'Neil becomes CVDetailID='O''Neil'.
                    string filter = "CVDetailID='" + Request.QueryString["cvdetailID"].ToString().Replace("'", "''") + "'";
                    AuditInterfaceDataSource.FilterExpression = filter;
                    gvwAuditItemGridView.DataSourceID = "AuditInterfaceDataSource";
                    gvwAuditItemGridView.DataBind();
                }

                // This branch is also reached when the query string is absent. A zero count,
                // including one from an ID that matches nothing, replaces the filter with the
                // fixed audit ID list.
                if (this.gvwAuditItemGridView.VisibleRowCount == 0)
                {
                    string filter = "AuditID IN (1,2,3,4,5)";
                    AuditInterfaceDataSource.FilterExpression = filter;
                    gvwAuditItemGridView.DataSourceID = "AuditInterfaceDataSource";
                    gvwAuditItemGridView.DataBind();
                }
                // This stores whichever filter ended up in effect, so the else branch can restore
                // it on postbacks.
                ViewState["AuditFilter"] = AuditInterfaceDataSource.FilterExpression;
            }
            else if (ViewState["AuditFilter"] != null)
            {
                AuditInterfaceDataSource.FilterExpression = (string)ViewState["AuditFilter"];
            }
        }
        protected void gvwAuditItemGridView_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
        {
            // Group, header and other non-data rows are left unstyled.
            if (e.RowType != GridViewRowType.Data) return;

            // A visible detail row means the user expanded this row, so its master row is coloured
            // orange.
            if (gvwAuditItemGridView.DetailRows.IsVisible(e.VisibleIndex))
            {
                e.Row.BackColor = Color.Orange;
            }
        }
        protected void mnuToolbar_ItemClick(object source, MenuItemEventArgs e)
        {
            switch (e.Item.Name)
            {
                // PDF output gets landscape layout, 1-unit margins and preserved group expand
                // states. The CSV and Excel cases set only orientation and font.
                case "ExportToPDF":
              
                    gridExporter.Landscape = true;

                    gridExporter.LeftMargin = 1;
                    gridExporter.RightMargin = 1;
                    gridExporter.TopMargin = 1;
                    gridExporter.BottomMargin = 1;
                    gridExporter.PreserveGroupRowStates = true;

                    gridExporter.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExporter.Styles.Default.Font.Size = new FontUnit("8pt");
                 
                    gridExporter.WritePdfToResponse();
                    break;
                case "ExportToCSV":
                    gridExporter.Landscape = true;

                    gridExporter.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExporter.Styles.Default.Font.Size = new FontUnit("8pt");
                  
                    gridExporter.WriteCsvToResponse();
                    break;
                case "ExportToExcel":
                    gridExporter.Landscape = true;
                   
                    gridExporter.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExporter.Styles.Default.Font.Size = new FontUnit("8pt");
                 
                    gridExporter.WriteXlsToResponse();
                    break;
                // The Filter and ColumnsChooser items have no server-side action here.
                case "Filter":
                    break;
                case "ColumnsChooser":
                    break;
            }
        }
    }
}
