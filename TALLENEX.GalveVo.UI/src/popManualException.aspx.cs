/*
 * Backs a popup page that either raises manual exceptions on selected composition rows or, in its
 * override view, sets up an override for one exception. Every request, DevExpress callbacks
 * included, runs SetupForm, which reads the query string and two session keys to pick the view,
 * fill the controls and rebuild the instance fields that the callback handlers read. In the entry
 * view, cbHelper "Create" raises exceptions through RaiseExceptions, while cbpOvwOvd "Override"
 * raises a single exception, stores its id in session and switches to the override view. In the
 * override view, cbpOvdDataHelper puts the chosen rule id into the hBteOvdData hidden field, which
 * cbHelper "Save" reads to create the override, and "Close" runs the abandon cleanup for the
 * stored exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections;

using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public partial class popManualException : BasePage
    {   
        /// <summary>
        /// Session key for the flag set when the Override callback switches to the override view;
        /// SetupForm checks it so later requests stay in that view even when the URL has no "ovd"
        /// parameter.
        /// </summary>
        private const string IS_OVERRIDE = "popManualException.isOverride";
        /// <summary>
        /// Session key for the id of the exception raised by the Override callback; SetupForm falls
        /// back to it when "exid" is not in the query string, and the Close callback reads it as a
        /// boxed Int64.
        /// </summary>
        private const string EXCEPTION_ID = "popManualException.ExceptionId";
        /// <summary>
        /// Filled only by LoadOverrideView during the current request; the Save callback passes it
        /// to CreateOverrideAndProcess, so it is set only when SetupForm has taken the override
        /// branch.
        /// </summary>
        private ExceptionData __excData;
        /// <summary>
        /// Filled by SetupForm in the entry view only; Severity_CustomJSProperties reads it to tell
        /// the client which severities are actionable.
        /// </summary>
        private List<GalveVoExceptionSeverity> __severityList;
        /// <summary>
        /// Created lazily by SetupForm the first time composition info is needed for a single row.
        /// </summary>
        private CompositionService __compService;
        /// <summary>
        /// Parsed from the pipe-separated "rowIds" query parameter on every request; its count
        /// decides whether the overwrite controls are shown and whether Create keeps the overwrite
        /// value.
        /// </summary>
        private List<Int64> __rowIds;
        private string __colName;
        private string __cellValue;
        /// <summary>
        /// Reset to 0 at the start of SetupForm, then set from "cvid" in the entry view or from the
        /// exception data in the override view.
        /// </summary>
        private Int64 __cvId;
        private string __jsActionOnReturn;

        /// <summary>
        /// These properties only wrap the backing fields; the equality guard compares references
        /// for lists and values for the other types, and it has no other effect.
        /// </summary>
        public ExceptionData ExcData
        {
            get { return __excData; }
            set
            {
                if (__excData == value) return;
                __excData = value;
            }
        }

        public List<Int64> RowIds
        {
            get { return __rowIds; }
            set
            {
                if (__rowIds == value) return;
                __rowIds = value;
            }
        }

        public String ColName
        {
            get { return __colName; }
            set
            {
                if (__colName == value) return;
                __colName = value;
            }
        }

        public String CellValue
        {
            get { return __cellValue; }
            set
            {
                if (__cellValue == value) return;
                __cellValue = value;
            }
        }

        public Int64 CvId
        {
            get { return __cvId; }
            set
            {
                if (__cvId == value) return;
                __cvId = value;
            }
        }

        public string JsActionOnReturn
        {
            get { return __jsActionOnReturn; }
            set
            {
                if (__jsActionOnReturn == value) return;
                __jsActionOnReturn = value;
            }
        }

        #region "Event Handlers"
        protected void Page_Load(object sender, EventArgs e)
        {
            // On the first GET of the popup, both session keys are cleared so that override state
            // from an earlier use of the popup does not send this one straight into the override
            // view.
            if (!this.IsPostBack)
            {
                Session[IS_OVERRIDE] = null;
                Session[EXCEPTION_ID] = null;
            }
            // Runs on postbacks and callbacks as well, because instance fields do not survive
            // between requests and the callback handlers depend on what SetupForm rebuilds.
            this.SetupForm();
        }

        protected void Severity_CustomJSProperties(object sender, DevExpress.Web.ASPxClasses.CustomJSPropertiesEventArgs e)
        {
            try
            {
                // Maps each severity Id to its IsActionable flag and sends the map to the client
                // as the cpData property, so client script can check a severity without a round
                // trip.
                Hashtable jsProperties = new Hashtable();

                // __severityList is only filled when SetupForm took the entry-view branch in this
                // request; any exception here is logged and cpData is not sent.
                foreach (var s in __severityList)
                {
                    jsProperties[s.Id] = s.IsActionable;
                }
                e.Properties["cpData"] = jsProperties;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        protected void Severity_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            DevExpress.Web.ASPxEditors.ASPxComboBox cboSeverity = sender as DevExpress.Web.ASPxEditors.ASPxComboBox;
            try
            {
                // The first parameter key selects the action; only "severity" is handled here, and
                // any other key leaves the combo box unchanged.
                Dictionary<string, string> paramsFromClient = CallbackHelper.GetParameters(e.Parameter);
                if (paramsFromClient != null && paramsFromClient.Count > 0)
                {
                    string key = paramsFromClient.Keys.FirstOrDefault();
                    switch (key)
                    {
                        case "severity":
                            {
                                Int64 selectedSeverity = -1;
                                // If the value does not parse as Int64, the selection stays as it
                                // was.
                                if (Int64.TryParse(paramsFromClient["severity"], out selectedSeverity))
                                {
                                    // When an overwrite value has been typed, the new severity is
                                    // applied only if it is actionable; a non-actionable choice is
                                    // ignored and the previous selection stays. With an empty
                                    // overwrite box, any parsed severity is applied.
                                    if (!string.IsNullOrEmpty(this.txtOverwriteValue.Text))
                                    {
                                        // we have an overwrite value, so I should keep the secerity as Actionable

                                        if (ExceptionHelper.IsSeverityActionable(selectedSeverity))
                                        {
                                            cboSeverity.SelectedItem = cboSeverity.Items.FindByValue(selectedSeverity.ToString());
                                        }
                                    }
                                    else
                                    {
                                        cboSeverity.SelectedItem = cboSeverity.Items.FindByValue(selectedSeverity.ToString());
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        protected void cbpOvdDataHelper_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                // Handles the result of the rule or data selector popups; the "SetData" value
                // picks how the selection becomes a rule id stored in hBteOvdData.
                Dictionary<string, string> paramsFromClient = CallbackHelper.GetParameters(e.Parameter);
                if (paramsFromClient != null && paramsFromClient.Count > 0)
                {
                    string key = paramsFromClient.Keys.FirstOrDefault();
                    switch (key)
                    {
                        case "SetData":
                            {
                                // Both values default to 0 and an empty string when their keys are
                                // absent or, for ruleId, when parsing fails.
                                Int64 ruleId = 0;
                                string ruleName = "";
                                if (paramsFromClient.ContainsKey("ruleId"))
                                {
                                    Int64.TryParse(paramsFromClient["ruleId"], out ruleId);
                                }
                                if (paramsFromClient.ContainsKey("ruleName"))
                                {
                                    ruleName = paramsFromClient["ruleName"];
                                }
                                switch (paramsFromClient["SetData"])
                                {
                                    case "attribute":
                                        {
                                            var admin = new LogicEngineAdmin(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString());
                                            // Builds a simple Parameter rule whose name and single
                                            // child are the selected attribute path, in the
                                            // Delivery process and Composition subprocess; AddRule
                                            // returns the new rule id, which replaces any ruleId
                                            // sent by the client.
                                            var rule = new LogicRule(paramsFromClient["subrulevalue"], ResultType.Parameter, RuleType.Simple, "Delivery")
                                            {
                                                RulesInSet = new List<IRuleChild>()
                                                {
                                                    new RuleChild(paramsFromClient["subrulevalue"],ParameterType.Attribute)
                                                },
                                                SubProcess = "Composition"
                                            };
                                            ruleId = admin.AddRule(rule, SessionCommon.UserName);
                                            // hBteOvdData is the hidden field that the Save
                                            // callback and the client "function" and "rule" menu
                                            // items read the rule id and name from.
                                            hBteOvdData.Set("ruleId", ruleId);
                                            hBteOvdData.Set("ruleName", ruleName);
                                            if (paramsFromClient.ContainsKey("subrulevalue"))
                                            {
                                                // A valid attribute path has four dot-separated
                                                // parts; the first part decides the prefix, for
                                                // example "ldm.a.b.c" gives "[L]." and any other
                                                // first part gives "[S].". A path with another part
                                                // count only logs a debug message.
                                                string[] attributePath = paramsFromClient["subrulevalue"].Split('.');
                                                if (attributePath.Length == 4)
                                                {
                                                    bteOvdInfoData.Text = (attributePath[0] == "ldm" ? "[L]." : "[S].") + this.bteOvdInfoData.Text;
                                                }
                                                else
                                                {
                                                    LoggingManager.Debug("cbpParams_Callback: Attribute value is not a valid four parts attribute.");
                                                }
                                            }
                                            else
                                            {
                                                LoggingManager.Debug("cbpParams_Callback: 'subrulevalue'is not passed in the query string.");
                                            }
                                        }
                                        break;
                                    case "fixedvalue":
                                        {
                                            var admin = new LogicEngineAdmin(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString());
                                            // Same as the attribute case, except that the selected
                                            // value becomes a FreeText child; no prefix is added
                                            // to the displayed text.
                                            var rule = new LogicRule(paramsFromClient["subrulevalue"], ResultType.Parameter, RuleType.Simple, "Delivery")
                                            {
                                                RulesInSet = new List<IRuleChild>()
                                                {
                                                    new RuleChild(paramsFromClient["subrulevalue"],ParameterType.FreeText)
                                                },
                                                SubProcess = "Composition"
                                            };
                                            ruleId = admin.AddRule(rule, SessionCommon.UserName);
                                            hBteOvdData.Set("ruleId", ruleId);
                                            hBteOvdData.Set("ruleName", ruleName);
                                        }
                                        break;
                                    case "rule":
                                        {
                                            // An existing rule was chosen, so no rule is created
                                            // and the client-supplied id (0 if missing) and name
                                            // are stored as they are.
                                            hBteOvdData.Set("ruleId", ruleId);
                                            hBteOvdData.Set("ruleName", ruleName);
                                            bteOvdInfoData.Text = "[R]." + this.bteOvdInfoData.Text;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
        #endregion

        private void SetupForm()
        {
            try
            {
                // Cleared first so that a missing or unparsable "cvid" leaves 0 rather than a
                // value from an earlier step.
                __cvId = 0;
                // Without a query string, nothing is set up and the page only logs a debug
                // message.
                if (Request.QueryString != null && Request.QueryString.HasKeys())
                {
                    // The parent popup name is passed to both close buttons as cpPopName; each
                    // block updates an existing entry instead of adding a second one with the same
                    // key.
                    if (Request.QueryString["defPopupName"] != null)
                    {
                        if (this.btnClose.JSProperties.ContainsKey("cpPopName"))
                        {
                            this.btnClose.JSProperties["cpPopName"] = Request.QueryString["defPopupName"];
                        }
                        else
                        {
                            this.btnClose.JSProperties.Add("cpPopName", Request.QueryString["defPopupName"]);
                        }
                        if (this.btnCompOvdClose.JSProperties.ContainsKey("cpPopName"))
                        {
                            this.btnCompOvdClose.JSProperties["cpPopName"] = Request.QueryString["defPopupName"];
                        }
                        else
                        {
                            this.btnCompOvdClose.JSProperties.Add("cpPopName", Request.QueryString["defPopupName"]);
                        }
                    }

                    // The override popup name goes to the Override button as cpOvdPopName for its
                    // client script.
                    if (Request.QueryString["ovdPopupName"] != null)
                    {
                        if (this.btnOverride.JSProperties.ContainsKey("cpOvdPopName"))
                        {
                            this.btnOverride.JSProperties["cpOvdPopName"] = Request.QueryString["ovdPopupName"];
                        }
                        else
                        {
                            this.btnOverride.JSProperties.Add("cpOvdPopName", Request.QueryString["ovdPopupName"]);
                        }
                    }

                    if (Request.QueryString["jsReturnAction"] != null)
                    {
                        // Restores "+" characters from the "###" marker, because a literal "+" in
                        // a query string value is decoded as a space; for example "a###b" becomes
                        // "a+b".
                        if (this.cbHelper.JSProperties.ContainsKey("cpAction"))
                        {
                            this.cbHelper.JSProperties["cpAction"] = Request.QueryString["jsReturnAction"].Replace("###", "+");
                        }
                        else
                        {
                            this.cbHelper.JSProperties.Add("cpAction", Request.QueryString["jsReturnAction"].Replace("###", "+"));
                        }
                    }
                    
                    // Either an explicit "ovd" parameter or the session flag set by the Override
                    // callback selects view 1, the override setup.
                    if (Request.QueryString["ovd"] != null || Session[IS_OVERRIDE] != null)
                    {
                        mView.ActiveViewIndex = 1;
                        if (Request.QueryString["exid"] != null || Session[EXCEPTION_ID] != null)
                        {
                            Int64 exceptionId = -1;
                            // The "exid" query value takes precedence over the session id; a value
                            // that does not parse only logs a debug message and leaves the
                            // override fields empty.
                            if (Int64.TryParse(Request.QueryString["exid"] != null ? Request.QueryString["exid"] : Session[EXCEPTION_ID].ToString(), out exceptionId))
                            {
                                this.LoadOverrideView(exceptionId);
                            }
                            else
                            {
                                LoggingManager.Debug("Exception Id could not be parsed to int. Id=" + Request.QueryString["exid"]);
                            }
                        }
                        else
                        {
                            LoggingManager.Debug("Exception Id is not passed in the query string.");
                        }
                    }
                    else 
                    {
                        // View 0 is the exception entry form, built from the row, column and cell
                        // values in the query string.
                        mView.ActiveViewIndex = 0;

                        this.__severityList = ExceptionHelper.ListAllSeverities(true);
                        // Items are added on every request because SetupForm runs on each postback
                        // and callback.
                        this.cboSeverity.Items.AddRange(__severityList.Select(v => new DevExpress.Web.ASPxEditors.ListEditItem()
                        {
                            Text = v.Name, Value = v.Id, ValueString = v.Id.ToString()
                        }).ToList());

                        if (Request.QueryString["colName"] != null)
                        {
                            this.__colName = Request.QueryString["colName"];
                        }
                        if (Request.QueryString["cvid"] != null)
                        {
                            // On a parse failure TryParse writes 0 to __cvId.
                            Int64.TryParse(Request.QueryString["cvid"], out this.__cvId);
                        }

                        if (Request.QueryString["rowIds"] != null)
                        {
                            // For example "12|34" becomes [12, 34]; an empty or non-numeric
                            // segment makes ConvertToLongs throw, which the outer catch logs.
                            this.__rowIds = ConvertToLongs(Request.QueryString["rowIds"].Split('|'));
                        }
                        if (Request.QueryString["val"] != null)
                        {
                            this.__cellValue = Request.QueryString["val"];
                        }

                        // Defaults the severity to the item whose text is "Action Required" only
                        // when nothing is selected and nothing is typed, so a selection the user
                        // made earlier is kept.
                        if (cboSeverity.SelectedItem == null && string.IsNullOrEmpty(cboSeverity.Text))
                        {
                            this.cboSeverity.SelectedItem = this.cboSeverity.Items.FindByText("Action Required");
                        }

                        // With several rows, no single cell can be overwritten, so the overwrite
                        // box, data info and Override button are hidden or disabled; Create also
                        // drops the overwrite value in this case.
                        if (this.__rowIds.Count > 1)
                        {
                            this.lblOverwriteValue.Visible = false;
                            this.txtOverwriteValue.Visible = false;
                            this.dataInfoGroupBox.Visible = false;
                            this.btnOverride.Enabled = false;
                        }
                        else if (this.__rowIds.Count == 1)
                        {
                            if (__compService == null) __compService = new CompositionService();
                            // For a single row, the service looks up details of that cell using
                            // the view id, the row id, the column name and the current value, and
                            // a null result leaves the read-only fields blank.
                            CompositionInfoForManualException compInfo =__compService.GetCompositionInfoForManualExecption(
                                this.CvId,this.RowIds[0],this.ColName,this.CellValue, new TALLENEX.TM.Framework.DDL.DDLService());
                            if (compInfo != null)
                            {
                                this.txtExcRecordName.Text = compInfo.DefaultColumnValue;
                                this.txtRecordEntity.Text = compInfo.EntityLabel;
                                this.txtRecordId.Text = compInfo.SourceRowId.ToString();
                                this.txtOutputValue.Text = compInfo.OutputValue;
                                this.txtPrevPubValue.Text = compInfo.PreviousValue;
                            }
                        }
                    }
                }
                else
                {
                    LoggingManager.Debug("No Query String!");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Will load the exception data.
        /// </summary>
        /// <param name="exceptionId"></param>
        private void LoadOverrideView(Int64 exceptionId)
        {
            try
            {
                // The id is narrowed to Int32, so a value outside that range throws and is only
                // logged by the catch below.
                ExceptionData data = new ExceptionHelper().GetExceptionById(Convert.ToInt32(exceptionId), "Composition");
                this.__excData = data;
                this.txtActiveDate.Text = DateTime.Today.ToShortDateString();
                this.txtCompName.Text = data.CompositionName;
                // A non-positive composition id is shown as blank rather than as 0 or a negative
                // number.
                this.txtCompId.Text = data.CompositionId <= 0 ? "" : data.CompositionId.ToString();
                this.txtColName.Text = data.CompositionColumnName;
                this.txtColId.Text = data.TargetAttributeId.ToString();
                this.txtRuleName.Text = data.RuleName;
                // Also sets CvId, so later steps in this request use the view of the exception
                // rather than the "cvid" query value.
                this.CvId = data.CompositionViewId.HasValue ? data.CompositionViewId.Value : 0;
                this.txtRuleId.Text = data.RuleMasterId.HasValue ? data.RuleMasterId.ToString() : "";
                this.txtExceptionId.Text = exceptionId.ToString();
                // The menu click handler is only built when the page was opened with a parent
                // popup name; otherwise the menu keeps whatever handler the markup gives it.
                if (Request.QueryString["defPopupName"] != null)
                {
                    // Builds the client ItemClick handler for popActionMenu. Each item hides the
                    // menu, builds a query string from the composition view id and the current
                    // text of bteOvdInfoData, and loads a selector page into c_popRuleSelection,
                    // which returns through CloseDataSelection_OVD.
                    StringBuilder bteClientClick = new StringBuilder();
                    bteClientClick.Append(@"function(s, e) {").Append(Environment.NewLine);
                    bteClientClick.Append(@"                        if (!e || !e.item) return;").Append(Environment.NewLine);
                    bteClientClick.Append(@"                        var popupRuleWindow = c_popRuleSelection;                            ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                        switch (e.item.name) {").Append(Environment.NewLine);
                    bteClientClick.Append(@"                             case 'ldm': { ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                    // {0} is the composition view id (a null value formats as empty) and {1} is
                    // the client instance name of bteOvdInfoData, whose text is read when the item
                    // is clicked.
                    bteClientClick.AppendFormat(@"                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=attribute&proc=COMP&coltype=ldm&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", data.CompositionViewId , this.bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleAttributeSelection.aspx?' + str); ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetSize(750,410); ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.Show(); popupRuleWindow.UpdatePosition();     ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                }").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                break;").Append(Environment.NewLine);
                    bteClientClick.Append(@"                            case 'source': { ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                    bteClientClick.AppendFormat(@"                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=attribute&proc=COMP&coltype=source&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", data.CompositionViewId , this.bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleAttributeSelection.aspx?' + str);").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetSize(750,410);  ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.Show(); popupRuleWindow.UpdatePosition();     ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                }").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                break;         ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                            case 'fixedvalue': { ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                    bteClientClick.AppendFormat(@"                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=simple&proc=COMP&coltype=fixedvalue&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", data.CompositionViewId , this.bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleFixedValueEntry.aspx?' + str); ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetSize(650,190); ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.Show(); popupRuleWindow.UpdatePosition();     ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                }").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                break;        ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                            case 'function': { ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                    // The "function" and "rule" items pass the rule id and name stored earlier in
                    // hBteOvdData by cbpOvdDataHelper, falling back to 0 and an empty name.
                    bteClientClick.Append(@"                                    var ruleid = typeof hBteOvdData.Get('ruleId')!='undefined'?hBteOvdData.Get('ruleId'):0;").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    var rulename = typeof hBteOvdData.Get('ruleName')!='undefined'?hBteOvdData.Get('ruleName'):'';").Append(Environment.NewLine);
                    bteClientClick.AppendFormat(@"                              var str='cvID={0}&colID=&ruleid='+ruleid+'&colText=' + {1}.GetText() + '&rulescope=simple&proc=COMP&coltype=function&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", data.CompositionViewId , this.bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetContentUrl('popSimpleRuleSelector.aspx?' + str);").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetSize(1350,750); ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.Show(); popupRuleWindow.UpdatePosition();     ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                }").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                break;                         ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                            case 'rule': {").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    var ruleId = typeof hBteOvdData.Get('ruleId')!='undefined'?hBteOvdData.Get('ruleId'):0;").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    var rulename = hBteOvdData.Get('ruleName')!='undefined'?hBteOvdData.Get('ruleName'):'';                            ").Append(Environment.NewLine);
                    bteClientClick.AppendFormat(@"                              var str='cvID={0}&colID=&ruleid='+ruleId+'&rulename=' + {1}.GetText() + '&rulescope=complex&proc=COMP&process=Delivery&subprocess=Composition&coltype=rule&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", data.CompositionViewId, this.bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleSelection.aspx?' + str); ").Append(Environment.NewLine);
                    // The rule selector is sized to the browser window with its width capped at
                    // 1280; for example, a 1600x900 window gives 1280x900 and a 1024x700 window
                    // gives 1024x700.
                    bteClientClick.Append(@"                                    var difWidth = $(window).width(); var difHeight =  $(window).height(); if (difWidth > 1280){ popupRuleWindow.SetSize(1280, difHeight); } else popupRuleWindow.SetSize(difWidth , difHeight);").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                    popupRuleWindow.Show(); popupRuleWindow.UpdatePosition();    ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                }").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                break;                         ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                            default:").Append(Environment.NewLine);
                    bteClientClick.Append(@"                                break;").Append(Environment.NewLine);
                    bteClientClick.Append(@"                        }                                                                                        ").Append(Environment.NewLine);
                    bteClientClick.Append(@"                  }                                                                                        ").Append(Environment.NewLine);
                    // Assigned on every request in the override view, since SetupForm calls this
                    // method each time.
                    this.popActionMenu.ClientSideEvents.ItemClick = bteClientClick.ToString();
                }
                else
                {
                    LoggingManager.Debug("No 'popupName' key found in the Query String. QueryString:" + Request.QueryString.ToString());
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
       
        /// <summary>
        /// Close the popup
        /// </summary>
        private void ClosePopup()
        {
            string popupName = Request.QueryString["defPopupName"];
            // JavaScriptStringEncode with true wraps the name in double quotes, so the script
            // becomes window.parent["name"].Hide(); a missing name becomes an empty quoted string.
            string script = string.Format("<script type='text/javascript'>\r\n                                         window.parent[{0}].Hide();\r\n                                </script>", HttpUtility.JavaScriptStringEncode(popupName ?? string.Empty, true));
            ClientScript.RegisterStartupScript(this.GetType(), "close", script);
        }

        /// <summary>
        /// Will raise manual exceptions for the selected rows.
        /// </summary>
        /// <param name="description"></param>
        /// <param name="severityValue"></param>
        /// <param name="overwrite"></param>
        private List<Int64> RaiseExceptions(string description, string severityValue, string overwrite)
        {
            // An empty or null overwrite means a plain exception; any text makes it an override.
            bool isOverride = !string.IsNullOrEmpty(overwrite);
            // The severity arrives as numeric text from the client; non-numeric text throws a
            // FormatException, which the calling callback reports as a failure.
            ExceptionSeverity severity = (ExceptionSeverity)Convert.ToInt32(severityValue);

            var cService = new CompositionService();
            // The service builds exception objects for every selected row of the column in the
            // current view; the helper then raises them with the overwrite value, and its list of
            // ids is the result.
            List<GalveVo.Framework.ContractModel.ExceptionManager.GalveVoExceptionCore> excs =
                cService.GetExceptions(this.CvId, this.RowIds, this.ColName, severity, description, SessionCommon.UserName, isOverride, new TM.Framework.DDL.DDLService());

            return CompositionHelper.RaiseManualExceptions(description, severity, isOverride, overwrite, SessionCommon.UserName, excs);
        }

        private static List<Int64> ConvertToLongs(string[] rowIds)
        {
            // Converts each pipe-split row id with Convert.ToInt64, so the first bad segment
            // throws and no partial list is returned.
            var retValue = new List<Int64>();
            foreach (string rowId in rowIds)
            {
                retValue.Add(Convert.ToInt64(rowId));
            }
            return retValue;
        }

        protected void cbHelper_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            try
            {
                Dictionary<string, string> paramsFromClient = CallbackHelper.GetParameters(e.Parameter);

                if (paramsFromClient != null && paramsFromClient.Count > 0)
                {
                    // Dispatches on the first parameter key: Create raises exceptions, Save
                    // creates the override and Close runs the abandon cleanup.
                    switch (paramsFromClient.Keys.FirstOrDefault())
                    {
                        case "Create":
                            #region
                            {
                                // RowIds comes from the query string and is rebuilt by SetupForm
                                // in this same callback; without rows, a description or a
                                // severity, nothing is raised.
                                if (paramsFromClient.ContainsKey("descr")
                                    && paramsFromClient.ContainsKey("sev")
                                    && this.RowIds != null && this.RowIds.Count > 0)
                                {
                                    try
                                    {
                                        this.RaiseExceptions(
                                                    paramsFromClient["descr"],
                                                    paramsFromClient["sev"],
                                                    this.__rowIds.Count > 1 ? string.Empty : paramsFromClient["ovw"]
                                            );
                                        e.Result = "Exception created successfully.";
                                    }
                                    catch (Exception ex)
                                    {
                                        e.Result = "Create manual exception operation failed. Try to refresh the page and try again.";
                                        LoggingManager.LogGalveVoSystemError("Create Manual Exception:", ex);
                                    }
                                }
                                else
                                {
                                    e.Result = "Cannot create exception because description and/or severity is missing.";
                                    // A new ArgumentException is passed only so that the logger
                                    // records this case as an error entry.
                                    LoggingManager.LogGalveVoSystemError("Create Manual Exception:Cannot create exception because description and/or severity is missing.", new ArgumentException());
                                }
                                break;
                            }
                        #endregion

                        case "Save":
                            #region "Save"
                            {
                                try
                                {
                                    OverrideHelper oHelper = new OverrideHelper();
                                    int ruleId = 0;
                                    // The rule id was stored by cbpOvdDataHelper as Int64 and is
                                    // parsed here as Int32; a missing value or one that does not
                                    // fit sends the request to the catch-all failure message.
                                    if (Int32.TryParse(hBteOvdData.Get("ruleId").ToString(), out ruleId))
                                    {
                                        String ovid = String.Empty;
                                        // Uses today as the start date and the end of the chosen
                                        // expiry day: 23.99 hours is 23 h 59 min 24 s after
                                        // midnight. __excData was loaded by SetupForm through
                                        // LoadOverrideView in this same request. A false result
                                        // means the override could not be calculated for the
                                        // column.
                                        if (!oHelper.CreateOverrideAndProcess(this.__excData, DateTime.Today, this.txtOvdInfoDescr.Text,this.dteExpireDate.Date.AddHours(23.99), ruleId, this.chkOvdValability.Checked, SessionCommon.UserName,out ovid))
                                        {
                                            e.Result = "Save operation failed. The override cannot be calculated for the given composition column.";
                                        }
                                        else
                                        {
                                            e.Result = "Override created successfully.";
                                        }
                                    }
                                    else
                                    {
                                        e.Result = "Save operation failed. The selected rule could not be read. Try to refresh the page and try again.";
                                        LoggingManager.Debug("Save Override:Cannot parse ruleid" + (hBteOvdData.Get("ruleId") as string == null ? "" : hBteOvdData.Get("ruleId") as string));
                                    }
                                }
                                catch (TALLENEX.GalveVo.Framework.ContractModel.Override.DuplicateOverrideException dupEx)
                                {
                                    e.Result = string.Format("Save operation failed. This cell has allready an overwrite on id:{0}.", dupEx.ExistingOverrideId);
                                    LoggingManager.LogGalveVoSystemError("Save Override:", dupEx);
                                }
                                catch (Exception ex)
                                {
                                    e.Result = "Save operation failed. Try to refresh the page and try again.";
                                    LoggingManager.LogGalveVoSystemError("Save Override:", ex);
                                }
                                break;
                            }
                        #endregion
                        case "Close":
                            #region
                            {
                                try
                                {
                                    // The id was stored as a boxed long by the Override callback,
                                    // so this cast gives a value only after that flow; otherwise
                                    // Close does nothing.
                                    Int64? exceptionId = Session[EXCEPTION_ID] as Int64?;
                                    if (exceptionId.HasValue)
                                    {
                                        StateMachineHelper.CleanAfterAbandonOverride(exceptionId.Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed cleanup is shown to the user through the error
                                    // popup and logged.
                                    this.errmessage.Text = "Failed to create the exception. Please contact your Administrator.";
                                    this.errpopup.ShowOnPageLoad = true;
                                    LoggingManager.Debug("popManualException - cbpOvwOvd_Callback [Close].");
                                    LoggingManager.LogGalveVoSystemError(ex);
                                }
                                break;
                            }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        protected void cbpOvwView_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
        }

        protected void cbpOvwOvd_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                Dictionary<string, string> paramsFromClient = CallbackHelper.GetParameters(e.Parameter);
                // Nothing runs unless rows were passed in the query string.
                if (paramsFromClient != null && paramsFromClient.Count > 0 && RowIds != null && RowIds.Count > 0)
                {
                    switch (paramsFromClient.Keys.FirstOrDefault())
                    {
                        case "Override":
                            #region
                            try
                            {
                                if (paramsFromClient.ContainsKey("descr") && paramsFromClient.ContainsKey("sev"))
                                {
                                    // No overwrite is passed, so a plain exception is raised, and
                                    // only the first returned id is used; the Override button is
                                    // disabled when several rows are selected. An empty result
                                    // throws and shows the error popup.
                                    long exceptionId = RaiseExceptions(
                                                paramsFromClient["descr"],
                                                paramsFromClient["sev"],
                                                null)[0];
                                    // Switches to the override view in this response and stores
                                    // the flag and id in session, so the following Save, Close and
                                    // data-helper callbacks rebuild the override view for this
                                    // exception through SetupForm.
                                    mView.ActiveViewIndex = 1;
                                    Session[IS_OVERRIDE] = true;
                                    Session[EXCEPTION_ID] = exceptionId;
                                    this.LoadOverrideView(exceptionId);
                                    // Carries the exception description into the override
                                    // description box as its starting text.
                                    this.txtOvdInfoDescr.Text = paramsFromClient["descr"];
                                    this.errmessage.Text = "Exception was created successfully.\n If you close the Override setup screen without saving the exception won't be deleted.";
                                    this.errpopup.ShowOnPageLoad = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                this.errmessage.Text = "Failed to create the exception. Please contact your Administrator.";
                                this.errpopup.ShowOnPageLoad = true;
                                LoggingManager.Debug("popManualException - cbpOvwOvd_Callback [Override]: Exception Ids list is null or empty.");
                                LoggingManager.LogGalveVoSystemError(ex);
                            }
                            break;
                            #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
       
    }
}
