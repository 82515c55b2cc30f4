/*
 * Shows an override of a data exception, or creates one, in one of two modes. New fills the form
 * from exception data and wires a client menu that opens rule and value selector popups. View
 * loads a stored override into read-only fields and, for matching overrides, shows source and
 * target instrument rows in grids whose middle columns scroll in windows kept in session state.
 * Page_Load calls SetupForm, which computes the read-only flag, writes the client scripts and then
 * calls LoadOverrideView; three callback handlers then store a chosen rule in a hidden field,
 * save, transition or expire the override, and move the grid column window. The public properties
 * and the loaded override are plain fields, so they hold values only within one request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.Visualization3D;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.ExceptionManager;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities;
using TALLENEX.GalveVo.Framework.Membership;

using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxHiddenField;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxPanel;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxRoundPanel;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Declared as an IStateMachine, with ApplyTransition and IsUpdateable as its public
    /// state-machine operations. The state-machine and override services are created on first use
    /// when none was assigned, so a host can supply its own through StateMachineService and
    /// OvdService.
    /// </summary>
    public class OverrideDetail : BaseControl, TALLENEX.GalveVo.Presentation.Helpers.IStateMachine
    {
        #region Constants

        /// <summary>
        /// Prefix for the session key that stores each grid's column window start. The grid ID is
        /// appended, so gvwInstrumentDetailRow and gvwTargetInstrumentDetailRow keep separate
        /// positions within one user session.
        /// </summary>
        public const string VariableColumnPositionKey = "OverrideDetail.VariableColumnPositionKey";

        //default columns bind to grid when is the first call 
        public const int VisibleColumns = 11;

        /// <summary>
        /// Number of columns the window moves on a next or previous step. A next step is capped at
        /// the columns still to the right, so with 2 remaining it moves by 2. The window width
        /// comes from VisibleColumns as 11 minus (fixed count minus 3).
        /// </summary>
        public const int ColumnShift = 4;

        #endregion

        #region Enums

        /// <summary>
        /// Selects the branch of LoadOverrideView. New builds the form for creating an override
        /// from an exception id, and View shows a stored override by its id. An unset OperationMode
        /// is New, because the field's default is 0.
        /// </summary>
        public enum OperationModeEnum
        {
            New = 0,
            View = 1
        }

        #endregion

        #region Members

        private StateMachineManagerService _stateMachineService;
        /// <summary>
        /// Exception loaded in New mode. The Save callback passes it to CreateOverrideAndProcess,
        /// so the New branch of LoadOverrideView must have run earlier in the same request, which
        /// Page_Load does.
        /// </summary>
        private ExceptionData _excData;
        private long? _workItemId;
        private long? _exceptionId;
        private long? _overrideId;
        private string _defaultPopupName;
        /// <summary>
        /// When true, it blocks the Save, Action and SetData callbacks and the New-mode menu
        /// script. It is computed at Page_Init and again in every SetupForm call.
        /// </summary>
        private bool _isReadOnly;
        private OperationModeEnum _operationMode;
        private string _closeClientClick;
        private string _operationEndCallback;
        private OverrideService _ovdService;
        /// <summary>
        /// Override loaded in View mode. MakeBreakGridCustomCallback reads its instrument tables,
        /// so it relies on Page_Load having filled this field earlier in the same request.
        /// </summary>
        private OverrideDefinitionDetail _overrideDetail;

        #endregion

        #region Controls

        protected ASPxCallback cbHelper;
        protected ASPxCallbackPanel cbpOvdView;
        protected PanelContent cbpOvdViewContent;
        protected HtmlGenericControl stateMachineContainer;
        protected StateToolbar stateToolbar;
        protected HtmlGenericControl saveOvdItem;
        protected ASPxButton btnSaveOvd;
        protected HtmlGenericControl expireOvdItem;
        protected ASPxButton btnExpireOvd;
        protected ASPxButton btnCompOvdClose;
        protected ASPxRoundPanel ovdInfoGroupBox;
        protected ASPxCallbackPanel cbpOvdDataHelper;
        protected PanelContent PanelContent1;
        protected ASPxHiddenField hBteOvdData;
        protected ASPxButtonEdit bteOvdInfoData;
        protected ASPxTextBox txtOvdInfoDescr;
        protected ASPxLabel lblActiveDate;
        protected ASPxTextBox txtActiveDate;
        protected ASPxLabel lblExpireDate;
        protected ASPxDateEdit dteExpireDate;
        protected ASPxTextBox txtExpireDate;
        protected ASPxCheckBox chkOvdValability;
        protected ASPxRoundPanel ovdAuditInfoGroupBox;
        protected ASPxTextBox txtCreatedBy;
        protected ASPxTextBox txtCdt;
        protected ASPxTextBox txtLastUpd;
        protected ASPxTextBox txtLastUpdBy;
        protected ASPxTextBox txtExpDate;
        protected ASPxTextBox txtExpBy;
        protected ASPxTextBox txtLastOvdDate;
        protected ASPxLabel lblAttrOrigVal;
        protected ASPxTextBox txtAttrOrigVal;
        protected ASPxLabel lblOvdVal;
        protected ASPxTextBox txtOvdVal;
        protected ASPxRoundPanel ovdCompInfoGroupBox;
        protected ASPxTextBox txtExceptionId;
        protected ASPxTextBox txtCompName;
        protected ASPxTextBox txtCompId;
        protected ASPxLabel lblColName;
        protected ASPxTextBox txtColName;
        protected ASPxLabel lblColId;
        protected ASPxTextBox txtColId;
        protected ASPxRoundPanel matchingRuleGroupBox;
        protected ASPxTextBox txtMatchingRuleName;
        protected ASPxTextBox txtMatchingRuleId;
        protected ASPxTextBox txtMatchRuleAttr;
        protected ASPxTextBox txtMatchRuleId;
        protected ASPxRoundPanel ovdRuleInfoGroupBox;
        protected ASPxTextBox txtRuleName;
        protected ASPxTextBox txtRuleId;
        protected ASPxRoundPanel sourceRowGroupBox;
        protected ASPxGridView gvwInstrumentDetailRow;
        protected ASPxRoundPanel targetRowGroupBox;
        protected ASPxGridView gvwTargetInstrumentDetailRow;
        protected ASPxPopupMenu popActionMenu;
        protected ASPxPopupControl errpopup;
        protected PopupControlContentControl PopupControlContentControl3;
        protected ASPxLabel errmessage;
        protected ASPxButton btOKError;
        protected ASPxPopupControl popRuleSelection;

        #endregion

        #region Properties

        /// <summary>
        /// Service used by ApplyTransition and IsUpdateable. When none is assigned, either method
        /// creates its own instance and keeps it in the field for later calls.
        /// </summary>
        public StateMachineManagerService StateMachineService
        {
            get
            {
                return _stateMachineService;
            }
            set
            {
                if (this._stateMachineService == value)
                    return;
                _stateMachineService = value;
            }
        }
        
        public ExceptionData ExcData
        {
            get
            {
                return _excData;
            }
            set
            {
                if (_excData == value)
                    return;
                _excData = value;
            }
        }

        /// <summary>
        /// Work item whose state decides read-only mode, the toolbar and whether Expire is offered.
        /// A null value makes the form read-only.
        /// </summary>
        public long? WorkItemId
        {
            get
            {
                return _workItemId;
            }
            set
            {
                if (_workItemId == value)
                    return;
                _workItemId = value;
            }
        }

        /// <summary>
        /// Source exception for New mode. View mode overwrites the field with the loaded override's
        /// exception id.
        /// </summary>
        public long? ExceptionId
        {
            get
            {
                return _exceptionId;
            }
            set
            {
                if (_exceptionId == value)
                    return;
                _exceptionId = value;
            }
        }

        /// <summary>
        /// Drives View mode and, when set, the client script wiring in SetupForm. The Expire
        /// callback and ApplyTransition read the field directly.
        /// </summary>
        public long? OverrideId
        {
            get
            {
                return _overrideId;
            }
            set
            {
                if (_overrideId == value)
                    return;
                _overrideId = value;
            }
        }

        /// <summary>
        /// When non-empty, it is copied into the close button's cpPopName client property. It is
        /// also required before the New-mode menu script is built.
        /// </summary>
        public string DefaultPopupName
        {
            get
            {
                return _defaultPopupName;
            }
            set
            {
                if (_defaultPopupName == value)
                    return;
                _defaultPopupName = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
            }
        }

        public OperationModeEnum OperationMode
        {
            get
            {
                return _operationMode;
            }
            set
            {
                if (_operationMode == value)
                    return;
                _operationMode = value;
            }
        }

        /// <summary>
        /// Client script assigned unchanged as the close button's click handler. This happens only
        /// in SetupForm and only when OverrideId has a value.
        /// </summary>
        public string CloseClientClick
        {
            get
            {
                return _closeClientClick;
            }
            set
            {
                if (_closeClientClick == value)
                    return;
                _closeClientClick = value;
            }
        }

        /// <summary>
        /// Script text placed into both the error and success branches of the cbHelper completion
        /// handler built in SetupForm.
        /// </summary>
        public string OperationEndCallback
        {
            get
            {
                return _operationEndCallback;
            }
            set
            {
                if (_operationEndCallback == value)
                    return;
                _operationEndCallback = value;
            }
        }

        /// <summary>
        /// Override service used for View-mode loading and for expiry. It is created on demand when
        /// none was assigned.
        /// </summary>
        public OverrideService OvdService
        {
            get
            {
                return _ovdService;
            }
            set
            {
                if (_ovdService == value)
                    return;
                _ovdService = value;
            }
        }



        #endregion

        #region Protected methods

        /// <summary>
        /// Sets the thread culture from the request before any date text is formatted, then
        /// computes the read-only flag from the work item.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);
            // Read-only when there is no work item, or when IsUpdateable returns true, which it
            // does only when the service reports the work item as not updateable. A failed service
            // call returns false, so the form stays editable.
            _isReadOnly = ((!WorkItemId.HasValue) || this.IsUpdateable(WorkItemId.Value));
        }

        /// <summary>
        /// Runs the form setup on every request, callbacks included. This loads the override and
        /// exception data before the callback handlers run later in the page lifecycle.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            SetupForm(false);
        }


        /// <summary>
        /// Public so a host can rebuild the form; recreateChildrenFlag true also rebuilds the state
        /// toolbar. Client scripts are wired only when OverrideId has a value, but LoadOverrideView
        /// runs in every case. Any exception is logged and swallowed, which leaves the form partly
        /// filled.
        /// </summary>
        public void SetupForm(bool recreateChildrenFlag)
        {
            try
            {
                // Computed again with the WorkItemId current at this call, which may have been
                // assigned after Page_Init.
                _isReadOnly = ((!WorkItemId.HasValue) || this.IsUpdateable(WorkItemId.Value));

                if (!string.IsNullOrEmpty(DefaultPopupName))
                {
                    // The key is updated when present and added otherwise, because adding an
                    // existing key to the property dictionary throws on a repeated setup.
                    if (btnCompOvdClose.JSProperties.ContainsKey("cpPopName"))
                    {
                        btnCompOvdClose.JSProperties["cpPopName"] = DefaultPopupName;
                    }
                    else
                    {
                        btnCompOvdClose.JSProperties.Add("cpPopName", DefaultPopupName);
                    }
                }

                if (OverrideId.HasValue)
                {
                    var id = (long)-1;
                    if (long.TryParse(OverrideId.ToString(), out id))
                    {


                        stateToolbar.WorkItemId = WorkItemId;
                        // Each toolbar command posts a cbHelper callback whose parameter has the
                        // form Action|cmd~<command>|. cbHelper_Callback matches the Action key and
                        // parses parameters["cmd"] as the transition id. Doubled braces become
                        // literal braces through string.Format.
                        stateToolbar.ActionClientClick = string.Format("function(s,e){{ {0}.PerformCallback('Action|cmd~' + s.cpCommand+'|'); }}", cbHelper.ClientInstanceName);

                        if (recreateChildrenFlag)
                        {
                            // Runs only when the caller asks for a rebuild, after WorkItemId and
                            // the action handler have been set, so the new toolbar uses both.
                            stateToolbar.CreateToolbar();
                        }


                        // Builds the cbHelper completion handler, which splits the result on '|'.
                        // A three-part result such as 1|Expire Override|Override expired
                        // successfully. runs OperationEndCallback when the code is 0 or 1, and in
                        // every three-part case shows part 3 as the message under header part 2.
                        // Any other shape, such as Save's plain text, is shown whole under the
                        // header 'Create Exception'. Every brace meant for the script is doubled
                        // because string.Format replaces {0} later.
                        StringBuilder bldr = new StringBuilder();
                        bldr.Append("function(s,e)                                          \r\n");
                        bldr.Append("                                  {{                                          \r\n");
                        bldr.Append("                                    if (e && typeof e.result!='undefined')                                          \r\n");
                        bldr.Append("                                    {{                                          \r\n");
                        bldr.Append("                                        var rawResult = e.result.split('|');                                          \r\n");
                        bldr.Append("                                        if (rawResult && rawResult.length == 3)                                          \r\n");
                        bldr.Append("                                        {{                                          \r\n");
                        bldr.Append("                                            switch(rawResult[0])                                          \r\n");
                        bldr.Append("                                            {{                                          \r\n");
                        //error case
                        bldr.Append("                                                case '0':                                          \r\n");
                        bldr.Append("                                                {{                                          \r\n");
                        bldr.Append("                                                     {0}                                         \r\n");
                        bldr.Append("                                                }}                                          \r\n");
                        bldr.Append("                                                break;                                          \r\n");
//success: invoke act ( event )
                        bldr.Append("                                                case '1':                                          \r\n");
                        bldr.Append("                                                {{                                          \r\n");
                        bldr.Append("                                                     {0}                                          \r\n");
                        bldr.Append("                                                }}                                          \r\n");
                        bldr.Append("                                                break;                                          \r\n");

                        bldr.Append("                                                default:break;                                          \r\n");
                        bldr.Append("                                            }}                                          \r\n");
                        bldr.Append("                                            errmessage.SetText(rawResult[2]);                                          \r\n");
                        bldr.Append("                                            errpopup.SetHeaderText(rawResult[1]);                                          \r\n");
                        bldr.Append("                                            errpopup.Show();                                           \r\n");
                        bldr.Append("                                        }}                                          \r\n");
                        bldr.Append("                                        else                                          \r\n");
                        bldr.Append("                                        {{                                          \r\n");

                        bldr.Append("                                            errmessage.SetText(e.result);                                          \r\n");
                        bldr.Append("                                            errpopup.SetHeaderText('Create Exception');                                          \r\n");
                        bldr.Append("                                            errpopup.Show();                                                                              \r\n");
                        bldr.Append("                                        }}                                          \r\n");
                        bldr.Append("                                    }}                                          \r\n");
                        bldr.Append("                                  }}                                          \r\n");
                        // string.Format turns each doubled brace into one brace and puts
                        // OperationEndCallback at both {0} places. A null callback becomes empty
                        // text.
                        cbHelper.ClientSideEvents.CallbackComplete = string.Format(bldr.ToString(), _operationEndCallback);

                        btnCompOvdClose.ClientSideEvents.Click = _closeClientClick;
                    }
                    else
                    {
                        LoggingManager.Debug("Override Id could not be parsed to int. Id=" + ExceptionId);
                    }
                }
                // Runs whether or not OverrideId is set, because New mode works from ExceptionId
                // alone.
                LoadOverrideView(OverrideId, ExceptionId, OperationMode);
            }
            catch(Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Shows the group boxes that belong to the override's activity. Matching shows the rule
        /// and source row boxes, plus the target box only when the target table has columns;
        /// Composition shows the composition and rule boxes. Boxes of the other activity are hidden
        /// whatever isVisible is, and any other activity type leaves visibility unchanged.
        /// </summary>
        private void SetVisibilityByContext(OverrideDefinitionDetail overrideDetail, ActivityType activityType, bool isVisible)
        {
            switch (activityType)
            {
                case ActivityType.Matching:
                    matchingRuleGroupBox.Visible = isVisible;
                    sourceRowGroupBox.Visible = isVisible;
                    ovdRuleInfoGroupBox.Visible = false;
                    ovdCompInfoGroupBox.Visible = false;
                    // With isVisible false the && short-circuits before overrideDetail is read.
                    // The column test matches the one LoadOverrideView uses before filling the
                    // target grid.
                    targetRowGroupBox.Visible = ((isVisible) && (overrideDetail.TargetInstrument != null && overrideDetail.TargetInstrument.Columns.Count > 0));
                    break;
                case ActivityType.Composition:
                    matchingRuleGroupBox.Visible = false;
                    ovdRuleInfoGroupBox.Visible = isVisible;
                    ovdCompInfoGroupBox.Visible = isVisible;
                    sourceRowGroupBox.Visible = false;
                    targetRowGroupBox.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Fills the form for the given mode. New needs exceptionId and View needs overrideId; a
        /// missing id only logs a debug line and leaves the controls as declared. Every exception
        /// is logged and swallowed.
        /// </summary>
        private void LoadOverrideView(long? overrideId, long? exceptionId, OperationModeEnum operationMode)
        {
            try
            {
                switch (operationMode)
                {
                    // New mode hides Expire, loads the exception's composition data into the form
                    // and stamps today's date as the active date, formatted in the thread culture
                    // set at Page_Init.
                    case OperationModeEnum.New:
                        //disable expire button
                        expireOvdItem.Visible = false;

                        //exception id has to be provided when the operation mode equals 'New'
                        if (exceptionId.HasValue)
                        {
                            //get exception data
                            _excData = new ExceptionHelper().GetExceptionById(exceptionId.Value, "Composition");

                            txtActiveDate.Text = DateTime.Today.ToShortDateString();

                            txtCompName.Text = _excData.CompositionName;
                            // A composition id of zero or below shows as an empty box rather than
                            // as a number.
                            txtCompId.Text = (_excData.CompositionId > 0) ? _excData.CompositionId.ToString() : "";
                            txtColName.Text = _excData.CompositionColumnName;
                            txtColId.Text = _excData.TargetAttributeId.ToString();
                            txtRuleName.Text = _excData.RuleName;
                            txtRuleId.Text = (_excData.RuleMasterId.HasValue) ? _excData.RuleMasterId.ToString() : "";
                            txtExceptionId.Text = exceptionId.Value.ToString();
                            txtExceptionId.ReadOnly = true;
                            // The menu script is built only for an editable form with a known
                            // popup name. Its query strings carry the composition view id, so they
                            // depend on the _excData loaded above.
                            if (!string.IsNullOrEmpty(DefaultPopupName) && !_isReadOnly)
                            {
                                // Client handler for the action menu. Each item name (ldm, source,
                                // fixedvalue, function, rule) hides the menu and loads a selector
                                // page into c_popRuleSelection at its own size. It passes the info
                                // box's current text and names CloseDataSelection_OVD as the
                                // return method. Only the AppendFormat lines go through formatting
                                // and they hold no literal braces, so single braces are used here.
                                StringBuilder bldr = new StringBuilder();
                                bldr.Append("function(s, e) {").Append(Environment.NewLine);
                                bldr.Append("                        if (!e || !e.item) return;").Append(Environment.NewLine);
                                bldr.Append("                        var popupRuleWindow = c_popRuleSelection;                            ").Append(Environment.NewLine);
                                bldr.Append("                        switch (e.item.name) {").Append(Environment.NewLine);
                                bldr.Append("                             case 'ldm': { ").Append(Environment.NewLine);
                                bldr.Append("                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                                bldr.AppendFormat("                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=attribute&proc=COMP&coltype=ldm&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", _excData.CompositionViewId, bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetContentUrl('popRuleAttributeSelection.aspx?' + str); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetSize(750,410); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.Show();                            ").Append(Environment.NewLine);
                                bldr.Append("                                }").Append(Environment.NewLine);
                                bldr.Append("                                break;").Append(Environment.NewLine);
                                bldr.Append("                            case 'source': { ").Append(Environment.NewLine);
                                bldr.Append("                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                                bldr.AppendFormat("                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=attribute&proc=COMP&coltype=source&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", _excData.CompositionViewId, bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetContentUrl('popRuleAttributeSelection.aspx?' + str);").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetSize(750,410);  ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.Show(); ").Append(Environment.NewLine);
                                bldr.Append("                                }").Append(Environment.NewLine);
                                bldr.Append("                                break;         ").Append(Environment.NewLine);
                                bldr.Append("                            case 'fixedvalue': { ").Append(Environment.NewLine);
                                bldr.Append("                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                                bldr.AppendFormat("                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=simple&proc=COMP&coltype=fixedvalue&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", _excData.CompositionViewId, bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetContentUrl('popRuleFixedValueEntry.aspx?' + str); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetSize(650,190); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.Show(); ").Append(Environment.NewLine);
                                bldr.Append("                                }").Append(Environment.NewLine);
                                bldr.Append("                                break;        ").Append(Environment.NewLine);
                                bldr.Append("                            case 'function': { ").Append(Environment.NewLine);
                                bldr.Append("                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                                // The function and rule items reuse ruleId and ruleName from the
                                // hidden field, which cbpOvdDataHelper_Callback sets after a
                                // selection. Before any selection the id falls back to 0.
                                bldr.Append("                                    var ruleid = typeof hBteOvdData.Get('ruleId')!='undefined'?hBteOvdData.Get('ruleId'):0;").Append(Environment.NewLine);
                                bldr.Append("                                    var rulename = typeof hBteOvdData.Get('ruleName')!='undefined'?hBteOvdData.Get('ruleName'):'';").Append(Environment.NewLine);
                                bldr.AppendFormat("                              var str='cvID={0}&colID=&ruleid='+ruleid+'&colText=' + {1}.GetText() + '&rulescope=simple&proc=COMP&coltype=function&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", _excData.CompositionViewId, bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetContentUrl('popSimpleRuleSelector.aspx?' + str);").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetSize(1200,660); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.Show();                                                         ").Append(Environment.NewLine);
                                bldr.Append("                                }").Append(Environment.NewLine);
                                bldr.Append("                                break;                         ").Append(Environment.NewLine);
                                bldr.Append("                            case 'rule': {").Append(Environment.NewLine);
                                bldr.Append("                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                                bldr.Append("                                    var ruleId = typeof hBteOvdData.Get('ruleId')!='undefined'?hBteOvdData.Get('ruleId'):0;").Append(Environment.NewLine);
                                bldr.Append("                                    var rulename = hBteOvdData.Get('ruleName')!='undefined'?hBteOvdData.Get('ruleName'):'';                            ").Append(Environment.NewLine);
                                // The rule item sends the box text as rulename, uses rulescope
                                // complex, and adds the Delivery process and the Composition
                                // subprocess to the query string.
                                bldr.AppendFormat("                              var str='cvID={0}&colID=&ruleid='+ruleId+'&rulename=' + {1}.GetText() + '&rulescope=complex&proc=COMP&process=Delivery&subprocess=Composition&coltype=rule&parentPopup=c_popRuleSelection&returnJSMethod=CloseDataSelection_OVD';", _excData.CompositionViewId, bteOvdInfoData.ClientInstanceName).Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetContentUrl('popRuleSelection.aspx?' + str); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.SetSize(1250,660); ").Append(Environment.NewLine);
                                bldr.Append("                                    popupRuleWindow.Show(); ").Append(Environment.NewLine);
                                bldr.Append("                                }").Append(Environment.NewLine);
                                bldr.Append("                                break;                         ").Append(Environment.NewLine);
                                bldr.Append("                            default:").Append(Environment.NewLine);
                                bldr.Append("                                break;").Append(Environment.NewLine);
                                bldr.Append("                        }                                                                                        ").Append(Environment.NewLine);
                                bldr.Append("                  }                                                                                        ").Append(Environment.NewLine);
                                popActionMenu.ClientSideEvents.ItemClick = bldr.ToString();
                            }
                            else
                            {
                                LoggingManager.Debug("No 'popupName' key found in the Query String. QueryString:" + Request.QueryString);
                            }
                        }
                        else
                        {
                            LoggingManager.Debug("ExceptionId is null.");
                        }
                        break;
                    // View mode hides Save. Expire is shown only when the work item's current
                    // state is named Active or Overridden; without a work item it stays hidden.
                    case OperationModeEnum.View:
                        var saveOverrideEnabled = false;
                        saveOvdItem.Visible = false;
                        if (WorkItemId.HasValue)
                        {
                            var stateDetail = StateHelper.GetState(WorkItemId.Value);
                            // State names are compared as exact, case-sensitive strings.
                            if (stateDetail.StateName == "Active" || stateDetail.StateName == "Overridden")
                            {
                                saveOverrideEnabled = true;
                            }
                        }
                        expireOvdItem.Visible = saveOverrideEnabled;

                        //overrideId has to be provided when the operation mode equals 'View'
                        if (overrideId.HasValue)
                        {
                            // Keeps a service assigned through OvdService when there is one.
                            if (_ovdService == null)
                            {
                                _ovdService = new OverrideService();
                            }
                            var overrideDetailResponse = OverrideHelper.GetOverrideDetail(overrideId.Value, _ovdService);
                            if (overrideDetailResponse != null && overrideDetailResponse.OverrideDetail != null)
                            {
                                // Stored in fields so grid callbacks later in this request, and
                                // ApplyTransition, can read the override and its exception id.
                                _overrideDetail = overrideDetailResponse.OverrideDetail;
                                _exceptionId = _overrideDetail.ExceptionId;
                                // The info box starts with the original value and is replaced
                                // below only for the two rule types handled.
                                bteOvdInfoData.Text = _overrideDetail.OriginalValue;

                                var logicEngine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                                // Uses the override rule when one is set, otherwise the source
                                // rule id narrowed to int. For example, a null OverrideRuleId with
                                // SourceRuleId 42 looks up rule 42.
                                var ovdRule = logicEngine.GetRuleByAlternateId(_overrideDetail.OverrideRuleId.HasValue ? _overrideDetail.OverrideRuleId.Value : (int)_overrideDetail.SourceRuleId);
                                // A business rule with exactly one child shows that child's text,
                                // and a user-defined rule shows its name. Other types, and
                                // business rules with more than one child, keep the original
                                // value.
                                switch (ovdRule.RuleType)
                                {
                                    case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.BusinessRule:
                                        if (ovdRule.RulesInSet != null && ovdRule.RulesInSet.Count == 1)
                                        {
                                            bteOvdInfoData.Text = ovdRule.RulesInSet[0].Text;
                                        }
                                        break;
                                    case TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.UserDefinedRule:
                                        bteOvdInfoData.Text = ovdRule.Name;
                                        break;
                                }

                                // The ActionTypeId number is read as an ActivityType. If it is
                                // null, .Value throws and the outer catch logs it, leaving the
                                // remaining fields unfilled.
                                SetVisibilityByContext(_overrideDetail, (ActivityType)_overrideDetail.ActionTypeId.Value, true);
                                switch ((ActivityType)_overrideDetail.ActionTypeId.Value)
                                {
                                    case ActivityType.Matching:
                                        txtMatchingRuleName.Text = _overrideDetail.ProcessName;
                                        txtMatchingRuleName.ReadOnly = true;
                                        txtMatchingRuleId.Text = _overrideDetail.ProcessId.ToString();
                                        txtMatchingRuleId.ReadOnly = true;
                                        txtMatchRuleAttr.Text = _overrideDetail.SourceRuleName;
                                        txtMatchRuleAttr.ReadOnly = true;
                                        txtMatchRuleId.Text = _overrideDetail.SourceRuleId.ToString();
                                        txtMatchRuleId.ReadOnly = true;

                                        // Source rows always load on the Matching path. The target
                                        // grid loads only when its table has columns, the same
                                        // rule SetVisibilityByContext applies to its box.
                                        LoadMakeBreakGrid(gvwInstrumentDetailRow, _overrideDetail.Instrument, _overrideDetail.InstrumentFixedColumns);

                                        if (_overrideDetail.TargetInstrument != null && _overrideDetail.TargetInstrument.Columns.Count > 0)
                                        {
                                            LoadMakeBreakGrid(gvwTargetInstrumentDetailRow, _overrideDetail.TargetInstrument, _overrideDetail.TargetInstrumentFixedColumns);
                                        }
                                        break;
                                    case ActivityType.Composition:
                                        txtCompName.Text = _overrideDetail.ProcessName;
                                        txtCompName.ReadOnly = true;
                                        txtCompId.Text = _overrideDetail.ProcessId.ToString();
                                        txtCompId.ReadOnly = true;
                                        txtColName.Text = _overrideDetail.TargetAttributeName;
                                        txtColName.ReadOnly = true;
                                        // The column id box is cleared in View mode, whereas New
                                        // mode shows the target attribute id there.
                                        txtColId.Text = "";
                                        txtColId.ReadOnly = true;
                                        txtRuleName.Text = _overrideDetail.SourceRuleName;
                                        txtRuleName.ReadOnly = true;
                                        txtRuleId.Text = _overrideDetail.SourceRuleId.ToString();
                                        txtRuleId.ReadOnly = true;
                                        // _exceptionId was taken from the loaded override above,
                                        // so .Value throws only when that override has no
                                        // exception id.
                                        txtExceptionId.Text = _exceptionId.Value.ToString();
                                        txtExceptionId.ReadOnly = true;
                                        break;
                                }
                                txtOvdInfoDescr.Text = _overrideDetail.Description;
                                txtOvdInfoDescr.ReadOnly = true;
                                txtOvdInfoDescr.BackColor = System.Drawing.Color.FromArgb(225, 240, 255);
                                txtActiveDate.Text = _overrideDetail.ActiveDate.ToShortDateString();
                                txtOvdInfoDescr.ReadOnly = true;
                                dteExpireDate.Visible = false;
                                // Without an expire date the box shows the text No expiration
                                // date. The date editor is hidden, so only this text box shows the
                                // expiry.
                                txtExpireDate.Text = (_overrideDetail.ExpireDate.HasValue) ? _overrideDetail.ExpireDate.Value.ToShortDateString() : "No expiration date.";
                                txtOvdInfoDescr.ReadOnly = true;
                                // The checkbox shows SourceDataChange and is locked like the audit
                                // fields that follow.
                                chkOvdValability.Checked = _overrideDetail.SourceDataChange;
                                chkOvdValability.ReadOnly = true;
                                txtCreatedBy.Text = _overrideDetail.UserId;
                                txtCreatedBy.ReadOnly = true;
                                txtCdt.Text = _overrideDetail.CreatedDateTime.ToString();
                                txtCdt.ReadOnly = true;
                                txtLastUpd.Text = _overrideDetail.LastUpdatedDateTime.ToString();
                                txtLastUpd.ReadOnly = true;
                                txtLastUpdBy.Text = _overrideDetail.LastUpdatedUserName;
                                txtLastUpdBy.ReadOnly = true;
                                // The expiry date shown is the last update time when
                                // SourceDataChange is set, and N/A otherwise.
                                txtExpDate.Text = (_overrideDetail.SourceDataChange) ? _overrideDetail.LastUpdatedDateTime.ToString() : "N/A";
                                txtExpDate.ReadOnly = true;
                                txtExpBy.Text = _overrideDetail.ExpiredUserName;
                                txtExpBy.ReadOnly = true;
                                txtLastOvdDate.Text = _overrideDetail.LastOveride.ToString();
                                txtLastOvdDate.ReadOnly = true;


                                txtAttrOrigVal.Text = _overrideDetail.OriginalValue;
                                txtAttrOrigVal.ReadOnly = true;
                                txtOvdVal.Text = _overrideDetail.LastOverrideValue;
                                txtOvdVal.ReadOnly = true;
                            }
                            else
                            {
                                LoggingManager.Debug("overrideDetailResponse is null.");
                            }
                        }
                        else
                        {
                            LoggingManager.Debug("OverrideId is null.");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Rebuilds a grid from a table. It shows the first fixedColumnCount columns plus a window
        /// of 11 - (fixedColumnCount - 3) later columns, starting pos columns after the fixed ones.
        /// For example, with 5 fixed columns out of 30 the window is 9 wide: pos 0 shows columns 5
        /// to 13 with 16 remaining, and last gives pos 30 - 9 - 5 = 16, showing columns 21 to 29.
        /// </summary>
        public void LoadMakeBreakGrid(ASPxGridView grid, DataTable dt, int fixedColumnCount)
        {
            try
            {
                var pos = 0;
                // Session slot per grid ID. A missing slot is seeded with 0 so the next read finds
                // a value.
                var sessionPosition = Session[VariableColumnPositionKey + grid.ID];
                if (sessionPosition == null)
                {
                    //not reached yet
                    Session[VariableColumnPositionKey + grid.ID] = 0;
                    pos = 0;
                }
                else
                {
                    pos = (int)sessionPosition;
                }

                //cleanup existing columns
                grid.Columns.Clear();
                // the columns not shown are removed below: from a copy, so a later call (a navigation callback after the load) has them all
                dt = dt.Copy();

                //do the computations per call and pass the computations by starting pos and number of columns to be returned
                var available = 0;

                // Counts and fixed columns are taken from the copy. Only later columns are removed
                // below, so the fixed columns stay in place with their ordinals unchanged.
                var colCount = dt.Columns.Count;
                var dcColl = dt.Columns.Cast<DataColumn>().ToList();
                var firstItems = dcColl.Take(fixedColumnCount).ToList();
                // Resolves the int.MaxValue sentinel set by the last button to a real start that
                // puts the window's right edge on the final column. It is stored so later previous
                // steps count from there.
                if (pos == int.MaxValue)
                {
                    pos = colCount - (VisibleColumns - (fixedColumnCount - 3)) - fixedColumnCount;
                    Session[VariableColumnPositionKey + grid.ID] = pos;
                }
                // Skip and Take stop at the end of the list, so a window that runs past the last
                // column returns fewer columns.
                var lastItems = dcColl.Skip(fixedColumnCount + pos).Take(VisibleColumns - (fixedColumnCount - 3)).ToList();
                // Every column that is neither fixed nor in the window is removed from the copy.
                // Except compares the DataColumn objects themselves, and All with a lambda
                // returning true works as a loop that visits every name.
                var rest = dcColl.Except(firstItems.Concat(lastItems)).Select(s => s.ColumnName).ToList();
                rest.All(a => { dt.Columns.Remove(a); return true; });

                //build a grid column for each remaining column in data table
                dt.Columns.Cast<DataColumn>().All(a =>
                {
                    // Column 0 gets VisibleIndex 1 and is read-only; every other column uses its
                    // ordinal as VisibleIndex. Returning true keeps All going through every
                    // column.
                    if (a.Ordinal != 0)
                    {
                        grid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = a.ColumnName,
                            Caption = a.Caption,
                            VisibleIndex = a.Ordinal,
                            ToolTip = a.Caption
                        });
                    }
                    else
                    {
                        grid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = a.ColumnName,
                            Caption = a.Caption,
                            VisibleIndex = a.Ordinal + 1,
                            ToolTip = a.Caption,
                            ReadOnly = true
                        });
                    }

                    return true;
                });


                //set data source
                grid.DataSource = dt;
                // Rows are keyed by the match_id column, which the fixed-column styling below
                // hides from view.
                grid.KeyFieldName = "match_id";

                //bind data
                grid.DataBind();

                //set fixed columns to breakable instrument styled columns
                if (fixedColumnCount > 0)
                {
                    //one common code for first column of the instrument
                    grid.Columns[0].FixedStyle = GridViewColumnFixedStyle.Left;
                    // Grid column 0 is styled first, then each fixed column by its ordinal. This
                    // works because grid columns were added in table order and the fixed columns
                    // kept their ordinals after the removal.
                    grid.Columns[0].CellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 214);

                    //set first add columns of the instrument in the same manner
                    firstItems.All(a =>
                    {
                        //hide unnecessary columns
                        if (a.ColumnName == "match_id" || a.ColumnName == "actioned" || a.ColumnName == "source_entity_id" || a.ColumnName == "bucket_id" || a.ColumnName == "ac_id")
                        {
                            // Bookkeeping columns are hidden by name through the grid's column
                            // collection, but only when they are among the fixed columns.
                            grid.Columns[a.ColumnName].Visible = false;
                        }
                        grid.Columns[a.Ordinal].FixedStyle = GridViewColumnFixedStyle.Left;
                        grid.Columns[a.Ordinal].CellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 214);
                        return true;
                    });
                }

                // Previous is enabled once the window has moved right. Next stays enabled while
                // fixed count plus pos plus window width is below the column total; in the example
                // of 5 fixed and 30 columns at pos 0, that sum is 14, so 16 columns are passed on
                // as available.
                var isPrevious = (pos > 0);
                var aColumns = fixedColumnCount + pos + (VisibleColumns - (fixedColumnCount - 3));
                var isNext = (aColumns < colCount);
 
                available = (isNext) ? colCount - aColumns : 0;

                SetGridColumnNavigationButtons(grid, isPrevious, isNext, available);


            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Handles the grids' navigation callbacks. navigateColumn set to first, previous, next
        /// (with available) or last moves the stored window start, then the grid is reloaded from
        /// the override loaded by Page_Load. The grid ID selects the source or target table.
        /// Exceptions are logged and rethrown.
        /// </summary>
        protected void MakeBreakGridCustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                //handle navigate callback as first
                var grc = sender as ASPxGridView;
                // Callbacks without a grid sender or without parameters are ignored.
                if (grc == null || string.IsNullOrEmpty(e.Parameters))
                {
                    return;
                }

                // CallbackHelper.GetParameters turns the raw string into named values. A null or
                // empty result makes the handler do nothing.
                var parameters = CallbackHelper.GetParameters(e.Parameters);


                if (parameters != null && parameters.Count > 0)
                {
                    var pos = 0;
                    var sessionPosition = Session[VariableColumnPositionKey + grc.ID];
                    if (sessionPosition == null)
                    {
                        //not reached yet
                        Session[VariableColumnPositionKey + grc.ID] = 0;
                        pos = 0;
                    }
                    else
                    {
                        pos = (int)sessionPosition;
                    }

                    //do action based on callback data received
                    //validate callback key to be in 'navigateColumn' keys


                    var parameterKey = parameters.Keys.FirstOrDefault();

                    if (parameterKey != null && parameterKey == "navigateColumn")
                    {
                        // A value other than the four names leaves pos as read. The position is
                        // then stored in session and the grid rebuilt in every case.
                        switch (parameters["navigateColumn"])
                        {
                            case "first":
                                //reset to 0 
                                pos = 0;
                                break;
                            // Steps back by ColumnShift when pos - 11 + 7 is positive, that is
                            // when pos is above 4, and otherwise returns to 0. For example, pos 8
                            // gives 4 and pos 4 gives 0.
                            case "previous":
                                //decrement with 4 column
                                pos = (pos - VisibleColumns + 7 > 0) ? pos - ColumnShift : 0;
                                break;
                            case "next":
                                //increment with 4 column
                                var available = 0;
                                // A missing or non-numeric available value leaves pos unchanged.
                                // With available 16 the window moves by 4; with available 2 it
                                // moves by 2 and ends on the last column.
                                if (!parameters.ContainsKey("available") || !int.TryParse(parameters["available"].ToString(), out available))
                                    break;
                                pos = (ColumnShift <= available) ? pos + ColumnShift : pos + available;
                                break;
                            // Stores the int.MaxValue sentinel, which LoadMakeBreakGrid turns into
                            // the real last start and saves back.
                            case "last":
                                //increment with maximum column position
                                pos = int.MaxValue;
                                break;
                        }


                        //return proper data set from recieved values
                        Session[VariableColumnPositionKey + grc.ID] = pos;



                        //calc number of columns to be returned 
                        LoadMakeBreakGrid(grc, ((grc.ID == "gvwInstrumentDetailRow") ? _overrideDetail.Instrument : _overrideDetail.TargetInstrument), ((grc.ID == "gvwInstrumentDetailRow") ? _overrideDetail.InstrumentFixedColumns : _overrideDetail.TargetInstrumentFixedColumns));


                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                //handle error
                throw ex;
            }
        }

        /// <summary>
        /// Enables the four title-template buttons: first and previous follow isPrevious, and next
        /// and last follow isNext. When next is enabled, the count of remaining columns goes into
        /// its cpAvailableScrollableColumns client property. If any of the four buttons is missing,
        /// none of them is changed and a debug line is logged.
        /// </summary>
        private void SetGridColumnNavigationButtons(ASPxGridView grid, bool isPrevious, bool isNext, int availableColumns)
        {
            try
            {
                if (grid == null)
                    return;


                var btnFirst = grid.FindTitleTemplateControl("btnMoveFirst") as ASPxButton;
                var btnPrevious = grid.FindTitleTemplateControl("btnMovePrevious") as ASPxButton;
                var btnNext = grid.FindTitleTemplateControl("btnMoveNext") as ASPxButton;
                var btnLast = grid.FindTitleTemplateControl("btnMoveLast") as ASPxButton;
                if (btnFirst != null && btnPrevious != null && btnNext != null && btnLast != null)
                {
                    btnFirst.Enabled = isPrevious;
                    btnPrevious.Enabled = isPrevious;
                    btnNext.Enabled = isNext;
                    btnLast.Enabled = isNext;
                    if (isNext)
                    {
                        // The property is updated in place on later calls, because adding an
                        // existing key would throw.
                        if (btnNext.JSProperties.ContainsKey("cpAvailableScrollableColumns"))
                        {
                            btnNext.JSProperties["cpAvailableScrollableColumns"] = availableColumns;
                        }
                        else
                        {
                            btnNext.JSProperties.Add("cpAvailableScrollableColumns", availableColumns);
                        }
                    }
                }
                else
                {
                    LoggingManager.Debug("Grid navigation buttons not found.");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }



        /// <summary>
        /// Dispatches on the first parameter key. Save creates the override from the loaded
        /// exception and the rule id in the hidden field, Action applies a state transition, and
        /// Expire expires the current override. Each branch writes e.Result for the completion
        /// script built in SetupForm: Save's plain text reaches that script's single-message
        /// branch, while Action and Expire use the code|header|message form.
        /// </summary>
        protected void cbHelper_Callback(object source, CallbackEventArgs e)
        {

            try
            {
                var parameters = CallbackHelper.GetParameters(e.Parameter);

                if (parameters != null && parameters.Count > 0)
                {
                    //do action based on callback data received
                    //validate callback key to be in 'Save', 'Action' or 'Expire' keys


                    var parameterKey = parameters.Keys.FirstOrDefault();
                    string calculatedValue;
                    var overByGroup = false;
                    DataTable groupMembers = null;
                    string source_entity_id = "";
                    OverrideHelper ovdHelper;
                    switch (parameterKey)
                    {
                        case "Save":
                            try
                            {
                                 
                                if (!_isReadOnly)
                                {
                                    ovdHelper = new OverrideHelper();
                                    var rid = 0;
                                    // A missing or non-numeric rule id is logged, and rid stays 0
                                    // for the call below.
                                    if (!int.TryParse(hBteOvdData.Get("ruleId").ToString(), out rid))
                                    {
                                        LoggingManager.Debug("Save Override:Cannot parse ruleid" + (string.IsNullOrEmpty((hBteOvdData.Get("ruleId") as string)) ? "" :
                                           hBteOvdData.Get("ruleId") as string));
                                    }
                                    // The expiry date from the editor is moved to 23:59:24 of that
                                    // day by adding 23.99 hours. A false return from
                                    // CreateOverrideAndProcess becomes the failure text.
                                    e.Result = (!ovdHelper.CreateOverrideAndProcess(_excData, DateTime.Today, txtOvdInfoDescr.Text, dteExpireDate.Date.AddHours(23.99), rid, chkOvdValability.Checked, SessionCommon.UserName, out calculatedValue)) ? "Save operation failed. The override can not be calculated for the given composition column." : "Override created successfully.";
                                }
                                else
                                {
                                    e.Result = "Save operation failed. Try to refresh the page and try again.";
                                }
                            }
                            catch (Framework.ContractModel.Override.DuplicateOverrideException dOvdE)
                            {
                                // A duplicate override gets its own message, which names the
                                // existing override id.
                                e.Result = string.Format("Save operation failed. This cell has allready an overwrite on id:{0}.", dOvdE.ExistingOverrideId);
                                LoggingManager.LogGalveVoSystemError("Save Override:", dOvdE);
                            }
                            catch (Exception ovdEx)
                            {
                                e.Result = "Save operation failed. Try to refresh the page and try again.";
                                LoggingManager.LogGalveVoSystemError("Save Override:", ovdEx);
                            }
                            break;
                        case "Action":
                            try
                            {
                                if (!_isReadOnly)
                                {
                                    // Nothing is written to e.Result when the form is read-only or
                                    // the cmd value is not a number.
                                    var commandId = (long)-1;
                                    if (long.TryParse(parameters["cmd"], out commandId))
                                    {
                                        // The note typed in the state toolbar goes with the
                                        // transition. ApplyTransition rethrows its failures, so
                                        // they reach the catch below.
                                        var transitionNote = (stateToolbar.TransitionNote == null) ? "" : stateToolbar.TransitionNote;
                                        ApplyTransition(commandId, transitionNote, new Dictionary<string, object>());
                                        e.Result = "1|Action Exception Override|Operation succeeded.";
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                e.Result = "1|Action Exception Override|Submit operation failed. Please contact your administrator.";
                                LoggingManager.LogGalveVoSystemError("[Action]:", ex);
                            }
                            break;
                        case "Expire":
                            try
                            {
                                var saveOverrideEnabled = false;
                                if (_ovdService == null)
                                {
                                    _ovdService = new OverrideService();
                                }
                                // Expire needs WorkItemId: without it .Value throws and the catch
                                // reports the failure text. The service call runs only in the
                                // Active or Overridden state, the same test that shows the Expire
                                // button in View mode.
                                var stateDetail = StateHelper.GetState(WorkItemId.Value);
                                if (stateDetail.StateName == "Active" || stateDetail.StateName == "Overridden")
                                {
                                    saveOverrideEnabled = true;
                                }
                                if (_overrideId.HasValue)
                                {
                                    if (saveOverrideEnabled)
                                    {
                                        _ovdService.ExpireOverride(new ExpireOverrideRequest() { OverrideId = _overrideId.Value, UserId = SessionCommon.UserName });
                                    }
                                    e.Result = "1|Expire Override|Override expired successfully.";
                                }
                            }
                            catch (Exception ex)
                            {
                                e.Result = "1|Expire Override|Expire operation failed. Please contact your administrator.";
                                LoggingManager.LogGalveVoSystemError("[Expire]:", ex);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Records the value chosen in a selector popup. For SetData attribute or fixedvalue it
        /// saves a new single-child business rule built from subrulevalue; for SetData rule it
        /// takes the rule id it is given. The rule id and name then go into the hidden field that
        /// Save and the client menu read later. Nothing happens when the form is read-only.
        /// </summary>
        protected void cbpOvdDataHelper_Callback(object sender, CallbackEventArgsBase e)
        {
            try
            {
                var parameters = CallbackHelper.GetParameters(e.Parameter);

                if (parameters != null && parameters.Count > 0)
                {
                    //do action based on callback data received
                    //validate callback key to be in 'SetData' keys
                    var parameterKey = parameters.Keys.FirstOrDefault();
                    switch (parameterKey)
                    {
                        case "SetData":
                            if (_isReadOnly)
                            {
                                return;
                            }
                            var rid = (long)0;
                            var rNameVal = "";
                            if (parameters.ContainsKey("ruleId"))
                            {
                                // A missing or unparsable ruleId leaves rid at 0.
                                long.TryParse(parameters["ruleId"], out rid);
                            }
                            if (parameters.ContainsKey("ruleName"))
                            {
                                rNameVal = parameters["ruleName"];
                            }
                            switch (parameters["SetData"])
                            {
                                // For attribute, the selected attribute path becomes an Entity
                                // child of a logical business rule in the Delivery process and
                                // Composition subprocess. AddRule returns the new rule's id, which
                                // replaces any ruleId received.
                                case "attribute":
                                    var admEngine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                                    var logicRule = new LogicRule(parameters["subrulevalue"], ResultType.Logical, TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.BusinessRule, "Delivery")
                                    {
                                        RulesInSet =
                                                new List<IRuleChild>
                                                    {
                                                        new RuleChild(
                                                            parameters[
                                                                "subrulevalue"
                                                            ],
                                                            ParameterType
                                                                .Entity)
                                                    },
                                        SubProcess = "Composition"
                                    };

                                    // The stored name is the one received in the callback, or
                                    // empty when none was sent.
                                    rid = admEngine.AddRule(logicRule, SessionCommon.UserName);
                                    hBteOvdData.Set("ruleId", rid);
                                    hBteOvdData.Set("ruleName", rNameVal);
                                    // get attr part 
                                    if (parameters.ContainsKey("subrulevalue"))
                                    {
                                        //instrument.table.bucketId.attribute
                                        var values2 = parameters["subrulevalue"].Split('.');
                                        // A four-part dotted path marks the value's origin. A
                                        // first part of ldm prefixes the box text with [L]. and
                                        // anything else with [S]., so ldm.t.7.price puts [L].
                                        // before the text.
                                        if (values2.Length == 4)
                                        {
                                            bteOvdInfoData.Text = ((values2[0] == "ldm")
                                                                       ? "[L]."
                                                                       : "[S].") + bteOvdInfoData.Text;
                                        }
                                        else
                                        {
                                            LoggingManager.Debug(
                                                "cbpParams_Callback: Attribute value is not a valid four parts attribute.");
                                        }
                                    }
                                    else
                                    {
                                        LoggingManager.Debug(
                                            "cbpParams_Callback: 'subrulevalue'is not passed in the query string.");
                                    }
                                    break;
                                // For fixedvalue the rule has the same shape, but its child is a
                                // Literal and the box text gets no prefix.
                                case "fixedvalue":
                                    var admService = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                                    var l2Fix = new LogicRule(parameters["subrulevalue"], ResultType.Logical, TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.RuleType.BusinessRule, "Delivery")
                                                        {
                                                            RulesInSet =
                                                                new List<IRuleChild>
                                                        {
                                                            new RuleChild(
                                                                parameters[
                                                                    "subrulevalue"
                                                                ],
                                                                ParameterType
                                                                    .Literal)
                                                        },
                                                            SubProcess = "Composition"
                                                        };
                                    rid = admService.AddRule(l2Fix, SessionCommon.UserName);
                                    hBteOvdData.Set("ruleId", rid);
                                    hBteOvdData.Set("ruleName", rNameVal);
                                    break;
                                // For rule no new rule is created: the received id and name are
                                // stored and the text gets the [R]. prefix.
                                case "rule":
                                    hBteOvdData.Set("ruleId", rid);
                                    hBteOvdData.Set("ruleName", rNameVal);
                                    bteOvdInfoData.Text = "[R]." + bteOvdInfoData.Text;
                                    break;
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Looks up the transition by id. For the override_approve and override_reject commands it
        /// builds a request against the composition override-created context, with this override as
        /// the object and its exception id as the value, and saves history asynchronously. A null
        /// stateTransitionId does nothing, and an empty user name only logs. Exceptions are logged
        /// and rethrown to the caller.
        /// </summary>
        public void ApplyTransition(long? stateTransitionId, string transitionNote, Dictionary<string, object> properties)
        {
            try
            {
                if (stateTransitionId.HasValue)
                {
                    // Created on first use when no service was assigned, and kept for later calls.
                    if (_stateMachineService == null)
                        _stateMachineService = new StateMachineManagerService();

                    var userId = SessionCommon.UserName;

                    var transition = StateTransitionHelper.GetStateTransitionById(stateTransitionId.Value);

                    if (transition == null)
                    {
                        LoggingManager.Debug("State Transition Id is null.");
                    }
                    ApplyTransitionRequest req = null;

                    if (!string.IsNullOrEmpty(userId))
                    {
                        switch (transition.Command)
                        {
                            case "override_approve":
                            case "override_reject":
                                // _exceptionId and WorkItemId both need values here, since .Value
                                // throws otherwise. _exceptionId is set through ExceptionId or by
                                // the View-mode load.
                                req = new ApplyTransitionRequest
                                    {
                                        UserId = userId,
                                        ActivityId = (int)TALLENEX.GalveVo.Framework.ContractModel.Common.ActivityType.Composition,
                                        ContextId = (long)TALLENEX.GalveVo.Framework.ContractModel.StateMachine.ContextType.CompositionOverrideCreated,
                                        Message = ExceptionManagerService.DefaultManualExceptionMessage,
                                        Note = transitionNote ?? "",
                                        ObjectId = _overrideId,
                                        StateTransitionId = stateTransitionId.Value,
                                        Value = _exceptionId.Value,
                                        WorkItemId = WorkItemId.Value,
                                        SaveHistoryAsync = true
                                    };
                                break;
                        }
                        _stateMachineService.ApplyTransition(req);
                    }
                    else
                    {
                        LoggingManager.Debug("User Id is null or cannot parse to int.");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Asks the state-machine service whether the current user may update the work item, and
        /// returns the negation: true means the service reported the item as not updateable. A null
        /// or unsuccessful response, or any exception, returns false. The result feeds _isReadOnly
        /// directly.
        /// </summary>
        public bool IsUpdateable(long workItem)
        {
            try
            {
                if (_stateMachineService == null)
                {
                    _stateMachineService = new StateMachineManagerService();
                }
                var updateableResponse = _stateMachineService.IsObjectUpdateable(new IsObjectUpdateableRequest() { UserId = SessionCommon.UserName, WorkItemId = workItem });
                if (updateableResponse != null && updateableResponse.Succeeded)
                {
                    return !updateableResponse.IsUpdateable;
                }
                else
                {
                    LoggingManager.Debug("Retrieval of the updateable state of the workitem failed. updateableResponse is null or updateableResponse.Succeeded is false.");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
            // Reached after a missing or unsuccessful response and after a logged exception.
            return false;
        }
        #endregion
    }
}
