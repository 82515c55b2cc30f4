/*
 * Code-behind for a popup page where a user builds one rule entry: a function (rule) with a tree
 * of parameters, each of which may be another rule reference, an LDM or source attribute, a
 * literal or a fixed value. The entry being edited lives in SessionCommon.SimpleRuleEntry; the
 * first load seeds it from a composition or mapping rule, and later grid and panel callbacks
 * rebuild or splice it and then re-render it through LoadRuleEntryTemplate. The function grid
 * grdFunctions (inside cbpFunctionFinder) supplies the selected rule, and hidControls/hdnControl
 * carry ids and values between the browser and these callbacks. Side panels fill attribute pickers
 * from LDM and source schema trees, and a recent-used list is kept in session.
 */
using System;

namespace TALLENEX.GalveVo.UI {
	
	
	public class popSimpleRuleSelector : BasePage {

		/// <summary>
		/// Session key under which a MappingRule may already be cached; Page_Load reads it for the
		/// "MAP" flow before falling back to MappingHelper.
		/// </summary>
		public const string ActiveMappingRuleKey = "ActiveMappingRuleKey";
		/// <summary>
		/// Running depth-first counter shared by every recursive ProcessParamRuleEntryChanges call;
		/// it is a field rather than a local so that a child call's progress carries back to its
		/// parent.
		/// </summary>
		private int localentryLevel;
		/// <summary>
		/// Target position for the current splice; each recursive call reassigns it with the same
		/// value.
		/// </summary>
		private int localentryposition;
		private string __parentPopupName;
		private string __parentReturnJSMethod;
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.ObjectDataSource dsAllRules;
		protected System.Web.UI.WebControls.ObjectDataSource dsFunctionParams;
		protected System.Web.UI.WebControls.ObjectDataSource dsLDMSchema;
		protected System.Web.UI.WebControls.ObjectDataSource dsSourceSchemas;
		protected System.Web.UI.WebControls.ObjectDataSource dsSchema;
		protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hdnControl;
		protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hidControls;
		protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMain;
		protected DevExpress.Web.ASPxPanel.PanelContent PanelContent6;
		protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMenu;
		protected DevExpress.Web.ASPxMenu.ASPxMenu mnuToolbar;
		protected DevExpress.Web.ASPxMenu.ASPxMenu mnuToolbar2;
		protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpFunctionFinder;
		protected DevExpress.Web.ASPxGridView.ASPxGridView grdFunctions;
		protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRuleDetail;
		protected DevExpress.Web.ASPxGridView.ASPxGridView grdRule;
		protected DevExpress.Web.ASPxCallback.ASPxCallback cbkAddToRecentUsed;
		protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popPickSelectNumParams;
		protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl2;
		protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel1;
		protected DevExpress.Web.ASPxEditors.ASPxTextBox txtNumberOfParameters;
		protected DevExpress.Web.ASPxEditors.ASPxButton ASPxButton1;
		protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectNumParams;
		protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl6;
		protected DevExpress.Web.ASPxEditors.ASPxLabel ASPxLabel8;
		protected DevExpress.Web.ASPxEditors.ASPxTextBox txtNumberOfParams;
		protected DevExpress.Web.ASPxEditors.ASPxButton ASPxButton5;
		protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectSchema;
		protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl3;
		protected DevExpress.Web.ASPxEditors.ASPxListBox lstSelectSchema;
		protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectSchemaAndClose;
		protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
		protected DevExpress.Web.ASPxEditors.ASPxListBox lstSelectAndCloseSchema;
		protected System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;
		protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popRuleEntryOptions;
		protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl4;
		protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpEntryOptions;
		protected DevExpress.Web.ASPxNavBar.ASPxNavBar navbarColValueSelectOptions;
		protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popFunctionBuilder;
		protected DevExpress.Web.ASPxMenu.ASPxPopupMenu popEntryMenu;

		/// <summary>
		/// Read once per page instance; every LogicEngineAdmin created in this class uses it.
		/// </summary>
		private readonly string ConnectionString = TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString();
		public string ParentPopupName {
			get {
				return this.__parentPopupName;
			}
			set {
				if ((this.__parentPopupName == value)) {
					return;
				}
				this.__parentPopupName = value;
			}
		}
		
		public string ParentReturnJSMethod {
			get {
				return this.__parentReturnJSMethod;
			}
			set {
				if ((this.__parentReturnJSMethod == value)) {
					return;
				}
				this.__parentReturnJSMethod = value;
			}
		}
		
		/// <summary>
		/// Grid is looked up inside the callback panel instead of through the grdFunctions field;
		/// all function lookups and selections go through here.
		/// </summary>
		private DevExpress.Web.ASPxGridView.ASPxGridView FindFunctionGrid() {
			return ((DevExpress.Web.ASPxGridView.ASPxGridView)(this.cbpFunctionFinder.FindControl("grdFunctions")));
		}


