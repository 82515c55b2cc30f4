/*
 * Server code for a popup page that searches conditional rules, lets the user edit one as a list
 * of IF/THEN/ELSE conditions plus a default ELSE branch, and saves, copies or deletes it through
 * LogicEngineAdmin. The work happens in DevExpress callbacks. Each handler parses its parameter
 * string with CallbackHelper.GetParameters, changes state, and rebinds the controls it touched.
 * The rule being edited lives in Session["condRule"], and its keyword and where-used details live
 * in Session["condRuleOtherInfo"]; search results are cached in
 * SessionCommon.RuleSearchResultList. Edits pass through BuildRuleCondLogic and
 * ProcessParamRuleEntryChanges, which rewrite RuleEntry trees in place, and LoadComplexRuleDetails
 * then draws the session rule into grdRule. Page_Load copies query values into hidden fields and,
 * on first load, preselects and loads the rule named by ruleid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DevExpress.Web;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxPanel;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Web;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
	public partial class popRuleSelection : BasePage
	{
        /// <summary>
        /// Read once per page instance; every LogicEngineAdmin created in this class is built with
        /// this connection string.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();
        /// <summary>
        /// Running pre-order counter shared by the recursive calls of ProcessParamRuleEntryChanges.
        /// Because it lives in a field rather than a local, the increments made by a nested call
        /// carry back to the caller's loop, so each parameter in the tree gets exactly one number.
        /// </summary>
        private int localentryLevel = 0;
        /// <summary>
        /// Target position for ProcessParamRuleEntryChanges; the parameter whose counter value
        /// equals this one is replaced.
        /// </summary>
        private int localentryposition = 0;

        /// <summary>
        /// Page_Load writes this backing field directly from the parentPopup query value, so the
        /// property setter is bypassed there.
        /// </summary>
        private string __parentPopupName = "";
        /// <summary>
        /// Filled from the returnJSMethod query value and left empty when that value is absent.
        /// </summary>
        private string __parentReturnJSMethod = "";
        /// <summary>
        /// Name of the popup object in the parent window; the setter assigns only when the value
        /// actually changes.
        /// </summary>
        public string ParentPopupName
        {
            get { return __parentPopupName; }
            set {
                if ( __parentPopupName == value ) return;
                __parentPopupName = value;
            }
        }
        /// <summary>
        /// Name of the client function that receives the grid's result; it uses the same equality
        /// check as ParentPopupName.
        /// </summary>
        public string ParentReturnJSMethod
        {
            get { return __parentReturnJSMethod; }
            set {
                if (__parentReturnJSMethod == value) return;
                __parentReturnJSMethod = value;
            }
        }

		//----------------------------- Helper Routines/functions -----------------------------
		private ASPxGridView FindRuleListGrid()
		{
			//top panel finder grid
			var pnlFinder = (ASPxPanel)cbpFinder.FindControl("pnlFinder");
			// Walks cbpFinder, then pnlFinder, then pnlResults to reach grdAllRules; both panels
			// must exist for the lookup to reach the grid.
			var pnlResults = (ASPxPanel)pnlFinder.FindControl("pnlResults");
			return (ASPxGridView)pnlResults.FindControl("grdAllRules");
		}//eof method

		/// <summary>
		/// Returns the panel that holds cboContext and cboKeyword, found under pnlFinder inside
		/// cbpFinder; callers read both combo boxes from it.
		/// </summary>
		private ASPxPanel FindSearchPanel()
		{
			//row container for our search fields, client callback context and keyword list boxes
			var pnlFinder = (ASPxPanel)cbpFinder.FindControl("pnlFinder");
			return (ASPxPanel)pnlFinder.FindControl("pnlSearchFields");
		}//eof method

        //only plain (dotted) script identifiers may be written into client script
        private static bool IsSafeScriptName(string name)
        {
            // Accepts one or more identifiers joined by dots. Each starts with a letter,
            // underscore or dollar sign and continues with word characters or dollar signs. For
            // example, parent.onRulePicked passes, while f() or a;b fail. Callers test for null or
            // empty first, because Regex.IsMatch throws on a null input.
            return Regex.IsMatch(name, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }


		//------------------------------- Our Events/ASPxRoutines ----------------------

		protected void Page_Load(object sender, EventArgs e)
		{
            // The Parent value is written in both cases, so parentControl always holds either the
            // query value or an empty string.
            if (Request.QueryString["Parent"] != null)
                hdnControl.Set("parentControl", Request.QueryString["Parent"]);
            else
                hdnControl.Set("parentControl", "");

            // Any exception in the rest of the load is logged and not rethrown, so the page still
            // renders with whatever state was set before the failure.
            try
            {
                // These two values feed the cpParentPopup and cpParentReturnMethod client
                // properties set at the end of this method.
                if (Request.QueryString["parentPopup"] != null)
                    __parentPopupName = Request.QueryString["parentPopup"];

                if (Request.QueryString["returnJSMethod"] != null)
                    __parentReturnJSMethod = Request.QueryString["returnJSMethod"];

                // Finds grdAllRules along the same path as FindRuleListGrid; when pnlFinder is
                // missing, only a debug line is written.
                ASPxPanel panelFinder = (ASPxPanel)cbpFinder.FindControl("pnlFinder");
                if (panelFinder != null)
                    panelFinder = (ASPxPanel)panelFinder.FindControl("pnlResults");
                else LoggingManager.Debug("pnl object is null.");
                ASPxGridView rulesGrid = (ASPxGridView)panelFinder.FindControl("grdAllRules");
                // A missing grid is only logged here; the first-load preselection step below
                // checks rulesGrid for null on its own.
                if (rulesGrid == null) LoggingManager.Debug("grdAllRules cannot be found.");

                // First load only: the caches and session keys are reset so a rule left from an
                // earlier popup is not shown. The query values that later callbacks read from
                // hdnControl are then recorded.
                if (!Page.IsPostBack)
                {
                    //refresh the cache
                    TALLENEX.GalveVo.Presentation.Helpers.Common.InvalidateCache("RulesDependencyCacheKey");

                    //Default all rule listing.
                    SessionCommon.RuleSearchResultList = null;

                    //Clear session variables.
                    Session["condRule"] = null;
                    // condRule holds the ConditionalRule being edited, and condRuleOtherInfo holds
                    // its keyword and where-used details; both are set again whenever a rule is
                    // loaded.
                    Session["condRuleOtherInfo"] = null;
                    Session["SelConditionRuleLabel"] = null;

                    // Each value is copied only when present in the query string;
                    // SetupNewConditionRule later reads process and subprocess back from
                    // hdnControl.
                    if (Request.QueryString["colID"] != null) hdnControl.Set("colID", Request.QueryString["colID"]);
                    if (Request.QueryString["rulescope"] != null) hdnControl.Set("rulescope", Request.QueryString["rulescope"]);
                    if (Request.QueryString["CVID"] != null) hdnControl.Set("CVID", Request.QueryString["CVID"]);
                    if (Request.QueryString["proc"] != null) hdnControl.Set("proc", Request.QueryString["proc"]);
                    if (Request.QueryString["process"] != null) hdnControl.Set("process", Request.QueryString["process"]);
                    if (Request.QueryString["subprocess"] != null) hdnControl.Set("subprocess", Request.QueryString["subprocess"]);

                    // A ruleid counts only when it is non-empty and not "0". For example, ruleid=0
                    // leaves SelConditionRuleId null, so no row is preselected and the editor
                    // stays empty.
                    if (Request.QueryString["ruleid"] != null && Request.QueryString["ruleid"].ToString() != "0" && Request.QueryString["ruleid"].ToString().Length > 0)
                    {
                        Session["SelConditionRuleId"] = Request.QueryString["ruleid"].ToString();
                    }
                    else
                    {
                        Session["SelConditionRuleId"] = null;
                    }
                    // The context combo is defaulted before LoadRulesAndBind because that search
                    // uses the combo's text as its context filter.
                    DefaultContextList();
                    // Preselection needs both a requested rule and the grid. The search cache was
                    // nulled above, so LoadRulesAndBind queries afresh here.
                    if (Session["SelConditionRuleId"] != null && rulesGrid != null)
                    {
                        LoadRulesAndBind();

                        //Clear current selected rows
                        rulesGrid.Selection.UnselectAll();

                        //Select/expand the existing rule referenced before the popup & iterate grid rows
                        for (int i = 0; i < rulesGrid.VisibleRowCount; i++)
                        {
                            // Rows without a RuleId value are skipped, and the remaining RuleIds
                            // are compared with the requested id as strings.
                            if (rulesGrid.GetRowValues(i, ("RuleId")) != null)
                            {
                                if ((rulesGrid.GetRowValues(i, ("RuleId"))).ToString() == Session["SelConditionRuleId"].ToString())
                                {
                                    // On a match, condRule is rebuilt from the logic engine by
                                    // alternate id and condRuleOtherInfo from
                                    // Rules.GetRuleDetails; both load calls that follow read these
                                    // session entries.
                                    var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
                                    int ruleId = Convert.ToInt32(rulesGrid.GetRowValues(i, ("RuleId")));
                                    var newRule = new ConditionalRule(logicEngineAdmin.GetRuleByAlternateId(ruleId));
                                    Session["condRule"] = newRule;
                                    Session["condRuleOtherInfo"] = Rules.GetRuleDetails(ruleId);

                                    //Load parent rule
                                    LoadComplexRuleDetails(ruleId);
                                    // LoadOtherRuleInfo must run after condRuleOtherInfo is set,
                                    // because it reads both session entries.
                                    LoadOtherRuleInfo();

                                    //Highlight the current rule row via the grids page index/selection properties
                                    rulesGrid.PageIndex = i / rulesGrid.SettingsPager.PageSize;
                                    // Before the row is selected, the page index is set to the
                                    // row's zero-based page: with PageSize 10, row 23 gives 23 /
                                    // 10 = page 2, which is the third page.
                                    rulesGrid.Selection.SelectRow(i);

                                    //clear our sess so we don;t overwrite it on postback
                                    Session["SelConditionRuleLabel"] = null;
                                    // Both selection keys are cleared once the row is found, so
                                    // later postbacks do not reselect or overwrite the chosen
                                    // rule.
                                    Session["SelConditionRuleId"] = null;
                                    break;
                                }//end if
                            }//end if
                        }//endfor
                    }//end if
                }
                else
                {
                    //ensure a results exist
                    var rulesList = FindRuleListGrid();
                    // On later requests, the grid's data source is reassigned from the session
                    // cache during grid callbacks only, because a data source is not kept between
                    // requests; when no list is cached, nothing is bound.
                    if (rulesList != null && rulesList.IsCallback && SessionCommon.RuleSearchResultList != null)
                    {
                        rulesList.DataSource = SessionCommon.RuleSearchResultList;
                        rulesList.DataBind();
                    }
                }

                //set up parent window properties if it was present
                if (rulesGrid.JSProperties.ContainsKey("cpParentReturnMethod"))
                    rulesGrid.JSProperties["cpParentReturnMethod"] = __parentReturnJSMethod;
                else
                    rulesGrid.JSProperties.Add("cpParentReturnMethod", __parentReturnJSMethod);

                // cpParentReturnMethod and cpParentPopup reach the client as grid properties
                // whether or not the names pass the check below. cpParentPopup is plain text of
                // the form window.parent.<name>, for example window.parent.popRules.
                if (rulesGrid.JSProperties.ContainsKey("cpParentPopup"))
                    rulesGrid.JSProperties["cpParentPopup"] = String.Format("window.parent.{0}",__parentPopupName);
                else
                    rulesGrid.JSProperties.Add("cpParentPopup", String.Format("window.parent.{0}", __parentPopupName));

                // The Init handler assigns the method and the popup as script expressions rather
                // than strings. It is therefore written only when both names are non-empty and
                // pass IsSafeScriptName; otherwise only the string properties above reach the
                // client.
                if (!String.IsNullOrEmpty(__parentReturnJSMethod) && !String.IsNullOrEmpty(__parentPopupName)
                    && IsSafeScriptName(__parentReturnJSMethod) && IsSafeScriptName(__parentPopupName))
                    rulesGrid.ClientSideEvents.Init = String.Format("function(s,e){{s.cpParentReturnMethod={0};s.cpParentPopup=window.parent.{1};}}", __parentReturnJSMethod, __parentPopupName);
            }
            catch (Exception ex)
            {
                // Errors are logged with a Page_Load prefix and swallowed.
                LoggingManager.LogGalveVoSystemError("Page_Load: ", ex);
            }
        }//eof method

        /// <summary>
        /// Handles the finder callback panel. The parsed keys select one branch in order:
        /// clearfilter, showhideresults, search or refresh, then newruleid. The search branch
        /// unselects rows, empties the editor, nulls the cached list and queries again with the
        /// current combo text.
        /// </summary>
        protected void cbpFinder_Callback(object source, CallbackEventArgsBase e)
        {
            //page load will no be triggered by a callback
            var Parms = CallbackHelper.GetParameters(e.Parameter);
            // clearfilter empties the grid by binding a null source and clears both combos;
            // SessionCommon.RuleSearchResultList is left as it is.
            if (Parms.ContainsKey("clearfilter"))
            {
                //clear our search context
                var pnlSearchFields = FindSearchPanel();
                var rulesGrid = FindRuleListGrid();
                if(rulesGrid != null)
                { 
                    rulesGrid.Selection.UnselectAll();
                    rulesGrid.DataSource = null;
                    rulesGrid.DataBind();
                }
                // Setting SelectedIndex to -1 leaves no item selected in either combo; each combo
                // is touched only when it is found.
                var cboContext = (ASPxComboBox)pnlSearchFields.FindControl("cboContext");
                if (cboContext != null) cboContext.SelectedIndex = -1;

                var cboKeyword = (ASPxComboBox)pnlSearchFields.FindControl("cboKeyword");
                if (cboKeyword != null) cboKeyword.SelectedIndex = -1;
            }
            else if (Parms.ContainsKey("showhideresults"))
            {
                // showhideresults flips the Visible flag of the pnlResults that is found inside
                // the search-fields panel.
                var pnlSearchFields = FindSearchPanel();
                var pnlResults = (ASPxPanel)pnlSearchFields.FindControl("pnlResults");
                pnlResults.Visible = !pnlResults.Visible;
            }
            else if (Parms.ContainsKey("search") || Parms.ContainsKey("refresh"))
            {
                //Get our input filter fields/context/keywords etc
                var pnlSearchFields = FindSearchPanel();
                //Get the actual rules grid
                var grdAllRules = FindRuleListGrid();
                //Clear current selected rows
                grdAllRules.Selection.UnselectAll();

                //Clear all first
                ClearAllRulefields();

                //Load session var
                SessionCommon.RuleSearchResultList = null;

                //Refresh the rules list
                LoadRulesAndBind();
            }
            else if (Parms.ContainsKey("newruleid"))
            {
                // newruleid rebuilds the list using the default context, which depends on the
                // subprocess query value. It then pages to and selects the row whose RuleId text
                // equals the passed id; when no row matches, nothing stays selected.
                var rulesGrid = FindRuleListGrid();
                SessionCommon.RuleSearchResultList = null;
                DefaultContextList();
                LoadRulesAndBind();
                rulesGrid.Selection.UnselectAll();

                for (int i = 0; i < rulesGrid.VisibleRowCount; i++)
                {
                    if ((rulesGrid.GetRowValues(i, ("RuleId"))) != null)
                    {
                        if ((rulesGrid.GetRowValues(i, ("RuleId"))).ToString() == Parms["newruleid"].ToString())
                        {
                            // Same page arithmetic as Page_Load: row 14 with PageSize 10 lands on
                            // page 1.
                            rulesGrid.PageIndex = i / rulesGrid.SettingsPager.PageSize;
                            rulesGrid.Selection.SelectRow((i));
                            break;
                        }//end if
                    }//end if
                }//endfor
            }//end if
        }//eof method
        
        /// <summary>
        /// Turns the filter row on or off from the raw command string and stores the choice in
        /// SessionCommon, so that grd_ProcessColumnAutoFilter can restore it later.
        /// </summary>
        protected void grdAllRules_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            CallbackHelper.GetParameters(e.Parameters);
            if (e.Parameters == "showFilterRow")
            {
                // This session flag is the value grd_ProcessColumnAutoFilter reads back after each
                // filter.
                SessionCommon.ShowConditionalRuleListGridFilterRow = true;
                ((ASPxGridView)sender).Settings.ShowFilterRow = true;
            }
            else if (e.Parameters == "hideFilterRow")
            {
                SessionCommon.ShowConditionalRuleListGridFilterRow = false;
                ((ASPxGridView)sender).Settings.ShowFilterRow = false;
            }
        }

        /// <summary>
        /// Rebinds cboContext, then selects an item from the subprocess query value: Composition
        /// selects Composition, FeedMapping selects the item titled Mapping, and any other value
        /// clears the selection. The list must contain those item texts for the first two cases.
        /// </summary>
        protected void DefaultContextList()
        {
            var pnlSearchFields = FindSearchPanel();
            var cboContext = (ASPxComboBox)pnlSearchFields.FindControl("cboContext");
            cboContext.DataBind();
            // The FeedMapping subprocess maps to the item titled Mapping, not to one titled
            // FeedMapping.
            if (Request.QueryString["subprocess"] == "Composition")
            {
                (cboContext).SelectedIndex = (cboContext.Items.FindByText("Composition")).Index;
            }
            else if (Request.QueryString["subprocess"] == "FeedMapping")
            {
                (cboContext).SelectedIndex = (cboContext.Items.FindByText("Mapping")).Index;
            }
            else
            {
                (cboContext).SelectedIndex = -1;
            }
        }

		//refresh the grid callback routine
		protected void LoadRulesAndBind()
		{
			var pnlSearchFields = FindSearchPanel();
			var cboContext = (ASPxComboBox)pnlSearchFields.FindControl("cboContext");
			var cboKeyword = (ASPxComboBox)pnlSearchFields.FindControl("cboKeyword");
            // The cached list from an earlier search. When it is present, this method queries and
            // binds nothing, so callers set it to null first to force a new query.
            var rlist = SessionCommon.RuleSearchResultList;
            // Each combo's text becomes a one-item filter list, and that list is used only when
            // the text is non-empty.
            var currContextList = new List<string>{cboContext.Text};
            var currKeywordList = new List<string> { cboKeyword.Text };

            if (rlist == null)
            {
                // An empty filter is passed as null. For example, context Mapping with no keyword
                // calls GetRulesByContextsAndKeywords(["Mapping"], null), and two empty combos
                // pass null for both.
                if (cboContext.Text == "" && cboKeyword.Text == "") SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(null,null);
                else if (cboContext.Text != "" && cboKeyword.Text == "") SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(currContextList,null);
                else if (cboContext.Text == "" && cboKeyword.Text != "") SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(null,currKeywordList);
                else SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(currContextList,currKeywordList);

                rlist = SessionCommon.RuleSearchResultList;

                // The fresh result is stored in session first, so Page_Load can rebind it on later
                // grid callbacks; it is then bound here when the grid is found.
                var rulesGrid = FindRuleListGrid();
                if (rulesGrid != null)
                {
                    rulesGrid.DataSource = rlist;
                    rulesGrid.DataBind();
                }
            }
        }//eof method

		//a few other client callbacks consolidated here
		protected void cbpMain_CallBack(object source, CallbackEventArgsBase e)
		{
			//one parameter of pair should be a context
			if (e.Parameter.Length == 0)
			{
				// An empty parameter string leaves everything as it is.
				return;
			}
			//from user input/paging/cicking around project stuff triggers binding and project settings updates
			var Parms = CallbackHelper.GetParameters(e.Parameter);
            // clearfilter does what the finder's clearfilter does and also empties the rule editor
            // through ClearAllRulefields.
            if (Parms.ContainsKey("clearfilter"))
			{
				//clear our search context
				var pnlSearchFields = FindSearchPanel();
				var rulesGrid = FindRuleListGrid();
                if (rulesGrid != null)
                {
                    rulesGrid.Selection.UnselectAll();
                    rulesGrid.DataSource = null;
                    rulesGrid.DataBind();
                }
                var cboContext = (ASPxComboBox)pnlSearchFields.FindControl("cboContext");
                if (cboContext != null) cboContext.SelectedIndex = -1;

                var cboKeyword = (ASPxComboBox)pnlSearchFields.FindControl("cboKeyword");
                if (cboKeyword != null) cboKeyword.SelectedIndex = -1;

                //Clear all first
                ClearAllRulefields();
            }
            else if (Parms.ContainsKey("remove"))
			{
				//delete the current rule in the list of search results
                var rulesGrid = FindRuleListGrid();
                if (rulesGrid != null)
                {
                    var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
                    // remove acts on the last value in the selection list. It looks that rule up
                    // by alternate id and deletes it by its MasterRuleId. Then both session
                    // entries and the cached search are cleared, the list is queried again and the
                    // editor is emptied.
                    var currselected = rulesGrid.GetSelectedFieldValues("RuleId");
                    if (currselected.Count > 0)
					{
						int currentruleid = (Convert.ToInt32(currselected[currselected.Count - 1]));
						var conditionalRule = new ConditionalRule(logicEngineAdmin.GetRuleByAlternateId(currentruleid));
						logicEngineAdmin.DeleteRule(conditionalRule.MasterRuleId);
						Session["condRule"] = null;
						Session["condRuleOtherInfo"] = null;
						//refresh the rules grid
						SessionCommon.RuleSearchResultList = null;
						LoadRulesAndBind();
						//Clear current selected rows
						rulesGrid.Selection.UnselectAll();
						//Clear previously chosen/loaded rule details
						ClearAllRulefields();
					}
					//No existing rule or no rule selected, simply clear previously chosen/loaded rule details
					else if (txtRuleId.Text == "NEW")
					{
						// With no selected row, an unsaved rule whose id shows NEW is just cleared
						// from the editor; a saved rule is left untouched.
						ClearAllRulefields();
					}
				}
			}
            else if(Parms.ContainsKey("saverule"))
            {
                // SaveRuleToDatabase yields -1 when IsRuleComplete fails and otherwise the rule
                // id. The refresh below depends on the grid selection, not on that result.
                var mid = SaveRuleToDatabase().ToString();

                //refresh gird and highlight accordingly
                FindSearchPanel();
                var rulesGrid = FindRuleListGrid();
                // After the save, the list is queried again and the last selected rule is drawn.
                // condRule is not fetched again, so the editor shows the rule as it is held in
                // session.
                var currselected = rulesGrid.GetSelectedFieldValues("RuleId");
                if (currselected.Count > 0)
                {
                    int currentruleid = (Convert.ToInt32(currselected[currselected.Count - 1]));
                    SessionCommon.RuleSearchResultList = null;
                    LoadRulesAndBind();

                    //load up current rule 
                    LoadComplexRuleDetails(currentruleid);
                    LoadOtherRuleInfo();
                }
            }
        }//eof method

		//loads/parses complex rule object and creates repeating rows in grdRule
		protected void cbpDetails_CallBack(object source, CallbackEventArgsBase e)
		{
			//one parameter of pair should be a context
			if (e.Parameter.Length == 0)
			{
				// An empty parameter string leaves the detail panel unchanged.
				return;
			}
			//from user input/paging/cicking around project stuff triggers binding and project settings updates
			var Parms = CallbackHelper.GetParameters(e.Parameter);
            // selectnewrule draws the session rule, with SelConditionRuleId as each row's parent
            // id. Details are fetched only for a positive id, so a new rule with id 0 keeps the
            // details object set by SetupNewConditionRule.
            if (Parms.ContainsKey("selectnewrule"))
			{
				int parentid = Convert.ToInt32((Session["SelConditionRuleId"]));
				LoadComplexRuleDetails(parentid);
				if (parentid > 0)
				{
					Session["condRuleOtherInfo"] = Rules.GetRuleDetails(parentid);
				}
				LoadOtherRuleInfo();
			}
            else if (Parms.ContainsKey("reloadnewrule"))
			{
                // reloadnewrule takes the parent id from hidControls, not from the parameters.
                // proc, ruleid, subruleid, subrulevalue, elseDefault and ruleType must be present;
                // the other keys fall back to empty text or 0.
                int parentid = Convert.ToInt32(hidControls.Get("parentid"));
                string proc = Parms["proc"].ToString();
                int ruleid = Convert.ToInt32(Parms["ruleid"]);
                int subruleid = Convert.ToInt32(Parms["subruleid"]);
                string subrulevalue = Parms["subrulevalue"].ToString();
                bool elseDefault = Convert.ToBoolean(Parms["elseDefault"]);
                string ruletype = Parms["ruleType"].ToString();
                string subruletype = Parms.ContainsKey("subruletype") ? Parms["subruletype"].ToString() : "";
                int paramCount = Parms.ContainsKey("paramCount") ? Convert.ToInt32(Parms["paramCount"]) : 0;
                int ruleentryposition = Parms.ContainsKey("ruleentryposition") ? Convert.ToInt32(Parms["ruleentryposition"]) : 0;
                int paramno = Parms.ContainsKey("paramno") ? Convert.ToInt32(Parms["paramno"]) : 0;
                string originalprocess = Parms.ContainsKey("originalprocess") ? Parms["originalprocess"].ToString() : "";
                
                // The edit is applied to Session["condRule"], and the grid is then redrawn from
                // it.
                BuildRuleCondLogic(parentid, proc, ruleid, ruletype, subruleid, subrulevalue, subruletype, paramCount, paramno, elseDefault, ruleentryposition, originalprocess);

                LoadComplexRuleDetails(Convert.ToInt32(Session["SelConditionRuleId"]));
			}
            else if (Parms.ContainsKey("addbefore"))
            {
                //add new condition before
                var tempNewRule = (ConditionalRule)Session["condRule"];
                // The addbefore value is a condition index. A condition built from the one at that
                // index is inserted in front of it, so index 1 in [C0, C1] gives [C0, new, C1].
                // The index must be valid.
                int ruleid = Convert.ToInt32(Parms["addbefore"]);

                var existingC = tempNewRule.Conditions[ruleid];
                var newC = new ConditionRuleCondition(existingC);

                tempNewRule.Conditions.Insert(ruleid, newC);
                tempNewRule.AsLogicRule();
                Session["condRule"] = tempNewRule;

                // The grid is redrawn with 0 as the ParentID of every row.
                LoadComplexRuleDetails(0);
            }
            else if(Parms.ContainsKey("addafter"))
            {
                //add new condition after
                var tempNewRule = (ConditionalRule)Session["condRule"];
                // Same steps as addbefore, with the addafter value used as the index.
                int ruleid = Convert.ToInt32(Parms["addafter"]);

                var existingC = tempNewRule.Conditions[ruleid];
                var newC = new ConditionRuleCondition(existingC);

                tempNewRule.Conditions.Insert(ruleid, newC);
                tempNewRule.AsLogicRule();
                Session["condRule"] = tempNewRule;

                LoadComplexRuleDetails(0);
            }
            else if (Parms.ContainsKey("changeopnewrule"))
			{
				var tempNewRule = (ConditionalRule)Session["condRule"];
				// The operator name is parsed case-insensitively into ConditionOperator at the
				// given condition index; a name that is not in the enum makes Enum.Parse throw.
				tempNewRule.Conditions[Convert.ToInt32(Parms["ruleid"])].ConditionOperator = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), Parms["opvalue"].ToString(), true);
				Session["condRule"] = tempNewRule;
				LoadComplexRuleDetails(0);
			}
            else if (Parms.ContainsKey("deletenewrule"))
			{
				var tempNewRule = (ConditionalRule)(Session["condRule"]);
				// deletenewrule removes the last condition in the list and always keeps at least
				// one condition.
				if (tempNewRule.Conditions.Count > 1)
				{
					var removeRule = tempNewRule.Conditions[tempNewRule.Conditions.Count - 1];
					tempNewRule.Conditions.Remove(removeRule);
				}
				Session["condRule"] = tempNewRule;
                LoadComplexRuleDetails(0);
			}
            else if (Parms.ContainsKey("clearruledetail"))
            {
                // clearruledetail resets only the editor fields; Session["condRule"] is kept.
                ClearAllRulefields();
            }
        }
        //eof method

        private int SetupNewConditionRule()
        {
            // Returns -2 when a conditional rule with the same label already exists for the
            // process and subprocess in hdnControl. Otherwise it returns 0 for a new rule that is
            // held only in session.
            string ruleLabel = txtNewName.Text.Trim();
            string process = hdnControl.Get("process").ToString();
            string subprocess = hdnControl.Get("subprocess").ToString();

            //Check if rule already exists
            var rlist = Rules.GetRulesByType(process, subprocess, ((Convert.ToInt32(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.Conditional)).ToString()));
            // Both labels are lowercased before comparing, so Map Rule and map rule count as the
            // same label.
            if (rlist.Any(r => r.RuleLabel.ToLower() == ruleLabel.ToLower()))
            {
                return -2;
            }
            else
            {
                //setup passed parameters to create new rule
                var newRule = new ConditionalRule(Guid.NewGuid().ToString());
                newRule.Process = Request.QueryString["process"];
                newRule.SubProcess = Request.QueryString["subprocess"];
                newRule.BaseRule.Label = txtNewName.Text.Trim();
                var pnlSearchFields = FindSearchPanel();
                var cboKeyword = (ASPxComboBox)pnlSearchFields.FindControl("cboKeyword");
                // Only a non-empty keyword from the search combo is added as the rule's first
                // keyword.
                if (cboKeyword != null && cboKeyword.Text != "")
                {
                    newRule.BaseRule.Keywords.Add(cboKeyword.Text);
                }
                cboKeyword.IsValid = true;

                //new rule as conditional rule with 1 condition, not yet saved so the id is zero
                var cond1 = new ConditionRuleCondition();
                newRule.Conditions.Add(cond1);
                int mid = 0;
                // parentid and SelConditionRuleId are set to 0 for a rule that is not yet in the
                // database.
                hidControls.Set("parentid", mid);
                Session["SelConditionRuleId"] = mid;
                Session["SelConditionRuleLabel"] = newRule.Name;
                Session["condRule"] = newRule;
                // A new GetRuleDetailsResponse is stored so that LoadOtherRuleInfo finds a details
                // object for the unsaved rule.
                Session["condRuleOtherInfo"] = new TALLENEX.GalveVo.Framework.ContractModel.RulesManager.GetRuleDetailsResponse(); //no keys exist yet
                return mid;
            }
        }

        /// <summary>
        /// Returns the outcome to the client as text. setupNew gives -2 for a duplicate label or 0;
        /// saveNew gives -1 when the rule is incomplete, or else the saved rule id. An empty
        /// parameter returns nothing.
        /// </summary>
        protected void cbkNewCondition_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            if (e.Parameter.Length == 0)
                return;

            var Parms = CallbackHelper.GetParameters(e.Parameter);
            if (Parms.ContainsKey("setupNew"))
            {
                //Setup new rule, return new rule id
                e.Result = SetupNewConditionRule().ToString();
            }
            else if (Parms.ContainsKey("saveNew"))
            {
                //Save existing rule, return current rule id
                e.Result = SaveRuleToDatabase().ToString();
            }
        }

		/// <summary>
		/// Writes the session rule to the database, taking the label, note and keywords from the
		/// editor controls. When txtRuleId shows NEW, the rule is inserted and the new id is spread
		/// to hidControls, session and txtRuleId. Otherwise the rule is updated under the current
		/// user name. Returns -1 when IsRuleComplete fails.
		/// </summary>
		protected int SaveRuleToDatabase()
		{
			if (!IsRuleComplete())
			{
				return -1;
			}
			var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
			var tempNewRule = (ConditionalRule)Session["condRule"];

			//never been saved to database
			if (txtRuleId.Text == "NEW")
			{
				// Only unsaved rules take process and subprocess from the query string; saved
				// rules keep the values they already have.
				tempNewRule.Process = Request.QueryString["process"];
				tempNewRule.SubProcess = Request.QueryString["subprocess"];
			}
			tempNewRule.BaseRule.Label = txtRuleDetail.Text.Trim();
			tempNewRule.BaseRule.Note = txtDescription.Text.Trim();

			//rebuild keyword list;
			tempNewRule.BaseRule.Keywords.Clear();
			// Keywords are rebuilt from the selected list items, so deselecting an item in the
			// list removes that keyword from the rule.
			foreach (ListEditItem item in lstRuleKeywords.SelectedItems)
			{
				tempNewRule.BaseRule.Keywords.Add(item.Text);
			}

            // For an existing rule, txtRuleId must hold a numeric id, because it is parsed for the
            // details lookup and for the return value.
            if (txtRuleId.Text != "NEW")
			{
				//just update same rule
				logicEngineAdmin.UpdateRule(tempNewRule.AsLogicRule(), SessionCommon.UserName);
				Session["condRule"] = tempNewRule;
				Session["condRuleOtherInfo"] = Rules.GetRuleDetails(Convert.ToInt32(txtRuleId.Text));
				LoadOtherRuleInfo();
				return Convert.ToInt32(txtRuleId.Text);
			}
			//new rule insert
			var logicEngineAdmin1 = new LogicEngineAdmin(ConnectionString);
			// AddRule returns the new id. It becomes the editor's id, so the next save takes the
			// update path instead of inserting again.
			int mid = logicEngineAdmin1.AddRule(tempNewRule.AsLogicRule(), SessionCommon.UserName);
			hidControls.Set("parentid", mid);
			Session["SelConditionRuleId"] = mid;
			Session["SelConditionRuleLabel"] = tempNewRule.Name;
			Session["condRule"] = tempNewRule;
			Session["condRuleOtherInfo"] = Rules.GetRuleDetails(mid);
			txtRuleId.Text = mid.ToString();
			return mid;
		}//eof method

        protected bool IsRuleComplete()
        {
            // lblMessage is cleared on every check. The rule then fails when the id box is empty
            // or the keyword list reports itself invalid; the conditions are not examined.
            lblMessage.Text = "";

            if (String.IsNullOrEmpty(txtRuleId.Text))
            {
                return false;
            }
            if (!lstRuleKeywords.IsValid)
            {
                return false;
            }
            return true;
        }//eof method

        /// <summary>
        /// IsRuleComplete runs here and again inside SaveRuleToDatabase; when it fails, -1 is
        /// returned to the client.
        /// </summary>
        protected void cbkIsDirtySave_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            if (!IsRuleComplete())
            { e.Result = "-1"; }
            else
            { e.Result = SaveRuleToDatabase().ToString(); }
        }//eof method

        /// <summary>
        /// Saves the session rule as a new rule named by txtSaveAsName. Conditions, defaults, note
        /// and keywords come from condRule. Process and subprocess come from cboContext:
        /// Composition gives Delivery/Composition, and any other text gives
        /// Acquisition/FeedMapping. The new id becomes the editor's current rule and is returned.
        /// </summary>
        protected void cbkSaveAs_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            var newRule = new ConditionalRule(Guid.NewGuid().ToString());
            var tempNewRule = (ConditionalRule)Session["condRule"];
            newRule.BaseRule.Label = txtSaveAsName.Text.Trim();
            if (cboContext.Text == "Composition")
            {
                newRule.Process = "Delivery";
                newRule.SubProcess = "Composition";
            }
            else
            {
                newRule.Process = "Acquisition";
                newRule.SubProcess = "FeedMapping";
            }
            // Conditions, default actions and the default return rule are assigned from the
            // session rule rather than rebuilt.
            newRule.Conditions = tempNewRule.Conditions;
            newRule.DefaultActions = tempNewRule.DefaultActions;
            newRule.DefaultReturnRule = tempNewRule.DefaultReturnRule;
            newRule.BaseRule.Note = tempNewRule.BaseRule.Note;
            // Keywords are added one at a time into the new rule's own keyword list.
            foreach (var keyword in tempNewRule.BaseRule.Keywords)
            {
                newRule.BaseRule.Keywords.Add(keyword);
            }

            var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
            // Inserted under the current user name. The editor then switches to the new rule by
            // updating hidControls and the session keys before redrawing.
            int mid = logicEngineAdmin.AddRule(newRule.AsLogicRule(), SessionCommon.UserName);
            hidControls.Set("parentid", mid);
            Session["SelConditionRuleId"] = mid;
            Session["SelConditionRuleLabel"] = newRule.Name;
            Session["condRule"] = newRule;
            Session["condRuleOtherInfo"] = Rules.GetRuleDetails(Convert.ToInt32(mid));
            LoadComplexRuleDetails(Convert.ToInt32(mid));
            LoadOtherRuleInfo();

            e.Result = mid.ToString();
        }

        //reset logical rule form
        public void ClearAllRulefields()
        {
            // Fields are cleared only when an id is shown, so on an already empty editor this
            // method only resets the keyword validity.
            if (txtRuleId.Text != "")
            {
                //header section
                txtRuleId.Text = "";
                txtRuleDetail.Text = "";
                txtDescription.Text = "";

                //middle section
                grdRule.Columns.Clear();
                // Columns are removed as well as the data, because LoadComplexRuleDetails adds its
                // template column again each time it draws.
                grdRule.DataSource = null;
                grdRule.DataBind();

                //bottom right
                lblMessage.Text = "";
                lstRuleKeywords.SelectedIndex = -1;
                grdWhereUsed.DataSource = null;
                grdWhereUsed.DataBind();
            }
            // This runs in every case, so a leftover keyword error does not block the next
            // IsRuleComplete.
            lstRuleKeywords.IsValid = true;
        }//eof method

        //loads the keywords and used by info
        protected void LoadOtherRuleInfo()
        {
            var keywords = (ConditionalRule)Session["condRule"];
            // Requires both condRule and condRuleOtherInfo in session. The id box shows NEW when
            // the rule's AlternateId is 0.
            txtRuleId.Text = keywords.AlternateId.ToString() == "0" ? "NEW" : keywords.AlternateId.ToString();
            txtRuleDetail.Text = keywords.BaseRule.Label;
            txtDescription.Text = keywords.BaseRule.Note;

            var otherInfo = (TALLENEX.GalveVo.Framework.ContractModel.RulesManager.GetRuleDetailsResponse)Session["condRuleOtherInfo"];
            lstRuleKeywords.SelectedIndex = -1;

            // The keyword list is bound from dsKeywordList only while it is empty, so later calls
            // reuse the items already loaded.
            if (lstRuleKeywords.Items.Count == 0)
            {
                
                lstRuleKeywords.DataSourceID = "dsKeywordList";
                lstRuleKeywords.DataBind();
                
            }
            // Each stored keyword found by value in the list is selected, and stored keywords
            // missing from the list are skipped. With null RuleKeywords, nothing is selected.
            if (otherInfo.RuleKeywords != null)
            {
                foreach (var keyword in otherInfo.RuleKeywords)
                {
                    var currListItem = lstRuleKeywords.Items.FindByValue(keyword.Keyword);
                    if (currListItem != null)
                    {
                        currListItem.Selected = true;
                        lstRuleKeywords.IsValid = true;
                    }
                }//endfor
            }
            // grdWhereUsed lists the rules returned in UsedByRules for the loaded rule.
            grdWhereUsed.DataSource = otherInfo.UsedByRules;
            grdWhereUsed.DataBind();
        }//eof method

        //loads the prvious complex logical rule
        protected void LoadComplexRuleDetails(int ParentId)
        {
            // Turns the session rule into grdRule rows: one RuleBuilder per condition with RuleID
            // equal to its index, then a final default-ELSE row. For example, two conditions give
            // RuleIDs 0 and 1, and the default row gets 2. Every row receives ParentId.
            var newRule = (ConditionalRule)Session["condRule"];
            int ruleId = 0;
            txtRuleId.Text = newRule.AlternateId.ToString() == "0"? "NEW": newRule.AlternateId.ToString();
            txtRuleDetail.Text = newRule.BaseRule.Label;
            txtDescription.Text = newRule.BaseRule.Note;

            var conditionsBuilder = new List<TALLENEX.GalveVo.UI.RuleBuilder>();

            foreach (ConditionRuleCondition condition in newRule.Conditions)
            {
                RuleBuilder ifThenElse = new RuleBuilder();

                // Only the first true action and the first false action are exposed separately;
                // the full lists are passed on as well.
                if (condition.TrueActions.Count > 0)
                {
                    ifThenElse.FirstTrueAction = condition.TrueActions[0];
                }
                if (condition.FalseActions.Count > 0)
                {
                    ifThenElse.FirstFalseAction = condition.FalseActions[0];
                }

                ifThenElse.ConditionRule = condition.ConditionRule;
                ifThenElse.ElseDefault = false;
                ifThenElse.ParentID = ParentId;
                ifThenElse.TrueReturnRule = condition.TrueReturnRule;
                ifThenElse.TrueActions = condition.TrueActions;
                ifThenElse.FalseReturnRule = condition.FalseReturnRule;
                ifThenElse.FalseActions = condition.FalseActions;
                ifThenElse.ConditionOperator = condition.ConditionOperator;
                // The condition's operator is set on both the ConditionOperator and the Operator
                // of the row.
                ifThenElse.Operator = condition.ConditionOperator;
                // The rule's scopes are cleared on every pass of the loop, which changes the
                // session rule itself.
                newRule.Scopes.Clear();
                // RuleID is the condition's index in Conditions, and callbacks send it back as
                // ruleid.
                ifThenElse.RuleID = ruleId;
                conditionsBuilder.Add(ifThenElse);
                ruleId++;
            }
            // The default row carries DefaultReturnRule as its true return rule and the first
            // default action. Its ElseDefault is true, so edits on it reach the default branch of
            // BuildRuleCondLogic.
            var defaultIf = new RuleBuilder();

            //default else is our saved default
            defaultIf.TrueReturnRule = newRule.DefaultReturnRule;

            //default actions
            if (newRule.DefaultActions.Count > 0)
            {
                defaultIf.FirstTrueAction = newRule.DefaultActions[0];
            }

            defaultIf.ParentID = ParentId;
            defaultIf.ElseDefault = true;
            defaultIf.RuleID = ruleId;
            conditionsBuilder.Add(defaultIf);
            grdRule.DataSource = conditionsBuilder;

            //all columns must be part of the row creation code, here
            grdRule.Columns.Clear();
            // Columns are rebuilt on every draw as a single column. Its item template is a
            // RuleBuilderTemplate built on grdRule, which supplies each cell's content.
            var ruleTemplate = new RuleBuilderTemplate(grdRule);
            GridViewDataColumn col = new GridViewDataColumn();
            col.DataItemTemplate = ruleTemplate;
            grdRule.Columns.Add(col);

            // Binding comes last, so the new column and the data source are used together.
            grdRule.DataBind();
        }//eof method

        /// <summary>
        /// Dispatches grid edits by the proc value. SELRULE loads a stored rule; ADDNEWRULEBEFORE
        /// and ADDNEWRULEAFTER insert a condition; DELRULE removes the indexed condition; CHANGEOP
        /// changes its operator; any other proc goes to BuildRuleCondLogic. Only SELRULE redraws
        /// the editor here.
        /// </summary>
        protected void grdRule_Callback(object source, CallbackEventArgsBase e)
		{
			var argsKeys = CallbackHelper.GetParameters(e.Parameter);
            string proc = argsKeys["proc"].ToString();
            if (proc == "SELRULE")
			{
				var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
                // SELRULE takes parentid from the parameters and replaces both session entries
                // before drawing.
                int parentid = Convert.ToInt32(argsKeys["parentid"]);
				var newRule = new ConditionalRule(logicEngineAdmin.GetRuleByAlternateId(parentid));
				Session["condRule"] = newRule;
				Session["condRuleOtherInfo"] = Rules.GetRuleDetails(parentid);
				LoadComplexRuleDetails(parentid);
				LoadOtherRuleInfo();
			}
            else if (proc == "ADDNEWRULEBEFORE")
			{
				var tempNewRule = (ConditionalRule)Session["condRule"];
				int ruleid = Convert.ToInt32(argsKeys["ruleid"]);

				var existingC = tempNewRule.Conditions[ruleid];
				var newC = new ConditionRuleCondition(existingC);

				tempNewRule.Conditions.Insert(ruleid, newC);
				tempNewRule.AsLogicRule();
				Session["condRule"] = tempNewRule;
			}
            else if (proc == "ADDNEWRULEAFTER")
			{
				var tempNewRule = (ConditionalRule)Session["condRule"];
				int ruleid = Convert.ToInt32(argsKeys["ruleid"]);

				var existingC = tempNewRule.Conditions[ruleid];
				var newC = new ConditionRuleCondition(existingC);

				tempNewRule.Conditions.Insert(ruleid, newC);
				tempNewRule.AsLogicRule();
				Session["condRule"] = tempNewRule;
			}
            else if (proc == "DELRULE")
			{
				var tempNewRule = (ConditionalRule)Session["condRule"];
				// DELRULE removes the condition at ruleid but keeps the list when only one
				// condition remains. The index must be valid even then, because the condition is
				// read before the count check.
				int ruleid = Convert.ToInt32(argsKeys["ruleid"]);
				var existingC = tempNewRule.Conditions[ruleid];
				if (tempNewRule.Conditions.Count > 1)
				{
					tempNewRule.Conditions.Remove(existingC);
				}

				Session["condRule"] = tempNewRule;
			}
            else if (proc == "CHANGEOP")
			{
				var tempNewRule = (ConditionalRule)Session["condRule"];
				tempNewRule.Conditions[Convert.ToInt32(argsKeys["ruleid"])].ConditionOperator = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), argsKeys["opvalue"].ToString(), true);
				Session["condRule"] = tempNewRule;
			}
			else
			{
				/*
				 * Actually there are two different uses of this code. The first one is when something was picked out of the context
				 * menu for the rules list. The second is when the rule was picked from the search results text box found on the
				 * selected rule header.
				 * 
				 * For the context menu version parentid was passed ("SELRULE")
				 * For the text box version parentid was not passed - the original rule was saved into hidden field
				 * 
				 */
				//since this is not SELRULE, the parentid did not get passed
				var ruleid = Convert.ToInt32(argsKeys["ruleid"]);
                // The parent id comes from hidControls, which SetupNewConditionRule,
                // SaveRuleToDatabase, cbkSaveAs_Callback and grdRuleRefresh keep up to date.
                var parentid = Convert.ToInt32(hidControls.Get("parentid"));
                var subruleid = Convert.ToInt32(argsKeys["subruleid"]);
                // ruleid, subruleid and subrulevalue are required; the remaining keys fall back to
                // false, empty text or 0.
                var subrulevalue = argsKeys["subrulevalue"].ToString();
                bool elseDefault = argsKeys.ContainsKey("elseDefault") ? Convert.ToBoolean(argsKeys["elseDefault"]) : false;
                string ruletype = argsKeys.ContainsKey("ruleType") ? argsKeys["ruleType"].ToString() : "";
                string subruletype = argsKeys.ContainsKey("subruletype") ? argsKeys["subruletype"].ToString() : "";
                int paramCount = argsKeys.ContainsKey("paramCount") ? Convert.ToInt32(argsKeys["paramCount"]) : 0;
                int ruleentryposition = argsKeys.ContainsKey("ruleentryposition") ? Convert.ToInt32(argsKeys["ruleentryposition"]) : 0;
                int paramno = argsKeys.ContainsKey("paramno") ? Convert.ToInt32(argsKeys["paramno"]) : 0;
                string originalprocess = argsKeys.ContainsKey("originalprocess") ? argsKeys["originalprocess"].ToString() : "";

				BuildRuleCondLogic(parentid, proc, ruleid, ruletype, subruleid, subrulevalue, subruletype, paramCount, paramno, elseDefault, ruleentryposition, originalprocess);
            }
        }//eof method

        //builds our complex format with nested rules
        private void BuildRuleCondLogic(int parentId, string proc, int ruleid, string ruletype, int subruleid, string subrulevalue, string subruletype, int paramCount, int paramno, bool elseDefault, int ruleentryposition, string originalprocess)
        {
            // Applies one editor change to Session["condRule"]. proc names the part being changed.
            // elseDefault selects the rule's default branch instead of Conditions[ruleid].
            // ruletype sets the ParameterType of the new value. The modified rule is stored back
            // in session at the end.
            TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType ruleValType;
            var logicengineAdmin = new LogicEngineAdmin(ConnectionString);
            var currRule = (ConditionalRule)Session["condRule"];
            // Maps ruletype codes: R gives RuleName; A gives AttributeName when subruletype is
            // AttributeName and Attribute otherwise; L gives Literal; E gives RuleException; any
            // other code gives RuleName. For example, A with an empty subruletype gives Attribute.
            switch (ruletype)
            {
                case "R":
                    ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                    break;
                case "A":
                    if (subruletype != "")
                    {
                        if (subruletype == "AttributeName")
                        {
                            ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                        }
                        else
                        {
                            ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
                        }
                    }
                    else
                    {
                        ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
                    }
                    break;
                case "L":
                    ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                    break;
                case "E":
                    ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException;
                    break;
                default:
                    ruleValType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                    break;
            }

            if (elseDefault)
            {
                switch (proc)
                {
                    //----------- Default return rule ------------
                    case "TRUETHEN":
                        // In the default branch, TRUETHEN with reset replaces DefaultReturnRule
                        // with a blank RuleName entry whose id is 0.
                        if (subrulevalue == "reset")
                        {
                            var newRuleEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                            newRuleEntry.RuleId = 0;
                            newRuleEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                            currRule.DefaultReturnRule = newRuleEntry;
                        }
                        else
                        {
                            // Otherwise DefaultReturnRule is pointed at the chosen rule, and its
                            // parameters are rebuilt from that rule's expected parameters. Each
                            // non-repeating parameter gets one placeholder and each repeating one
                            // gets paramCount placeholders; String types become AttributeName and
                            // the rest Literal. For example, (name: String, values: Int repeating)
                            // with paramCount 3 gives AttributeName plus three Literals.
                            currRule.DefaultReturnRule.RuleId = subruleid;
                            currRule.DefaultReturnRule.Text = subrulevalue;
                            currRule.DefaultReturnRule.Type = ruleValType;
                            var defaultRule = logicengineAdmin.GetRuleByAlternateId(subruleid);
                            currRule.DefaultReturnRule.Parameters.Clear();

                            // When no rule is found for subruleid, the parameter list stays empty.
                            if (defaultRule != null)
                            {
                                foreach (ExpectedParameter exp in defaultRule.GetExpectedParameters())
                                {
                                    if (!exp.IsRepeating)
                                    {
                                        var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                        paramentityEntry.Text = exp.Description;
                                        paramentityEntry.RuleId = 0;
                                        if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                        }
                                        else
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                        }
                                        currRule.DefaultReturnRule.Parameters.Add(paramentityEntry);
                                    }
                                    else
                                    {
                                        for (int y = 0; y < paramCount; y++)
                                        {
                                            var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                            paramentityEntry.Text = exp.Description;
                                            paramentityEntry.RuleId = 0;
                                            if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                            }
                                            else
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                            }
                                            currRule.DefaultReturnRule.Parameters.Add(paramentityEntry);
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    //----------- Default ELSE rule ------------
                    case "THENPARAM":
                        // The default THENPARAM edits one parameter inside DefaultReturnRule. A
                        // new entry is built from the chosen value, and
                        // ProcessParamRuleEntryChanges puts it at position ruleentryposition in
                        // the parameter tree.
                        var ruleentry = currRule.DefaultReturnRule;
                        var newRuleEntry1 = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                        var newRule = logicengineAdmin.GetRuleByAlternateId(subruleid);
                        switch (ruleValType)
                        {
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName:
                                // For RuleName, a reset keeps the text reset, which makes
                                // ProcessParamRuleEntryChanges restore that slot's placeholder. A
                                // real pick takes the rule's name and id and gets placeholders for
                                // the rule's own expected parameters.
                                if (subrulevalue == "reset")
                                {
                                    newRuleEntry1.Text = subrulevalue;
                                    newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                                    newRuleEntry1.RuleId = newRule != null ? newRule.RuleId : 0;
                                }
                                else
                                {
                                    newRuleEntry1.Text = newRule != null ? newRule.Name : subrulevalue;
                                    newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                                    newRuleEntry1.RuleId = newRule != null ? newRule.RuleId : 0;

                                    if (newRule != null)
                                    {
                                        foreach (ExpectedParameter exp in newRule.GetExpectedParameters())
                                        {
                                            if (!exp.IsRepeating)
                                            {
                                                var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                                paramentityEntry.Text = exp.Description;
                                                paramentityEntry.RuleId = 0;
                                                if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                                {
                                                    paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                                }
                                                else
                                                {
                                                    paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                                }
                                                newRuleEntry1.Parameters.Add(paramentityEntry);
                                            }
                                            else
                                            {
                                                for (int y = 0; y < paramCount; y++)
                                                {
                                                    var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                                    paramentityEntry.Text = exp.Description;
                                                    paramentityEntry.RuleId = 0;
                                                    if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                                    {
                                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                                    }
                                                    else
                                                    {
                                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                                    }
                                                    newRuleEntry1.Parameters.Add(paramentityEntry);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            //clears all params by default
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName:
                                // Attribute, AttributeName, Literal and RuleException values are
                                // stored as plain text with id 0 and no parameters, so picking one
                                // drops any nested parameters the slot had.
                                newRuleEntry1.Text = subrulevalue;
                                newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                newRuleEntry1.RuleId = 0;
                                break;
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute:
                                newRuleEntry1.Text = subrulevalue;
                                newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
                                newRuleEntry1.RuleId = 0;
                                break;
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal:
                                newRuleEntry1.Text = subrulevalue;
                                newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                newRuleEntry1.RuleId = 0;
                                break;
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException:
                                newRuleEntry1.Text = subrulevalue;
                                newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException;
                                newRuleEntry1.RuleId = 0;
                                break;
                        }
                        // Counting starts from level 0, so position 1 is the first parameter in
                        // pre-order.
                        ProcessParamRuleEntryChanges(ruleentry, 0, ruleentryposition, ruleValType, newRuleEntry1, paramno);
                        currRule.DefaultReturnRule = ruleentry;
                        break;
                    //----------- Exception for ASSERTFALSE ------------
                    case "EXCEPTION":
                        // The default EXCEPTION replaces all default actions with one Exception
                        // action. subrulevalue is split on ';' and needs at least two parts.
                        // Parameters are part 2, part 1, the text <label>: default ELSE clause,
                        // then parts 3 onward; for example, x;y;z gives y, x, the label text, z.
                        currRule.DefaultActions.Clear();
                        string[] splitted = subrulevalue.Split(';');
                        TALLENEX.GalveVo.Framework.LogicEngine.ConditionRuleAction conditionruleaction = new TALLENEX.GalveVo.Framework.LogicEngine.ConditionRuleAction();
                        conditionruleaction.RuleId = subruleid;
                        conditionruleaction.ExecuteByRuleName = true;
                        conditionruleaction.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                        conditionruleaction.Text = "Exception";
                        conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, splitted[1]));
                        conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, splitted[0]));
                        conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, (currRule.AsLogicRule().Label + ": default ELSE clause")));

                        for (int y = 0; y < splitted.Length; y++)
                        {
                            if (y > 1)
                            {
                                conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, splitted[y]));
                            }
                        }
                        currRule.DefaultActions.Add(conditionruleaction);
                        break;
                    //ELSE DEFAULT ACTION
                    case "TRUEACTION":
                        // TRUEACTION acts only on reset, which removes every default action; any
                        // other value leaves the actions unchanged.
                        if (subrulevalue == "reset")
                        {
                            currRule.DefaultActions.Clear();
                        }
                        break;
                }//end switch
            }
            else
            {
                // Every non-default edit reads Conditions[ruleid], so ruleid must be a valid index
                // even for procs that end up changing nothing.
                var currCondition = currRule.Conditions[ruleid];
                switch (proc)
                {
                    //IF condition rule
                    case "IF":
                        // IF with reset replaces the condition rule with a blank RuleName entry.
                        // Otherwise the chosen rule and its expected-parameter placeholders are
                        // set, in the same way as the default TRUETHEN.
                        if (subrulevalue == "reset")
                        {
                            var newRuleEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                            newRuleEntry.RuleId = 0;
                            newRuleEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                            currCondition.ConditionRule = newRuleEntry;
                        }
                        else
                        {
                            currCondition.ConditionRule.RuleId = subruleid;
                            currCondition.ConditionRule.Text = subrulevalue;
                            currCondition.ConditionRule.Type = ruleValType;
                            var newRule = logicengineAdmin.GetRuleByAlternateId(subruleid);
                            currCondition.ConditionRule.Parameters.Clear();

                            if (newRule != null)
                            {
                                foreach (ExpectedParameter exp in newRule.GetExpectedParameters())
                                {
                                    if (!exp.IsRepeating)
                                    {
                                        var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                        paramentityEntry.Text = exp.Description;
                                        paramentityEntry.RuleId = 0;
                                        if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                        }
                                        else
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                        }
                                        currCondition.ConditionRule.Parameters.Add(paramentityEntry);
                                    }
                                    else
                                    {
                                        for (int y = 0; y < paramCount; y++)
                                        {
                                            var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                            paramentityEntry.Text = exp.Description;
                                            paramentityEntry.RuleId = 0;
                                            if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                            }
                                            else
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                            }
                                            currCondition.ConditionRule.Parameters.Add(paramentityEntry);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    //parameters of the IF condition or of the THEN rule
                    case "IFPARAM":
                    case "THENPARAM":
                        {
                            // IFPARAM edits the parameter tree of the condition rule, and
                            // THENPARAM edits that of the true return rule; the new value is built
                            // as in the default THENPARAM branch.
                            var ruleentry = (proc == "IFPARAM") ? currCondition.ConditionRule : currCondition.TrueReturnRule;
                            var newRuleEntry1 = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                            TALLENEX.GalveVo.Framework.LogicEngine.LogicRule newRule = null;
                            newRule = logicengineAdmin.GetRuleByAlternateId(subruleid);
                            switch (ruleValType)
                            {
                                case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName:
                                    if (subrulevalue == "reset")
                                    {
                                        newRuleEntry1.Text = subrulevalue;
                                        newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                                        newRuleEntry1.RuleId = newRule != null ? newRule.RuleId : 0;
                                    }
                                    else
                                    {
                                        newRuleEntry1.Text = newRule != null ? newRule.Name : subrulevalue;
                                        newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                                        newRuleEntry1.RuleId = newRule != null ? newRule.RuleId : 0;

                                        if (newRule != null)
                                        {
                                            foreach (ExpectedParameter exp in newRule.GetExpectedParameters())
                                            {
                                                if (!exp.IsRepeating)
                                                {
                                                    var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                                    paramentityEntry.Text = exp.Description;
                                                    paramentityEntry.RuleId = 0;
                                                    if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                                    {
                                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                                    }
                                                    else
                                                    {
                                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                                    }
                                                    newRuleEntry1.Parameters.Add(paramentityEntry);
                                                }
                                                else
                                                {
                                                    for (int y = 0; y < paramCount; y++)
                                                    {
                                                        var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                                        paramentityEntry.Text = exp.Description;
                                                        paramentityEntry.RuleId = 0;
                                                        if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                                        {
                                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                                        }
                                                        else
                                                        {
                                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                                        }
                                                        newRuleEntry1.Parameters.Add(paramentityEntry);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName:
                                    newRuleEntry1.Text = subrulevalue;
                                    newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                    newRuleEntry1.RuleId = 0;
                                    break;
                                case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute:
                                    newRuleEntry1.Text = subrulevalue;
                                    newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
                                    newRuleEntry1.RuleId = 0;
                                    break;
                                case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal:
                                    newRuleEntry1.Text = subrulevalue;
                                    newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                    newRuleEntry1.RuleId = 0;
                                    break;
                                case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException:
                                    newRuleEntry1.Text = subrulevalue;
                                    newRuleEntry1.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException;
                                    newRuleEntry1.RuleId = 0;
                                    break;
                            }

                            // The entry is changed in place, so no reassignment to the condition
                            // follows.
                            ProcessParamRuleEntryChanges(ruleentry, 0, ruleentryposition, ruleValType, newRuleEntry1, paramno);

                            // This applies when the first true action has exactly four parameters,
                            // which is what CreateConditionAction builds from a three-part value.
                            // Its third parameter, where CreateConditionAction writes the rule
                            // text, is then rewritten from the edited entry, so the exception text
                            // keeps showing the current arguments.
                            if (currCondition.TrueActions != null && currCondition.TrueActions.Count > 0 && currCondition.TrueActions[0].Parameters != null && currCondition.TrueActions[0].Parameters.Count == 4)
                            {
                                currCondition.TrueActions[0].Parameters[2] = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, GetRuleExceptionString(ruleentry));
                            }
                        }
                        break;
                    //THEN
                    case "TRUETHEN":
                        // TRUETHEN sets or resets the condition's true return rule in the same way
                        // that IF does for the condition rule.
                        if (subrulevalue == "reset")
                        {
                            var newRuleEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                            newRuleEntry.RuleId = 0;
                            newRuleEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                            currCondition.TrueReturnRule = newRuleEntry;
                        }
                        else
                        {
                            currCondition.TrueReturnRule.RuleId = subruleid;
                            currCondition.TrueReturnRule.Text = subrulevalue;
                            currCondition.TrueReturnRule.Type = ruleValType;
                            var newRule = logicengineAdmin.GetRuleByAlternateId(subruleid);
                            currCondition.TrueReturnRule.Parameters.Clear();

                            if (newRule != null)
                            {
                                foreach (ExpectedParameter exp in newRule.GetExpectedParameters())
                                {
                                    if (!exp.IsRepeating)
                                    {
                                        var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                        paramentityEntry.Text = exp.Description;
                                        paramentityEntry.RuleId = 0;
                                        if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                        }
                                        else
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                        }
                                        currCondition.TrueReturnRule.Parameters.Add(paramentityEntry);
                                    }
                                    else
                                    {
                                        for (int y = 0; y < paramCount; y++)
                                        {
                                            var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                            paramentityEntry.Text = exp.Description;
                                            paramentityEntry.RuleId = 0;
                                            if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                            }
                                            else
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                            }
                                            currCondition.TrueReturnRule.Parameters.Add(paramentityEntry);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    //ELSE
                    case "FALSETHEN":
                        // FALSETHEN follows the same steps as TRUETHEN, but on FalseReturnRule.
                        if (subrulevalue == "reset")
                        {
                            var newRuleEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                            newRuleEntry.RuleId = 0;
                            newRuleEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                            currCondition.FalseReturnRule = newRuleEntry;
                        }
                        else
                        {
                            currCondition.FalseReturnRule.RuleId = subruleid;
                            currCondition.FalseReturnRule.Text = subrulevalue;
                            currCondition.FalseReturnRule.Type = ruleValType;
                            var newRule = logicengineAdmin.GetRuleByAlternateId(subruleid);
                            currCondition.FalseReturnRule.Parameters.Clear();

                            if (newRule != null)
                            {
                                foreach (ExpectedParameter exp in newRule.GetExpectedParameters())
                                {
                                    if (!exp.IsRepeating)
                                    {
                                        var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                        paramentityEntry.Text = exp.Description;
                                        paramentityEntry.RuleId = 0;
                                        if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                        }
                                        else
                                        {
                                            paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                        }
                                        currCondition.FalseReturnRule.Parameters.Add(paramentityEntry);
                                    }
                                    else
                                    {
                                        for (int y = 0; y < paramCount; y++)
                                        {
                                            var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                            paramentityEntry.Text = exp.Description;
                                            paramentityEntry.RuleId = 0;
                                            if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                            }
                                            else
                                            {
                                                paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                            }
                                            currCondition.FalseReturnRule.Parameters.Add(paramentityEntry);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case "TRUEPARAM":          //THEN
                    case "FALSEPARAM":         //ELSE
                        // TRUEPARAM and FALSEPARAM edit a parameter inside the true or the false
                        // return rule. The entry is written back to the condition after
                        // ProcessParamRuleEntryChanges has changed it.
                        var ruleentry1 = (proc == "TRUEPARAM") ? currCondition.TrueReturnRule : currCondition.FalseReturnRule;
                        var newRuleEntry2 = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                        var newRule1 = logicengineAdmin.GetRuleByAlternateId(subruleid);
                        switch (ruleValType)
                        {
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName:
                                if (subrulevalue == "reset")
                                {
                                    newRuleEntry2.Text = subrulevalue;
                                    newRuleEntry2.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                                    newRuleEntry2.RuleId = newRule1 != null ? newRule1.RuleId : 0;
                                }
                                else
                                {
                                    newRuleEntry2.Text = newRule1 != null ? newRule1.Name : subrulevalue;
                                    newRuleEntry2.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
                                    newRuleEntry2.RuleId = newRule1 != null ? newRule1.RuleId : 0;

                                    if (newRule1 != null)
                                    {
                                        foreach (ExpectedParameter exp in newRule1.GetExpectedParameters())
                                        {
                                            if (!exp.IsRepeating)
                                            {
                                                var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                                paramentityEntry.Text = exp.Description;
                                                paramentityEntry.RuleId = 0;
                                                if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                                {
                                                    paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                                }
                                                else
                                                {
                                                    paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                                }
                                                newRuleEntry2.Parameters.Add(paramentityEntry);
                                            }
                                            else
                                            {
                                                for (int y = 0; y < paramCount; y++)
                                                {
                                                    var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                                    paramentityEntry.Text = exp.Description;
                                                    paramentityEntry.RuleId = 0;
                                                    if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                                    {
                                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                                    }
                                                    else
                                                    {
                                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                                    }
                                                    newRuleEntry2.Parameters.Add(paramentityEntry);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            //clears all params by default
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName:
                                newRuleEntry2.Text = subrulevalue;
                                newRuleEntry2.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                newRuleEntry2.RuleId = 0;
                                break;
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute:
                                newRuleEntry2.Text = subrulevalue;
                                newRuleEntry2.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
                                newRuleEntry2.RuleId = 0;
                                break;
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal:
                                newRuleEntry2.Text = subrulevalue;
                                newRuleEntry2.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                newRuleEntry2.RuleId = 0;
                                break;
                            case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException:
                                newRuleEntry2.Text = subrulevalue;
                                newRuleEntry2.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleException;
                                newRuleEntry2.RuleId = 0;
                                break;
                        }

                        ProcessParamRuleEntryChanges(ruleentry1, 0, ruleentryposition, ruleValType, newRuleEntry2, paramno);
                        if (proc == "TRUEPARAM")
                            currCondition.TrueReturnRule = ruleentry1;
                        else
                            currCondition.FalseReturnRule = ruleentry1;
                        break;
                    // SCOPE empties the condition's scopes; no new scope is added here.
                    case "SCOPE":
                        currCondition.Scopes.Clear();
                        break;
                    //THEN
                    case "EXCEPTION":
                        // EXCEPTION writes to the true actions when originalprocess is TRUEACTION
                        // and to the false actions for any other value, including an empty one.
                        // The earlier actions on that side are removed first.
                        if (originalprocess == "TRUEACTION")
                        {
                            currCondition.TrueActions.Clear();
                            string[] splitted = subrulevalue.Split(';');

                            var ConditionRuleAction = CreateConditionAction(currCondition, subruleid, splitted);
                            currCondition.TrueActions.Add(ConditionRuleAction);
                        }
                        else
                        {
                            currCondition.FalseActions.Clear();

                            string[] splitted = subrulevalue.Split(';');
                            var ConditionRuleAction = CreateConditionAction(currCondition, subruleid, splitted);
                            currCondition.FalseActions.Add(ConditionRuleAction);

                        }
                        break;
                    // A TRUEACTION reset removes the condition's true actions; the false actions
                    // have no reset branch here.
                    case "TRUEACTION":
                        if (subrulevalue == "reset")
                        {
                            currCondition.TrueActions.Clear();
                        }
                        break;
                }//end switch
            }//end if
            // The rule is stored back in session so that the change is kept for the next callback.
            Session["condRule"] = currRule;
        }//eof method

        /// <summary>
        /// Builds the Exception action for a condition, with subRuleId as its rule id, set to run
        /// by rule name. Parameters are parts 1 and 0 of the split value, then the condition rule's
        /// text from GetRuleExceptionString, then parts 2 onward. For example, [a, b, c] gives b,
        /// a, rule text, c. At least two parts are needed.
        /// </summary>
        private TALLENEX.GalveVo.Framework.LogicEngine.ConditionRuleAction CreateConditionAction(ConditionRuleCondition condition, int subRuleId, string[] parameters)
        {
            var conditionruleaction = new TALLENEX.GalveVo.Framework.LogicEngine.ConditionRuleAction();
            conditionruleaction.RuleId = subRuleId;
            conditionruleaction.ExecuteByRuleName = true;
            conditionruleaction.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleName;
            conditionruleaction.Text = "Exception";
            conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, parameters[1]));
            conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, parameters[0]));
            conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, GetRuleExceptionString(condition.ConditionRule)));

            // Indexes 0 and 1 are skipped because they were already added above, in swapped order.
            for (int y = 0; y < parameters.Length; y++)
            {
                if (y > 1)
                {
                    conditionruleaction.Parameters.Add(new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal, parameters[y]));
                }
            }

            return conditionruleaction;
        }

        /// <summary>
        /// Replaces one parameter in the RuleEntry tree under ruleEntry. Parameters are numbered in
        /// pre-order starting after entryLevel, and the entry numbered entryposition is replaced by
        /// newEntry. For example, parameters [A [A1], B] give A=1, A1=2 and B=3, so position 3
        /// replaces B. A reset entry is swapped for a placeholder from the parent rule's first
        /// expected parameter whose Order equals paramPos or that repeats.
        /// </summary>
        protected void ProcessParamRuleEntryChanges(TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntry, int entryLevel, int entryposition, TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType ruleType, TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry newEntry, int paramPos)
        {
            localentryLevel = entryLevel;
            localentryposition = entryposition;
            var ruleTypeParam = ruleType;
            var newRuleRef = newEntry;
            // Each recursive call sets the counter to its own entryLevel on entry. That value
            // equals the caller's current count, so the numbering stays continuous across levels.
            for (int i = 0; i < ruleEntry.Parameters.Count; i++)
            {
                localentryLevel++;
                if (localentryLevel == localentryposition)
                {
                    //are we doing a complete reset of this item
                    if (newRuleRef.Text == "reset")
                    {
                        //replace the entry with it's original
                        var logicengineAdmin = new LogicEngineAdmin(ConnectionString);
                        // A reset looks up the rule named by the containing entry's RuleId, so
                        // that entry must reference a stored rule for a placeholder to be built.
                        var parentRule = logicengineAdmin.GetRuleByAlternateId(ruleEntry.RuleId);
                        if (parentRule != null)
                        {
                            foreach (ExpectedParameter exp in parentRule.GetExpectedParameters())
                            {
                                if (exp.Order == paramPos || exp.IsRepeating)
                                {
                                    var paramentityEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
                                    paramentityEntry.Text = exp.Description;
                                    paramentityEntry.RuleId = 0;
                                    if (exp.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String)
                                    {
                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.AttributeName;
                                    }
                                    else
                                    {
                                        paramentityEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
                                    }
                                    newRuleRef = paramentityEntry;
                                    break;
                                }
                            }
                        }
                    }
                    ruleEntry.Parameters[i] = newRuleRef;
                    // Returning ends only this call; the callers' loops keep counting past the
                    // target and therefore match nothing more.
                    return;
                }//end if
                ProcessParamRuleEntryChanges(ruleEntry.Parameters[i], localentryLevel, localentryposition, ruleTypeParam, newRuleRef, paramPos);
            }
        }//eof method

		//provides all the needed selection inputs, from text input to splitter dragbar panel for datatree, list, and free input
		protected void cbpEntryOptions_CallBack(object source, CallbackEventArgsBase e)
		{
			// An empty parameter changes no panel.
			if (e.Parameter.Length == 0)
			{
				return;
			}
			//LDM object select
			//show navbar that is appropriate for ldm entity select - set things in various panels
			if (e.Parameter == "ldm")
			{
				// In navbarColValueSelectOptions, group 0 holds the LDM tree, group 1 the source
				// tree, group 2 the literal box, and group 3 is the function group; each branch
				// shows one group and hides the other three.
				navbarColValueSelectOptions.Groups[0].Visible = true;
				navbarColValueSelectOptions.Groups[1].Visible = false;
				navbarColValueSelectOptions.Groups[2].Visible = false;
				navbarColValueSelectOptions.Groups[3].Visible = false;
				//expand for style - when a attribute is preselected it will collapse this list
				var LDMtree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
				// The tree is fully expanded before any preselection is made.
				LDMtree.ExpandAll();
				//if user has choosen a fixed attribute, hilight the button and preselect destination listing
				if ((hidControls.Get("subruletype")).ToString() == "Attribute")
				{
					var txtSearch = (ASPxButtonEdit)navbarColValueSelectOptions.Groups[0].FindControl("bedDestination");
					string[] objSplit = ((hidControls.Get("subrulevalue")).ToString()).Split('.');
					// The search text is the fourth dot-separated part of the stored value, so an
					// Attribute value needs at least four parts; for example, a.b.c.d searches for
					// d.
					txtSearch.Text = objSplit[3];
					var currList = (ASPxListBox)navbarColValueSelectOptions.Groups[0].FindControl("lstDestination");
					//call it without posting back the whole page
					if (currList != null && txtSearch.Text != "")
					{
						// The list is filled within this same callback by calling the search
						// directly.
						doLdmSearch(currList, txtSearch.Text);
					}
					txtSearch.Focus();
				}
			}
				//Source attribute select
			else if (e.Parameter == "source")
			{
				navbarColValueSelectOptions.Groups[0].Visible = false;
				navbarColValueSelectOptions.Groups[1].Visible = true;
				navbarColValueSelectOptions.Groups[2].Visible = false;
				navbarColValueSelectOptions.Groups[3].Visible = false;
				//expand for style - when a attribute is preselected it will collapse this list
				var LDMtree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
				LDMtree.ExpandAll();
				//if user has choosen a fixed attribute, hilight the button and preselect destination listing
				if ((hidControls.Get("subruletype")).ToString() == "Attribute")
				{
					var txtSearch = (ASPxButtonEdit)navbarColValueSelectOptions.Groups[1].FindControl("bedSource");
					string[] objSplit = ((hidControls.Get("subrulevalue")).ToString()).Split('.');
					// Same fourth-part rule as the LDM branch, here applied to the source search
					// box.
					txtSearch.Text = objSplit[3];
					var currList = (ASPxListBox)navbarColValueSelectOptions.Groups[1].FindControl("lstSource");
					//call it without posting back the whole page
					if (currList != null && txtSearch.Text != "")
					{
						doSourceSearch(currList, txtSearch.Text);
					}
					txtSearch.Focus();
				}
			}
				//Free input - usually constants or static values
			else if (e.Parameter == "fixedvalue")
			{
				navbarColValueSelectOptions.Groups[0].Visible = false;
				navbarColValueSelectOptions.Groups[1].Visible = false;
				navbarColValueSelectOptions.Groups[2].Visible = true;
				navbarColValueSelectOptions.Groups[3].Visible = false;
				//if user has choosen a static/constant value, fill it in and focus in the edit box
				if ((hidControls.Get("subruletype")).ToString() == "Static")
				{
					// A Static value is copied into the literal box, which then takes focus.
					var txtStatic = (ASPxTextBox)navbarColValueSelectOptions.Groups[2].FindControl("txtLiteralEntry");
					txtStatic.Text = (hidControls.Get("subrulevalue")).ToString();
					txtStatic.Focus();

				}
			}
			else if (e.Parameter == "function")
			{
				navbarColValueSelectOptions.Groups[0].Visible = false;
				navbarColValueSelectOptions.Groups[1].Visible = false;
				navbarColValueSelectOptions.Groups[2].Visible = false;
				navbarColValueSelectOptions.Groups[3].Visible = true;
			}
		}//eof method

		//refresh the grid callback routine
		protected void grdRuleRefresh(object sender, ASPxGridViewCustomCallbackEventArgs e)
		{
            //the selected row of the rules list is the parent rule
            var rulesGrid = FindRuleListGrid();
            // Uses the first selected row as the parent id, whereas the remove and save handlers
            // use the last, and stores it in hidControls. When condRule is already in session it
            // is drawn as it is. Otherwise the selected rule is loaded and drawn only if it is
            // Conditional.
            if (rulesGrid != null)
            {
                var currselected = rulesGrid.GetSelectedFieldValues("RuleId");
                if (currselected.Count > 0)
                {
                    int parentid = Convert.ToInt32(currselected[0]);
                    hidControls.Set("parentid", parentid);
                    if (Session["condRule"] != null)
                    {
                        LoadComplexRuleDetails(Convert.ToInt32(parentid));
                    }
                    //there are no elements, only ruleid available, because load rule was never called
                    else
                    {
                        //Access Complex Rule detail
                        var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
                        var foundRule = logicEngineAdmin.GetRuleByAlternateId(parentid);
                        // A rule that is not Conditional leaves the session and the editor
                        // unchanged, and condRuleOtherInfo is not loaded on this path.
                        if (foundRule.RuleType == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.Conditional)
                        {
                            var newRule = new ConditionalRule(foundRule);
                            Session["condRule"] = newRule;
                            LoadComplexRuleDetails(Convert.ToInt32(parentid));
                        }
                    }
                }
            }
		}//eof method

		//database toolbar button selected
		protected void grid_PageIndexChanged(object sender, EventArgs e)
		{
			//changed page, clear currently selected row
			var currgrid = (ASPxGridView)sender;
			// The selection is cleared only when the page change arrives as a callback.
			// LoadRulesAndBind afterwards binds only when the cached list is null.
			if (currgrid.IsCallback)
			{
				currgrid.Selection.UnselectAll();
			}
			//reload data/rules
			LoadRulesAndBind();
		}

		protected void grid_AutoFilterCellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
		{
			// Gives each filter-row editor a client name equal to its column's field name, so
			// client code can reach it by field name.
			e.Editor.ClientInstanceName = e.Column.FieldName;
		}

		/// <summary>
		/// Reapplies the filter-row visibility kept in session, so filtering keeps the setting
		/// chosen through grdAllRules_CustomCallback.
		/// </summary>
		protected void grd_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
		{
			((ASPxGridView)sender).Settings.ShowFilterRow = SessionCommon.ShowConditionalRuleListGridFilterRow;
		}

		protected void tree_DataBound(object sender, EventArgs e)
		{
			var tlist = (ASPxTreeList)sender;
			// Only the tree captioned SOURCE is adjusted. Leaves whose FieldType is not Schema
			// become selectable and every other node does not; FieldType must be set on each node,
			// because it is read with ToString.
			if (tlist.Caption == "SOURCE")
			{
				var nodeIt = tlist.CreateNodeIterator();
				while (nodeIt.Current != null)
				{
					TreeListNode node = nodeIt.Current;
					if (!node.HasChildren && (nodeIt.Current.GetValue("FieldType")).ToString() != "Schema")
					{
						node.AllowSelect = true;
					}
					else
					{
						node.AllowSelect = false;
					}
					nodeIt.GetNext();
				}
			}
		}

		protected void cbpLDM_CallBack(object source, CallbackEventArgsBase e)
		{
			var LDMtree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
			// The LDM tree gets its data source id and is bound on demand when this panel calls
			// back.
			LDMtree.DataSourceID = "dsLDMSchema";
			LDMtree.DataBind();
		}

		protected void cbpSource_CallBack(object source, CallbackEventArgsBase e)
		{
			var SRCTree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
			// Same on-demand binding for the source schema tree.
			SRCTree.DataSourceID = "dsSourceSchemas";
			SRCTree.DataBind();
		}

        /// <summary>
        /// Callback of the source attribute list; an empty parameter leaves the list as it is.
        /// </summary>
        protected void lstSource_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var context = (ASPxListBox)source;
            var Parms = CallbackHelper.GetParameters(e.Parameter);
            // srctxt must be among the parameters, and it is the search text.
            var search = Parms["srctxt"].ToString();
            doSourceSearch(context, search);
        }//eof method

        /// <summary>
        /// Fills lst with the attributes that match the search among the Entity nodes selected in
        /// the source tree.
        /// </summary>
        protected void doSourceSearch(ASPxListBox lst, string search)
        {
            //strip back to pure attribute name only please
            if (!String.IsNullOrEmpty(search))
            {
                // Only the part after the last dot is searched for; for example, Order.Line.Total
                // searches for Total. A null or empty search is passed on unchanged.
                var searchParse = search.Split(new char[] { '.' });
                search = searchParse[searchParse.Length - 1];
            }

            //pull a list of attributes for the node that they clicked on - parse into an appropriate
            //main criteria set
            var entityList = new List<long>();
            //backup list of items to limit returned matches to
            var criteriaEntity = new List<long>();

            //find all selected nodes in the tree, then determine type of each
            var SRCTree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
            // Collects the ids of selected Entity nodes below the root level; node keys must parse
            // as long.
            var tlrn = new DevExpress.Web.ASPxTreeList.TreeListNodeIterator(SRCTree.RootNode);
            while (tlrn.Current != null)
            {
                if (tlrn.Current.Selected && tlrn.Current.Level > 0)
                {
                    var currnodetype = (tlrn.Current.GetValue("FieldType")).ToString();
                    long currnodeid = Convert.ToInt64(tlrn.Current.Key);
                    if (currnodetype == "Entity")
                    {
                        entityList.Add(currnodeid);
                    }
                }
                tlrn.GetNext();
            }

            //bind it to the sub listbox
            lst.DataSource = MetadataHelper.GetListAttributesById(search, entityList, criteriaEntity, false);
            // MetadataHelper receives the name fragment, the collected entity ids and an empty
            // criteria list, and the result is bound to lst.
            lst.DataBind();
        }//eof method

        /// <summary>
        /// Callback of the destination attribute list; an empty parameter leaves the list as it is.
        /// </summary>
        protected void lstDestination_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var context = (ASPxListBox)source;
            var Parms = CallbackHelper.GetParameters(e.Parameter);
            // desttxt must be present, and it is the search text.
            var search = Parms["desttxt"].ToString();
            doLdmSearch(context, search);
        }//eof method

        /// <summary>
        /// Fills lst with the attributes matching the search among the Entity nodes of the LDM
        /// tree, with the same last-part rule as doSourceSearch.
        /// </summary>
        protected void doLdmSearch(ASPxListBox lst, string search)
        {
            //strip back to pure attribute name only please
            if (!String.IsNullOrEmpty(search))
            {
                var searchParse = search.Split(new char[] { '.' });
                search = searchParse[searchParse.Length - 1];
            }

            //pull a list of attributes for the node that they clicked on - parse into an appropriate
            //main criteria set
            var entityList = new List<long>();
            //backup list of items to limit returned matches to
            var criteriaEntity = new List<long>();

            //find all selected nodes in the tree, then determine type of each
            var SRCTree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
            bool iterateall = true;
            // With no selected nodes, every node is visited and all Entity nodes feed the search;
            // otherwise only the selected nodes do. Unlike doSourceSearch, root-level nodes count
            // here too.
            if (SRCTree.SelectionCount > 0) iterateall = false; //if the list of selected items is zero, iterate all nodes and get all attributes
            var tlrn = new DevExpress.Web.ASPxTreeList.TreeListNodeIterator(SRCTree.RootNode);
            while (tlrn.Current != null)
            {
                if (iterateall || tlrn.Current.Selected) //aggregate all entities with all attributes
                {
                    // Nodes without a FieldType are skipped rather than read.
                    if (tlrn.Current.GetValue("FieldType") != null)
                    {
                        var currnodetype = (tlrn.Current.GetValue("FieldType")).ToString();
                        string currnodeid = tlrn.Current.Key;
                        if (currnodetype == "Entity")
                        {
                            entityList.Add(Convert.ToInt64(currnodeid));
                        }
                    }
                }
                tlrn.GetNext();
            }

            //bind it to the sub listbox
            lst.DataSource = MetadataHelper.GetListAttributesById(search, entityList, criteriaEntity, false);
            lst.DataBind();
        }//eof method

		protected void grdParameterList_BeforePerformDataSelect(object sender, EventArgs e)
		{
			// The detail grid's master row key becomes the ruleId parameter of dsFunctionParams
			// before the select, so each detail lists that rule's parameters.
			dsFunctionParams.SelectParameters["ruleId"].DefaultValue = ((sender as ASPxGridView).GetMasterRowKeyValue()).ToString();
		}

		protected void grdParameterList_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
		{
			// Colors the hypFuncParam link by the row's ResultType, with None and unlisted values
			// in black. The Type value must cast to ResultType.
			var txt = (ASPxHyperLink)((ASPxGridView)sender).FindRowCellTemplateControl(e.VisibleIndex, null, "hypFuncParam");
			var resultType = (TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType)((ASPxGridView)sender).GetRowValues(e.VisibleIndex, "Type");
			switch (resultType)
			{
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.None:
					txt.ForeColor = System.Drawing.Color.Black;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Blob:
					txt.ForeColor = System.Drawing.Color.Orange;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Logical:
					txt.ForeColor = System.Drawing.Color.Purple;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Date:
					txt.ForeColor = System.Drawing.Color.Maroon;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Double:
					txt.ForeColor = System.Drawing.Color.Gray;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Int:
					txt.ForeColor = System.Drawing.Color.Green;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Object:
					txt.ForeColor = System.Drawing.Color.Teal;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String:
					txt.ForeColor = System.Drawing.Color.Blue;
					break;
				default:
					txt.ForeColor = System.Drawing.Color.Black;
					break;

			}//eof switch
		}

		// Does a detail search for a specific rule and parameters w/ the values and datatype
		public string GetRuleExceptionString(TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry conditionalRuleEntry)
		{
			// Formats an entry as Text(p1,p2,...). Attribute parameters are wrapped as
			// {name|label}, with the label from MetadataHelper, and other parameters use their
			// text. For example, Check with Literal 5 and Attribute A.B gives
			// Check(5,{A.B|label}). An entry without parameters gives an empty string, not
			// Check().
			string retstring = "";
			string tempparam = "";
			string paramsList = "";
			var ruleEntry = conditionalRuleEntry;

			foreach (TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry re in ruleEntry.Parameters)
			{
				tempparam = re.Text;
				if (re.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute)
				{
					tempparam = "{" + SafeFormatAttribute(tempparam) + "}";
				}
				paramsList = paramsList + tempparam + ",";
			}

			if (paramsList.Length > 0)
			{
				// Drops the trailing comma that was added after the last parameter.
				paramsList = paramsList.Substring(0, paramsList.Length - 1);
				retstring = ruleEntry.Text + "(" + paramsList + ")";
			}
			return retstring;
		}

		//only attributes (that's how we derive the fully qualified name)
		private String SafeFormatAttribute(String fullAttributeName)
		{
            // Joins the attribute name and its full label from MetadataHelper with a bar.
            return fullAttributeName + "|" + MetadataHelper.GetFullAttributeLabel(fullAttributeName);
		}

        /// <summary>
        /// Adds the chosen attribute or rule to the session's recent-use lists; an empty parameter
        /// adds nothing.
        /// </summary>
        protected void c_cbkAddToRecentUsed_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var Parms = CallbackHelper.GetParameters(e.Parameter);
            // ruletype A appends rulevalue to the recent attributes. Any other type treats
            // rulevalue as a rule alternate id and appends a RuleList summary to the recent rules.
            if (Parms["ruletype"] == "A")
            {
                //do attribute
                var attribList = SessionCommon.RecentUsedAttributes;
                attribList.Add(Parms["rulevalue"]);
                SessionCommon.RecentUsedAttributes = attribList;
            }
            else
            {
                //do rule
                var ruleList = SessionCommon.RecentUsedRules;
                var logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
                var rlist = logicEngineAdmin.GetRuleByAlternateId(Convert.ToInt32(Parms["rulevalue"]));

                RuleList ruleObj = new RuleList();

                ruleObj.RuleId = rlist.RuleId;
                ruleObj.strRuleId = (rlist.RuleId).ToString();
                ruleObj.RuleName = (rlist.Name).ToString();
                // RuleDesc first takes the label and is later replaced by the note.
                ruleObj.RuleDesc = (rlist.Label).ToString();

                // The display name is the part of the rule name before the first hyphen, plus the
                // expected parameter descriptions in parentheses. For example, Trim-2 with
                // parameters value and length gives Trim(value, length). With no parameters,
                // nothing is appended.
                var isplittedname = ((rlist.Name).ToString()).Split(new char[] { '-' });
                ruleObj.RuleCleanName = isplittedname[0];

                ruleObj.ruleParams = rlist.GetExpectedParameters();

                if (ruleObj.ruleParams != null)
                {
                    string names = string.Empty;

                    if (ruleObj.ruleParams.Count > 0)
                    {
                        names = "(";
                        for (int i = 0; i < ruleObj.ruleParams.Count; i++)
                        {
                            if (i > 0)
                                names = names + ", ";
                            names = names + ruleObj.ruleParams[i].Description;
                        }
                        names = names + ")";
                    }
                    ruleObj.RuleCleanName = String.Concat(ruleObj.RuleCleanName, names);
                }

                //rule description
                ruleObj.RuleDesc = (rlist.Note).ToString();

                ruleObj.ParameterCount = rlist.ExpectedParameterCount;

                // Entries are appended without a duplicate check, so picking the same rule twice
                // lists it twice.
                ruleList.Add(ruleObj);

                SessionCommon.RecentUsedRules = ruleList;
            }
        }

        protected void cbpRecentList_CallBack(object source, CallbackEventArgsBase e)
        {
            // Rebinds the recent-functions list that sits in navbar group 4.
            var lstBox = (ASPxListBox)navbarColValueSelectOptions.Groups[4].FindControl("cbpRecentList").FindControl("lstRecentFunctions");
            lstBox.DataBind();
        }
    }//eof class
}
