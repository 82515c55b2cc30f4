/*
 * A user control for finding logic rules by context and keyword and previewing one. Search
 * callbacks query Rules.GetRulesByContextsAndKeywords, cache the result in
 * SessionCommon.RuleSearchResultList and bind grdAllRules; later grid callbacks rebind from that
 * cache instead of querying again. Selecting a rule loads it through LogicEngineAdmin into
 * Session["condRule"]. LoadComplexRuleDetails then reads it back and renders one row per condition
 * plus an else row, while LoadOtherRuleInfo fills the authorship and where-used grids. A separate
 * callback appends attributes or rule summaries to session lists of recently used items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.UI;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.StateMachine;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine; //needed to call ConditionalRule class
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.Membership;
using TALLENEX.GalveVo.Framework.UserProfile;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxHiddenField;
using System.Web.Security;
using DevExpress.Web.ASPxPanel;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxSplitter;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxTabControl;
using TALLENEX.GalveVo.Distribution.Helpers;
using TALLENEX.GalveVo.Framework.ContractModel.RulesManager;
using TALLENEX.GalveVo.Service.RulesManagement;


namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Hosted only on a pagACInvest page, because InitControl casts Page to that type to learn
    /// which tab was loaded before.
    /// </summary>
    public class ctlRulesManagement : BaseControl
    {
        /// <summary>
        /// Read once per control instance and passed to every LogicEngineAdmin created in this
        /// control.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();

        /// <summary>
        /// Kept as fields rather than locals so that ProcessParamRuleEntryChanges can carry its
        /// running position count out of each recursive call back to the caller's loop.
        /// </summary>
        private int localentryLevel;
        private int localentryposition;

        #region Controls

        protected ObjectDataSource dsContextList;
        protected ObjectDataSource dsKeywordList;
        protected ASPxHiddenField hdnControl;
        protected ASPxHiddenField hidControls;
        protected ASPxRoundPanel ASPxRoundPanel1;
        protected ASPxCallbackPanel cbpMain;
        protected PanelContent PanelContent6;
        protected ASPxSplitter RuleMgtSplitter;
        protected SplitterContentControl LHSPane;
        protected ASPxCallbackPanel cbpFinder;
        protected ASPxPanel pnlFinder;
        protected PanelContent PanelContent1;
        protected ASPxPanel pnlSearchFields;
        protected PanelContent PanelContent4;
        protected ASPxLabel ASPxLabel6;
        protected ASPxComboBox cboContext;
        protected ASPxHyperLink hypClearContext;
        protected ASPxLabel ASPxLabel5;
        protected ASPxComboBox cboKeyword;
        protected ASPxHyperLink hypClearKeyword;
        protected ASPxButton btnSearch;
        protected ASPxButton btnClear;
        protected ASPxPanel pnlResults;
        protected PanelContent PanelContent3;
        protected ASPxGridView grdAllRules;
        protected SplitterContentControl RHSpane;
        protected ASPxCallbackPanel cbpDetails;
        protected ASPxCallbackPanel cbpRuleDetail;
        protected HtmlGenericControl headerBox;
        protected ASPxLabel lblRuleId;
        protected ASPxLabel lblRuleName;
        protected ASPxLabel lblRuleDescription;
        protected HtmlGenericControl Div1;
        protected ASPxRoundPanel ruleGridGroupBox;
        protected ASPxGridView grdRule;
        protected ASPxCallbackPanel cbpRuleTabs;
        protected ASPxPageControl pgcRuleMgmt;
        protected ContentControl tabAuthorshipContent;
        protected ASPxGridView grdAuthorship;
        protected ContentControl tabUsedByContent;
        protected ASPxGridView grdWhereUsed;

        #endregion

        #region public methods

        public override void InitControl()
        {
            base.InitControl();

            // Search results and the active tab survive in session only while the user stays on
            // the rules tab; arriving from any other tab starts with no results and the first tab.
            if (((pagACInvest)this.Page).LastLoadedTabControl != BasePage.ControlTabType.RulesManagement)
            {
                SessionCommon.RuleSearchResultList = null;
                SessionCommon.ActiveRuleMgtTabIndex = 0;
             }
        }

        #endregion

        #region Events Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Grid callbacks such as paging, sorting or selection arrive without a data
                // source, so the grid is rebound from the cached session list rather than by
                // querying again.
                if (grdAllRules != null && (grdAllRules).IsCallback && SessionCommon.RuleSearchResultList != null)
                {
                    (grdAllRules).DataSource = SessionCommon.RuleSearchResultList;
                    grdAllRules.DataBind();
                }
            }
            catch(Exception ex)
            {
                LoggingManager.LogGalveVoSystemError("Page_Load: ", ex);
            }
        }

        protected void cbpFinder_Callback(object source, CallbackEventArgsBase e)
        {
            var paramList = CallbackHelper.GetParameters(e.Parameter);

            // When both keys are present, the clear runs before the search within the same
            // callback.
            if (paramList.ContainsKey("clearfilter"))
            {
                if (grdAllRules != null)
                {
                    grdAllRules.Selection.UnselectAll();
                    (grdAllRules).DataSource = null;
                    grdAllRules.DataBind();
                }

                var dropDown1 = (ASPxComboBox)pnlSearchFields.FindControl("cboContext");
                if (dropDown1 != null)
                {
                    // Index -1 leaves the combo with no selected item, so the next search sees it
                    // as empty.
                    dropDown1.SelectedIndex = -1;
                }
                var dropDown2 = (ASPxComboBox)pnlSearchFields.FindControl("cboKeyword");
                if (dropDown2 != null)
                {
                    dropDown2.SelectedIndex = -1;
                }
            }

            if (paramList.ContainsKey("search"))
            {
                // Dropping the cache forces LoadRulesAndBind to query with the current combo
                // values instead of reusing the previous result.
                SessionCommon.RuleSearchResultList = null;
                LoadRulesAndBind();
            }

        }

        protected void ClearAllRulefields()
        {
            grdRule.Columns.Clear();
            (grdRule).DataSource = null;
            grdRule.DataBind();

            lblRuleId.Text = "Id: ";
            lblRuleName.Text = "Name: ";
            lblRuleDescription.Text = "Description: ";

            (grdAuthorship).DataSource = null;
            grdAuthorship.DataBind();

            (grdWhereUsed).DataSource = null;
            grdWhereUsed.DataBind();
        }

        protected void LoadRulesAndBind()
        {

            var contextCombo = (ASPxComboBox)pnlSearchFields.FindControl("cboContext");
            var keywordCombo = (ASPxComboBox)pnlSearchFields.FindControl("cboKeyword");

            // A non-null cached list is bound as is, so paging and rebinds never hit the service.
            var ruleList = SessionCommon.RuleSearchResultList;
            var contexts = new List<string>{contextCombo.Text};
            var keywords = new List<string>{keywordCombo.Text};

            // Empty combo text is passed as a null list rather than a list holding an empty
            // string; for example, context "X" with no keyword calls
            // GetRulesByContextsAndKeywords(["X"], null).
            if (ruleList == null)
            {
                if (contextCombo.Text == "" && keywordCombo.Text == "")
                {
                    SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(null, null);
                }
                else if (contextCombo.Text != "" && keywordCombo.Text == "")
                {
                    SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(contexts, null);
                }
                else if (contextCombo.Text == "" && keywordCombo.Text != "")
                {
                    SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(null, keywords);
                }
                else
                {
                    SessionCommon.RuleSearchResultList = Rules.GetRulesByContextsAndKeywords(contexts, keywords);
                }
                ruleList = SessionCommon.RuleSearchResultList;
            }

            // The session cache is filled even when the grid is missing, so a later request can
            // still bind it.
            if (grdAllRules == null)
            {
                return;
            }

            (grdAllRules).DataSource = ruleList;
            grdAllRules.DataBind();

        }

        protected void cbpMain_CallBack(object source, CallbackEventArgsBase e)
        {

            // An empty parameter string ends the callback before it is parsed.
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var parameter = CallbackHelper.GetParameters(e.Parameter);


        }

        protected void cbpDetails_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var paramList = CallbackHelper.GetParameters(e.Parameter);

            if (paramList.ContainsKey("selectnewrule"))
            {
                // Convert.ToInt32 throws on a non-numeric value. The id is only stored and used as
                // ParentID, because the rule content comes from Session["condRule"].
                Session["SelConditionRuleId"] = Convert.ToInt32(paramList["selectnewrule"]);
                LoadComplexRuleDetails(Convert.ToInt32(paramList["selectnewrule"]));
            }

            if (paramList.ContainsKey("clearruledetail"))
            {
                ClearAllRulefields();
            }
        }


        protected void LoadOtherRuleInfo(Int32 MasterRuleId)
        {
            GetRuleDetailsResponse detailResponse = Rules.GetRuleDetails(MasterRuleId);

            // Newest audit event first, so row 0 is the latest version; the key field lets
            // grdRule_Callback read RuleVersionId from the selected row.
            grdAuthorship.DataSource = detailResponse.RuleAuditSummaryInfos.OrderByDescending(x => x.EventDateTime);
            grdAuthorship.KeyFieldName = "RuleVersionId";
            grdAuthorship.DataBind();

            grdWhereUsed.DataSource = detailResponse.UsedByRules;
            grdWhereUsed.DataBind();
        }
        /// <summary>
        /// Reloads the authorship and where-used grids for the current search selection whenever
        /// the tab control calls back.
        /// </summary>
        protected void cbpRuleTabs_Callback(object source, CallbackEventArgsBase e)
        {
            var parameter = CallbackHelper.GetParameters(e.Parameter);

            // Remembered so the tab can be restored; InitControl resets it to 0 when the user
            // comes from another tab.
            SessionCommon.ActiveRuleMgtTabIndex = pgcRuleMgmt.ActiveTabIndex;

            var selectedValues = grdAllRules.GetSelectedFieldValues(new string[] { "RuleId" });

            if (selectedValues.Count > 0)
            {
                // With several rows selected, the last value returned by the grid is the one
                // loaded.
                LoadOtherRuleInfo(Convert.ToInt32(selectedValues[selectedValues.Count - 1]));
            }

        }

        /// <summary>
        /// Session["condRule"] must already hold a ConditionalRule, as set by grdRule_Callback.
        /// Without it, the cast yields null and the first property access throws. SelectedRuleId
        /// only becomes each row's ParentID.
        /// </summary>
        protected void LoadComplexRuleDetails(int SelectedRuleId)
        {
            ConditionalRule rule;

            List<RuleBuilder> transientData = new List<RuleBuilder>();

            rule = (ConditionalRule)Session["condRule"];

            int RuleID = 0;

            lblRuleId.Text = "Id: " + rule.AlternateId;
            // An empty label is replaced by the rule name on the cached session object itself, so
            // the change persists for later callbacks.
            if (rule.BaseRule.Label.Length == 0)
            {
                rule.BaseRule.Label = rule.Name;
            }
            lblRuleName.Text = "Name: " + rule.BaseRule.Label;
            lblRuleDescription.Text = "Description: " + rule.BaseRule.Note;

            // Rows are numbered in order, so three conditions get RuleID 0, 1 and 2 and the else
            // row gets 3.
            foreach (ConditionRuleCondition condition in rule.Conditions)
            {
                var c = new RuleBuilder();


                // Only the first true and first false action is surfaced as its own property; the
                // full lists are copied below.
                if (condition.TrueActions.Count > 0)
                {
                    c.FirstTrueAction = condition.TrueActions[0];
                }

                if (condition.FalseActions.Count > 0)
                {
                    c.FirstFalseAction = condition.FalseActions[0];
                }

                c.ConditionRule = condition.ConditionRule;
                c.ElseDefault = false;
                c.ParentID = SelectedRuleId;
                c.TrueReturnRule = condition.TrueReturnRule;
                c.TrueActions = condition.TrueActions;
                c.FalseReturnRule = condition.FalseReturnRule;
                c.FalseActions = condition.FalseActions;
                c.ConditionOperator = condition.ConditionOperator;
                c.Operator = condition.ConditionOperator;
                // Empties the scopes of the session rule on every pass through the loop.
                rule.Scopes.Clear();
                c.RuleID = RuleID;
                transientData.Add(c);
                RuleID++;
            }
            //handle default/else
            var ruleBuilderDefault = new RuleBuilder();
            // The else row holds the default return rule and default actions in its true-side
            // fields, marked by ElseDefault = true.
            ruleBuilderDefault.TrueReturnRule = rule.DefaultReturnRule;
            if (rule.DefaultActions.Count > 0)
            {
                ruleBuilderDefault.FirstTrueAction = rule.DefaultActions[0];
            }
            ruleBuilderDefault.ParentID = SelectedRuleId;
            ruleBuilderDefault.ElseDefault = true;
            ruleBuilderDefault.RuleID = RuleID;
            transientData.Add(ruleBuilderDefault);


            (grdRule).DataSource = transientData;
            // Columns are cleared so repeated loads do not stack template columns; the single
            // column renders each RuleBuilder row through RuleBuilderTemplateReadOnly.
            grdRule.Columns.Clear();

            var t = new RuleBuilderTemplateReadOnly(grdRule);
            {
                var col = new GridViewDataColumn
                {
                    DataItemTemplate = t,
                };
                grdRule.Columns.Add(col);
                grdRule.DataBind();
            }
        }

        protected void cbpRuleDetail_Callback(object source, CallbackEventArgsBase e)
        {
            // An empty parameter string ends the callback before it is parsed.
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var parameter = CallbackHelper.GetParameters(e.Parameter);

        }



        protected void grdRule_Callback(object source, CallbackEventArgsBase e)
        {
            var paramList = CallbackHelper.GetParameters(e.Parameter);

            // Selecting by master id loads the rule by alternate id. It fills both the preview and
            // the side grids, then selects the newest authorship row so the header can show its
            // version.
            if (paramList.ContainsKey("SelectByMasterId"))
            {
                if (grdAllRules != null)
                {
                    var logicEngineAdmin = new LogicEngineAdmin(this.ConnectionString);
                    var masterId = Convert.ToInt32(paramList["SelectByMasterId"]);

                    var conditionalRule = new ConditionalRule(logicEngineAdmin.GetRuleByAlternateId(masterId));
                    Session["condRule"] = conditionalRule;

                    LoadComplexRuleDetails(masterId);
                    LoadOtherRuleInfo(masterId);

                    if (grdAuthorship.VisibleRowCount > 0)
                    {
                        grdAuthorship.Selection.SelectRow(0);
                        // Relies on LoadOtherRuleInfo having ordered audit rows newest first, so
                        // row 0 is the latest version.
                        ruleGridGroupBox.HeaderText = "Rule Preview, version " + grdAuthorship.GetSelectedFieldValues(new string[] { "RuleVersionId" })[0].ToString();
                    }
                    else
                    {
                        ruleGridGroupBox.HeaderText = "Rule Preview, version not known" ;
                    }
                }
            }
            else if (paramList.ContainsKey("SelectByVersionId"))
            {
                if (grdAuthorship != null)
                {
                    var logicEngineAdmin = new LogicEngineAdmin(this.ConnectionString);
                    var versionId = Convert.ToInt32(paramList["SelectByVersionId"]);

                    var conditionalRule = new ConditionalRule(logicEngineAdmin.GetRuleByVersionId(versionId));
                    Session["condRule"] = conditionalRule;

                    // The version id, not the master id, becomes ParentID of the preview rows.
                    LoadComplexRuleDetails(versionId);
                    ruleGridGroupBox.HeaderText = "Rule Preview, version " + versionId;
                }
            }

        }


        /// <summary>
        /// Builds a core-function action named "Exception". Its parameters are the second array
        /// element, the first element, the condition rendered by GetRuleExceptionString, then every
        /// element from index 2 on. For ["a","b","c"] the order is b, a, condition text, c. The
        /// array needs at least two elements.
        /// </summary>
        private ConditionRuleAction CreateConditionAction(ConditionRuleCondition condition, int subRuleId, String[] parametes)
        {

            var create = new ConditionRuleAction();
            create.RuleId = subRuleId;
            create.ExecuteByRuleName = true;
            create.Type = ParameterType.CoreFunction;
            create.Text = "Exception";
            create.Parameters.Add(new RuleEntry(ParameterType.Static, parametes[1]));
            create.Parameters.Add(new RuleEntry(ParameterType.Static, parametes[0]));
            create.Parameters.Add(new RuleEntry(ParameterType.Static, GetRuleExceptionString(condition.ConditionRule)));
            for (int i = 0; i < parametes.Length; i++)
            {
                if (i > 1)
                {
                    create.Parameters.Add(new RuleEntry(ParameterType.Static, parametes[i]));
                }
            }

            return create;

        }

        /// <summary>
        /// Replaces the entry at a given depth-first position, counting each parameter as it is
        /// visited before its children. For a root with parameters A (child A1) and B, starting at
        /// level 0, position 1 is A, 2 is A1 and 3 is B.
        /// </summary>
        protected void ProcessParamRuleEntryChanges(RuleEntry ruleEntry, int entryLevel, int entryposition, ParameterType ruleType, RuleEntry newEntry)
        {

            localentryLevel = entryLevel;
            localentryposition = entryposition;

            ParameterType currRuleType;
            RuleEntry currNewEntry;


            currRuleType = ruleType;
            currNewEntry = newEntry;

            for (int i = 0; i < ruleEntry.Parameters.Count; i++)
            {
                localentryLevel++;
                // After a match, the count has passed the target, so later iterations and outer
                // loops make no further replacement.
                if (localentryLevel == localentryposition)
                {
                    ruleEntry.Parameters[i] = currNewEntry;
                    break;
                }

                // The recursive call starts from the running count and writes its final count back
                // to the field, which the loop here then continues from.
                ProcessParamRuleEntryChanges(ruleEntry.Parameters[i], localentryLevel, localentryposition, currRuleType, currNewEntry);

            }
        }


        protected void grid_PageIndexChanged(object sender, EventArgs e)
        {
            // A page change during a callback drops any selection so it does not refer to rows on
            // another page.
            if (((ASPxGridView)sender).IsCallback)
                ((ASPxGridView)sender).Selection.UnselectAll();
            // Uses the cached search list, so changing page never runs a new query.
            LoadRulesAndBind();
        }

        protected void grid_AutoFilterCellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            // Each filter editor is given its column's field name as client name so client script
            // can address it by field.
            e.Editor.ClientInstanceName = e.Column.FieldName;
        }

        #endregion

        #region Miscellaneous Methods

        /// <summary>
        /// Renders an entry as its text followed by its parameters in parentheses, with rule-value
        /// parameters wrapped in braces. For example, "Equals" with static "5" and rule value "Age"
        /// gives "Equals(5,{Age})".
        /// </summary>
        public string GetRuleExceptionString(RuleEntry conditionalRuleEntry)
        {
            string retVal = "";
            string value = "";
            string strParam = "";


            RuleEntry currRuleEntry;
            currRuleEntry = conditionalRuleEntry;

            foreach (RuleEntry parm in currRuleEntry.Parameters)
            {
                value = parm.Text;
                if (parm.Type == ParameterType.RuleValue)
                {
                    value = "{" + value + "}";
                }
                strParam = strParam + value + ",";

            }

            // An entry without parameters yields an empty string, not "Text()".
            if (strParam.Length > 0)
            {
                // Drops the trailing comma added after the last parameter.
                strParam = strParam.Substring(0, strParam.Length - 1);
                retVal = currRuleEntry.Text + "(" + strParam + ")";
            }

            return retVal;

        }


        protected void c_cbkAddToRecentUsed_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }
            var paramList = CallbackHelper.GetParameters(e.Parameter);

            // Type "A" stores the raw value as an attribute; any other type treats the value as a
            // rule alternate id and stores a built summary.
            if (paramList["ruletype"] == "A")
            {
                var rulelist = SessionCommon.RecentUsedAttributes;
                rulelist.Add(paramList["rulevalue"]);
                SessionCommon.RecentUsedAttributes = rulelist;
            }
            else
            {
                List<RuleList> rulelist = SessionCommon.RecentUsedRules;
                LogicEngineAdmin logicEngineAdmin = new LogicEngineAdmin(ConnectionString);
                // Convert.ToInt32 throws if the value is not numeric.
                LogicRule rule = logicEngineAdmin.GetRuleByAlternateId(Convert.ToInt32(paramList["rulevalue"]));

                RuleList newitem = new RuleList();
                newitem.RuleId = rule.RuleId;
                newitem.strRuleId = rule.RuleId.ToString();
                newitem.RuleName = rule.Name.ToString();

                //this gets the cleaned name before the dash
                string[] names = rule.Name.ToString().Split('-');
                newitem.RuleCleanName = names[0];

                newitem.ruleParams = rule.GetExpectedParameters();


                // Appends parameter descriptions to the short name. For example, "Calc - v2" with
                // descriptions Amount and Rate becomes "Calc (Amount, Rate)", and an empty
                // parameter list appends nothing.
                if (newitem.ruleParams != null)
                {
                    string paramList1 = string.Empty;
                    if (newitem.ruleParams.Count > 0)
                    {
                        paramList1 = "(";
                        for (int x = 0; x < newitem.ruleParams.Count; x++)
                        {
                            if (x > 0)
                            {
                                paramList1 += ", ";
                            }
                            paramList1 += newitem.ruleParams[x].Description;
                        }
                        paramList1 += ")";
                    }
                    newitem.RuleCleanName = newitem.RuleCleanName + paramList1;
                }

                newitem.RuleDesc = rule.Note.ToString();

                newitem.ParameterCount = rule.ExpectedParameterCount;

                rulelist.Add(newitem);
                // The list is written back so the session holds the updated value.
                SessionCommon.RecentUsedRules = rulelist;
            }
        }
        #endregion
    }
}
