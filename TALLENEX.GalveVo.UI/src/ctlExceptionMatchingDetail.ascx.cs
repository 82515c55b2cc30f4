/*
 * Shows the results of one matching rule for a data source and lets the user pick and save a
 * match. On the first request, Page_Load reads the data source and rule IDs from the query string
 * and stores them in session. It shows the rule title and binds grdMatching, plus two disabled
 * grids holding other data sources' results for the same rule. grdMatching_DataBound preselects
 * rows the database marks as selected, grdMatching_Callback narrows the selection to one row, and
 * cbkApplyMatch_CallBack writes the first selected row back through MatchSelectedDataSource.
 * Checkbox load handlers keep each template checkbox in step with its grid's selection, and the
 * ActionId editors are bound to MatchActionDataSource.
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
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxMenu;
using DevExpress.XtraPrinting;

namespace TALLENEX.GalveVo.UI
{
    public class ctlExceptionMatchingDetail : BaseControl
    {
        /// <summary>
        /// Server control references that ASP.NET binds to the markup controls with matching IDs.
        /// </summary>
        protected DevExpress.Web.ASPxMenu.ASPxPopupMenu popContextMenu1;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel ASPxRoundPanel1;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent2;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbkMatching;
        protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtRuleId;
        protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel2;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtMatchRuleTitle;
        protected DevExpress.Web.ASPxEditors.ASPxButton btnApplyMatch;
        protected System.Web.UI.WebControls.SqlDataSource sqlGetMatchingRules;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbkApplyMatch;
        protected DevExpress.Web.ASPxGridView.ASPxGridView grdMatching;
        protected System.Web.UI.WebControls.SqlDataSource AttributesDataSource;
        protected System.Web.UI.WebControls.SqlDataSource MatchActionDataSource;
        protected System.Web.UI.WebControls.SqlDataSource MatchingResultsDataSource;
        protected System.Web.UI.WebControls.SqlDataSource MatchSelectedDataSource;
        protected DevExpress.Web.ASPxGridView.ASPxGridView grdOtherMatching;
        protected System.Web.UI.WebControls.SqlDataSource MatchingResultsDataSource1;
        protected DevExpress.Web.ASPxGridView.ASPxGridView grdOtherMatching2;
        protected System.Web.UI.WebControls.SqlDataSource MatchingResultsDataSource2;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popup;
        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cpPopup;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent3;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request; the session values stored here remain available to
            // later requests.
            if (!Page.IsPostBack)
            {
                // parameterString must hold at least two '|'-separated parts, data source ID then
                // rule ID; for example "1|42" gives dataSourceId "1" and matchRuleID "42". A
                // missing parameter throws on Split, and a single part throws on args[1].
                string parameterString = Request.QueryString["parameterString"];
                string[] args = parameterString.Split('|');

                Session["dataSourceId"] = args[0];
                Session["matchRuleID"] = args[1];
                if (Session["matchRuleID"] != null)
                {
                    // The rule's name comes from the first returned row; with no row, the two text
                    // boxes keep their markup values.
                    sqlGetMatchingRules.SelectParameters["matchRuleID"].DefaultValue = Session["matchRuleID"].ToString();
                    DataView getMatchingRulesDataView = (DataView)sqlGetMatchingRules.Select(DataSourceSelectArguments.Empty);
                    if (getMatchingRulesDataView.Table.Rows.Count > 0)
                    {
                        DataRow getMatchingRules_Row = getMatchingRulesDataView.Table.Rows[0];
                        txtRuleId.Text = Session["matchRuleID"].ToString();
                        txtMatchRuleTitle.Text = getMatchingRules_Row["name"].ToString();
                    }
                    // The main grid shows results for the requested data source; Select runs the
                    // query before DataBind.
                    MatchingResultsDataSource.SelectParameters["matchRuleID"].DefaultValue = Session["matchRuleID"].ToString();
                    MatchingResultsDataSource.SelectParameters["DataSourceID"].DefaultValue = Session["dataSourceId"].ToString();
                    MatchingResultsDataSource.Select(DataSourceSelectArguments.Empty);
                    this.grdMatching.DataBind();

                    // The two secondary grids show the same rule against other sources: for "1"
                    // they get 2 and 4, for "2" they get 1 and 4. Any other ID leaves both grids
                    // unbound by this code.
                    if (Session["dataSourceId"].ToString() == "1")
                    {
                        MatchingResultsDataSource1.SelectParameters["matchRuleID"].DefaultValue = Session["matchRuleID"].ToString();
                        MatchingResultsDataSource1.SelectParameters["DataSourceID"].DefaultValue = "2";
                        MatchingResultsDataSource1.Select(DataSourceSelectArguments.Empty);
                        this.grdOtherMatching.DataBind();

                        MatchingResultsDataSource2.SelectParameters["matchRuleID"].DefaultValue = Session["matchRuleID"].ToString();
                        MatchingResultsDataSource2.SelectParameters["DataSourceID"].DefaultValue = "4";
                        MatchingResultsDataSource2.Select(DataSourceSelectArguments.Empty);
                        this.grdOtherMatching2.DataBind();
                    }
                    if (Session["dataSourceId"].ToString() == "2")
                    {
                        MatchingResultsDataSource1.SelectParameters["matchRuleID"].DefaultValue = Session["matchRuleID"].ToString();
                        MatchingResultsDataSource1.SelectParameters["DataSourceID"].DefaultValue = "1";
                        MatchingResultsDataSource1.Select(DataSourceSelectArguments.Empty);
                        this.grdOtherMatching.DataBind();

                        MatchingResultsDataSource2.SelectParameters["matchRuleID"].DefaultValue = Session["matchRuleID"].ToString();
                        MatchingResultsDataSource2.SelectParameters["DataSourceID"].DefaultValue = "4";
                        MatchingResultsDataSource2.Select(DataSourceSelectArguments.Empty);
                        this.grdOtherMatching2.DataBind();


                    }
                    // Both secondary grids are disabled whatever the ID, so they can only be
                    // viewed and selection happens in grdMatching.
                    this.grdOtherMatching.Enabled = false;
                    this.grdOtherMatching2.Enabled = false;
                }
                
            }

        }
        /// <summary>
        /// Gives each template checkbox the client name cbSelected plus its visible row index, for
        /// example cbSelected3 for row 3, and checks it when that grid row is selected. The two
        /// handlers below do the same for the secondary grids, using the same name prefix.
        /// </summary>
        protected void cbSelected_Load(object sender, EventArgs e)
        {
            ASPxCheckBox cb = sender as ASPxCheckBox;
            GridViewDataItemTemplateContainer container = cb.NamingContainer as GridViewDataItemTemplateContainer;
            cb.ClientInstanceName = string.Format("cbSelected{0}", container.VisibleIndex);
            cb.Checked = grdMatching.Selection.IsRowSelected(container.VisibleIndex);
        }
        protected void cbOther1Selected_Load(object sender, EventArgs e)
        {
            ASPxCheckBox cb = sender as ASPxCheckBox;
            GridViewDataItemTemplateContainer container = cb.NamingContainer as GridViewDataItemTemplateContainer;
            cb.ClientInstanceName = string.Format("cbSelected{0}", container.VisibleIndex);
            cb.Checked = grdOtherMatching.Selection.IsRowSelected(container.VisibleIndex);
        }
        protected void cbOther2Selected_Load(object sender, EventArgs e)
        {
            ASPxCheckBox cb = sender as ASPxCheckBox;
            GridViewDataItemTemplateContainer container = cb.NamingContainer as GridViewDataItemTemplateContainer;
            cb.ClientInstanceName = string.Format("cbSelected{0}", container.VisibleIndex);
            cb.Checked = grdOtherMatching2.Selection.IsRowSelected(container.VisibleIndex);
        }
        /// <summary>
        /// Makes the selection single-choice: only the row whose index equals the callback
        /// parameter stays selected.
        /// </summary>
        protected void grdMatching_Callback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            // Expanding first brings rows inside groups into the visible range, so VisibleRowCount
            // and the indexes compared below include them.
            grdMatching.ExpandAll();

            // A parameter that matches no visible index, such as empty text or "-1", clears every
            // selection.
            for (int i = 0; i < grdMatching.VisibleRowCount; i++)
            {
                // Compares the whole parameter, so any visible row can be chosen this way.
                if (i.ToString() != e.Parameters)
                {
                    grdMatching.Selection.SetSelection(i, false);
                }
                else
                {
                    grdMatching.Selection.SetSelection(i, true);
                }
            }
        }
        /// <summary>
        /// Saves the first selected row of grdMatching. With no row selected, nothing is saved.
        /// </summary>
        protected void cbkApplyMatch_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            // Indexing the string takes only its first character; an empty parameter throws here.
            string userFileId = e.Parameter[0].ToString();

            var selectedResultIds = grdMatching.GetSelectedFieldValues("MatchResultID");
            // Returns before the data source is touched when nothing is selected.
            if (selectedResultIds.Count == 0) return;
            MatchSelectedDataSource.UpdateParameters["MatchResultID"].DefaultValue = selectedResultIds[0].ToString();
            // A second GetSelectedFieldValues call reads matchID; index 0 in both lists refers to
            // the same first selected row.
            MatchSelectedDataSource.UpdateParameters["MatchId"].DefaultValue = grdMatching.GetSelectedFieldValues("matchID")[0].ToString();


            // Runs the data source's update command with the two parameter values just set.
            MatchSelectedDataSource.Update();
        }
        protected void grdMatching_CellEditorInitialize(object sender,
            ASPxGridViewEditorEventArgs e)
        {
            // Binds the combo editor for ActionId to MatchActionDataSource, showing Action as text
            // and storing ID as a long.
            if (e.Column.Name == "ActionId")
            {
                ASPxComboBox comboBox = (ASPxComboBox)e.Editor;
                comboBox.DataSourceID = "MatchActionDataSource";
                comboBox.TextField = "Action";
                comboBox.ValueField = "ID";
                comboBox.ValueType = typeof(long);
                comboBox.DataBind();
            }
        }
        protected void grdMatching_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e)
        {
            // Reapplies the same combo settings to the column for every row created; the as cast
            // yields null when the column is absent or is not a combo column, and nothing changes
            // then.
            GridViewDataComboBoxColumn ComboBoxColumn = (sender as ASPxGridView).Columns["ActionId"] as GridViewDataComboBoxColumn;

            if (ComboBoxColumn != null)
            {

                ComboBoxColumn.PropertiesComboBox.DataSourceID = "MatchActionDataSource";
                ComboBoxColumn.PropertiesComboBox.TextField = "Action";
                ComboBoxColumn.PropertiesComboBox.ValueField = "ID";
                ComboBoxColumn.PropertiesComboBox.ValueType = typeof(long);
            }
        }
        protected void grdMatching_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {

        }
        protected void grdMatching_DataBound(object sender, EventArgs e)
        {
            // Skipped during callbacks, so the selection set by grdMatching_Callback is not
            // replaced when the grid rebinds.
            if (Page.IsCallback) return;
            (sender as ASPxGridView).Selection.UnselectAll();
            // For each visible row, MatchSelectedDataSource is queried with that row's RuleId,
            // DataSourceGroupId and matchID, one query per row. When the first result's cbSelected
            // value is above zero, the row's template checkbox is checked and the row is selected.
            for (int i = 0; i < (sender as ASPxGridView).VisibleRowCount; i++)
            {
                MatchSelectedDataSource.SelectParameters["RuleID"].DefaultValue = ((sender as ASPxGridView).GetRowValues(i, "RuleId")).ToString();
                MatchSelectedDataSource.SelectParameters["DataSourceGroupId"].DefaultValue = ((sender as ASPxGridView).GetRowValues(i, "DataSourceGroupId")).ToString();
                MatchSelectedDataSource.SelectParameters["MatchId"].DefaultValue = ((sender as ASPxGridView).GetRowValues(i, "matchID")).ToString();
                DataView matchSelectedDataView = (DataView)MatchSelectedDataSource.Select(DataSourceSelectArguments.Empty);
                if (matchSelectedDataView.Table.Rows.Count > 0)
                {
                    DataRow Row = matchSelectedDataView.Table.Rows[0];
                    // If the row has no cbSelected template control, it stays unselected even when
                    // the database marks it.
                    ASPxCheckBox cb = ((ASPxGridView)(sender)).FindRowCellTemplateControl(i, null, "cbSelected") as ASPxCheckBox;
                             if (cb != null)
                     {
                         if (Convert.ToInt64(Row["cbSelected"]) > 0)
                         {
                             cb.Checked = true;
                             (sender as ASPxGridView).Selection.SelectRow(i);
                         }
                     }
                }
            }
        }
    }
}
