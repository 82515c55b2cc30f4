/*
 * Shows audit log rows in grd and lets the user filter them by process, time range and severity,
 * change the page size and export to XLS or CSV. GetParameters splits callback parameter strings
 * into key/value pairs. The select command turns the search controls into a grid filter
 * expression, and the clear commands reset either the filter or the search controls. InitControl
 * raises Session["FirstLoad"] when this tab becomes active, so that Page_Load binds the grid once.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxGridView;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlViewAudit : BaseControl
    {
        #region variables
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();
        #endregion

        #region overrides
        public override void InitControl()
        {
            base.InitControl();

            // this checks if the control is already loaded, useful for 
            //       server side control proces like IEEditFix() not to fire up when the control is not the
            //       active one
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.ViewLog) return;

            // Set only when arriving from another tab; Page_Load uses it to bind grd once.
            Session["FirstLoad"] = true;
        }
        #endregion

        protected void Page_Init(object sender, EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The cast needs FirstLoad to be set first, normally by InitControl.
            if ((bool)Session["FirstLoad"])
            {
                this.grd.DataBind();
                Session["FirstLoad"] = false;
            }
        }

        protected void c_grid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters.Length == 0) return;
            var parameters = GetParameters(e.Parameters);
            // Whether Records per page has been Changed
            if (parameters.ContainsKey("noRecords"))
            {
                // The parameter value holds the newly selected page size
                int noRecords;
                // A value that is not a whole number ends the callback, so any export keys in the
                // same string are not checked either.
                if (!Int32.TryParse(parameters["noRecords"], out noRecords))
                {
                    return;
                }
                var grid = sender as ASPxGridView;
                if (grid != null)
                {
                    grid.SettingsPager.PageSize = noRecords;
                    // The size is also kept in session under the grid ID plus "PageSize", e.g.
                    // "grdPageSize" for grd.
                    Session[grid.ID + "PageSize"] = noRecords;
                    grid.DataBind();

                    // Remove any Selected Rows in the Grid
                    grid.Selection.UnselectAll();
                    grid.FocusedRowIndex = -1;

                }
            }

            // The page-size change and the two exports are checked independently, so one callback
            // can do more than one of them.
            if (parameters.ContainsKey("ExportXLS"))
            {
                this.grid_Exporter.WriteXlsToResponse();
            };

            if (parameters.ContainsKey("ExportCSV"))
            {
                this.grid_Exporter.WriteCsvToResponse();
            }
        }

        #region cbpViewLogs and cbpViewLogSearch
        protected void cbpViewLogs_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;

            var parameters = GetParameters(e.Parameter);

            // buildFilter
            if (parameters.ContainsKey("cmd"))
            {
                switch (parameters["cmd"].ToString())
                {
                    case "select":
                        {
                            // Each condition adds a leading " AND " that is trimmed at the end.
                            // For example, cboProcess text "A;B" with no other input gives " AND
                            // [process_name] in ('A','B')", which becomes "[process_name] in
                            // ('A','B')".
                            string filter = "";
                            if (this.cboProcess.Text + "" != "")
                            {
                                filter += " AND [process_name] in (";
                                string[] textkeys = this.cboProcess.Text.Split(new char[] { ';' });
                                int i = 0;
                                string instring = "";
                                for (i = 0; i < textkeys.Length; i++)
                                {
                                    // Single quotes in each process name are doubled so the name
                                    // stays inside its quoted literal.
                                    instring += "'" + textkeys[i].Replace("'", "''") + "',";
                                }
                                // Drops the trailing comma left by the loop.
                                instring = instring.Substring(0, instring.Length - 1);
                                filter += instring + ")";

                            }

                            if (this.cboFromDate.Text + "" != "")
                            {
                                // The date and time texts are joined and parsed with the current
                                // culture, and text that does not parse throws. The result is
                                // written in invariant yyyy-MM-dd HH:mm:ss form between # marks as
                                // a date literal.
                                DateTime fromDateTime = Convert.ToDateTime(this.cboFromDate.Text + " " + this.cboFromTime.Text);
                                filter += string.Format(" AND ([start_time] > #{0}# )", fromDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                            }

                            if (this.cboToDate.Text + "" != "")
                            {
                                DateTime toDateTime = Convert.ToDateTime(this.cboToDate.Text + " " + this.cboToTime.Text);
                                // The upper bound is tested against end_time, while the lower
                                // bound above is tested against start_time.
                                filter += string.Format(" AND ([end_time] < #{0}# )", toDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                            }

                            if (this.cboSeverity.Text + "" != "")
                            {
                                filter += " AND [alert_severity] in (";
                                string[] severitykeys = this.cboSeverity.Text.Split(new char[] { ';' });
                                int i = 0;
                                string instring = "";
                                for (i = 0; i < severitykeys.Length; i++)
                                {
                                    // Numeric severities go in unquoted and others quoted, so
                                    // "2;High" gives 2,'High'.
                                    instring += FormatSeverityOperand(severitykeys[i]) + ",";
                                }
                                instring = instring.Substring(0, instring.Length - 1);
                                filter += instring + ")";

                            }

                            if (filter.Length > 0)
                            {
                                // Removes the first " AND " (five characters) so the expression
                                // starts with its first condition.
                                filter = filter.Substring(5, filter.Length - 5);
                            }
                            if (filter != "")
                            {
                                grd.FilterExpression = filter;
                            }
                            else
                            {
                                grd.FilterExpression = string.Empty;
                            }

                            // The active filter is shown as the grid title.
                            grd.SettingsText.Title = grd.FilterExpression;

                            break;
                        }
                    case "clear":
                        {
                            // Clear does not empty the filter; it resets it to rows whose process
                            // is Mapping.
                            grd.FilterExpression = "[process_name]='Mapping'";

                            break;
                        }
                }

            }
        }

        protected void cbpViewLogSearch_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;

            var parameters = GetParameters(e.Parameter);

            if (parameters.ContainsKey("cmd"))
            {

                switch (parameters["cmd"].ToString())
                {
                    case "clear":
                        {
                            // Only the search controls are reset here; the grid filter stays until
                            // a new select or clear reaches cbpViewLogs.
                            this.cboFromDate.Text = "";
                            this.cboFromTime.Text = "";
                            this.cboToDate.Text = "";
                            this.cboToTime.Text = "";

                            this.cboSeverity.Text = "";
                            this.cboProcess.Text = "";

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Splits on '|', then each piece on '=' or, if it has none, on '~', so
        /// "cmd=select|noRecords~20" gives cmd→select and noRecords→20. Empty pieces are skipped. A
        /// piece with neither separator throws IndexOutOfRangeException, a repeated key throws
        /// ArgumentException, and anything after a second separator is dropped.
        /// </summary>
        public static Dictionary<string, string> GetParameters(string parameterString)
        {
            var dict = new Dictionary<string, string>();
            var parameters = parameterString.Split('|');



            foreach (var parameter in parameters)
            {
                if (string.IsNullOrEmpty(parameter)) continue;

                string[] keyvalPair;
                if (parameter.Contains("="))
                {
                    keyvalPair = parameter.Split('=');
                }
                else
                {
                    keyvalPair = parameter.Split('~');
                }
                dict.Add(keyvalPair[0], keyvalPair[1]);
            }

            return dict;
        }

        /// <summary>
        /// Whole numbers are rewritten in invariant form, e.g. "05" becomes 5; any other text is
        /// quoted with its single quotes doubled, so O'K becomes 'O''K'.
        /// </summary>
        private static string FormatSeverityOperand(string severity)
        {
            long numericSeverity;
            if (long.TryParse(severity, NumberStyles.Integer, CultureInfo.InvariantCulture, out numericSeverity))
            {
                return numericSeverity.ToString(CultureInfo.InvariantCulture);
            }
            return "'" + severity.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Used from markup to mark the page-size option matching the grid's current size: with a
        /// size of 20, WriteSelectedIndex(20) returns the attribute and WriteSelectedIndex(50)
        /// returns an empty string.
        /// </summary>
        protected string WriteSelectedIndex(int pageSize)
        {
            if (pageSize != grd.SettingsPager.PageSize)
            {
                return string.Empty;
            }
            else
            {
                return "selected='selected'";
            }
        }
        #endregion

    }
}
