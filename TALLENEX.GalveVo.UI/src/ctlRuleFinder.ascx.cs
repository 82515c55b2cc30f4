namespace TALLENEX.GalveVo.UI
{
    using System;
    using System.Collections.Generic;
    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxGridView;
    using DevExpress.Data;
    using DevExpress.Data.Filtering;
    using System.Linq;

    public class ctlRuleFinder : BaseControl
    {
        protected System.Web.UI.WebControls.ObjectDataSource dsEntities;
        protected System.Web.UI.WebControls.ObjectDataSource dsScope;
        protected System.Web.UI.WebControls.ObjectDataSource dsRules;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpFinder;
        protected DevExpress.Web.ASPxPanel.ASPxPanel pnlFinder;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent1;
        protected DevExpress.Web.ASPxPanel.ASPxPanel pnlSearchFields;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent4;
        protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel11;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtName;
        protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel21;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtRuleId;
        protected DevExpress.Web.ASPxEditors.ASPxButton menuSearch;
        protected DevExpress.Web.ASPxPanel.ASPxPanel pnlResults;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent3;
        protected DevExpress.Web.ASPxGridView.ASPxGridView grdRuleList;

        #region Proeprties
        public long SelectedRuleId
        {
            get
            {
                {
                    List<object> values = this.grdRuleList.GetSelectedFieldValues("RuleId");
                    // Returns 0 when no row is selected, because values is then empty; with several
                    // rows selected only the first id is returned.
                    if (values == null || values.Count == 0)
                        return 0;
                    return Convert.ToInt64(values[0]);
                }
            }
        }
        #endregion

        #region GeneralFunctions
        public void SetRuleType(string ruleProcess)
        {
        }
        #endregion

        #region Page/UI Functions

        public override void InitControl()
        {
            base.InitControl();
        }

        /// <summary>
        /// PageLoad code to wire the different datasources to the finder.  The finder is unique in that it needs to have
        /// different datasources depending on the type of item being found.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //set the rules datasource single select parameter object types
            this.SetFinderParameters();
            // The filter parameters must be set before binding, or the grid is bound with the
            // previous tab's process.
            grdRuleList.DataBind();
        }

        /// <summary>
        /// Static helper function to parse the parameter strings that get passed by the different controls for different views
        /// via the callback function
        /// </summary>
        /// <param name="parameterString"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetParameters(string parameterString)
        {
            
            Dictionary<string, string> dictParameters = new Dictionary<string, string>();
            string[] displayParams = parameterString.Split('|');
            string[] param;
            foreach (string p in displayParams)
            {
                if (!string.IsNullOrEmpty(p))
                {
                    // Parameters are separated by '|', and each one is split on '=' or, when it
                    // has none, on '~'. A part with no separator becomes a key with an empty
                    // value.
                    if (p.Contains("="))
                    {
                        // Only the text before the second separator is kept as the value, so
                        // "a=b=c" gives the value "b".
                        param = p.Split('=');
                    }
                    else
                    {
                        param = p.Split('~');
                    }
                    // A key that appears twice throws, since Dictionary.Add does not overwrite.
                    // For "search|id=5" the result is {search:"", id:"5"}.
                    dictParameters.Add(param[0], param.Length > 1 ? param[1] : string.Empty);
                }
            }
            return dictParameters;
        }

        /// <summary>
        /// Set the parameters for the Rules and Rule Categories tabs
        /// </summary>
        public void RebindRulesGrid()
        {
            SetFinderParameters();
            grdRuleList.DataBind();
        }
        #endregion

        #region Callback Handlers
        /// <summary>
        /// Callback handler for the ItemManagement CallbackPanel Control 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void cbpFinder_Callback(object source, CallbackEventArgsBase e)
        {
            //Determing what the view needs to be
            Dictionary<string, string> dictParameters = GetParameters(e.Parameter);

            if (dictParameters.ContainsKey("showhideresults"))
                this.pnlResults.Visible = !(this.pnlResults.Visible);
            if (dictParameters.ContainsKey("search"))
                this.SetFinderParameters();
        }

        protected void SetFinderParameters()
        {
            BasePage.ControlTabType currentTab;

            // The hosting page must be a pagACInvest, or this cast throws.
            currentTab = ((pagACInvest)this.Page).CurrentLoadedTabControl;
            // Tabs other than these three leave the Process and SubProcess values as they were set
            // before.
            switch (currentTab)
            {
                case BasePage.ControlTabType.Acquisition:
                    dsRules.SelectParameters["Process"].DefaultValue = "ImportMatching";
                    dsRules.SelectParameters["SubProcess"].DefaultValue = "";
                    break;
                case BasePage.ControlTabType.Matching:
                    // The Matching process name comes from the enum member name, so renaming that
                    // member changes the filter value.
                    dsRules.SelectParameters["Process"].DefaultValue = Enum.GetName(typeof(BasePage.ControlTabType), BasePage.ControlTabType.Matching);
                    dsRules.SelectParameters["SubProcess"].DefaultValue = "";
                    break;
                case BasePage.ControlTabType.Composition:
                    // Composition rules are filtered as Delivery, with the enum member name as the
                    // subprocess.
                    dsRules.SelectParameters["Process"].DefaultValue = "Delivery";
                    dsRules.SelectParameters["SubProcess"].DefaultValue = Enum.GetName(typeof(BasePage.ControlTabType), BasePage.ControlTabType.Composition);
                    break;
            }
        }

        /// <summary>
        /// General Callback handler for any of the ItemFinder grids.
        /// </summary>
        /// <param name="sender">Resource object calling the callback</param>
        /// <param name="e"></param>
        protected void grdRuleList_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            Dictionary<string, string> dictParameters = GetParameters(e.Parameters);

            if (dictParameters.ContainsKey("newruleid"))
            {
                // Rebinding first makes the grid row list include the newly created rule before
                // the search for its id.
                this.RebindRulesGrid();
                grdRuleList.Selection.UnselectAll();
                for (int idx = 0; idx < grdRuleList.VisibleRowCount; idx++)
                {
                    if (grdRuleList.GetRowValues(idx, "RuleId") != null)
                    {
                        // The id is matched as text, so the grid value and the callback value must
                        // format the same way to select the new rule.
                        if (grdRuleList.GetRowValues(idx, "RuleId").ToString() == dictParameters["newruleid"].ToString())
                        {
                            this.grdRuleList.Selection.SelectRow(idx);
                            // Jumps to the last grid page, which only shows the new rule if the
                            // data source puts it at the end of the list.
                            this.grdRuleList.PageIndex = grdRuleList.PageCount - 1;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
