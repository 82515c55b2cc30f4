/*
 * Shows the detail of one exception record for the Mapping or Composition activity, and lets the
 * user comment on it, overwrite its value and move its work item through state-machine
 * transitions. The parent container sets ActivityId, ExceptionId, WorkItemId, OperationMode and
 * the client-script strings; Page_Init then works out the read-only flag and Page_Load calls
 * SetDetailsData to fill the panels and wire the client scripts. Browser callbacks come back into
 * the handlers. cbHelper_Callback sends Submit and Dismiss through ApplyTransition and returns a
 * "status|header|message" string that the generated JavaScript splits.
 * LoadExceptionDetail_Callback and cbkUpdateException_Callback load the record through
 * ExceptionHelper, rewrite its comment or overwrite fields and save it back.
 * ruleDetailsCBP_Callback shows the rule or attribute that produced the exception. ApplyTransition
 * and IsUpdateable share one lazily created state machine service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Framework.UserProfile;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.ExceptionManager;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxCallbackPanel;
using System.Drawing;
using System.Web;
using DevExpress.Web.ASPxGridView;
using System.Web.UI.WebControls;
using System.Web.UI;
using DevExpress.Web.ASPxLoadingPanel;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Schedule.Helpers;
using Microsoft.SqlServer.Server;
using System.Web.UI.HtmlControls;
using TALLENEX.GalveVo.Service.Tagging;

namespace TALLENEX.GalveVo.UI
{
    public partial class ExceptionDetail :
      BaseControl, TALLENEX.GalveVo.Presentation.Helpers.IStateMachine
    {
        #region Fields

        private Int32? _userId;
        private Int32? _activityId;

        /// <summary>
        /// Shared by ApplyTransition and IsUpdateable. Each of them creates a
        /// StateMachineManagerService here when none was supplied, and later calls on the same
        /// control instance reuse that object.
        /// </summary>
        private StateMachineManagerService _stateMachineService;
        private Int64? _workItemId;
        /// <summary>
        /// Id of the exception being shown. The Save and update callbacks and ApplyTransition read
        /// it, while SetDetailsData takes the record id as its own parameter and does not read this
        /// field.
        /// </summary>
        private Int64? _exceptionId;
        private String _defaultPopupName;

        /// <summary>
        /// Page_Init and SetDetailsData both overwrite this from WorkItemId and IsUpdateable, so a
        /// value given through the public setter lasts only until the next recomputation. When
        /// true, the Composition edit view locks the overwrite box and removes the override
        /// button's style and click script.
        /// </summary>
        private Boolean _isReadOnly;
        /// <summary>
        /// Defaults to Search, the first member of OperationModeEnum, so SetDetailsData fills
        /// nothing until the parent sets Edit.
        /// </summary>
        private OperationModeEnum _operationMode;
        /// <summary>
        /// Assigned unchanged as the close button's client click handler in SetDetailsData.
        /// </summary>
        private String _closeClientClick;
        /// <summary>
        /// Placed inside single quotes in the cbHelper completion script without escaping, so a
        /// single quote in the value breaks the generated JavaScript.
        /// </summary>
        private String _operationEndCallback;
        /// <summary>
        /// Sent to the override popup page as its jsReturnAction query value. SetDetailsData calls
        /// Replace on it in the editable Composition view, so it must be non-null there; otherwise
        /// the outer catch logs the error and the remaining fields stay unfilled.
        /// </summary>
        private String _overrideJsAction;

        #endregion

        #region Properties

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public Int32? UserId
        {
            get { return _userId; }
            protected set
            {
                // Assigning a value equal to the current one is a no-op; every setter below uses
                // the same guard.
                if (value == _userId)
                    return;

                _userId = value;
            }
        }

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public Int32? ActivityId
        {
            get { return _activityId; }
            set
            {
                if (value == _activityId)
                    return;

                _activityId = value;
            }
        }

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public ContextType ExceptionContextType {get;set;}

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public StateMachineManagerService StateMachineService
        {
            get { return _stateMachineService; }
            set
            {
                if (_stateMachineService == value)
                    return;

                _stateMachineService = value;
            }
        }

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public Int64? WorkItemId
        {
            get { return _workItemId; }
            set
            {
                if (value == _workItemId)
                    return;

                _workItemId = value;
            }
        }

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public Int64? ExceptionId
        {
            get { return _exceptionId; }
            set
            {
                if (value == _exceptionId)
                    return;

                _exceptionId = value;
            }
        }

        /// <summary>
        /// Initial by parent container
        /// </summary>
        public String DefaultPopupName
        {
            get { return _defaultPopupName; }
            set
            {
                if (_defaultPopupName == value)
                    return;

                _defaultPopupName = value;
            }
        }

        /// <summary>
        /// Determines if the control is readonly
        /// </summary>
        public Boolean IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                    return;

                _isReadOnly = value;
            }
        }

        /// <summary>
        /// Only Edit makes SetDetailsData populate the panels. Search returns without touching
        /// them.
        /// </summary>
        public OperationModeEnum OperationMode
        {
            get { return _operationMode; }
            set
            {
                if (_operationMode == value)
                    return;

                _operationMode = value;
            }
        }

        /// <summary>
        /// Close client side click event
        /// </summary>
        public String CloseClientClick
        {
            get { return _closeClientClick; }
            set
            {
                if (_closeClientClick == value)
                    return;

                _closeClientClick = value;
            }
        }

        public String OperationEndCallback
        {
            get { return _operationEndCallback; }
            set
            {
                if (_operationEndCallback == value)
                    return;

                _operationEndCallback = value;
            }
        }

        /// <summary>
        /// Override click action script
        /// </summary>
        public String OverrideJsAction
        {
            get { return _overrideJsAction; }
            set
            {
                if (_overrideJsAction == value)
                    return;

                _overrideJsAction = value;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Page Init event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Runs before any load handler, so whatever culture this helper applies is already in
            // effect when SetDetailsData formats dates and numbers with ToString().
            GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);

            // IsUpdateable returns true when the service reports the work item is not updateable,
            // so the control is read-only when there is no work item or when the service refuses
            // updates. If the service lookup fails, IsUpdateable returns false and the control
            // stays editable. SetDetailsData repeats this calculation.
            _isReadOnly = !WorkItemId.HasValue || IsUpdateable(WorkItemId.Value);
        }

        /// <summary>
        /// Page Load event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Fills the panels on every load with recreateChildrenFlag false, so the state toolbar
            // is not rebuilt here. Without an ExceptionId nothing is populated and only a debug
            // entry is written.
            if (ExceptionId.HasValue)
            {
                SetDetailsData(ActivityId, ExceptionId.Value, false);

            }
            else
            {
                LoggingManager.Debug("ExceptionId is null.");
            }
        }

        /// <summary>
        /// Load Exception Detail Callback event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">CallbackEventArgsBase</param>
        protected void LoadExceptionDetail_Callback(
      object sender, CallbackEventArgsBase e)
        {
            // The handler acts on the first key of the parsed parameters, and only a "Save" key
            // does anything. Its value is the comment text the user typed.
            var parameters = CallbackHelper.GetParameters(e.Parameter);
            if (parameters != null &&
                parameters.Count > 0)
            {
                switch (parameters.Keys.FirstOrDefault())
                {
                    case "Save":
                        try
                        {
                            ExceptionHelper helper = 
                                new ExceptionHelper();
                            // Without an exception id there is no record to attach the comment to,
                            // so the else branch shows the failure popup instead.
                            if (ExceptionId.HasValue)
                            {
                                // Uses the overload that takes the numeric activity id, so
                                // ActivityId must have a value or the catch below reports failure.
                                ExceptionData excData =
                                    helper.GetExceptionById(
                                    ExceptionId.Value,
                                    ActivityId.Value);
                                // Stamps the new comment as "[user: dd-MMM-yyyy HH:mm:ss] text"
                                // using local time, while LastUpdatedDate below is stored in UTC.
                                String commentValue =
                                    String.Format(
                                    "[{0}: {1:dd-MMM-yyyy HH:mm:ss}] {2}",
                                    SessionCommon.UserName ?? String.Empty,
                                    DateTime.Now, parameters["Save"]);
                                // Newest entry goes first. The separator is added only when an
                                // older comment exists: with "old" stored and "hi" typed, the
                                // result is "[user: …] hi", a newline, then "old". With nothing
                                // stored, the result is just "[user: …] hi".
                                if (excData.Comment.Length > 0)
                                    commentValue += Environment.NewLine;
                                excData.Comment = commentValue + excData.Comment;
                                excData.LastUpdatedUser = 
                                    SessionCommon.UserName ?? 
                                    String.Empty;
                                excData.LastUpdatedDate = 
                                    DateTime.UtcNow;
                                // The final false is the flag that the Overwrite paths of
                                // cbkUpdateException_Callback pass as true; a comment-only save
                                // passes false.
                                helper.Update(
                                    excData, 
                                    ActivityId.Value, 
                                    (SessionCommon.UserName ?? 
                                    String.Empty).ToString(),
                                    false);
                                messagePopupContentText.Text =
                                    "Save operation succeeded.";
                                messagePopup.HeaderText = "Work Item Comment";
                                messagePopup.ShowOnPageLoad = true;
                                // Shows the full merged comment history in the comment box so the
                                // page matches what was saved.
                                txtExcComment.Text = excData.Comment;

                            }
                            else
                            {
                                LoggingManager.Debug(
                                    "ExceptionId is null");
                                messagePopupContentText.Text =
                                    "Save operation failed. " +
                                    "Please contact your administrator.";
                                messagePopup.HeaderText = "Work Item Comment";
                                messagePopup.ShowOnPageLoad = true; 
                            }
                        }
                        catch (Exception exc)
                        {
                            // Any failure while loading or saving ends here. The user gets the
                            // generic failure popup and the exception is logged, not rethrown.
                            messagePopupContentText.Text =
                                "Save operation failed. " +
                                "Please contact your administrator.";
                            messagePopup.HeaderText="Work Item Comment";
                            messagePopup.ShowOnPageLoad = true;

                            LoggingManager.LogGalveVoSystemError(
                                "[Save]:", exc);
                        } 
                        break;
                }
            }

        }

        /// <summary>
        /// Expects a parameter of the form "d|n", for example "d|42", which reloads the detail for
        /// id 42 with recreateChildrenFlag true so the state toolbar is rebuilt. Any other prefix
        /// is ignored, and a part count other than two is only logged.
        /// </summary>
        protected void compExcDetailsCBP_Callback(
      object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (!String.IsNullOrEmpty(e.Parameter))
            {
                String[] parts = e.Parameter.Split('|');
                if (parts != null &&
                  parts.Length == 2)
                {
                    switch (parts[0])
                    {
                        case "d": // detail display
                            Int32 visibleIndex;
                            // The parsed number is passed to SetDetailsData as the id of the
                            // record to load, despite the variable's name.
                            if (Int32.TryParse(parts[1], out visibleIndex))
                            {
                                SetDetailsData(ActivityId, visibleIndex, true);
                            }
                            else
                            {
                                LoggingManager.Debug("Exceptions details: Cannot parse visibleIndex.");
                            }
                            break;
                    }//end_switch parts[0]
                }
                else
                {
                    LoggingManager.Debug("Exceptions details: parts is null.");
                }
            }
            else
            {
                LoggingManager.Debug("Exceptions details: callback parameter is null or empty.");
            }
        }

        /// <summary>
        /// Helper callback event handler
        /// </summary>
        /// <param name="source">object</param>
        /// <param name="e">CallbackEventArgs</param>
        protected void cbHelper_Callback(
      object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
          // Answers the callbacks raised by the state toolbar. Every path writes a
          // "status|header|message" string that the script built in SetDetailsData splits into
          // exactly three parts: 1 for success, 0 for failure.
          Dictionary<String, String> parameters =
            CallbackHelper.GetParameters(e.Parameter);
          if (parameters != null &&
            parameters.Count > 0)
          {
            // The toolbar scripts built in SetDetailsData put "Submit" first in the parameter
            // string; "Dismiss" is handled the same way but sends no overwrite value.
            switch (parameters.Keys.FirstOrDefault())
            {
              case "Submit":
                try
                {
                  // get state transition id
                  Int64 stateTransitionId = -1;
                  // "cmd" carries the state transition id taken from the clicked toolbar item's
                  // cpCommand. If it is not a valid long, the transition is not applied and the
                  // failure result is returned.
                  if (Int64.TryParse(parameters["cmd"], out stateTransitionId))
                  {
                    String commentValue = String.Empty;
                    // The comment is optional. When present it gets the same "[user: timestamp]
                    // text" stamp as the other comment paths, and ApplyTransition places it in the
                    // transition payload.
                    if (parameters.ContainsKey("commentValue"))
                      commentValue = String.Format(
                        "[{0}: {1:dd-MMM-yyyy HH:mm:ss}] {2}",
                        SessionCommon.UserName ?? String.Empty,
                        DateTime.Now, parameters["commentValue"]);

                    // get state transition label 
                    StateTransition transition =
                      StateTransitionHelper.GetStateTransitionById(stateTransitionId);
                    if (transition == null)
                      LoggingManager.LogGalveVoSystemError(
                        new NullReferenceException(
                          "State Transition Id is null."));
                    // The toolbar's transition note travels separately from the exception comment
                    // and becomes the Note on the state machine request.
                    String transitionNote =
                      stateToolbar.TransitionNote ?? "";

                    // Only the Composition edit script sends ovwValue, so only that view passes an
                    // overwrite value to ApplyTransition.
                    if (parameters.ContainsKey("ovwValue"))
                      ApplyTransition(
                        stateTransitionId, transitionNote,
                        new Dictionary<String, Object>()
                        {
													{"overWriteValue", parameters["ovwValue"]},
													{"exceptionComment", commentValue}
                        });
                    else
                      ApplyTransition(
                        stateTransitionId, transitionNote,
                        new Dictionary<String, Object>()
                        {
													{"exceptionComment", commentValue}
                        });
                    // The success message reuses the transition's label. With a label of "Approve"
                    // the client sees the header "Work Item Message" and the text "Approve
                    // operation succeeded."
                    e.Result = "1|Work Item Message|" +
                      transition.TransitionLabel +
                      " operation succeeded.";
                  }
                  else
                  {
                    LoggingManager.Debug(
                      "'cmd' parameter cannot be parsed to long.");
                    e.Result =
                      "0|Work Item Message|Operation failed. Please contact your administrator.";
                  }

                }
                catch (Exception exc)
                {
                  // ApplyTransition logs and rethrows, so its failures reach this catch and are
                  // reported to the client as status 0.
                  e.Result =
                    "0|Work Item Message|Operation failed. Please contact your administrator.";
                  LoggingManager.LogGalveVoSystemError(exc);
                }
                break;
              // Same flow as Submit, except no overwrite value is forwarded and the success text
              // is fixed.
              case "Dismiss":
                try
                {
                  // get state transition id

                  Int64 stateTransitionId = -1;
                  if (Int64.TryParse(parameters["cmd"], out stateTransitionId))
                  {
                    String commentValue = String.Empty;
                    if (parameters.ContainsKey("commentValue"))
                      commentValue = String.Format(
                        "[{0}: {1:dd-MMM-yyyy HH:mm:ss}] {2}",
                        SessionCommon.UserName ?? String.Empty,
                        DateTime.Now, parameters["commentValue"]);

                    String transitionNote =
                      stateToolbar.TransitionNote ?? "";

                    ApplyTransition(
                      stateTransitionId, transitionNote,
                      new Dictionary<String, Object>()
                      {
                        {"exceptionComment", commentValue}
                      });
                    e.Result = "1|Work Item Message|Dismiss operation succeeded.";
                  }
                  else
                  {
                    LoggingManager.Debug(
                      "'cmd' parameter cannot be parsed to long.");
                    e.Result =
                      "0|Work Item Message|Operation failed. Please contact your administrator.";
                  }

                }
                catch (Exception exc)
                {
                  e.Result =
                    "0|Work Item Message|Operation failed. Please contact your administrator.";
                  LoggingManager.LogGalveVoSystemError(exc);
                }
                break;
            }
           }
            
        }

        /// <summary>
        /// Renders the rule details for the selected exception name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ruleDetailsCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            // Expects a parsed "exceptionId" key; a missing key or non-numeric value leaves the
            // rule panel unchanged.
            var parameters = 
                CallbackHelper.GetParameters(e.Parameter);
            if (parameters.ContainsKey("exceptionId"))
            {
                int exceptionId;
                if (Int32.TryParse(parameters["exceptionId"], out exceptionId))
                {
                    PrepareRuleDetails(exceptionId);                
                }
            }
        }

        /// <summary>
        /// Displays the conditional rule. 
        /// </summary>
        /// <param name="ruleId">The rule id.</param>
        /// <param name="grdRuleDetails">The GRD rule details.</param>
        /// <param name="lg">The lg.</param>
        private static void DisplayConditionalRuleDetails(
            int ruleId, ASPxGridView grdRuleDetails, TALLENEX.GalveVo.Framework.LogicEngine.LogicRule lg)
        {
            try
            {
                // Wraps the loaded logic rule so its conditions and default branch can be read out
                // as grid rows.
                var conditionalRule =
                  new TALLENEX.GalveVo.Framework.LogicEngine.ConditionalRule(lg);

                int index = 0;
                var rulesList = new List<RuleBuilder>();
                // One RuleBuilder row per condition. Only the first true and first false action
                // are copied as the row's headline actions; the full action lists are kept
                // alongside.
                foreach (var condition in conditionalRule.Conditions)
                {
                    RuleBuilder r = new RuleBuilder();
                    if (condition.TrueActions.Count > 0)
                    {
                        r.FirstTrueAction = condition.TrueActions[0];
                    }
                    if (condition.FalseActions.Count > 0)
                    {
                        r.FirstFalseAction = condition.FalseActions[0];
                    }
                    r.ConditionRule = condition.ConditionRule;
                    r.ElseDefault = false;
                    r.ParentID = ruleId;
                    r.TrueReturnRule = condition.TrueReturnRule;
                    r.TrueActions = condition.TrueActions;
                    r.FalseReturnRule = condition.FalseReturnRule;
                    r.FalseActions = condition.FalseActions;
                    conditionalRule.Scopes.Clear();
                    // Rows are numbered in order from zero. With two conditions they get RuleIDs 0
                    // and 1, and the else row below gets 2.
                    r.RuleID = index;
                    rulesList.Add(r);
                    index++;
                }

                // Display the Else section
                {
                    // The default branch becomes a final row flagged ElseDefault, with the default
                    // return rule and first default action in its "true" slots.
                    RuleBuilder r = new RuleBuilder
                    {
                        TrueReturnRule = conditionalRule.DefaultReturnRule
                    };
                    if (conditionalRule.DefaultActions.Count > 0)
                    {
                        r.FirstTrueAction =
                        conditionalRule.DefaultActions[0];
                    }
                    r.ParentID = ruleId;
                    r.ElseDefault = true;
                    r.RuleID = index;
                    rulesList.Add(r);

                    // The grid is rebound from scratch: old columns are cleared and one column
                    // with the read-only rule template renders every row.
                    grdRuleDetails.DataSource = rulesList;
                    grdRuleDetails.Columns.Clear();
                    GridViewDataColumn colOtherData =
                      new GridViewDataColumn();
                    RuleBuilderTemplateReadOnly roTemplate =
                      new RuleBuilderTemplateReadOnly(grdRuleDetails);
                    colOtherData.DataItemTemplate = roTemplate;
                    grdRuleDetails.Columns.Add(colOtherData);
                    grdRuleDetails.DataBind();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failed rule leaves the grid as it was and
                // does not stop the caller.
                LoggingManager.LogGalveVoSystemError(e);
            }
        }

        /// <summary>
        /// Renders the rule detail in the details view within the exception management UI base on
        /// exceptiondDate and the activity context that the exception management UI was launched from
        /// </summary>
        /// <param name="exceptionId"></param>
        private void PrepareRuleDetails(int exceptionId)
        {
            try
            {
                // Clears the label first, so the paths that return early or match no case leave it
                // blank.
                lblRuleType.Text = "";
                // Enum.Parse on the numeric string maps ActivityId to its ActivityType. A null
                // ActivityId gives an empty string, which makes Parse throw and lands in the catch
                // below.
                var type = (ActivityType)Enum.Parse(typeof(ActivityType), ActivityId.ToString());
                // The lookup here is by the activity's enum member name, not by its number as in
                // the other callbacks.
                var activityName = Enum.GetName(typeof(ActivityType), ActivityId);
                var exceptionData = new
                    ExceptionHelper().GetExceptionById(exceptionId, activityName);
                TALLENEX.GalveVo.Framework.LogicEngine.LogicRule rule = null;

                if (exceptionData == null)
                {
                    TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.Debug("exceptionData is null.");
                    return;
                }

                //attribute is only available for Mapping and Composition exceptions
                switch (type)
                {                  
                    // Mapping exceptions show their rule only when the record carries a rule
                    // version. Conditional rules get the full grid; any other rule type shows only
                    // its label under "Function: ".
                    case ActivityType.Mapping:

                        if (exceptionData.RuleVersionId != null)
                        {
                            rule = new TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin(
                                TM.Framework.DDL.DDLService.GetDefaultConnectionString()).GetRuleByVersionId(
                                exceptionData.RuleVersionId.Value);
                            // DisplayConditionalRuleDetails is keyed by RuleMasterId while the
                            // rule itself was loaded by RuleVersionId, so the record must carry
                            // both.
                            if (rule.RuleType == Framework.ContractModel.LogicEngine.DataTypes.RuleType.Conditional)
                            {
                                lblRuleType.Text = "Rule name: ";
                                lblRuleDetails.Text = rule.Label;
                                DisplayConditionalRuleDetails(
                                    exceptionData.RuleMasterId.Value,
                                    grdRuleDetails,
                                    rule);
                                grdRuleDetails.Visible = true;
                            }
                            else
                            {
                                grdRuleDetails.Visible = false;
                                lblRuleType.Text = "Function: ";
                                lblRuleDetails.Text = rule.Label;
                            }
                        }                        

                        break;

                    // Composition exceptions point to a composition column. That column either
                    // runs a rule (RuleId > 0) or maps an attribute directly, and each case gets
                    // its own display.
                    case ActivityType.Composition:
                        
                        var compositionRuleHelper = new CompositionRuleHelper();

                        CompositionRule compositionRule = 
                            compositionRuleHelper.GetCompositionRuleByVersionedRuleId(
                            Convert.ToInt32(exceptionData.CompositionVersionId));

                        // The column is matched by name against the exception's
                        // CompositionColumnName, taking the first match. With no match the method
                        // returns and the rule label stays blank.
                        CompositionRuleColumn selectedColumn =
                                compositionRule.Columns.Where(c => c.Name == exceptionData.CompositionColumnName).FirstOrDefault();

                        if (selectedColumn == null)
                            return;

                        if (selectedColumn.ColumnRuleEntry.RuleId > 0)
                        {
                            // A rule column without a RuleVersionId on the record shows nothing
                            // further.
                            if (exceptionData.RuleVersionId != null)
                            {
                                rule = new TALLENEX.GalveVo.Framework.LogicEngine.LogicEngineAdmin(
                                    TM.Framework.DDL.DDLService.GetDefaultConnectionString()).GetRuleByVersionId(
                                    exceptionData.RuleVersionId.Value);

                                if (rule.RuleType == Framework.ContractModel.LogicEngine.DataTypes.RuleType.Conditional)
                                {
                                    lblRuleType.Text = "Rule name: ";
                                    lblRuleDetails.Text = rule.Label;
                                    DisplayConditionalRuleDetails(
                                         exceptionData.RuleMasterId.Value,
                                        grdRuleDetails,
                                        rule);
                                    grdRuleDetails.Visible = true;
                                }
                                else
                                {
                                    grdRuleDetails.Visible = false;
                                    lblRuleType.Text = "Function: ";
                                    // For non-conditional column rules the text comes from the
                                    // column's rule entry rather than from the loaded rule's
                                    // label, unlike the Mapping branch.
                                    lblRuleDetails.Text = selectedColumn.ColumnRuleEntry.ToString();
                                }                               
                            }
                        }
                        else
                        {
                            // Attribute-mapped columns have no rule, so the grid's data source is
                            // cleared and only the attribute label is shown.
                            lblRuleType.Text = "Attribute name: ";
                            grdRuleDetails.DataSource = null;
                            lblRuleDetails.Text = selectedColumn.AttributeLabel; 
                        }

                        break;

                }
            }
            catch (Exception exc)
            {
                // On failure the message replaces the rule type label, so it is the only text the
                // user sees in that slot.
                lblRuleType.Text = "An error has occurred while retrieving the rule details. Please contact your Administrator.";

                TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(exc);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the detail panels for record index (used as the exception id) and wires the client
        /// scripts for the toolbar, close button, override button and helper callback.
        /// recreateChildrenFlag rebuilds the state toolbar and is set only on the detail callback
        /// path. Everything is inside one try, so any failure is logged and leaves the rest of the
        /// panel unfilled.
        /// </summary>
        public void SetDetailsData(Int32? activityId, Int64 index, Boolean recreateChildrenFlag)
        {
            try
            {
                // The popup name goes to the close button as the client property cpPopName; an
                // existing entry is overwritten rather than added twice.
                if (!String.IsNullOrEmpty(DefaultPopupName))
                {
                  // Store popup name for close callbacks
                  if (btnCompOvdClose.JSProperties.ContainsKey("cpPopName"))
                    btnCompOvdClose.JSProperties["cpPopName"] = DefaultPopupName;
                  else
                    btnCompOvdClose.JSProperties.Add("cpPopName", DefaultPopupName);
                }
                
                // Use flag 'IsReadOnly' to make this control as read only
                _isReadOnly = !this.WorkItemId.HasValue || IsUpdateable(this.WorkItemId.Value);

                // callback helper callback end
                var script = new StringBuilder();
                // The appended text is later run through String.Format, so literal JavaScript
                // braces are doubled here and {0} is replaced by OperationEndCallback.
                script.Append("function(s,e)                                          \r\n");
                script.Append(
                  "                                  {{                                          \r\n");
                script.Append(
                  "                                    if (e && typeof e.result!='undefined')                                          \r\n");
                script.Append(
                  "                                    {{                                          \r\n");
                script.Append(
                  "                                        var rawResult = e.result.split('|');                                          \r\n");
                script.Append(
                  "                                        if (rawResult && rawResult.length == 3)                                          \r\n");
                script.Append(
                  "                                        {{                                          \r\n");
                script.Append(
                  "                                            switch(rawResult[0])                                          \r\n");
                script.Append(
                  "                                            {{                                          \r\n");
                script.Append(
                  "                                                case '0':                                          \r\n");
                script.Append(
                  "                                                {{                                          \r\n");
                // Both the success and the failure status set the same end-callback operations on
                // the error popup; only the message and header differ.
                script.Append(
                  "                                                     errpopup.cpEndCallbackOperations = '{0}';                                         \r\n");
                script.Append(
                  "                                                }}                                          \r\n");
                script.Append(
                  "                                                break;                                          \r\n");
                script.Append(
                  "                                                case '1':                                          \r\n");
                script.Append(
                  "                                                {{                                          \r\n");
                script.Append(
                  "                                                     errpopup.cpEndCallbackOperations = '{0}';                                          \r\n");
                script.Append(
                  "                                                }}                                          \r\n");
                script.Append(
                  "                                                break;                                          \r\n");
                script.Append(
                  "                                                default:break;                                          \r\n");
                script.Append(
                  "                                            }}                                          \r\n");
                // When the result splits into exactly three parts, part 1 becomes the popup header
                // and part 2 the message. A message that itself contains "|" splits into more
                // parts and falls through to the raw-result branch.
                script.Append(
                  "                                            c_SavingPanel.Hide(); errmessage.SetText(rawResult[2]);                                          \r\n");
                script.Append(
                  "                                            errpopup.SetHeaderText(rawResult[1]);                                          \r\n");
                script.Append(
                  "                                            errpopup.Show();                                           \r\n");
                script.Append(
                  "                                        }}                                          \r\n");
                script.Append(
                  "                                        else                                          \r\n");
                script.Append(
                  "                                        {{                                          \r\n");
                // Any other result is shown unsplit under the fixed header "Create Exception".
                script.Append(
                "                                            c_SavingPanel.Hide();errmessage.SetText(e.result);                                          \r\n");
                script.Append(
                  "                                            errpopup.SetHeaderText('Create Exception');                                          \r\n");
                script.Append(
                  "                                            errpopup.Show();                                                                              \r\n");
                script.Append(
                  "                                        }}                                          \r\n");
                script.Append(
                  "                                    }}                                          \r\n");
                script.Append(
                  "                                  }}                                          \r\n");
                // Replaces {0} with OperationEndCallback and sets the result as cbHelper's
                // completion handler, which handles the strings produced by cbHelper_Callback.
                cbHelper.ClientSideEvents.CallbackComplete = String.Format(
                  script.ToString(), _operationEndCallback);

                // close button click
                btnCompOvdClose.ClientSideEvents.Click = _closeClientClick;

                // The scripts above are already attached at this point, so a missing ActivityId
                // still leaves a working close button but no data.
                if (!ActivityId.HasValue)
                {
                    LoggingManager.LogGalveVoSystemError(
                      "ActivityId is null.", new NullReferenceException());
                    return;
                }

                var activity = (ActivityType)
                  Enum.Parse(typeof(ActivityType), ActivityId.ToString());
                // Only Edit fills data. Search, the default mode, does nothing beyond the wiring
                // above.
                switch(OperationMode)
                {
                  case OperationModeEnum.Edit:
                    switch (activity)
                    {
                      case ActivityType.Composition:
                        // save command
                        stateToolbar.WorkItemId = WorkItemId;
                        // The toolbar click first validates the editors in cbpExceptionDetail
                        // unless the item sets cpCausesValidation to 'false'. It then asks for
                        // confirmation and sends "Submit|ovwValue~…|commentValue~…|cmd~<transition
                        // id>|" to cbHelper, where cbHelper_Callback reads these keys.
                        stateToolbar.ActionClientClick =
                          String.Format(
                          "function(s,e){{ if (s.cpCausesValidation && s.cpCausesValidation=='false') {{}} else if (!ASPxClientEdit.ValidateEditorsInContainerById(cbpExceptionDetail.name)) return; if (!confirm('Please confirm you want to '+ s.GetText() +' work item ?')) return; {0}.PerformCallback('Submit|ovwValue~' + {1}.GetText() + '|commentValue~' +{2}.GetText() + '|cmd~' + s.cpCommand+'|'); }}",
                          cbHelper.ClientInstanceName,
                          txtOverwriteValue.ClientInstanceName,
                          txtExcComment.ClientInstanceName);
                        // Rebuilding the toolbar is needed only when the WorkItemId may have
                        // changed within a callback; ordinary page loads keep the existing
                        // toolbar.
                        if (recreateChildrenFlag)
                          stateToolbar.CreateToolbar();

                        // The Composition view hides the two Mapping group boxes and shows the two
                        // Composition ones; the Mapping branch does the reverse.
                        mappingInfoGroupBox.Visible = false;
                        dataMapInfoGroupBox.Visible = false;
                        compositionInfoGroupBox.Visible = true;
                        dataCompInfoGroupBox.Visible = true;
                        // In read-only mode the override button keeps its place but loses its
                        // style and its click script.
                        if(_isReadOnly)
                        {
                          txtOverwriteValue.ReadOnly = true;
                          btnNewOverride.CssClass = "";
                          btnNewOverride.ClientSideEvents.Click = "";
                        }
                        else
                        {
                          btnNewOverride.CssClass = "ExceptionOvdCreate";
                          var overrideScript = new StringBuilder(); ;
                          overrideScript.Append("function(s,e){");
                          overrideScript.Append("   c_popOverride.SetHeaderText('Create Override');").Append(Environment.NewLine);
                          // Sizes the override popup to the browser window. Wider than 1280 px
                          // gives 1250 px wide; otherwise the width is window width minus 5. The
                          // height is always window height minus 5, so a 1024×768 window gives a
                          // 1019×763 popup.
                          overrideScript.Append("var difWidth = $(window).width(); var difHeight =  $(window).height(); if (difWidth > 1280){ c_popOverride.SetSize(1250, difHeight-5); } else c_popOverride.SetSize(difWidth-5 , difHeight-5);").Append(Environment.NewLine);
                          // Builds the popup page query. exid is the record id, and jsReturnAction
                          // has each "+" replaced by "###" before URL encoding, so "a+b" becomes
                          // "a%23%23%23b". Apostrophes are then turned into %27 so they cannot end
                          // the single-quoted JavaScript string.
                          overrideScript.AppendFormat("   var str = '?ovd=1&defPopupName=c_popOverride&exid={0}&jsReturnAction={1}';", index, HttpUtility.UrlEncode(_overrideJsAction.Replace("+", "###")).Replace("'", "%27"));
                          overrideScript.AppendFormat("   c_popOverride.SetContentUrl('popManualException.aspx' + str.replace(/[']/g, '%27'));").Append(Environment.NewLine);
                          overrideScript.Append("   c_popOverride.Show();").Append(Environment.NewLine);
                          overrideScript.Append("   return false;");
                          overrideScript.Append("}");
                          btnNewOverride.ClientSideEvents.Click = overrideScript.ToString();
                        }

                        // Loads the record with the activity id in string form; every field below
                        // comes from this single lookup.
                        ExceptionData detailInfo =
                          new ExceptionHelper().GetExceptionById(index, ActivityId.ToString());
                        // The override button is shown only for records whose severity is exactly
                        // "Action Required".
                        btnNewOverride.Visible = detailInfo.Severity == "Action Required";

                        txtCompSetName.Text = detailInfo.CompositionName;
                        // A CompositionId of zero or less is shown as an empty box rather than as
                        // "0".
                        txtCompId.Text =
                          (detailInfo.CompositionId > 0) ? detailInfo.CompositionId.ToString() : "";
                        txtCompColName.Text = detailInfo.CompositionColumnName;
                        txtCompViewId.Text = detailInfo.CompositionViewId.ToString();
                        txtRuleName.Text = detailInfo.RuleName;
                        txtRuleId.Text = detailInfo.RuleMasterId.HasValue ? detailInfo.RuleMasterId.ToString() : "";
                        txtExcRecordName.Text = detailInfo.SourceRowPrimaryKey;
                        txtRecordEntity.Text = detailInfo.TableName;
                        txtRecordId.Text = detailInfo.RowId.ToString();
                        txtOutputValue.Text = detailInfo.OutputValue;
                        // The overwrite box starts with the existing overwrite value, or the
                        // output value if there is none. When an overwrite exists it is shown in
                        // red. OverwriteValidation rejects the box while it still equals the
                        // output value, so an unchanged prefill fails validation.
                        txtOverwriteValue.Text =
                          !String.IsNullOrEmpty(detailInfo.OverwriteValue) ?
                          detailInfo.OverwriteValue : detailInfo.OutputValue;
                        if (!String.IsNullOrEmpty(detailInfo.OverwriteValue))
                        {
                            txtOverwriteValue.ForeColor = Color.Red;
                        }
                        txtOverwriteUser.Text = detailInfo.OverwriteUser;
                        txtPrevPubValue.Text =
                            detailInfo.PreviousPublishedValue;

                        // Extra attribute values of the record are laid out as a two-column table
                        // of name labels and read-only value boxes.
                        Table otherDataContainer = new Table();
                        otherDataContainer.CellPadding = 1;
                        otherDataContainer.CellSpacing = 1;
                        List<ExceptionAttributeValue> exceptionAttributeValues = detailInfo.ExceptionAttributeValues;
                        if(exceptionAttributeValues != null && 
                            exceptionAttributeValues.Count > 0)
                        {
                          // All is used only to walk the list: the lambda always returns true, so
                          // every attribute gets a row.
                          exceptionAttributeValues.All(excAttr =>
                          {
                            TableCell labelCell = new TableCell();
                            labelCell.HorizontalAlign = HorizontalAlign.Left;
                            // Label and value box IDs are built from the attribute name, for
                            // example "lblAttrName_Region" and "txtAttrValue_Region".
                            ASPxLabel lbl = new
                                ASPxLabel
                                {
                                    ID = String.Format("lblAttrName_{0}", excAttr.Name),
                                    Text = excAttr.Name,
                                    Width = Unit.Pixel(160),
                                    ToolTip = excAttr.Name
                                };
                            labelCell.Controls.Add(lbl);

                            TableCell valueCell = new TableCell();
                            valueCell.HorizontalAlign = HorizontalAlign.Left;
                            valueCell.VerticalAlign = VerticalAlign.Top;
                            // Value boxes are read-only, with a light grey background and a
                            // transparent border, so they look like text and not like editors.
                            ASPxTextBox txtValue = new ASPxTextBox
                            {
                              ID = String.Format("txtAttrValue_{0}", excAttr.Name),
                              Text = excAttr.Value,
                              Width = Unit.Pixel(180),
                              BackColor = Color.FromArgb(245, 245, 245),
                              ReadOnly = true,
                              ToolTip = excAttr.Value
                            };
                            txtValue.Border.BorderColor = Color.Transparent;
                            txtValue.Border.BorderStyle = BorderStyle.Solid;
                            txtValue.Border.BorderWidth = Unit.Pixel(1);
                            valueCell.Controls.Add(txtValue);

                            TableRow row = new TableRow();
                            row.Cells.Add(labelCell);
                            row.Cells.Add(valueCell);

                            otherDataContainer.Rows.Add(row);
                            return true;
                          });

                          // Only a non-empty table is added. The host div is then given a fixed 50
                          // px height with vertical scrolling, so a long list scrolls instead of
                          // stretching the panel.
                          if (otherDataContainer.Rows.Count > 0)
                          {
                            othDataBoxDynamicDiv.Style.Clear();
                            othDataBoxDynamicDiv.Style.Add(
                                HtmlTextWriterStyle.Height, "50px");
                            othDataBoxDynamicDiv.Style.Add(
                              HtmlTextWriterStyle.OverflowY, "auto");
                            othDataBoxDynamicDiv.Controls.Add(
                              otherDataContainer);
                          }
                        }
                        // The common header fields are filled the same way in both branches; the
                        // comment box receives the full stored comment history, which
                        // DIRECT_INSERT later relies on.
                        txtExcMsg.Text = detailInfo.ExceptionMessage;
                        txtExceptionDate.Text = detailInfo.DateRaised.ToString();
                        txtOriginalRaisedDate.Text = detailInfo.OriginalDateRaised.ToString();
                        txtExcDetail.Text = detailInfo.Description;
                        txtSeverity.Text = detailInfo.Severity;
                        txtExceptionID.Text = detailInfo.Id.ToString();
                        txtExcComment.Text = detailInfo.Comment;
                        txtLastUpdate.Text = detailInfo.LastUpdatedDate.ToString();
                        txtLastUpdateUser.Text = detailInfo.LastUpdatedUser;

                        break;
                      case ActivityType.Mapping:
                        // save command
                        stateToolbar.WorkItemId = WorkItemId;
                        // Same toolbar script as the Composition view but without the ovwValue
                        // part, so Mapping transitions never carry an overwrite value.
                        stateToolbar.ActionClientClick =
                          String.Format(
                          "function(s,e){{ if (s.cpCausesValidation && s.cpCausesValidation=='false') {{}} else if (!ASPxClientEdit.ValidateEditorsInContainerById(cbpExceptionDetail.name)) return; if (!confirm('Please confirm you want to '+ s.GetText() +' work item ?')) return; {0}.PerformCallback('Submit|commentValue~' +{1}.GetText() + '|cmd~' + s.cpCommand+'|'); }}",
                          cbHelper.ClientInstanceName,
                          txtExcComment.ClientInstanceName);
                        if (recreateChildrenFlag)
                          stateToolbar.CreateToolbar();

                        compositionInfoGroupBox.Visible = false;
                        dataCompInfoGroupBox.Visible = false;
                        // Mapping records cannot be overridden from here, so the override button
                        // is always hidden in this view.
                        btnNewOverride.Visible = false;
                        mappingInfoGroupBox.Visible = true;
                        dataMapInfoGroupBox.Visible = true;

                        // Loads the record by id and activity id string, as in the Composition
                        // branch.
                        ExceptionData mappingInfo =
                          new ExceptionHelper().GetExceptionById(index, ActivityId.ToString());

                        txtMappLdmName.Text = mappingInfo.TargetEntityName;
                        txtMappLdmAttr.Text = mappingInfo.TargetAttributeName;
                        txtLdmAttrGrp.Text = mappingInfo.TargetAttributeGroupName;
                        txtRuleName.Text = mappingInfo.RuleName;
                        txtRuleId.Text = mappingInfo.RuleMasterId.HasValue ? mappingInfo.RuleMasterId.ToString() : "";
                        txtMappDataSource.Text = mappingInfo.DataSourceName;
                        txtMappSrcEntity.Text = mappingInfo.TableName;
                        txtMappSrcAttr.Text = mappingInfo.Column;
                        txtMappSrcPK.Text = mappingInfo.SourceRowPrimaryKey;
                        txtMappOutVal.Text = mappingInfo.OutputValue;
                        txtMappAciRecID.Text = mappingInfo.RowId.ToString();

                        // Reuses the table and list variables declared in the Composition case
                        // with fresh instances, since both cases share one switch scope.
                        otherDataContainer = new Table();
                        otherDataContainer.CellPadding = 1;
                        otherDataContainer.CellSpacing = 1;
                        exceptionAttributeValues = 
                            mappingInfo.ExceptionAttributeValues;
                        if (exceptionAttributeValues != null &&
                            exceptionAttributeValues.Count > 0)
                        {
                            exceptionAttributeValues.All(excAttr =>
                            {
                                TableCell labelCell = new TableCell();
                                labelCell.HorizontalAlign = HorizontalAlign.Left;
                                ASPxLabel lbl = new
                                    ASPxLabel
                                    {
                                        ID = String.Format("lblAttrName_{0}", excAttr.Name),
                                        Text = excAttr.Name,
                                        Width = Unit.Pixel(160),
                                        ToolTip = excAttr.Name
                                    };
                                labelCell.Controls.Add(lbl);

                                TableCell valueCell = new TableCell();
                                valueCell.HorizontalAlign = HorizontalAlign.Left;
                                valueCell.VerticalAlign = VerticalAlign.Top;
                                ASPxTextBox txtValue = new ASPxTextBox
                                {
                                    ID = String.Format("txtAttrValue_{0}", excAttr.Name),
                                    Text = excAttr.Value,
                                    Width = Unit.Pixel(180),
                                    BackColor = Color.FromArgb(245, 245, 245),
                                    ReadOnly = true,
                                    ToolTip = excAttr.Value
                                };
                                txtValue.Border.BorderColor = Color.Transparent;
                                txtValue.Border.BorderStyle = BorderStyle.Solid;
                                txtValue.Border.BorderWidth = Unit.Pixel(1);
                                valueCell.Controls.Add(txtValue);

                                TableRow row = new TableRow();
                                row.Cells.Add(labelCell);
                                row.Cells.Add(valueCell);

                                otherDataContainer.Rows.Add(row);
                                return true;
                            });

                            if (otherDataContainer.Rows.Count > 0)
                            {
                                othDataBoxDynamicDiv.Style.Clear();
                                othDataBoxDynamicDiv.Style.Add(
                                    HtmlTextWriterStyle.Height, "50px");
                                othDataBoxDynamicDiv.Style.Add(
                                  HtmlTextWriterStyle.OverflowY, "auto");
                                othDataBoxDynamicDiv.Controls.Add(
                                  otherDataContainer);
                            }
                        }
                        txtExcMsg.Text = mappingInfo.ExceptionMessage;
                        txtExceptionDate.Text = mappingInfo.DateRaised.ToString();
                        txtOriginalRaisedDate.Text = mappingInfo.OriginalDateRaised.ToString();
                        txtExcDetail.Text = mappingInfo.Description;
                        txtSeverity.Text = mappingInfo.Severity;
                        txtExceptionID.Text = mappingInfo.Id.ToString();
                        txtExcComment.Text = mappingInfo.Comment;
                        txtLastUpdate.Text = mappingInfo.LastUpdatedDate.ToString();
                        txtLastUpdateUser.Text = mappingInfo.LastUpdatedUser;
                        break;
                    }
                    break;
                  // Search mode leaves the panels as they were.
                  case OperationModeEnum.Search:                    
                    break;
                }
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
            }
        }


        /// <summary>
        /// Applies one of the update commands named by the raw parameter to the current exception
        /// and answers "OK". The answer is also "OK" when ExceptionId is missing or the command is
        /// unknown. When an exception is thrown, it is logged and no result is set.
        /// </summary>
        protected void cbkUpdateException_Callback(
      object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            try
            {
                String retVal = "OK";
                ExceptionHelper excHelper = new ExceptionHelper();
                if (this.ExceptionId.HasValue)
                {
                    ExceptionData excData = null;
                    // The parameter is the whole command name, not a parsed key list as in the
                    // other callbacks.
                    switch (e.Parameter.ToString())
                    {
                        // Writes the typed insert value as the overwrite, records who made it and
                        // when, prepends the overwrite comment, and marks the record "Actioned".
                        case "INSERT_VALUE":
                            excData =
                              excHelper.GetExceptionById(
                              ExceptionId.Value, ActivityId.Value);
                            excData.OverwriteValue =
                              this.txtInsertValue.Text.Trim();
                            excData.OverwriteUser =
                              SessionCommon.UserName ?? String.Empty;
                            excData.OverwriteDate = DateTime.UtcNow;
                            // Unlike the Save and ADD_COMMENT paths, the newline is always added,
                            // so an empty history still leaves a trailing line break after the new
                            // entry.
                            excData.Comment =
                              String.Format(
                              "[{0}: {1:dd-MMM-yyyy HH:mm:ss}] {2}{3}{4}",
                              SessionCommon.UserName ?? String.Empty,
                              DateTime.Now,
                              this.txtOverwriteComment.Text.Trim(),
                              Environment.NewLine, excData.Comment);
                            excData.LastUpdatedUser =
                              SessionCommon.UserName ?? String.Empty;
                            excData.LastUpdatedDate =
                              DateTime.UtcNow;
                            excData.Severity = "Actioned";
                            // The true flag here and in the next two cases matches the overwrite
                            // paths; ADD_COMMENT passes false.
                            excHelper.Update(
                              excData, ActivityId.Value,
                              (SessionCommon.UserName ?? String.Empty).ToString(),
                              true);
                            break;
                        // Overwrites with the previous published value. A null or empty previous
                        // value becomes an empty string. Severity and comment are left unchanged.
                        case "PREVIOUS_VALUE":
                            excData =
                              excHelper.GetExceptionById(
                              ExceptionId.Value, ActivityId.Value);
                            String val =
                              String.IsNullOrEmpty(
                              excData.PreviousPublishedValue) ?
                              "" : excData.PreviousPublishedValue;
                            excData.OverwriteValue = val;
                            excData.OverwriteUser =
                              SessionCommon.UserName ?? String.Empty;
                            excData.OverwriteDate = DateTime.UtcNow;
                            excData.LastUpdatedUser =
                              SessionCommon.UserName ?? String.Empty;
                            excData.LastUpdatedDate =
                              DateTime.UtcNow;
                            excHelper.Update(
                              excData, ActivityId.Value,
                              (SessionCommon.UserName ?? String.Empty).ToString(),
                              true);
                            break;
                        case "USE_VALUE":
                            // The record is loaded and saved back as it stands.
                            excData =
                              excHelper.GetExceptionById(
                              ExceptionId.Value, ActivityId.Value);
                            // Saves the record unchanged but with the overwrite flag set to true.
                            excHelper.Update(
                              excData, ActivityId.Value,
                              (SessionCommon.UserName ?? String.Empty).ToString(),
                              true);
                            break;
                        // Prepends the text from txtComment with the same newline rule as the Save
                        // callback, and saves with the flag false.
                        case "ADD_COMMENT":
                            excData =
                              excHelper.GetExceptionById(
                              ExceptionId.Value, ActivityId.Value);
                            String commentValue = String.Empty;
                            commentValue =
                              String.Format(
                              "[{0}: {1:dd-MMM-yyyy HH:mm:ss}] {2}",
                              SessionCommon.UserName ?? String.Empty,
                              DateTime.Now,
                              this.txtComment.Text.Trim());
                            if (excData.Comment.Length > 0)
                                commentValue += Environment.NewLine;
                            excData.Comment = commentValue + excData.Comment;
                            excData.LastUpdatedUser =
                              SessionCommon.UserName ?? String.Empty;
                            excData.LastUpdatedDate =
                              DateTime.UtcNow;
                            excHelper.Update(
                              excData, ActivityId.Value,
                              (SessionCommon.UserName ?? String.Empty).ToString(),
                              false);
                            break;
                        // insert with no value overwriting
                        case "DIRECT_INSERT":
                            excData =
                              excHelper.GetExceptionById(
                              ExceptionId.Value, ActivityId.Value);
                            String cmtValue = String.Empty;
                            // The comment box was filled with the full stored history, so removing
                            // that history leaves only what the user added. For example, typing
                            // "checked" above the stored history leaves "checked".
                            if (excData.Comment.Length > 0)
                                this.txtExcComment.Text = this.txtExcComment.Text.
                                    Trim().Replace(excData.Comment, "");
                            // If the user added nothing, the stamped entry reads "Overwrite value
                            // inserted.".
                            if (this.txtExcComment.Text.Length == 0)
                                this.txtExcComment.Text = "Overwrite value inserted.";
                            cmtValue =
                              String.Format(
                              "[{0}: {1:dd-MMM-yyyy HH:mm:ss}] {2}",
                              SessionCommon.UserName ?? String.Empty,
                              DateTime.Now,
                              this.txtExcComment.Text.Trim());
                            if (excData.Comment.Length > 0)
                                cmtValue += Environment.NewLine;
                            excData.Comment = cmtValue + excData.Comment;
                            excData.LastUpdatedUser =
                              SessionCommon.UserName ?? String.Empty;
                            excData.LastUpdatedDate =
                              DateTime.UtcNow;
                            // Marks the record "Actioned" whatever the comment, like INSERT_VALUE.
                            excData.Severity = "Actioned";
                            // The overwrite flag is true only when the overwrite box holds
                            // non-blank text, so a comment-only direct insert saves with false.
                            excHelper.Update(
                              excData, ActivityId.Value,
                              (SessionCommon.UserName ?? String.Empty).ToString(),
                              this.txtOverwriteValue.Text.Trim() != "");
                            break;
                    }//end switch 
                }// end if

                e.Result = retVal;
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
            }
        }

        /// <summary>
        /// Server-side validator for the overwrite box. It fails when the overwrite text equals the
        /// output value exactly; every other textbox ID passes.
        /// </summary>
        protected void OverwriteValidation(object sender, ValidationEventArgs e)
        {
            ASPxTextBox txtBox = sender as ASPxTextBox;
            String errorMessage = null;
            e.IsValid = true;
            switch (txtBox.ID)
            {
                case "txtOverwriteValue":
                    // The comparison is case- and whitespace-sensitive: "ABC" against "abc" is
                    // valid, while "abc" against "abc" is not.
                    e.IsValid =

                      this.txtOutputValue.Text != this.txtOverwriteValue.Text;
                    e.ErrorText = errorMessage;

                    break;
            }
        }

        /// <summary>
        /// Sends one state transition for the current exception, building the payload from
        /// transition.Command and the properties passed by cbHelper_Callback. A null transition id,
        /// a missing ActivityId or an empty user name makes it log and return without a request.
        /// Other errors are logged and rethrown to the caller.
        /// </summary>
        public void ApplyTransition(
            Int64? stateTransitionId, String transitionNote, Dictionary<String, Object> properties)
        {
            try
            {
                if (stateTransitionId.HasValue)
                {
                    if (!this.ActivityId.HasValue)
                    {
                        LoggingManager.LogGalveVoSystemError(
                          "ActivityId is null.", new NullReferenceException());
                        return;
                    }
                    // Lazily creates the shared service if neither the parent nor IsUpdateable has
                    // supplied one.
                    if (_stateMachineService == null)
                        _stateMachineService =
                          new StateMachineManagerService();

                    Object value = null;
                    // The session user name serves as both the request's user id and the payload's
                    // user fields.
                    var userId = SessionCommon.UserName;
                    StateTransition transition = StateTransitionHelper.GetStateTransitionById(stateTransitionId.Value);
                    if (transition == null)
                        LoggingManager.Debug("State Transition Id is null.");
                    if (!String.IsNullOrEmpty(userId))
                    {
                        // Command strings must match the stored transition commands exactly,
                        // including their spelling; any other command logs "Unknown command." and
                        // sends the transition with a null value.
                        switch (transition.Command)
                        {
                            // Submit carries the stamped comment, the current user as assignee and
                            // overwrite user, and the overwrite value when the Composition script
                            // sent one.
                            case "exception_submit_for_aproval":
                                value =
                                  new GalveVoExceptionUpdate
                                  {
                                      Id = ExceptionId.Value,
                                      ActivityId = ActivityId.Value,
                                      AssignedTo = SessionCommon.UserName,
                                      Comment =
                                          properties.ContainsKey("exceptionComment") ?
                                          properties["exceptionComment"] as String : "",
                                      OverwriteUser = SessionCommon.UserName,
                                      OverwriteValue =
                                          properties.ContainsKey("overWriteValue") ?
                                          properties["overWriteValue"] as String : null
                                  };

                                break;
                            // Approve builds a composition column update from the record loaded
                            // under the "Composition" activity name, whatever ActivityId is. Its
                            // CompositionViewId and RowId must have values. Without an ExceptionId
                            // the payload stays null but the transition is still sent.
                            case "exception_approve":
                                if (ExceptionId == null)
                                {
                                    break;
                                }
                                else
                                {
                                    var excHelper = new ExceptionHelper();
                                    ExceptionData exc = null;
                                    exc =
                                        excHelper.GetExceptionById(
                                        ExceptionId.Value, "Composition");
                                    value = new UpdateCompositionColumnRequest
                                    {
                                        ExceptionId = ExceptionId.Value,
                                        CompositionName = exc.CompositionName,
                                        CompositionAttributeName = exc.TargetAttributeName,
                                        CompositionViewId = exc.CompositionViewId.Value,
                                        SourceRowId = exc.RowId.Value,
                                        UserId = userId,
                                        UserName = SessionCommon.UserName ?? String.Empty,
                                        Value =
                                          properties.ContainsKey("overWriteValue") ?
                                          properties["overWriteValue"] as String :
                                          null
                                    };
                                }
                                break;
                            // Dismiss carries only the comment and assignee, with no overwrite
                            // fields.
                            case "exception_dismiss":
                                value =
                                  new GalveVoExceptionUpdate
                                  {
                                      Id = ExceptionId.Value,
                                      ActivityId = ActivityId.Value,
                                      AssignedTo = SessionCommon.UserName,
                                      Comment =
                                          properties.ContainsKey("exceptionComment") ?
                                          properties["exceptionComment"] as String : "",
                                  };

                                break;
                            default:
                                LoggingManager.Debug("Unknown command.");
                                break;
                        }

                        // The request always uses the Composition activity id and context 1,
                        // whichever activity this control shows. Only the note, ObjectId,
                        // WorkItemId and payload vary, and history is saved asynchronously.
                        _stateMachineService.ApplyTransition(
                          new ApplyTransitionRequest
                          {
                            UserId = userId,
                            ActivityId = (Int32)ActivityType.Composition,
                            ContextId = 1,
                            Message = ExceptionManagerService.DefaultManualExceptionMessage,
                            Note = transitionNote ?? "",
                            ObjectId = this.ExceptionId,
                            StateTransitionId = stateTransitionId.Value,
                            Value = value,
                            WorkItemId = this.WorkItemId,
                            SaveHistoryAsync = true
                          });
                    }
                    else
                      LoggingManager.Debug("User Id is null or cannot parse to int.");
                }
            }
            catch (Exception e)
            {
              LoggingManager.LogGalveVoSystemError(e);
              // Rethrowing lets cbHelper_Callback turn the failure into its "0|…" result after
              // this method has logged it.
              throw;
            }

        }

        /// <summary>
        /// Determines if a workitem can be update or is in readonly mode
        /// </summary>
        /// <param name="workItem">WorkItem</param>
        /// <returns>True is updateable False otherwise</returns>
        public Boolean IsUpdateable(Int64 workItem)
        {
            // Returns true when the service answers successfully that the work item is not
            // updateable, which is how Page_Init and SetDetailsData use it as the read-only flag.
            // A null response, an unsuccessful response or an exception all return false.
            Boolean retVal = false;
            try
            {
                // Shares the lazily created service with ApplyTransition.
                if (_stateMachineService == null)
                    _stateMachineService =
                      new StateMachineManagerService();
                IsObjectUpdateableResponse updateableResponse =
                  _stateMachineService.IsObjectUpdateable(
                  new IsObjectUpdateableRequest
                  {
                    UserId = SessionCommon.UserName,
                    WorkItemId = workItem
                  });
                // For example, Succeeded true with IsUpdateable false returns true, so the control
                // becomes read-only; Succeeded true with IsUpdateable true returns false.
                if (updateableResponse != null &&
                  updateableResponse.Succeeded)
                  return !updateableResponse.IsUpdateable;
                LoggingManager.Debug(
                  "Retrieval of the updateable " +
                  "state of the workitem failed. " +
                  "updateableResponse is null or updateableResponse.Succeeded is false.");
            }
            catch (Exception exc)
            {
                LoggingManager.LogGalveVoSystemError(exc);
            }
            return retVal;
        }

        #endregion

        #region Helper Types

        /// <summary>
        /// Search is the first member and therefore the default value of an unset OperationMode.
        /// </summary>
        public enum OperationModeEnum
        {
            Search, Edit
        }

        #endregion

        #region Delegates

        #endregion
    }
}
