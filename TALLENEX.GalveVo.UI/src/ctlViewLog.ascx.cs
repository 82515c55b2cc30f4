/*
 * Code-behind for a log viewer that filters a grid of log rows by process, start and end time, and
 * severity, and handles grid callbacks that change page size or export the grid. Client callbacks
 * pass one string, and GetParameters splits it into key/value pairs. The search panel's callback
 * only clears the inputs. The grid panel's callback reads those inputs to build the grid's
 * FilterExpression. The Session "FirstLoad" flag is raised in InitControl and consumed in
 * Page_Load, which decides whether the grid is data-bound on that request.
 */
namespace TALLENEX.GalveVo.UI
{
    using System;
    using System.Data.SqlClient;
    using System.Globalization;

    using System.Web.UI;

    using System.Collections.Generic;

    using DevExpress.Web.ASPxCallbackPanel;

    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.ASPxGridView.Export;
    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxMenu;
    using DevExpress.Web.ASPxRoundPanel;

    public partial class ctlViewLog : BaseControl
    {
        private readonly string ConnectionString = TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString();
         
        public override void InitControl()
        {
            base.InitControl();

            
            // When the page's last loaded tab is already ViewLog, the method returns before
            // raising the flag, so Page_Load does not rebind the grid.
            if (((pagACInvest)this.Page).LastLoadedTabControl == (BasePage.ControlTabType.ViewLog))
            {
                return;
            }


            Session["FirstLoad"] = true;
        }

        protected void Page_Init(object sender, EventArgs e)
        {

         
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // After binding, the flag is lowered, so later requests skip the explicit DataBind
            // until InitControl raises it again.
            if ((Boolean)Session["FirstLoad"])
            {
                grd.DataBind();
                Session["FirstLoad"] = false;
            }
        }

        /// <summary>
        /// Only the presence of a key matters for ExportXLS and ExportCSV; their values are
        /// ignored. A "noRecords" value sets the pager size and rebinds the grid, then clears
        /// selection and focus.
        /// </summary>
        protected void c_grid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters.Length == 0)
            {
                return;
            }


            Dictionary<string, string> queryString = GetParameters(e.Parameters);

            if (queryString.ContainsKey("noRecords"))
            {
                int pageSize;
                // A non-numeric page size returns from the whole callback, so an export key in the
                // same parameter string is not handled either.
                if (!int.TryParse(queryString["noRecords"], out pageSize))
                {
                    return;
                }

                ((ASPxGridView)sender).SettingsPager.PageSize = pageSize;

                // The page size is stored under the grid ID plus "PageSize", e.g. "grdPageSize"
                // for grid "grd".
                Session[((ASPxGridView)sender).ID + "PageSize"] = pageSize;
                ((ASPxGridView)sender).DataBind();
                ((ASPxGridView)sender).Selection.UnselectAll();
                ((ASPxGridView)sender).FocusedRowIndex = -1;
            }


            if (queryString.ContainsKey("ExportXLS"))
            {
                grid_Exporter.WriteXlsToResponse();
            }

