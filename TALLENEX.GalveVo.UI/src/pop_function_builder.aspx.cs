/*
 * Lets a user find, create, edit, delete and test expression rules ("functions") inside a popup
 * page made of DevExpress callback panels, grids, menus and trees. The rule being edited is held
 * in SessionCommon.Function: LoadScriptRuleDetails fills it from LogicEngineAdmin and copies its
 * fields into the editors, the parameter-grid handlers change its expected-parameter list in
 * memory, and the save handlers copy the editors back into it and pass it to UpdateRule. Page_Load
 * uses the query string to pick the first rule or open the new-function popup, and it wires the
 * client callbacks back to a parent window. The test popup keeps a Name/Value/Type DataTable in
 * session, and cbkSPExecute passes its values to an ExecutionEngine. Several handlers act on the
 * first (or last) selected row of the function list grid, so selection state links the panels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

using System.Web.UI;
using System.Web.UI.HtmlControls;

using System.Drawing;
using DevExpress.Utils;
using DevExpress.Web;

using DevExpress.Web.Data;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxMenu;

using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Utilities.Lookups;
using DevExpress.Web.ASPxTreeList;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.TM.Framework.DDL;

using MenuItem = DevExpress.Web.ASPxMenu.MenuItem;


namespace TALLENEX.GalveVo.UI
{
    public partial class popFunctionBuilder : BasePage
		{
        /// <summary>
        /// Read once per page instance. Every handler that touches rules builds a new
        /// LogicEngineAdmin from this string rather than sharing one engine.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();
        /// <summary>
        /// Backing field for ParentPopupName. Page_Load writes it directly from the query string on
        /// every request, so the property setter is not involved there.
        /// </summary>
        private string __parentPopupName;
        public string ParentPopupName
        {
            get { return __parentPopupName; }
            set
            {
                // The setter skips the assignment when the value is unchanged. Otherwise it simply
                // stores the value.
                if (__parentPopupName == value)
                    return;
                __parentPopupName = value;
            }
        }
        /// <summary>
        /// Backing field for ParentReturnJSMethod. Like the popup name, it is refreshed from the
        /// query string on each request.
        /// </summary>
        private string __parentReturnJSMethod;
        public string ParentReturnJSMethod
        {
            get { return __parentReturnJSMethod; }
            set
            {
                if (__parentReturnJSMethod == value)
                    return;
                __parentReturnJSMethod = value;
            }
        }

        /// <summary>
        /// Matches one identifier or a dotted chain of identifiers made of letters, digits,
        /// underscore and dollar, not starting with a digit. For example "parent.onReturn" and
        /// "$a._b" match, while "a..b", "a(b)" and "1a" do not.
        /// </summary>
        private static readonly Regex ScriptMemberPath = new Regex(@"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");

        /// <summary>
        /// Null or empty input is rejected before the regex runs, so IsMatch is never handed null.
        /// Page_Load places both query values into client script only when this returns true for
        /// each.
        /// </summary>
        private static bool IsScriptMemberPath(string value)
        {
            return !string.IsNullOrEmpty(value) && ScriptMemberPath.IsMatch(value);
        }

        /// <summary>
        /// The list grid sits inside the finder callback panel, so it is looked up through that
        /// panel. FindControl yields null when the id is absent, which is why several callers check
        /// the result for null.
        /// </summary>
        private ASPxGridView FindFunctionGrid()
        {
            return (ASPxGridView)cbpFunctionBuilderFinder.FindControl("grdFunctionBuilderList");
        }

        /// <summary>
        /// On the first request only, this reads funcid, funcname and functype, sets the splitter
        /// and popup state, selects and loads the requested rule, and copies the parent names into
        /// the hidden field. On every request, including callbacks, it refreshes the parent names
        /// and may set the main panel's client Init script.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // parse query string
                string funcid = "";
                string funcname = "";
                RuleType rulType = RuleType.Function;
                // A missing, empty or "0" funcid leaves funcid as "", so no row is searched for
                // below.
                if (Request.QueryString["funcid"] != null && Request.QueryString["funcid"].ToString() != "0" && Request.QueryString["funcid"].ToString().Length > 0)
                {
                    funcid = Request.QueryString["funcid"].ToString();
                }
                if (Request.QueryString["funcname"] != null && Request.QueryString["funcname"].ToString() != "0" && Request.QueryString["funcname"].ToString().Length > 0)
                {
                    funcname = Request.QueryString["funcname"].ToString();
                }
                // functype must be an integer. Convert.ToInt32 throws on other text, and
                // Enum.GetName returns null for a number with no RuleType member, which makes
                // Enum.Parse throw. Only Filter replaces the default of Function.
                if (Request.QueryString["functype"] != null && (RuleType)Enum.Parse(typeof(RuleType), Enum.GetName(typeof(RuleType), Convert.ToInt32(Request.QueryString["functype"]))) == RuleType.Filter)
                {
                    rulType = (RuleType)Enum.Parse(typeof(RuleType), Enum.GetName(typeof(RuleType), Convert.ToInt32(Request.QueryString["functype"])));
                }

                // "NEW" opens the new-function popup and returns at once. The toolbar change, the
                // row search, the hidden-field setup and the client Init script below are
                // therefore all skipped on that first load.
                if (funcid == "NEW")
                {
                    // new function
                    popupNewFunction.ShowOnPageLoad = true;
                    ASPxSplitter1.Panes[0].Collapsed = true;
                    return;
                }
                else if (funcid == "ALL") // shows all - btnfinder equiv
                {
                    // list full grid - all
                    ASPxSplitter1.Panes[0].Collapsed = false;

                }
                else
                {
                    // selected a function - equiv of BtnFinder click
                    ASPxSplitter1.Panes[0].Collapsed = true;
                }
                // Hides the second toolbar item for every first load other than "NEW".
                mnuToolbarMain.Items[1].Visible = false;

                // The row search compares each row's RuleId as text against funcid, so a row is
                // selected only when the strings are equal.
                if (funcid != "")
                {
                    ASPxGridView grd = FindFunctionGrid();
                    grd.DataBind();
                    grd.Selection.UnselectAll();

                    for (int i = 0; i < grd.VisibleRowCount; i++)
                    {
                        if (grd.GetRowValues(i,"RuleId") != null)
                        {
                            if (grd.GetRowValues(i, "RuleId").ToString() == funcid)
                            {
                                // Moves the grid to the page that holds visible row i. For
                                // example, with i = 23 and PageSize = 10, the page index is 2,
                                // which is the third page.
                                grd.PageIndex = i / grd.SettingsPager.PageSize;
                                grd.Selection.SelectRow(i);
                                // Clearing the session rule makes LoadScriptRuleDetails fetch this
                                // rule from the engine instead of reusing whatever rule was edited
                                // before.
                                SessionCommon.Function = null;
                                LoadScriptRuleDetails(Convert.ToInt32(funcid));
                                cboResultType.Focus();
                            }
                        }
                    }
                }

                // The hidden field carries the parent names to client script. The values are
                // stored as given, without the regex check.
                if (Request.QueryString["parentPopup"] != null)
                {
                    hdnControl.Set("parentPopup", Request.QueryString["parentPopup"]);
                }
                if (Request.QueryString["returnJSMethod"] != null)
                {
                    hdnControl.Set("parentReturnJSMethod", Request.QueryString["returnJSMethod"]);
                }
            }

            // These are null when the query keys are absent, and IsScriptMemberPath then rejects
            // them.
            __parentPopupName = Request.QueryString["parentPopup"];
            __parentReturnJSMethod = Request.QueryString["returnJSMethod"];

            // The names go into the script unquoted. The return method is evaluated as an
            // expression in this page, and the popup is read from window.parent, while the doubled
            // braces are literal braces for string.Format. For example, onDone and popEdit give
            // "function(s,e){s.cpParentReturnMethod=onDone;s.cpParentPopup=window.parent.popEdit;}".
            if (IsScriptMemberPath(__parentReturnJSMethod) && IsScriptMemberPath(__parentPopupName))
            {
                cbpMain.ClientSideEvents.Init =
                    string.Format(
                        "function(s,e){{s.cpParentReturnMethod={0};s.cpParentPopup=window.parent.{1};}}",
                        __parentReturnJSMethod, __parentPopupName);
            }
        }

        /// <summary>
        /// Handles three commands, parsed by CallbackHelper into keyed values: selectnewfunction,
        /// remove and refresh. They are checked in that order and only the first match runs, and an
        /// empty parameter does nothing.
        /// </summary>
        protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;

            var pars = CallbackHelper.GetParameters(e.Parameter);

            // Selects the row whose RuleId text equals the given id, moves the grid to its page
            // and collapses the list pane only when a row matches. It then hides the new-function
            // popup and loads that rule into the editors.
            if (pars.ContainsKey("selectnewfunction"))
            {
                var grd = FindFunctionGrid();
                grd.DataBind();
                grd.Selection.UnselectAll();

                for (int i = 0; i < grd.VisibleRowCount; i++)
                {
                    if (grd.GetRowValues(i, "RuleId") != null)
                    {
                        if (grd.GetRowValues(i, "RuleId").ToString() == pars["selectnewfunction"].ToString())
                        {
                            grd.PageIndex = i / grd.SettingsPager.PageSize;
                            grd.Selection.SelectRow(i);
                            ASPxSplitter1.Panes[0].Collapsed = true;

                        }
                    }
                }

                popupNewFunction.ShowOnPageLoad = false;

                SessionCommon.Function = null;
                // Convert.ToInt32 throws if the id is not numeric, and that happens after the grid
                // selection has already changed.
                LoadScriptRuleDetails(Convert.ToInt32(pars["selectnewfunction"]));
                // LoadScriptRuleDetails has already built the menu. Because the refresh flag
                // clears the items first, this second build gives the same items rather than
                // duplicates.
                buildParameterMenu(true);
                cboResultType.Focus();
            }
            else if (pars.ContainsKey("remove"))
            {
                // delete rule
                ASPxGridView grd = FindFunctionGrid();
                if (grd != null)
                {
                    var engine = new LogicEngineAdmin(ConnectionString);
                    // Only the first selected RuleId is deleted, and nothing happens when no row
                    // is selected.
                    var funcId = grd.GetSelectedFieldValues("RuleId");
                    if (funcId.Count > 0)
                    {
                        engine.DeleteRule(Convert.ToInt32(funcId[0]));
                        // The grid is rebound after the delete so the removed row disappears. The
                        // detail editors are then cleared so they no longer show the deleted rule.
                        grd.DataBind();
                        txtFunctionId.Text = string.Empty;
                        txtFunctionName.Text = string.Empty;
                        cboResultType.SelectedIndex = -1;
                        cboResultType.IsValid = true;
                        // The text area is reached through RHSpane and the details panel. A
                        // missing control there makes FindControl return null, and the cast then
                        // leads to a NullReferenceException on the next line.
                        var funcTextArea = (HtmlTextArea)RHSpane.FindControl("cbpFunctionBuilderDetails").FindControl("funcTextArea");
                        funcTextArea.Value = string.Empty;
                        // Clears the rule id used by the parameter grid's data source, so its next
                        // select runs with an empty id.
                        dsFunctionParams.SelectParameters["ruleId"].DefaultValue = "";
                        grd.Selection.UnselectAll();
                    }

                }
            }
            else if (pars.ContainsKey("refresh"))
            {
                // Rebinds the list grid so rules added or changed elsewhere are shown.
                ASPxGridView grd = FindFunctionGrid();
                if (grd != null)
                {
                    grd.DataBind();
                }
            }
        }

        /// <summary>
        /// Selects the row whose RuleId text equals newruleid and collapses the list pane. Unlike
        /// the other search loops, it stops at the first match, and it does not load the rule into
        /// the editors.
        /// </summary>
        protected void cbpFunctionBuilderFinder_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            var pars = CallbackHelper.GetParameters(e.Parameter);

            if (pars.ContainsKey("newruleid"))
            {
                var grd = FindFunctionGrid();
                grd.DataBind();
                grd.Selection.UnselectAll();

                for (int i = 0; i < grd.VisibleRowCount; i++)
                {
                    if (grd.GetRowValues(i, "RuleId") != null)
                    {
                        if (grd.GetRowValues(i, "RuleId").ToString() == pars["newruleid"].ToString())
                        {
                            grd.PageIndex = i / grd.SettingsPager.PageSize;
                            grd.Selection.SelectRow(i);
                            ASPxSplitter1.Panes[0].Collapsed = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "showFilterRow" and "hideFilterRow" toggle the grid's filter row and record the choice
        /// in session. Any other parameter changes nothing.
        /// </summary>
        protected void grdFunctionBuilderList_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            CallbackHelper.GetParameters(e.Parameters);
            if (e.Parameters == "showFilterRow")
            {
                SessionCommon.ShowFunctionBuilderListGridFilterRow = true;
                ((ASPxGridView)sender).Settings.ShowFilterRow = true;

            }
            else if (e.Parameters == "hideFilterRow")
            {
                SessionCommon.ShowFunctionBuilderListGridFilterRow = false;
                ((ASPxGridView)sender).Settings.ShowFilterRow = false;
            }
        }

        /// <summary>
        /// Re-applies the filter-row flag stored in session each time a column filter is processed,
        /// so a filter callback keeps the row the user chose to show or hide.
        /// </summary>
        protected void grd_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {
            ((ASPxGridView)sender).Settings.ShowFilterRow = SessionCommon.ShowFunctionBuilderListGridFilterRow;
        }

        /// <summary>
        /// The selectnewfunction check stands alone. The selectfunction check heads an if/else-if
        /// chain, so savefunction runs only when selectfunction is absent. The message label is
        /// cleared on every non-empty call.
        /// </summary>
        protected void cbpFunctionBuilderDetails_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            lblFuncMessage.Text = "";
            var pars = CallbackHelper.GetParameters(e.Parameter);            
            if (pars.ContainsKey("selectnewfunction"))
            {
                popupNewFunction.ShowOnPageLoad = false;
                SessionCommon.Function = null;
                LoadScriptRuleDetails(Convert.ToInt32(pars["selectnewfunction"]));
                buildParameterMenu(true);
                cboResultType.Focus();
            }           
            // Loads the rule from the first selected row of the list grid rather than from an id
            // passed in the parameter.
            if (pars.ContainsKey("selectfunction"))
            {
                var grd = FindFunctionGrid();
                if (grd != null)
                {
                    var funcId = grd.GetSelectedFieldValues("RuleId");
                    if (funcId.Count > 0)
                    {

                        SessionCommon.Function = null;
                        LoadScriptRuleDetails(Convert.ToInt32(funcId[0]));
                        buildParameterMenu(true);
                        cboResultType.Focus();
                    }

                }
            }            
            else if (pars.ContainsKey("savefunction"))
            {
                // save out the function
                cboResultType.IsValid = (cboResultType.SelectedIndex != -1);
                // A result type is required. Without one, nothing is saved, the combo gets focus
                // and a message is shown.
                if (!cboResultType.IsValid)
                {
                    cboResultType.Focus();
                    lblFuncMessage.Text = "Mandatory fields need completing";
                    return;
                }
                var engine = new LogicEngineAdmin(ConnectionString);
                // This relies on a rule already loaded into session. If SessionCommon.Function is
                // null, the next line throws a NullReferenceException.
                var func = SessionCommon.Function;

                func.BaseRule.Label = txtFunctionName.Text.Trim();
                func.BaseRule.Note = memoDescription.Text.Trim();
                // The combo item's value is parsed as a ResultType member name, ignoring case.
                // Enum.Parse throws if no member matches.
                func.ResultType = (ResultType)Enum.Parse(typeof(ResultType), cboResultType.SelectedItem.Value.ToString(), true);

                HtmlTextArea funcTextArea = (HtmlTextArea)RHSpane.FindControl("cbpFunctionBuilderDetails").FindControl("funcTextArea");
                func.Script = funcTextArea.Value;

                // The in-memory rule is written back through the engine with the session user
                // name, then stored again in session.
                engine.UpdateRule(func.AsLogicRule(), SessionCommon.UserName);
                SessionCommon.Function = func;

                // Test is enabled only when the script has non-whitespace text.
                btnTest.ClientEnabled = funcTextArea.Value.Trim().Length > 0;
                buildParameterMenu(true);
            }
        }

        protected void cbpMenu_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            var pars = CallbackHelper.GetParameters(e.Parameter);
            if (pars.ContainsKey("refreshParameterMenu"))
            {
                buildParameterMenu(true);
            }
        }

        /// <summary>
        /// Performs the same save as "savefunction" but shows no message and does not rebuild the
        /// parameter menu. An empty name skips the save and still returns "0". An empty result type
        /// returns early, before any result is set.
        /// </summary>
        protected void cbkIsDirtySave_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            // called when editing form js dirty was set to true
            if (txtFunctionName.Text.Length>0)
            {
                cboResultType.IsValid = (cboResultType.SelectedIndex != -1);

                if (!cboResultType.IsValid)
                {
                    cboResultType.Focus();
                    return;
                }
                var engine = new LogicEngineAdmin(ConnectionString);
                var func = SessionCommon.Function;

                func.BaseRule.Label = txtFunctionName.Text.Trim();
                func.BaseRule.Note = memoDescription.Text.Trim();
                func.ResultType = (ResultType)Enum.Parse(typeof(ResultType), cboResultType.SelectedItem.Value.ToString(), true);


                HtmlTextArea funcTextArea = (HtmlTextArea)RHSpane.FindControl("cbpFunctionBuilderDetails").FindControl("funcTextArea");

                func.Script = funcTextArea.Value;


                engine.UpdateRule(func.AsLogicRule(), SessionCommon.UserName);
                SessionCommon.Function = func;

                btnTest.ClientEnabled = funcTextArea.Value.Trim().Length > 0;
            }
            e.Result = "0";
        }

        protected void cbkNewFunction_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            // create new function
            var engine = new LogicEngineAdmin(ConnectionString);
            // Spaces become underscores after trimming, so " My Func " becomes "My_Func". That
            // label is what the duplicate check compares.
            var label = txtNewFunctionName.Text.Trim().Replace(" ", "_");
            
            var rulesList = Rules.GetAllRules();
            // The comparison is exact and case-sensitive against every existing rule label. On a
            // match, "-1" is returned and nothing is added.
            if (rulesList.Any(r => r.RuleLabel == label))
            {
                e.Result = "-1";
                return;
            }

            var func = new ExpressionRule(label);
            var newRule = func.AsLogicRule();

            newRule.Label = txtNewFunctionName.Text.Trim().Replace(" ", "_");
            newRule.Process = "Global";
            newRule.SubProcess = "Function";


            // The engine returns the new rule's id, which is sent to the client as text.
            var funcId = engine.AddRule(func.AsLogicRule(), SessionCommon.UserName);
            e.Result = funcId.ToString();

        }

        /// <summary>
        /// Builds one submenu item per expected parameter of the session rule under the
        /// "Parameters" item of mnuParameters. With no session rule the menu is left unchanged.
        /// Passing false appends to the existing items, so two such calls would list every
        /// parameter twice, but every call shown here passes true.
        /// </summary>
        protected void buildParameterMenu(bool bRefresh)
        {
            ASPxMenu mnu = (ASPxMenu)RHSpane.FindControl("cbpFunctionBuilderDetails").FindControl("cbpMenu").FindControl("mnuParameters");
            MenuItem mnuParams = mnu.Items.FindByName("Parameters");


            if (SessionCommon.Function != null)
            {
                if (bRefresh)
                {
                    mnuParams.Items.Clear();

                }
                var func = SessionCommon.Function;
                // Items follow the order of the parameter list as the rule returns it, which is
                // not sorted here.
                var exParams = func.GetExpectedParameters;
                for (int count = 0; count < exParams.Count; count++)
                {

                    MenuItem menuItem = CreateMenuItem(exParams[count]);
                    menuItem.ItemStyle.Width = Unit.Percentage(100);
                    menuItem.ItemStyle.Wrap = DefaultBoolean.False;

                    mnuParams.Items.Add(menuItem);
                }


                mnuParams.SubMenuStyle.GutterWidth = 0;
                
               
            }
        }

        /// <summary>
        /// The item text is the parameter description, and the name joins the description and the
        /// type's text with a colon. For example, a description "amount" gives a name that starts
        /// with "amount:".
        /// </summary>
        static MenuItem CreateMenuItem(IExpectedParameter p)
        {
            MenuItem menuItem = new MenuItem
            {
                Text = p.Description,
                Name = String.Format("{0}:{1}", p.Description, p.Type)
            };

            return menuItem;
        }

        /// <summary>
        /// Fetches the rule by alternate id only when the session holds none. Otherwise it shows
        /// the session rule regardless of funcId, which is why callers set SessionCommon.Function
        /// to null first. funcId is still used to key the parameter grid's data source.
        /// </summary>
        protected void LoadScriptRuleDetails(int funcId)
        {
            ExpressionRule func = null;

            if (SessionCommon.Function == null)
            {
                var engine = new LogicEngineAdmin(ConnectionString);

                SessionCommon.Function = new ExpressionRule(engine.GetRuleByAlternateId(funcId));                
            }
            func = SessionCommon.Function;

            txtFunctionId.Text = func.BaseRule.RuleId.ToString();
            txtFunctionName.Text = func.BaseRule.Label;
            memoDescription.Text = func.BaseRule.Note;

            var rslt = Enum.GetName(typeof(ResultType), func.ResultType);
            // The combo is matched by item text against the ResultType member name. When nothing
            // matches, the combo is cleared, and the next save stops until a type is chosen.
            if (cboResultType.Items.FindByText(rslt) != null)
            {
                cboResultType.SelectedIndex = cboResultType.Items.FindByText(rslt).Index;
            }
            else
            {
                cboResultType.SelectedIndex = -1;
            }

            // Clears any error state left on the combo from an earlier failed save.
            cboResultType.IsValid = true;

            HtmlTextArea funcTextArea = (HtmlTextArea)RHSpane.FindControl("cbpFunctionBuilderDetails").FindControl("funcTextArea");
            funcTextArea.Value = func.Script;

            dsFunctionParams.SelectParameters["ruleId"].DefaultValue = funcId.ToString();

            // Rebuilt here so the parameter menu always follows the rule that was just loaded.
            buildParameterMenu(true);


            btnTest.ClientEnabled = funcTextArea.Value.Trim().Length > 0;
        }

        /// <summary>
        /// "up" and "down" move the selected parameters through MoveSelection and then reselect by
        /// description, ignoring case. They return after the first row reselected, so only one row
        /// stays selected even when several were moved. Any other non-empty value is a visible row
        /// index to edit, and any open edit is committed first.
        /// </summary>
        protected void grdFunctionParameters_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            List<object> selected = null;

            if (e.Parameters == "up")
            {
                // The descriptions are captured before the move because MoveSelection rebinds the
                // grid and the row indexes change.
                selected = ((ASPxGridView)sender).GetSelectedFieldValues("Description");
                MoveSelection(-1);
                ((ASPxGridView)sender).Selection.UnselectAll();
                for (int i = 0; i < ((ASPxGridView)sender).VisibleRowCount; i++)
                {
                    foreach (string str in selected)
                    {
                        if (((ASPxGridView)sender).GetRowValues(i, "Description") != null)
                        {
                            if (((ASPxGridView)sender).GetRowValues(i, "Description").ToString().ToLower() == str.ToLower())
                            {
                                ((ASPxGridView)sender).Selection.SelectRow(i);
                                return;
                            }
                        }
                    }
                }
            }
            else if (e.Parameters == "down")
            {
                selected = ((ASPxGridView)sender).GetSelectedFieldValues("Description");
                MoveSelection(1);
                ((ASPxGridView)sender).Selection.UnselectAll();
                for (int i = 0; i < ((ASPxGridView)sender).VisibleRowCount; i++)
                {
                    foreach (string str in selected)
                    {
                        if (((ASPxGridView)sender).GetRowValues(i, "Description") != null)
                        {
                            if (((ASPxGridView)sender).GetRowValues(i, "Description").ToString().ToLower() == str.ToLower())
                            {
                                ((ASPxGridView)sender).Selection.SelectRow(i);
                                return;
                            }
                        }
                    }
                }
            }
            // Commits an open edit before the grid is switched to editing another row, so the
            // earlier changes reach the update handler first.
            if (((ASPxGridView)sender).IsEditing)
            {
                ((ASPxGridView)sender).UpdateEdit();
                ((ASPxGridView)sender).CancelEdit();
            }
            if (e.Parameters != "")
            {
                var index = Convert.ToInt32(e.Parameters);
                ((ASPxGridView)sender).StartEdit(index);
            }
        }

        /// <summary>
        /// Rebuilds the Order-sorted parameter list with the selected rows shifted by offset and
        /// the others filling the free slots in order, then renumbers Order from 1. For example,
        /// A,B,C,D with B and C selected and offset -1 puts B and C at slots 0 and 1, then A at 2
        /// and D at 3, giving B,C,A,D. This relies on visible row i of the grid being item i of the
        /// sorted list.
        /// </summary>
        protected void MoveSelection(int offset)
        {
            if (grdFunctionParameters.Selection.Count < 1) return;
            // CanMoveSelection keeps i + offset inside the array for every selected row, so the
            // write at tempList[i + offset] cannot go out of range.
            if (!CanMoveSelection(offset)) return;

            var func = SessionCommon.Function;

            var parList = func.GetExpectedParameters;
            // need to sort list before continuing
            parList.Sort((IExpectedParameter x, IExpectedParameter y) => x.Order.CompareTo(y.Order));

            int length = parList.Count;
            // The array is typed ExpectedParameter[] but held as IExpectedParameter[], so storing
            // an element of another implementing type would throw ArrayTypeMismatchException.
            IExpectedParameter[] tempList = new ExpectedParameter[length];            
            int i;
            for (i = 0; i < length; i++)
            {
                if (grdFunctionParameters.Selection.IsRowSelected(i))
                {
                    tempList[i + offset] = parList[i];                     
                }
            }
            int num2 = 0;
            for (i = 0; i < length; i++)
            {
                if (grdFunctionParameters.Selection.IsRowSelected(i))
                {
                    continue;
                }
                // Skips slots already taken by moved rows. Each unselected parameter lands in the
                // next free slot.
                while (tempList[num2] != null)
                {
                    num2++;
                }
                tempList[num2] = parList[i];
                num2++;
            }
            for (i = 0; i < length; i++)
            {
                // Renumbers Order so it matches the new positions, starting at 1.
                tempList[i].Order = i + 1;
            }

            parList.Clear();
            parList.AddRange(tempList);
            SessionCommon.Function.SetExpectedParameters(parList);


            // The parameters live in the session rule, and rebinding shows the new order.
            grdFunctionParameters.DataBind();
        }

        /// <summary>
        /// Finds the lowest and highest selected visible rows and checks that both stay inside the
        /// grid after the shift. For example, row 0 with offset -1 gives -1, which is not greater
        /// than -1, so the move is refused, and with 4 rows a selected row 3 with offset +1 gives
        /// 4, which is not less than 4, so it is refused as well.
        /// </summary>
        private bool CanMoveSelection(int offset)
        {
            int minSelectedRow = int.MaxValue;
            int maxSelectedRow = int.MinValue;
            for (int i = 0; i < grdFunctionParameters.VisibleRowCount; i++)
            {
                if (grdFunctionParameters.Selection.IsRowSelected(i))
                {
                    if (i < minSelectedRow)
                        minSelectedRow = i;
                    if (i > maxSelectedRow)
                        maxSelectedRow = i;
                }
            }
            return (minSelectedRow + offset > -1) && (maxSelectedRow + offset < grdFunctionParameters.VisibleRowCount);
        }

        /// <summary>
        /// Type and Description are required. For a row missing both, the row error reads "Unable
        /// to commit changes - Data Type required - Name is  required ".
        /// </summary>
        protected void grdFunctionParameters_RowValidating(object sender, ASPxDataValidationEventArgs e)
        {
            string strErr = "";
            GridViewColumnCollection columns = (sender as ASPxGridView).Columns;

            if (e.NewValues["Type"] == null)
            {
                e.Errors.Add(columns["Type"], "");
                strErr += "- Data Type required ";
            }

            if (e.NewValues["Description"] == null)
            {
                e.Errors.Add(columns["Description"], "");
                strErr += "- Name is  required ";
            }

            if (e.Errors.Count > 0)
                e.RowError = "Unable to commit changes " + strErr;
        }

        protected void grdFunctionParameters_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {
            int count = grdFunctionParameters.VisibleRowCount;
            // A new parameter is given the next Order after the visible rows. For example, 3 rows
            // give Order 4, which places it last.
            e.NewValues["Order"] = count + 1;
        }

        /// <summary>
        /// Adds the parameter only to the session rule, in the pipe form
        /// description|order|type|multiple. For example, "amount|4|1|0", where multiple is always
        /// "0" here. The grid's own insert is always cancelled, even when no rule is selected in
        /// the list grid and nothing is added.
        /// </summary>
        protected void grdFunctionParameters_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {

            var grd = FindFunctionGrid();
            if (grd != null)
            {

                var funcId = grd.GetSelectedFieldValues("RuleId");
                if (funcId.Count > 0)
                {

                    var desc = e.NewValues["Description"].ToString();
                    // The Order and Type values are unboxed as int, so the editors must supply
                    // boxed integers.
                    var ord = (int)e.NewValues["Order"];
                    var type = (int)e.NewValues["Type"];
                    var ismutlipleAllowed = false;

                    var func = SessionCommon.Function;
                    var lparams = func.GetExpectedParameters;

                    lparams.Add(new ExpectedParameter(string.Format("{0}|{1}|{2}|{3}", desc, ord, type, GetBoolStr(ismutlipleAllowed))));
                    func.SetExpectedParameters(lparams);

                    SessionCommon.Function = func;


                    dsFunctionParams.SelectParameters["ruleId"].DefaultValue = funcId[0].ToString();
                }
            }
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
        }

        /// <summary>
        /// Replaces the parameter whose Order equals the edited Order with a new one built from the
        /// edited values. The replacement is appended to the end of the list, so list position and
        /// Order can differ until MoveSelection sorts it. When no parameter has that Order, nothing
        /// changes, and the grid's own update is always cancelled.
        /// </summary>
        protected void grdFunctionParameters_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var grd = FindFunctionGrid();
            if (grd != null)
            {

                var funcId = grd.GetSelectedFieldValues("RuleId");
                if (funcId.Count > 0)
                {
                    // need to wipe out and add back in
                    var desc = e.NewValues["Description"].ToString();
                    var ord = (int)e.NewValues["Order"];
                    var type = (int)e.NewValues["Type"];
                    var ismutlipleAllowed = false;

                    var func = SessionCommon.Function;
                    var lparams = func.GetExpectedParameters;
                    var item = new ExpectedParameter(string.Format("{0}|{1}|{2}|{3}", desc, ord, type, GetBoolStr(ismutlipleAllowed)));
                    var delItem = lparams.Find(x => x.Order == ord);
                    if (delItem!=null)
                    {
                        lparams.Remove(delItem);
                        lparams.Add(item);
                        SessionCommon.Function.SetExpectedParameters(lparams);                        
                    }
                    
                    
                    // Points the parameter data source at the selected rule before the grid
                    // rebinds.
                    dsFunctionParams.SelectParameters["ruleId"].DefaultValue = funcId[0].ToString();
                }
            }
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
        }

        /// <summary>
        /// Removes the parameter whose Order matches the deleted row from the session rule. The
        /// remaining Orders are not renumbered, so deleting 2 from 1,2,3 leaves 1,3.
        /// </summary>
        protected void grdFunctionParameters_RowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            var grd = FindFunctionGrid();
            if (grd != null)
            {

                var funcId = grd.GetSelectedFieldValues("RuleId");
                if (funcId.Count > 0)
                {
                    var func = SessionCommon.Function;
                    var lparams = func.GetExpectedParameters;

                    var delItem = lparams.Find(x => x.Order == (int)e.Values["Order"]);

                    if (delItem != null)
                    {
                        lparams.Remove(delItem);                        
                        SessionCommon.Function.SetExpectedParameters(lparams);
                    }

                    dsFunctionParams.SelectParameters["ruleId"].DefaultValue = funcId[0].ToString();
                }
            }
            // The delete is carried out on the session rule only, so the grid's own delete is
            // cancelled.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
        }

        /// <summary>
        /// Supplies the "1"/"0" flag used in the pipe-separated parameter text.
        /// </summary>
        static string GetBoolStr(bool value)
        {
            if (value)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// For the tree captioned "SOURCE", only leaf nodes whose FieldType is not "Schema" can be
        /// selected. Every tree using this handler is fully expanded after binding.
        /// </summary>
        protected void tree_DataBound(object sender, EventArgs e)
        {
            var tree = (ASPxTreeList)sender;
            if (tree.Caption == "SOURCE")
            {
                var i = tree.CreateNodeIterator();
                while (i.Current != null)
                {
                    var n = i.Current;
                    // The FieldType value is read only for leaf nodes, because HasChildren
                    // short-circuits the check.
                    if (!n.HasChildren && (i.Current.GetValue("FieldType")).ToString() != "Schema")
                    {
                        n.AllowSelect = true;
                    }
                    else
                    {
                        n.AllowSelect = false;
                    }
                    i.GetNext();
                }
            }
            tree.ExpandAll();
        }

        /// <summary>
        /// Binds the LDM tree to its data source on demand, through its callback panel, instead of
        /// at page load.
        /// </summary>
        protected void cbpLDM_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
            tree.DataSourceID = "dsLDMSchema";
            tree.DataBind();
        }

        /// <summary>
        /// Binds the source tree to its data source on demand, in the same way as the LDM tree.
        /// </summary>
        protected void cbpSource_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
            tree.DataSourceID = "dsSourceSchemas";
            tree.DataBind();
        }


        /// <summary>
        /// Builds the call text for a rule as "RULE." plus its label and an argument list. A
        /// repeating parameter's description is written paramCount times. For example, a label
        /// "Sum" with x non-repeating, v repeating and paramCount 3 gives "RULE.Sum(x, v, v, v)".
        /// With no parameter list, no parentheses are added.
        /// </summary>
        protected void cbkGetRuleFullText_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            var pars = CallbackHelper.GetParameters(e.Parameter);
            int ruleId = Convert.ToInt32(pars["ruleid"]);
            string ruleInvoke = string.Empty;

            var engine = new LogicEngineAdmin(ConnectionString);
            var rule = engine.GetRuleByAlternateId(ruleId);
            var reqParams = rule.GetExpectedParameters();

            ruleInvoke = "RULE." + rule.Label;
            if (reqParams != null)
            {
                var strInvoke = "(";
                for (int i = 0; i < reqParams.Count; i++)
                {
                    if (!reqParams[i].IsRepeating)
                    {
                        // A comma is written before every argument except the very first. The i >
                        // 0 || j > 0 test does the same for repeated arguments.
                        if (i > 0) strInvoke += ", ";
                        strInvoke += reqParams[i].Description;
                    }
                    else
                    {
                        // paramCount is read only when a repeating parameter exists. A count of 0
                        // writes no copies of that parameter.
                        for (int j = 0; j < Convert.ToInt32(pars["paramCount"]); j++)
                        {
                            if (i > 0 || j > 0) strInvoke += ", ";
                            strInvoke += reqParams[i].Description;
                        }
                    }
                }
                strInvoke += ")";
                ruleInvoke += strInvoke;
            }
            e.Result = ruleInvoke;
        }

        /// <summary>
        /// Shows exactly one of the four navigation groups: 0 for "ldm", 1 for "source", 2 for
        /// "fixedvalue" and 3 for "function". Any other value leaves visibility unchanged. The LDM
        /// tree opens to level 1 and the source tree to level 0.
        /// </summary>
        protected void cbpEntryOptions_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;

            // close all, open selected
            if (e.Parameter == "ldm")
            {
                navbarColValueSelectOptions.Groups[0].Visible = true;
                navbarColValueSelectOptions.Groups[1].Visible = false;
                navbarColValueSelectOptions.Groups[2].Visible = false;
                navbarColValueSelectOptions.Groups[3].Visible = false;                

                var tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
                tree.ExpandToLevel(1);

            }
            else if (e.Parameter == "source")
            {
                navbarColValueSelectOptions.Groups[0].Visible = false;
                navbarColValueSelectOptions.Groups[1].Visible = true;
                navbarColValueSelectOptions.Groups[2].Visible = false;
                navbarColValueSelectOptions.Groups[3].Visible = false;
                
                var tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
                tree.ExpandToLevel(0);
            }
            else if (e.Parameter == "fixedvalue")
            {
                navbarColValueSelectOptions.Groups[0].Visible = false;
                navbarColValueSelectOptions.Groups[1].Visible = false;
                navbarColValueSelectOptions.Groups[2].Visible = true;
                navbarColValueSelectOptions.Groups[3].Visible = false;
            }
            else if (e.Parameter == "function")
            {
                navbarColValueSelectOptions.Groups[0].Visible = false;
                navbarColValueSelectOptions.Groups[1].Visible = false;
                navbarColValueSelectOptions.Groups[2].Visible = false;
                navbarColValueSelectOptions.Groups[3].Visible = true;
            }
        }


        /// <summary>
        /// Reads "srctxt" and refills the list box that raised the callback.
        /// </summary>
        protected void lstSource_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            var pars = CallbackHelper.GetParameters(e.Parameter);
            var srctxt = pars["srctxt"].ToString();
            doSourceSearch((ASPxListBox)source, srctxt);
        }

        /// <summary>
        /// Searches on the text after the last dot, so "Customer.Address.City" searches "City",
        /// while text without a dot is used whole. Only selected source-tree nodes below the root
        /// level whose FieldType is "Entity" are passed as entity keys, so with nothing selected
        /// the key list is empty.
        /// </summary>
        protected void doSourceSearch(ASPxListBox lst, string search)
        {
            if (!string.IsNullOrEmpty(search))
            {
                var parts = search.Split(new[] { '.' });
                search = parts[parts.Length - 1];
            }

            List<long> matchedEntities = new List<long>();
            
            List<long> list = new List<long>();
                       

            //to restrict
            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
            var i = new TreeListNodeIterator(tree.RootNode);
            while (i.Current != null)
            {
                if (i.Current.Selected && i.Current.Level>0)
                {                    
                    string typ = (i.Current.GetValue("FieldType")).ToString();
                    long key = Convert.ToInt64(i.Current.Key);

                    if (typ == "Entity")
                    {
                        matchedEntities.Add(key);
                    }
                    
                }
                i.GetNext();
            }
            lst.DataSource = MetadataHelper.GetListAttributesById(search, matchedEntities, list, false);
            lst.DataBind();
        }

        protected void lstDestination_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0) return;
            var pars = CallbackHelper.GetParameters(e.Parameter);
            var desttxt = pars["desttxt"].ToString();
            doLdmSearch((ASPxListBox)source, desttxt);
        }

        /// <summary>
        /// The same last-segment rule applies as in doSourceSearch. The difference is that with
        /// nothing selected in the LDM tree, every node is scanned. Nodes with no FieldType are
        /// skipped, and only "Entity" nodes contribute keys, at any level.
        /// </summary>
        protected void doLdmSearch(ASPxListBox lst, string search)
        {
            if (!string.IsNullOrEmpty(search))
            {
                var parts = search.Split(new[] { '.' });
                search = parts[parts.Length - 1];
            }

            List<long> matchedEntities = new List<long>();
            List<long> matchedAttributes = new List<long>(); //always going to be off limit - cannot populate a set from a list
            List<long> list = new List<long>();
                        

            //to restrict
            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
            var sel = tree.SelectionCount == 0;
            var i = new TreeListNodeIterator(tree.RootNode);
            while (i.Current != null)
            {
                if (sel || i.Current.Selected)
                {
                    if ((i.Current.GetValue("FieldType")) != null)
                    {
                        string typ = (i.Current.GetValue("FieldType")).ToString();

                        long key = Convert.ToInt64(i.Current.Key);

                        if (typ == "Entity")
                        {
                            matchedEntities.Add(key);
                        }                       

                    }
                }                
                i.GetNext();
            }
            
            lst.DataSource = MetadataHelper.GetListAttributesById(search, matchedEntities, list, false);
            lst.DataBind();
        }

        /// <summary>
        /// Clears the selection when the page changes, so handlers that read the first selected
        /// RuleId never act on a row from a page the user has left.
        /// </summary>
        protected void grid_PageIndexChanged(object sender, EventArgs e)
        {            
            ((ASPxGridView)sender).Selection.UnselectAll();
        }

        protected void grid_AutoFilterCellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            // Names each filter editor on the client after its column's field name, so client
            // script can reach the filter editor for a column such as RuleId by that name.
            e.Editor.ClientInstanceName = e.Column.FieldName;            
        }

        /// <summary>
        /// "loadtestgrid" with an id loads that rule fresh from the engine. An empty value uses the
        /// session rule instead. One row per expected parameter is added with a placeholder value,
        /// and the table goes into session before binding.
        /// </summary>
        protected void cbpTest_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

            if (e.Parameter.Length == 0) return;
            var pars = CallbackHelper.GetParameters(e.Parameter);
            if (pars.ContainsKey("loadtestgrid"))
            {
                SessionCommon.FunctionTestNameValueDataTable = null;
                DataTable dt = new DataTable();
                // Columns created without a type hold strings. Value must stay the second column,
                // because grdTest_RowUpdating writes column 1 and cbkSPExecute reads ItemArray[1].
                DataColumn nameColumn = new DataColumn("Name");
                dt.Columns.Add(nameColumn);
                DataColumn dataColumn = new DataColumn("Value");
                dt.Columns.Add(dataColumn);

                DataColumn typeColumn = new DataColumn("Type");
                dt.Columns.Add(typeColumn);

                ExpressionRule rule = null;
                if (pars["loadtestgrid"].ToString() != "")
                {
                    var engine = new LogicEngineAdmin(ConnectionString);
                    rule = new ExpressionRule(engine.GetRuleByAlternateId(Convert.ToInt32(pars["loadtestgrid"])));
                    
                }
                else if (SessionCommon.Function != null)
                {
                    rule = SessionCommon.Function;
                }
                if (rule != null)
                {
                    var expParams = rule.GetExpectedParameters;
                    foreach (var expParam in expParams)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Name"] = expParam.Description;
                        dr["Value"] = "<click to enter value>";
                        // The type text stored here is what grdTest_RowValidating compares with
                        // "Number" and "Date".
                        dr["Type"] = expParam.Type.GetName();
                        dt.Rows.Add(dr);
                    }
                }

                SessionCommon.FunctionTestNameValueDataTable = dt;
                BindTestGrid();
                txtTestResult.Text = "";
            }

        }

        protected void grdParameterList_BeforePerformDataSelect(object sender, EventArgs e)
        {
            // Each detail grid takes its master row's key as the rule id for its parameter data
            // source.
            dsPopupFunctionParams.SelectParameters["ruleId"].DefaultValue = (sender as ASPxGridView).GetMasterRowKeyValue().ToString();
        }

        protected void grdParameterList_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            // Colours the parameter link in the row's template by the parameter's result type.
            // Values with no case fall back to black, the same as Text.
            var lbl = (ASPxHyperLink)((ASPxGridView)sender).FindRowCellTemplateControl(e.VisibleIndex, null, "hypFuncParam");

            var resultType = (ResultType)((ASPxGridView)sender).GetRowValues(e.VisibleIndex, "Type");
            //{ ResultType::Text =  black, ResultType::Number = orange,  ResultType::DateTime = Purple,  ResultType::Any = Maroon,  ResultType::Boolean = Gray, ResultType::ListOfText = Green, ResultType::ListOfNumber = Teal,  ResultType::ListOfAny = Blue }

            switch (resultType)
            {
                case ResultType.Text:
                {
                    lbl.ForeColor = Color.Black;
                    break;
                }
                case ResultType.Number:
                {
                    lbl.ForeColor = Color.Orange;
                    break;
                }
                case ResultType.Date:
                {
                    lbl.ForeColor = Color.Purple;
                    break;
                }
                case ResultType.Any:
                {
                    lbl.ForeColor = Color.Maroon;
                    break;
                }
                case ResultType.Logical:
                {
                    lbl.ForeColor = Color.Gray;                    
                    break;
                }
                case ResultType.ListOfText:
                {
                    lbl.ForeColor = Color.Green;                    
                    break;
                }
                case ResultType.ListOfNumber:
                {
                    lbl.ForeColor = Color.Teal;                    
                    break;
                }
                case ResultType.ListOfAny:
                {
                    lbl.ForeColor = Color.Blue;                    
                    break;
                }
                default:
                {
                    lbl.ForeColor = Color.Black;                    
                    break;
                }
            }            
        }

        /// <summary>
        /// Writes the entered value into the session table at the editing row's visible index,
        /// which assumes the grid rows are in table order. The grid's own update is cancelled
        /// because the table in session is the only store.
        /// </summary>
        protected void grdTest_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var rowIndex = (sender as ASPxGridView).EditingRowVisibleIndex;
            DataTable dt = SessionCommon.FunctionTestNameValueDataTable;
            dt.Rows[rowIndex][1] = e.NewValues["Value"];
            SessionCommon.FunctionTestNameValueDataTable = dt;
            e.Cancel = true;
            grdTest.CancelEdit();
        }
        protected void grdTest_CancelRowEditing(object sender, ASPxStartRowEditingEventArgs e)
        {
            // A DataSource set in code is not kept between requests, so the grid is rebound from
            // the session table when an edit is cancelled.
            BindTestGrid();
        }

        protected void grdTest_RowValidating(object sender, ASPxDataValidationEventArgs e)
        {
            string strErr = "";
            GridViewColumnCollection columns = (sender as ASPxGridView).Columns;

            // A value is required. Its format is then checked against the row's Type text:
            // "Number" accepts anything Int32 or Decimal can parse, such as "12" or "3.5" but not
            // "abc". "Date" uses DateTime.TryParse with the current culture, and any other type is
            // accepted as entered.
            if (e.NewValues["Value"] == null)
            {
                e.Errors.Add(columns["Value"], "");
                strErr += "- Value required ";
            }
            else
            {
                int result;
                decimal result2;
                DateTime result3;

                string rtype = e.OldValues["Type"].ToString();
                switch (rtype)
                {
                    case "Number":
                    {
                        if (!(Int32.TryParse(e.NewValues["Value"].ToString(), out result) || Decimal.TryParse(e.NewValues["Value"].ToString(), out result2)))
                        {
                            e.Errors.Add(columns["Value"], "");
                            strErr += "- Value must be valid number or decimal ";
                        }
                        break;
                    }
                    case "Date":
                    {
                        if (!(DateTime.TryParse(e.NewValues["Value"].ToString(), out result3)))
                        {
                            e.Errors.Add(columns["Value"], "");
                            strErr += "- Value must be valid date ";
                        }
                        break;
                    }
                }
            }

            if (e.Errors.Count > 0)
                e.RowError = "Unable to commit changes " + strErr;
        }
         
        private void BindTestGrid()
        {
            // Binding needs both a session rule and a session table. Otherwise the grid is left as
            // it was.
            if (SessionCommon.Function == null) return;
            if (SessionCommon.FunctionTestNameValueDataTable != null)
            {
                grdTest.DataSource = SessionCommon.FunctionTestNameValueDataTable;
                grdTest.DataBind();
            }

        }

        protected void grdTest_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            // Follows the same pattern as the parameters grid: commit any open edit, then start
            // editing the row whose visible index is passed.
            if (((ASPxGridView)sender).IsEditing)
            {
                ((ASPxGridView)sender).UpdateEdit();
                ((ASPxGridView)sender).CancelEdit();
            }
            if (e.Parameters != "")
            {
                var index = Convert.ToInt32(e.Parameters);
                ((ASPxGridView)sender).StartEdit(index);
            }
        }

        protected void grdTest_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            if ((sender as ASPxGridView).IsEditing)
            {
                // Empties the Value editor when editing starts, so the placeholder text is not
                // submitted as the value, and focuses it.
                if (e.Column.FieldName == "Value")
                {
                    var val = (ASPxTextBox)e.Editor;
                    val.Text = "";
                    val.Focus();
                }
            }
        }

        /// <summary>
        /// Builds an execution engine from the full rules cache and runs the rule named in the last
        /// selected list row. The arguments are the test table's Value texts in row order, which
        /// follow the expected-parameter order used by cbpTest. When no row is selected, no result
        /// is set.
        /// </summary>
        protected void cbkSPExecute_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            var engine = new LogicEngineAdmin(ConnectionString);
            var lEngine = new ExecutionEngine(engine.GetRulesCache(null, null));


            List<object> pars = new List<object>();
            if (SessionCommon.FunctionTestNameValueDataTable != null)
            {
                for (int i = 0; i < SessionCommon.FunctionTestNameValueDataTable.Rows.Count; i++)
                {
                    // The values are passed as the strings entered, with no conversion to the
                    // parameter types.
                    pars.Add(SessionCommon.FunctionTestNameValueDataTable.Rows[i].ItemArray[1]);
                }
            }

            ASPxGridView grd = FindFunctionGrid();
            if (grd != null)
            {
                var ruleName = grd.GetSelectedFieldValues("RuleName");
                if (ruleName.Count > 0)
                {
                    object result = lEngine.Execute(ruleName[ruleName.Count - 1].ToString(), pars);
                    if (result != null)
                    {
                        try
                        {
                            if (result is bool)
                            {
                                // Booleans and whole numbers are returned as their plain text.
                                e.Result = Convert.ToBoolean(result).ToString();
                            }
                            else if (result is int || result is short)
                            {
                                e.Result = Convert.ToInt32(result).ToString();
                            }
                            else if (result is long)
                            {
                                e.Result = Convert.ToInt64(result).ToString();
                            }
                            else if (result is decimal || result is double || result is float)
                            {
                                e.Result = string.Format("{0:C}", Convert.ToDecimal(result).ToString());
                            }
                            else
                            {
                                e.Result = result as string;
                            }
                        }
                        catch (Exception x)
                        {
                            // A conversion failure is logged and replaced by a fixed message, so
                            // the client always receives text.
                            LoggingManager.LogGalveVoSystemError("cbkSPExecute_Callback: ", x);
                            e.Result = "Function failed to convert returned value for output.";
                        }

                    }
                    else
                    {
                        e.Result = "Function failed to execute as Null value returned.";
                    }
                }
            }
        }

		}
}