		/// <summary>
		/// The query-string block runs only on the first request, so values copied into hdnControl
		/// persist across callbacks while the session entry is cleared just once per opening.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			if ((this.Page.IsPostBack != true)) {
				// Cleared first so a stale entry from an earlier popup is never rendered when
				// neither the COMP nor the MAP branch below fills it.
				SessionCommon.SimpleRuleEntry = null;
				if ((Request.QueryString["colID"] != null)) {
					this.hdnControl.Set("colID", Request.QueryString["colID"]);
				}
				if ((Request.QueryString["CVID"] != null)) {
					this.hdnControl.Set("CVID", Request.QueryString["CVID"]);
				}
				if ((Request.QueryString["rulescope"] != null)) {
					this.hdnControl.Set("rulescope", Request.QueryString["rulescope"]);
				}
				if ((Request.QueryString["proc"] != null)) {
					this.hdnControl.Set("proc", Request.QueryString["proc"]);
				}
				if ((Request.QueryString["coltype"] != null)) {
					this.hdnControl.Set("coltype", Request.QueryString["coltype"]);
				}
				if ((Request.QueryString["ruleid"] != null)) {
					// The incoming rule id is stored under the key "parentid", not "ruleid".
					this.hdnControl.Set("parentid", Request.QueryString["ruleid"]);
					if ((Request.QueryString["proc"] == "COMP")) {
						// Only simple-scope composition rules with a positive parent id are
						// reloaded; this reads the "rulescope" value stored just above, so the
						// query must supply it in this flow.
						if (((this.hdnControl.Get("rulescope").ToString() == "simple") 
									&& (Convert.ToInt32(this.hdnControl.Get("parentid")) > 0))) {
							TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRule cVInstance = null;
							// A composition rule already in session wins over a database load by
							// CVID, so unsaved edits made elsewhere are shown.
							if ((SessionCommon.CompositionRule != null)) {
								cVInstance = SessionCommon.CompositionRule;
							}
							else {
								TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin engineAdmin = new TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin(this.ConnectionString);
								cVInstance = new TALLENEX.GalveVo.Service.Composition.LogicRules.CompositionRule(engineAdmin.GetRuleByAlternateId(Convert.ToInt32(this.hdnControl.Get("CVID"))));
							}
							// colID is 1-based in the query string: colID=3 reads Columns[2].
							int colIndex = (Convert.ToInt32(this.hdnControl.Get("colID")) - 1);
							int ruleID = cVInstance.Columns[colIndex].ColumnRuleEntry.RuleId;
							this.LookupAndSelectFunction(ruleID.ToString());
							// The session entry must be set before LoadRuleEntryTemplate, which
							// renders whatever SessionCommon.SimpleRuleEntry holds.
							SessionCommon.SimpleRuleEntry = cVInstance.Columns[colIndex].ColumnRuleEntry;
							this.LoadRuleEntryTemplate(ruleID);
						}
					}
					else if (((Request.QueryString["proc"] == "MAP") 
								&& (Request.QueryString["CVID"] != ""))) {
						TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRule mpRule = null;
						if ((Session[ActiveMappingRuleKey] != null)) {
							mpRule = ((TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRule)(Session[ActiveMappingRuleKey]));
						}
						else {
							MappingHelper mHelper = new MappingHelper();
							mpRule = mHelper.GetMappingRuleByMasterRuleId(Convert.ToInt32(this.hdnControl.Get("CVID")));
						}
						// A mapping rule without a ComplexRule leaves the session entry null and
						// the rule grid unbound.
						if ((mpRule.ComplexRule != null)) {
							this.LookupAndSelectFunction(mpRule.ComplexRule.RuleId.ToString());
							SessionCommon.SimpleRuleEntry = mpRule.ComplexRule;
							this.LoadRuleEntryTemplate(mpRule.ComplexRule.RuleId);
						}
					}
				}
				if ((Request.QueryString["parentPopup"] != null)) {
					this.hdnControl.Set("parentPopup", Request.QueryString["parentPopup"]);
				}
				if ((Request.QueryString["returnJSMethod"] != null)) {
					this.hdnControl.Set("parentReturnJSMethod", Request.QueryString["returnJSMethod"]);
				}
			}
			// Unlike the block above, these are re-read from the query string on every request,
			// including callbacks.
			this.__parentPopupName = Request.QueryString["parentPopup"];
			this.__parentReturnJSMethod = Request.QueryString["returnJSMethod"];
			// The client init hook is installed only when both the return method and the parent
			// popup are named.
			if (((string.IsNullOrEmpty(this.__parentReturnJSMethod) != true) 
						&& (string.IsNullOrEmpty(this.__parentPopupName) != true))) {
				// Braces are doubled for string.Format; the generated script stores two
				// client-side references on cbpMain as cpParentReturnMethod and cpParentPopup.
				this.cbpMain.ClientSideEvents.Init = string.Format("function(s,e){{s.cpParentReturnMethod={0};s.cpParentPopup={1};}}",
						ToClientMemberPath("window", this.__parentReturnJSMethod),
						ToClientMemberPath("window.parent", this.__parentPopupName));
			}
		}

		/// <summary>
		/// Turns a dotted name into bracket access on a root object, e.g. root "window" and path
		/// "a.b" give window["a"]["b"]. Each segment goes through JavaScriptStringEncode, so quotes
		/// or backslashes in a segment stay inside its string literal.
		/// </summary>
		private static string ToClientMemberPath(string root, string path) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder(root);
			foreach (string part in path.Split('.')) {
				sb.Append("[\"").Append(System.Web.HttpUtility.JavaScriptStringEncode(part)).Append("\"]");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Renders the session entry as a one-row grid: the entry is wrapped in a SimpleRuleEntry
		/// whose ParentID is the passed rule id and whose RuleID is always 0, and a single column
		/// with a RuleEntryTemplate draws it.
		/// </summary>
		protected void LoadRuleEntryTemplate(int ruleId) {
			int ruleID = ruleId;
			TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry stRule = SessionCommon.SimpleRuleEntry;
			int ruleEntryID = 0;
			System.Collections.Generic.List<SimpleRuleEntry> srule = new System.Collections.Generic.List<SimpleRuleEntry>();
			SimpleRuleEntry srentry = new SimpleRuleEntry();
			srentry.ruleEntry = stRule;
			srentry.ParentID = ruleID;
			srentry.ElseDefault = false;
			srentry.RuleID = ruleEntryID;
			srule.Add(srentry);
			// If grdRule cannot be found inside cbpRuleDetail, nothing is rendered and no error is
			// raised.
			DevExpress.Web.ASPxGridView.ASPxGridView grid = ((DevExpress.Web.ASPxGridView.ASPxGridView)(this.cbpRuleDetail.FindControl("grdRule")));
			if ((grid != null)) {
				grid.DataSource = srule;
				// Columns are cleared before the template column is added so repeated calls on one
				// request do not stack columns.
				grid.Columns.Clear();
				RuleEntryTemplate ruleTemplate = new RuleEntryTemplate(grid);
				DevExpress.Web.ASPxGridView.GridViewDataColumn clmn = new DevExpress.Web.ASPxGridView.GridViewDataColumn();
				clmn.DataItemTemplate = ruleTemplate;
				grid.Columns.Add(clmn);
				grid.DataBind();
			}
		}

		/// <summary>
		/// Handles main-panel commands sent as key/value parameters; an empty parameter string does
		/// nothing.
		/// </summary>
		protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			if (cbParams.ContainsKey("refresh")) {
				DevExpress.Web.ASPxGridView.ASPxGridView grid = this.FindFunctionGrid();
				// With several selected rows, the last value returned by GetSelectedFieldValues is
				// used, e.g. two selections pick index 1.
				System.Collections.Generic.List<object> listToDelete = grid.GetSelectedFieldValues("RuleId");
				if ((listToDelete.Count > 0)) {
					int curRuleId = (listToDelete.Count - 1);
					this.LookupAndSelectFunction(listToDelete[curRuleId].ToString());
					this.LoadRuleEntryTemplate(Convert.ToInt32(listToDelete[curRuleId]));
				}
			}
			else if (cbParams.ContainsKey("clear")) {
				// "clear" unbinds the rule grid only; the session entry is left as it is.
				DevExpress.Web.ASPxGridView.ASPxGridView grid = ((DevExpress.Web.ASPxGridView.ASPxGridView)(this.cbpRuleDetail.FindControl("grdRule")));
				if ((grid != null)) {
					grid.DataSource = null;
					grid.DataBind();
				}
			}
		}

		/// <summary>
		/// Enables or disables the Edit button depending on the numeric rule type sent from the
		/// client.
		/// </summary>
		protected void cbpMenu_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			if (cbParams.ContainsKey("type")) {
				DevExpress.Web.ASPxMenu.ASPxMenu menu = ((DevExpress.Web.ASPxMenu.ASPxMenu)(this.cbpMenu.FindControl("mnuToolbar")));
				if ((menu != null)) {
					// The button is expected inside the third toolbar item (index 2).
					DevExpress.Web.ASPxEditors.ASPxButton editButton = ((DevExpress.Web.ASPxEditors.ASPxButton)(menu.Items[2].FindControl("btnEdit")));
					// The number is mapped to its enum name and parsed back; RuleType.Reference
					// disables editing, every other defined type enables it.
					if ((TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.Reference 
								== ((TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType)(System.Enum.Parse(typeof(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType), 
										System.Enum.GetName(typeof(TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType), 
											Convert.ToInt32(cbParams["type"]))))))) {
						editButton.Enabled = false;
					}
					else {
						editButton.Enabled = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns on an empty parameter and does nothing else.
		/// </summary>
		protected void cbkSaveInSessionAndClose_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
		}


		/// <summary>
		/// Client asks to locate a rule in the function grid by id; only the "ruleid" key is acted
		/// on.
		/// </summary>
		protected void cbpFunctionFinder_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			if (cbParams.ContainsKey("ruleid")) {
				this.LookupAndSelectFunction(cbParams["ruleid"].ToString());
			}
		}
		
		/// <summary>
		/// Rebinds the function grid, clears its selection and scans visible rows in order for the
		/// first RuleId whose text equals seekId. On a match it jumps to that row's page, selects
		/// it and publishes its label, id and type through hidControls.
		/// </summary>
		protected void LookupAndSelectFunction(string seekId) {
			DevExpress.Web.ASPxGridView.ASPxGridView grdFunction = this.FindFunctionGrid();
			grdFunction.DataBind();
			grdFunction.Selection.UnselectAll();
			int pageNo = 0;
			for (int i = 0; (i < grdFunction.VisibleRowCount); i++) {
				if ((grdFunction.GetRowValues(i, "RuleId") != null)) {
					if ((grdFunction.GetRowValues(i, "RuleId").ToString() == seekId)) {
						// Page is derived from the row index: row 25 with a page size of 10 gives
						// page 2.
						pageNo = (i / grdFunction.SettingsPager.PageSize);
						grdFunction.PageIndex = pageNo;
						grdFunction.Selection.SelectRow(i);
						this.hidControls.Set("subrulevalue", grdFunction.GetRowValues(i, "RuleLabel").ToString());
						this.hidControls.Set("subruleid", grdFunction.GetRowValues(i, "RuleId").ToString());
						this.hidControls.Set("type", grdFunction.GetRowValues(i, "RuleType").ToString());
						// Returning here keeps the page set above; the assignment after the loop
						// only runs when no row matched.
						return;
					}
				}
			}
			// No match leaves pageNo at 0, so the grid goes to the first page with nothing
			// selected.
			grdFunction.PageIndex = pageNo;
		}
		
		/// <summary>
		/// Central editing callback, driven by "proc": SELRULE builds a fresh entry from the
		/// selected function, TOPLEVEL replaces the whole entry with placeholders, and ENTRYLEVEL
		/// builds one replacement value and splices it into the session entry by position.
		/// </summary>
		protected void grdRule_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin logicAdmin = new TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin(this.ConnectionString);
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			string mode = cbParams["proc"].ToString();
			// SELRULE returns only when a function is selected; with no selection it falls through
			// to the code below, which then needs a "ruleType" parameter.
			if ((mode == "SELRULE")) {
				DevExpress.Web.ASPxGridView.ASPxGridView grdFunction = this.FindFunctionGrid();
				if ((grdFunction != null)) {
					System.Collections.Generic.List<object> selectedRow = grdFunction.GetSelectedFieldValues("RuleId");
					if ((selectedRow.Count > 0)) {
						// The last selected row is taken, as in cbpMain_CallBack.
						int Index = (selectedRow.Count - 1);
						this.hidControls.Set("parentid", Convert.ToInt32(selectedRow[Index]));
						TALLENEX.GalveVo.Framework.LogicEngine.LogicRule lgRule = logicAdmin.GetRuleByAlternateId(Convert.ToInt32(selectedRow[Index]));
						TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
						ruleEntry.RuleId = Convert.ToInt32(selectedRow[Index]);
						ruleEntry.Text = lgRule.Label;
						ruleEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
						System.Collections.Generic.List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.IExpectedParameter> lstParams = lgRule.GetExpectedParameters();
						// Each expected parameter becomes a placeholder: non-repeating ones once,
						// repeating ones paramCount times. A rule with X (non-repeating) and Y
						// (repeating) and paramCount 3 yields X, Y, Y, Y.
						foreach (TALLENEX.GalveVo.Framework.LogicEngine.ExpectedParameter rule in lstParams) {
							if ((rule.IsRepeating == false)) {
								TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntryparam = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
								ruleEntryparam.Text = rule.Description;
								ruleEntryparam.RuleId = 0;
								// AttributeName parameters get Attribute placeholders; every other
								// result type becomes Literal.
								if ((rule.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.AttributeName)) {
									ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
								}
								else {
									ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
								}
								ruleEntry.Parameters.Add(ruleEntryparam);
							}
							else {
								// Without "paramCount", repeating parameters get no placeholders
								// at all.
								if (cbParams.ContainsKey("paramCount")) {
									for (int i = 0; (i < Convert.ToInt32(cbParams["paramCount"])); i++) {
										TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntryparam = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
										ruleEntryparam.Text = rule.Description;
										ruleEntryparam.RuleId = 0;
										if ((rule.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.AttributeName)) {
											ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
										}
										else {
											ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
										}
										ruleEntry.Parameters.Add(ruleEntryparam);
									}
								}
							}
						}
						// The new skeleton replaces the session entry before it is rendered,
						// discarding the previous entry tree.
						SessionCommon.SimpleRuleEntry = ruleEntry;
						this.LoadRuleEntryTemplate(Convert.ToInt32(selectedRow[Index]));
						return;
					}
				}
			}
			int ruleID = Convert.ToInt32(this.hidControls.Get("parentid"));
			TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
			// Maps the client's one-letter value kind to a ParameterType; unknown letters fall
			// back to RuleReference.
			switch (cbParams["ruleType"].ToString()) {
				case "R":
					ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
					break;
				case "A":
					// "A" is Attribute only when subruletype is exactly "AttributeName"; any other
					// or missing subruletype means LDM.
					if (cbParams.ContainsKey("subruletype")) {
						if ((cbParams["subruletype"].ToString() == "AttributeName")) {
							ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
						}
						else {
							ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.LDM;
						}
					}
					else {
						ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.LDM;
					}
					break;
				case "T":
					ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
					break;
				case "L":
					ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
					break;
				case "E":
					ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.FixedValue;
					break;
				default:
					ruleType = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
					break;
			}
			TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry newEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
			switch (mode) {
				// TOPLEVEL uses the client-sent id and label without a database lookup and fills
				// paramCount Literal placeholders labelled "<..Parameter..>"; zero or a negative
				// count leaves no parameters.
				case "TOPLEVEL":
					newEntry.RuleId = Convert.ToInt32(cbParams["subruleid"]);
					newEntry.Text = cbParams["subrulevalue"].ToString();
					newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
					int paramCount = 0;
					// paramCount is required in this mode; Convert.ToInt32 runs on it before the
					// comparison.
					if ((Convert.ToInt32(cbParams["paramCount"]) > 0)) {
						paramCount = Convert.ToInt32(cbParams["paramCount"]);
						newEntry.Parameters.Clear();
					}
					for (int i = 0; (i < paramCount); i++) {
						TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry tmpRule = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
						tmpRule.Text = "<..Parameter..>";
						tmpRule.RuleId = 0;
						tmpRule.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
						newEntry.Parameters.Add(tmpRule);
					}
					SessionCommon.SimpleRuleEntry = newEntry;
					break;
				case "ENTRYLEVEL":
					// Builds the replacement value for one parameter slot according to ruleType.
					switch (ruleType) {
						case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference:
							// Resetting a rule-reference slot gives an empty RuleReference entry
							// with RuleId 0 and no text.
							if ((cbParams["subrulevalue"].ToString() == "reset")) {
								newEntry = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
								newEntry.RuleId = 0;
								newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
							}
							else {
								// A chosen sub-rule is loaded by id and expanded into placeholders
								// by the same rules as SELRULE, including paramCount copies for
								// repeating parameters.
								int selRule = Convert.ToInt32(cbParams["subruleid"]);
								TALLENEX.GalveVo.Framework.LogicEngine.LogicRule lgRule = logicAdmin.GetRuleByAlternateId(selRule);
								newEntry.Text = lgRule.Label;
								newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.RuleReference;
								newEntry.RuleId = lgRule.RuleId;
								foreach (TALLENEX.GalveVo.Framework.LogicEngine.ExpectedParameter param in lgRule.GetExpectedParameters()) {
									if ((param.IsRepeating == false)) {
										TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry tmpRule = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
										tmpRule.Text = param.Description;
										tmpRule.RuleId = 0;
										if ((param.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.AttributeName)) {
											tmpRule.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
										}
										else {
											tmpRule.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
										}
										newEntry.Parameters.Add(tmpRule);
									}
									else {
										if (cbParams.ContainsKey("paramCount")) {
											for (int i = 0; (i < Convert.ToInt32(cbParams["paramCount"])); i++) {
												TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntryparam = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
												ruleEntryparam.Text = param.Description;
												ruleEntryparam.RuleId = 0;
												if ((param.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.AttributeName)) {
													ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
												}
												else {
													ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
												}
												newEntry.Parameters.Add(ruleEntryparam);
											}
										}
									}
								}
							}
							break;
						// For value kinds the client text is stored as is; a text of "reset" here
						// triggers the reset branch in ProcessParamRuleEntryChanges.
						case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.LDM:
							newEntry.Text = cbParams["subrulevalue"].ToString();
							newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.LDM;
							newEntry.RuleId = 0;
							break;
						case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute:
							newEntry.Text = cbParams["subrulevalue"].ToString();
							newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
							newEntry.RuleId = 0;
							break;
						case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal:
							newEntry.Text = cbParams["subrulevalue"].ToString();
							newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
							newEntry.RuleId = 0;
							break;
						case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.FixedValue:
							newEntry.Text = cbParams["subrulevalue"].ToString();
							newEntry.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.FixedValue;
							newEntry.RuleId = 0;
							break;
					}
					// ruleentryposition is the 1-based depth-first number of the slot to replace,
					// and paramno is the expected-parameter Order used when resetting.
					int entryposition = Convert.ToInt32(cbParams["ruleentryposition"]);
					int paramno = Convert.ToInt32(cbParams["paramno"]);
					// Numbering starts at 0 at the root, so the root's first parameter is position
					// 1.
					this.ProcessParamRuleEntryChanges(SessionCommon.SimpleRuleEntry, 0, entryposition, ruleType, newEntry, paramno);
					break;
				// Any other mode returns without changing the session entry.
				default:
					return;
			}
		}
		
		/// <summary>
		/// Replaces the parameter at depth-first position entryposition in the tree under
		/// ruleEntry. Parameters are numbered in pre-order through the shared localentryLevel
		/// counter: for a root with A (children A1, A2) and B, A=1, A1=2, A2=3, B=4.
		/// </summary>
		protected void ProcessParamRuleEntryChanges(TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntry, 
				int entryLevel, 
				int entryposition, 
				TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType ruleType, 
				TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry newEntry,
				int paramPos) {
			// Each call resets the shared counter to the level passed in; after a child call
			// returns, the counter holds the last number the child used, so the parent's next
			// parameter continues from there.
			this.localentryLevel = entryLevel;
			this.localentryposition = entryposition;
			TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType mode = ruleType;
			TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry entry = newEntry;
			for (int i = 0; (i < ruleEntry.Parameters.Count); i++) {
				this.localentryLevel = (this.localentryLevel + 1);
				// A match replaces the slot and returns from this call only; outer loops keep
				// walking, but the counter is already past the target, so no second slot is
				// replaced.
				if ((this.localentryLevel == this.localentryposition)) {
					// For a reset, the placeholder comes from the parent rule's expected parameter
					// whose Order equals paramPos, or from the first repeating one met earlier; if
					// no rule or parameter matches, the "reset" entry itself is stored.
					if ((entry.Text == "reset")) {
						TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin logicAdmin = new TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin(this.ConnectionString);
						TALLENEX.GalveVo.Framework.LogicEngine.LogicRule selRule = logicAdmin.GetRuleByAlternateId(ruleEntry.RuleId);
						if ((selRule != null)) {
							System.Collections.Generic.List<TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.IExpectedParameter> lstParams = selRule.GetExpectedParameters();
							foreach (TALLENEX.GalveVo.Framework.LogicEngine.ExpectedParameter rule in lstParams) {
								if (((rule.Order == paramPos) 
											|| (rule.IsRepeating == true))) {
									TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry ruleEntryparam = new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry();
									ruleEntryparam.Text = rule.Description;
									ruleEntryparam.RuleId = 0;
									if ((rule.Type == TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.AttributeName)) {
										ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Attribute;
									}
									else {
										ruleEntryparam.Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.Literal;
									}
									entry = ruleEntryparam;
									break;
								}
							}
						}
					}
					ruleEntry.Parameters[i] = entry;
					return;
				}
				// Recursing before moving on numbers a parameter's children ahead of its next
				// sibling.
				this.ProcessParamRuleEntryChanges(ruleEntry.Parameters[i], this.localentryLevel, this.localentryposition, mode, entry, paramPos);
			}
		}

		/// <summary>
		/// Records the last selected function's id as parentid, then re-renders the rule grid.
		/// </summary>
		protected void grdRuleRefresh(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e) {
			DevExpress.Web.ASPxGridView.ASPxGridView grdFunction = this.FindFunctionGrid();
			if ((grdFunction != null)) {
				System.Collections.Generic.List<object> selectedRow = grdFunction.GetSelectedFieldValues("RuleId");
				if ((selectedRow.Count > 0)) {
					int Index = (selectedRow.Count - 1);
					int pRuleid = Convert.ToInt32(selectedRow[Index]);
					this.hidControls.Set("parentid", pRuleid);
					this.LoadRuleEntryTemplate(Convert.ToInt32(selectedRow[0]));
				}
			}
		}
		
		/// <summary>
		/// Shows exactly one of the four value-picker groups: "ldm" shows group 0, "source" group
		/// 1, "fixedvalue" group 2 and "function" group 3.
		/// </summary>
		protected void cbpEntryOptions_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
			if ((e.Parameter == "ldm")) {
				this.navbarColValueSelectOptions.Groups[0].Visible = true;
				this.navbarColValueSelectOptions.Groups[1].Visible = false;
				this.navbarColValueSelectOptions.Groups[2].Visible = false;
				this.navbarColValueSelectOptions.Groups[3].Visible = false;
				((DevExpress.Web.ASPxTreeList.ASPxTreeList)(this.navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM"))).ExpandAll();
				// When the current value is an attribute, its text is split on dots and the fourth
				// segment prefills the search box, e.g. "a.b.c.d" gives "d", and a non-empty
				// result runs the search at once.
				if ((this.hidControls.Get("subruletype").ToString() == "Attribute")) {
					DevExpress.Web.ASPxEditors.ASPxButtonEdit bedDestination = ((DevExpress.Web.ASPxEditors.ASPxButtonEdit)(this.navbarColValueSelectOptions.Groups[0].FindControl("bedDestination")));
					string[] sp = this.hidControls.Get("subrulevalue").ToString().Split('.');
					bedDestination.Text = sp[3];
					DevExpress.Web.ASPxEditors.ASPxListBox lstDestination = ((DevExpress.Web.ASPxEditors.ASPxListBox)(this.navbarColValueSelectOptions.Groups[0].FindControl("lstDestination")));
					if (((lstDestination != null) 
								&& (bedDestination.Text != ""))) {
						this.doLdmSearch(lstDestination, bedDestination.Text);
					}
					bedDestination.Focus();
				}
			}
			else if ((e.Parameter == "source")) {
				this.navbarColValueSelectOptions.Groups[0].Visible = false;
				this.navbarColValueSelectOptions.Groups[1].Visible = true;
				this.navbarColValueSelectOptions.Groups[2].Visible = false;
				this.navbarColValueSelectOptions.Groups[3].Visible = false;
				((DevExpress.Web.ASPxTreeList.ASPxTreeList)(this.navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource"))).ExpandAll();
				// Same prefill as the LDM branch, against the source tree and list.
				if ((this.hidControls.Get("subruletype").ToString() == "Attribute")) {
					DevExpress.Web.ASPxEditors.ASPxButtonEdit bedSource = ((DevExpress.Web.ASPxEditors.ASPxButtonEdit)(this.navbarColValueSelectOptions.Groups[1].FindControl("bedSource")));
					string[] sp = this.hidControls.Get("subrulevalue").ToString().Split('.');
					bedSource.Text = sp[3];
					DevExpress.Web.ASPxEditors.ASPxListBox lstSource = ((DevExpress.Web.ASPxEditors.ASPxListBox)(this.navbarColValueSelectOptions.Groups[1].FindControl("lstSource")));
					if (((lstSource != null) 
								&& (bedSource.Text != ""))) {
						this.doSourceSearch(lstSource, bedSource.Text);
					}
					bedSource.Focus();
				}
			}
			else if ((e.Parameter == "fixedvalue")) {
				this.navbarColValueSelectOptions.Groups[0].Visible = false;
				this.navbarColValueSelectOptions.Groups[1].Visible = false;
				this.navbarColValueSelectOptions.Groups[2].Visible = true;
				this.navbarColValueSelectOptions.Groups[3].Visible = false;
				// Only a value of subruletype "Static" is copied into the literal box.
				if ((this.hidControls.Get("subruletype").ToString() == "Static")) {
					DevExpress.Web.ASPxEditors.ASPxTextBox txtLiteralEntry = ((DevExpress.Web.ASPxEditors.ASPxTextBox)(this.navbarColValueSelectOptions.Groups[2].FindControl("txtLiteralEntry")));
					txtLiteralEntry.Text = this.hidControls.Get("subrulevalue").ToString();
					txtLiteralEntry.Focus();
				}
			}
			else if ((e.Parameter == "function")) {
				this.navbarColValueSelectOptions.Groups[0].Visible = false;
				this.navbarColValueSelectOptions.Groups[1].Visible = false;
				this.navbarColValueSelectOptions.Groups[2].Visible = false;
				this.navbarColValueSelectOptions.Groups[3].Visible = true;
			}
		}
		
		/// <summary>
		/// For the tree captioned "SOURCE", only leaf nodes whose FieldType is not "Schema" can be
		/// selected; other trees are left unchanged.
		/// </summary>
		protected void tree_DataBound(object sender, System.EventArgs e) {
			DevExpress.Web.ASPxTreeList.ASPxTreeList obj = ((DevExpress.Web.ASPxTreeList.ASPxTreeList)(sender));
			if ((obj.Caption == "SOURCE")) {
				DevExpress.Web.ASPxTreeList.TreeListNodeIterator iterator = obj.CreateNodeIterator();
				while ((iterator.Current != null)) {
					DevExpress.Web.ASPxTreeList.TreeListNode node = iterator.Current;
					// FieldType is read on every leaf, so each leaf row must carry it.
					if (((node.HasChildren == false) 
								&& (iterator.Current.GetValue("FieldType").ToString() != "Schema"))) {
						node.AllowSelect = true;
					}
					else {
						node.AllowSelect = false;
					}
					iterator.GetNext();
				}
			}
		}
		
		/// <summary>
		/// Binds the LDM tree by data source id on its callback.
		/// </summary>
		protected void cbpLDM_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			DevExpress.Web.ASPxTreeList.ASPxTreeList treLdm = ((DevExpress.Web.ASPxTreeList.ASPxTreeList)(this.navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM")));
			treLdm.DataSourceID = "dsLDMSchema";
			treLdm.DataBind();
		}
		
		/// <summary>
		/// Binds the source tree by data source id on its callback.
		/// </summary>
		protected void cbpSource_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			DevExpress.Web.ASPxTreeList.ASPxTreeList treSource = ((DevExpress.Web.ASPxTreeList.ASPxTreeList)(this.navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource")));
			treSource.DataSourceID = "dsSourceSchemas";
			treSource.DataBind();
		}
		
		/// <summary>
		/// Appends to session recent-used lists: "A" adds the attribute text, and anything else
		/// loads the rule by id and adds a display item. Entries are not de-duplicated; re-adding a
		/// rule appends it again.
		/// </summary>
		protected void c_cbkAddToRecentUsed_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			if ((cbParams["ruletype"] == "A")) {
				System.Collections.Generic.List<string> recAttrList = SessionCommon.RecentUsedAttributes;
				recAttrList.Add(cbParams["rulevalue"]);
				// The list is written back to session after the change.
				SessionCommon.RecentUsedAttributes = recAttrList;
			}
			else {
				System.Collections.Generic.List<RuleList> recRuleList = SessionCommon.RecentUsedRules;
				TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin logicAdmin = new TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin(this.ConnectionString);
				TALLENEX.GalveVo.Framework.LogicEngine.LogicRule lgRule = logicAdmin.GetRuleByAlternateId(Convert.ToInt32(cbParams["rulevalue"]));
				RuleList newRuleItem = new RuleList();
				newRuleItem.RuleId = lgRule.RuleId;
				newRuleItem.strRuleId = lgRule.RuleId.ToString();
				newRuleItem.RuleName = lgRule.Name.ToString();
				// The display name is the rule name up to the first '-' plus parameter
				// descriptions in parentheses: "Sum-x" with parameters a and b gives "Sum(a, b)",
				// and with no parameters just "Sum".
				string[] parts = lgRule.Name.ToString().Split('-');
				newRuleItem.RuleCleanName = parts[0];
				newRuleItem.ruleParams = lgRule.GetExpectedParameters();
				if ((newRuleItem.ruleParams != null)) {
					string strParams = string.Empty;
					if ((newRuleItem.ruleParams.Count > 0)) {
						strParams = "(";
						for (int i = 0; (i < newRuleItem.ruleParams.Count); i++) {
							if ((i > 0)) {
								strParams = (strParams + ", ");
							}
							strParams = (strParams + newRuleItem.ruleParams[i].Description);
						}
						strParams = (strParams + ")");
					}
					newRuleItem.RuleCleanName = (newRuleItem.RuleCleanName + strParams);
				}
				newRuleItem.RuleDesc = lgRule.Note.ToString();
				newRuleItem.ParameterCount = lgRule.ExpectedParameterCount;
				recRuleList.Add(newRuleItem);
				SessionCommon.RecentUsedRules = recRuleList;
			}
		}
		
		/// <summary>
		/// Rebinds the recent-functions list on request.
		/// </summary>
		protected void cbpRecentList_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			DevExpress.Web.ASPxEditors.ASPxListBox lstRecentFunctions = ((DevExpress.Web.ASPxEditors.ASPxListBox)(this.navbarColValueSelectOptions.Groups[1].FindControl("cbpRecentList").FindControl("lstRecentFunctions")));
			lstRecentFunctions.DataBind();
		}
		
		/// <summary>
		/// Clears the selection on page change so a selection is not carried between pages of the
		/// function grid.
		/// </summary>
		protected void grdFunctions_PageIndexChanged(object sender, System.EventArgs e) {
			((DevExpress.Web.ASPxGridView.ASPxGridView)(sender)).Selection.UnselectAll();
		}
		
		/// <summary>
		/// Runs the source attribute search with the "srctxt" parameter as the search text.
		/// </summary>
		protected void lstSource_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			string srcTxt = cbParams["srctxt"].ToString();
			this.doSourceSearch(((DevExpress.Web.ASPxEditors.ASPxListBox)(source)), srcTxt);
		}
		
		/// <summary>
		/// Searches attributes across the entities ticked in the source tree. A dotted search keeps
		/// only its last segment, e.g. "S.E.Name" searches "Name".
		/// </summary>
		protected void doSourceSearch(DevExpress.Web.ASPxEditors.ASPxListBox lst, string search) {
			if ((string.IsNullOrEmpty(search) != true)) {
				string[] sp = search.Split('.');
				search = sp[(sp.Length - 1)];
			}
			System.Collections.Generic.List<long> entities = new System.Collections.Generic.List<long>();
			System.Collections.Generic.List<long> schemas = new System.Collections.Generic.List<long>();
			System.Collections.Generic.List<long> attributes = new System.Collections.Generic.List<long>();
			DevExpress.Web.ASPxTreeList.ASPxTreeList treSource = ((DevExpress.Web.ASPxTreeList.ASPxTreeList)(this.navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource")));
			DevExpress.Web.ASPxTreeList.TreeListNodeIterator iterator = new DevExpress.Web.ASPxTreeList.TreeListNodeIterator(treSource.RootNode);
			while ((iterator.Current != null)) {
				// Nodes at level 0 are skipped, and of the rest only those whose FieldType is
				// "Entity" contribute keys; the attribute id list passed on stays empty.
				if (((iterator.Current.Selected == true) 
							&& (iterator.Current.Level > 0))) {
					string type = iterator.Current.GetValue("FieldType").ToString();
					long value = Convert.ToInt64(iterator.Current.Key);
					if ((type == "Entity")) {
						entities.Add(value);
					}
				}
				iterator.GetNext();
			}
			lst.DataSource = MetadataHelper.GetListAttributesById(search, entities, attributes, false);
			lst.DataBind();
		}
		
		/// <summary>
		/// Runs the LDM attribute search with the "desttxt" parameter as the search text.
		/// </summary>
		protected void lstDestination_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e) {
			if ((e.Parameter.Length == 0)) {
				return;
			}
			System.Collections.Generic.Dictionary<string, string> cbParams = CallbackHelper.GetParameters(e.Parameter);
			string dstTxt = cbParams["desttxt"].ToString();
			this.doLdmSearch((DevExpress.Web.ASPxEditors.ASPxListBox)(source), dstTxt);
		}
		
		/// <summary>
		/// Like doSourceSearch, but over the LDM tree, and with nothing selected every node is
		/// considered, so the search spans all entities.
		/// </summary>
		protected void doLdmSearch(DevExpress.Web.ASPxEditors.ASPxListBox lst, string search) {
			if ((string.IsNullOrEmpty(search) != true)) {
				string[] sp = search.Split('.');
				search = sp[(sp.Length - 1)];
			}
			System.Collections.Generic.List<long> entities = new System.Collections.Generic.List<long>();
			System.Collections.Generic.List<long> schemas = new System.Collections.Generic.List<long>();
			System.Collections.Generic.List<long> attributes = new System.Collections.Generic.List<long>();
			DevExpress.Web.ASPxTreeList.ASPxTreeList treLDM = ((DevExpress.Web.ASPxTreeList.ASPxTreeList)(this.navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM")));
			bool selectAll = (treLDM.SelectionCount == 0);
			DevExpress.Web.ASPxTreeList.TreeListNodeIterator iterator = new DevExpress.Web.ASPxTreeList.TreeListNodeIterator(treLDM.RootNode);
			while ((iterator.Current != null)) {
				if (((selectAll == true) 
							|| (iterator.Current.Selected == true))) {
					// Nodes without a FieldType value are skipped.
					if ((iterator.Current.GetValue("FieldType") != null)) {
						string type = iterator.Current.GetValue("FieldType").ToString();
						long value = Convert.ToInt64(iterator.Current.Key);
						if ((type == "Entity")) {
							entities.Add(value);
						}
					}
				}
				iterator.GetNext();
			}
			lst.DataSource = MetadataHelper.GetListAttributesById(search, entities, attributes, false);
			lst.DataBind();
		}
		
		/// <summary>
		/// Points the parameter data source at the master row's key so each detail grid lists the
		/// parameters of its own rule.
		/// </summary>
		protected void grdParameterList_BeforePerformDataSelect(object sender, System.EventArgs e) {
			this.dsFunctionParams.SelectParameters["ruleId"].DefaultValue = ((DevExpress.Web.ASPxGridView.ASPxGridView)(sender)).GetMasterRowKeyValue().ToString();
		}
		
		/// <summary>
		/// Colours each parameter link by its result type; unlisted types and Logical are black.
		/// </summary>
		protected void grdParameterList_HtmlDataCellPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableDataCellEventArgs e) {
			DevExpress.Web.ASPxEditors.ASPxHyperLink hypRule = ((DevExpress.Web.ASPxEditors.ASPxHyperLink)(((DevExpress.Web.ASPxGridView.ASPxGridView)(sender)).FindRowCellTemplateControl(e.VisibleIndex, null, "hypFuncParam")));
			TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType rowType = ((TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType)(((DevExpress.Web.ASPxGridView.ASPxGridView)(sender)).GetRowValues(e.VisibleIndex, "Type")));
			switch (rowType) {
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Logical:
					hypRule.ForeColor = System.Drawing.Color.Black;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Currency:
					hypRule.ForeColor = System.Drawing.Color.Orange;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Date:
					hypRule.ForeColor = System.Drawing.Color.Purple;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Enumerated:
					hypRule.ForeColor = System.Drawing.Color.Maroon;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Float:
					hypRule.ForeColor = System.Drawing.Color.Gray;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.Number:
					hypRule.ForeColor = System.Drawing.Color.Green;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.String:
					hypRule.ForeColor = System.Drawing.Color.Teal;
					break;
				case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ResultType.AttributeName:
					hypRule.ForeColor = System.Drawing.Color.Blue;
					break;
				default:
					hypRule.ForeColor = System.Drawing.Color.Black;
					break;
			}
		}
		
		/// <summary>
		/// Clears the selection only when paging happens during a callback.
		/// </summary>
		protected void grid_PageIndexChanged(object sender, System.EventArgs e) {
			if (((DevExpress.Web.ASPxGridView.ASPxGridView)(sender)).IsCallback) {
				((DevExpress.Web.ASPxGridView.ASPxGridView)(sender)).Selection.UnselectAll();
			}
		}
		
		/// <summary>
		/// Gives each auto-filter editor a client instance name equal to its column's field name,
		/// so client script can reach it by that name.
		/// </summary>
		protected void grid_AutoFilterCellEditorInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewEditorEventArgs e) {
			e.Editor.ClientInstanceName = e.Column.FieldName;
		}
	}
}