            if (queryString.ContainsKey("ExportCSV"))
            {
                grid_Exporter.WriteCsvToResponse();
            }
        }
      
        /// <summary>
        /// Every clause is built with a leading " AND " that is stripped later. For example,
        /// process text "A;B" gives " AND [process_name] in ('A','B')", which becomes
        /// "[process_name] in ('A','B')".
        /// </summary>
        protected void cbpViewLogs_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }

            Dictionary<string, string> queryString = GetParameters(e.Parameter);

            if (queryString.ContainsKey("cmd"))
            {


                switch (queryString["cmd"].ToString())
                {
                    case "select":

                        string SQL = "";

                        // Process Name
                        if ((cboProcess.Text??"")!="")
                        {
                            SQL += " AND [process_name] in (";
                            string[] processValues = cboProcess.Text.Split(';');
                            int i = 0;
                            string processString = "";
                            for (i = 0; i < processValues.Length; i++)
                            {
                                processString = processString + ToCriteriaString(processValues[i]) + ",";
                            }
                            processString = processString.Substring(0, processString.Length - 1);

                            SQL = SQL + processString + ")";


                        }

                        // From Date
                        if ((cboFromDate.Text??"")!="")
                        {
                            // The date and time texts are joined with a space and parsed with the
                            // current culture. Text that cannot be parsed throws here.
                            DateTime fromValueDT = Convert.ToDateTime(cboFromDate.Text + ' ' + cboFromTime.Text);
                            // The '#' delimiters mark a date literal in the grid's filter
                            // expression; the value is formatted in invariant ISO form.
                            SQL += string.Format(" AND ([start_time] > #{0}# )", fromValueDT.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));


                        }

                        // To Date
                        if ((cboToDate.Text??"")!="")
                        {
                            // Both bounds are strict: rows must start after the from value and end
                            // before the to value.
                            DateTime toValueDT = Convert.ToDateTime(cboToDate.Text + ' ' + cboToTime.Text);
                            SQL += string.Format(" AND ([end_time] < #{0}# )", toValueDT.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                        }
                        
                        // Severity
                        if ((cboSeverity.Text??"")!="")
                        {
                            SQL += " AND [alert_severity] in (";
                            string[] processValues = cboSeverity.Text.Split(';');
                            int i = 0;
                            string processString = "";
                            for (i = 0; i < processValues.Length; i++)
                            {
                                decimal severityValue;
                                // Numeric severities are written unquoted in invariant form, and
                                // other values are quoted. For example, "2;High" gives in
                                // (2,'High').
                                if (decimal.TryParse(processValues[i].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out severityValue))
                                {
                                    processString = processString + severityValue.ToString(CultureInfo.InvariantCulture) + ",";
                                }
                                else
                                {
                                    processString = processString + ToCriteriaString(processValues[i]) + ",";
                                }
                            }
                            processString = processString.Substring(0, processString.Length - 1);

                            SQL = SQL + processString + ")";


                        }
                        // The first five characters are the leading " AND " of the first clause.
                        if (SQL.Length > 0) { SQL = SQL.Substring(5, SQL.Length -5); }

                        if (SQL!="")
                        {
                            grd.FilterExpression = SQL;
                        }
                        else
                        {
                            grd.FilterExpression = string.Empty;
                            
                        }

                        
                        // The grid title shows the raw filter expression text, or nothing once the
                        // filter is empty.
                        grd.SettingsText.Title = grd.FilterExpression;
                        break;

                    case "clear":
                        // Clearing sets a fixed filter on process 'Mapping' rather than removing
                        // the filter.
                        grd.FilterExpression = "[process_name]='Mapping'";
                        break;

                    default:
                        break;
                }
            }



        }
        

        /// <summary>
        /// Only the search inputs are blanked here; the grid's filter is left as it was until the
        /// grid panel receives its own command.
        /// </summary>
        protected void cbpViewLogSearch_CallBack(object source, CallbackEventArgsBase e)
        {

            if (e.Parameter.Length == 0)
            {
                return;
            }

            Dictionary<string, string> queryString = GetParameters(e.Parameter);

            if (queryString.ContainsKey("cmd"))
            {
                switch (queryString["cmd"].ToString())
                {

                    case "clear":
                        cboFromDate.Text = "";
                        cboFromTime.Text = "";
                        cboToDate.Text = "";
                        cboToTime.Text = "";
                        cboSeverity.Text = "";
                        cboProcess.Text = "";


                        break;

                    default:
                        break;
                }
            }



        }

        /// <summary>
        /// Pieces are separated by '|'. Each non-empty piece is split on '=' if it contains one,
        /// otherwise on '~'. For example, "cmd=select|noRecords~20" gives cmd=select and
        /// noRecords=20. A piece with neither separator makes splitpair[1] throw, a repeated key
        /// makes Add throw, and text after a second separator is dropped.
        /// </summary>
        public static Dictionary<string, string> GetParameters(string parameterString)
        {
            Dictionary<string, string> queryString = new Dictionary<string, string>();

            string[] pieces = parameterString.Split('|');

            foreach (string str in pieces)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    string[] splitpair;

                    if (str.Contains("="))
                    {
                        splitpair = str.Split('=');
                    }
                    else
                    {
                        splitpair = str.Split('~');
                    }
                    queryString.Add(splitpair[0], splitpair[1]);
                }
            }

            return queryString;
        }

        /// <summary>
        /// Null becomes '' and embedded quotes are doubled. For example, O'Neil becomes 'O''Neil'.
        /// </summary>
        private static string ToCriteriaString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// This returns the HTML selected attribute only when pageSize equals the grid's current
        /// pager size; for example, 20 against 20 gives selected='selected'. Any other size gives
        /// an empty string.
        /// </summary>
        protected string WriteSelectedIndex(int pageSize)
        {
            if (pageSize != grd.SettingsPager.PageSize)
            {
                return string.Empty;
            }
            return "selected='selected'";
        }
        
    

    }
}
