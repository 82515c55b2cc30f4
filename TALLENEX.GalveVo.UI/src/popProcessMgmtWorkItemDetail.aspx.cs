/*
 * Code-behind for a popup that shows one work item by hosting a detail user control. Page_Load
 * parses four numeric ids from the query string straight into the backing fields and takes up to
 * three client script names that pass IsScriptName. Any missing or non-numeric id is logged and
 * stops the control from loading. LoadWorkItemControl asks StateMachineHelper what kind of item
 * the context refers to, then loads ExceptionDetail in edit mode or OverrideDetail in view mode
 * into the callback panel's content, passing the ids and script names on. Failures while loading
 * are logged and leave the panel empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO.Compression;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.UserProfile;
using DevExpress.Web;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Service.Distribution;
using TALLENEX.GalveVo.Service.RulesManagement;
using TALLENEX.GalveVo.Service.StateMachine;
using TALLENEX.GalveVo.Presentation.Helpers;

namespace TALLENEX.GalveVo.UI
{
    public partial class popProcessMgmtWorkItemDetail : BasePage
    {
        /// <summary>
        /// Public backing field for WorkItemId; Page_Load fills it through TryParse's out argument,
        /// which bypasses the setter.
        /// </summary>
        public long __workItemId;
        /// <summary>
        /// Each property setter on this page returns early when the value is unchanged; Page_Load
        /// writes the backing fields directly instead.
        /// </summary>
        public long WorkItemId
        {
            get { return __workItemId; }
            set
            {
                if (__workItemId == value)
                    return;
                __workItemId = value;
            }
        }

        long __objectItemId;
        public long ObjectItemId
        {
            get { return __objectItemId; }
            set
            {
                if (__objectItemId == value)
                    return;
                __objectItemId = value;
            }
        }

        long __contextId;
        public long ContextId
        {
            get { return __contextId; }
            set
            {
                if (__contextId == value)
                    return;
                __contextId = value;
            }
        }

        int __activityId;
        public int ActivityId
        {
            get { return __activityId; }
            set
            {
                if (__activityId == value)
                    return;
                __activityId = value;
            }
        }

        public string __parentPopupName;
        public string ParentPopupName
        {
            get { return __parentPopupName; }
            set
            {
                if (__parentPopupName == value)
                    return;
                __parentPopupName = value;
            }
        }

        string __operationEndCallback;
        public string OperationEndCallback
        {
            get { return __operationEndCallback; }
            set
            {
                if (__operationEndCallback == value)
                    return;
                __operationEndCallback = value;
            }
        }

        string __overrideJsAction;
        public string OverrideJsAction
        {
            get { return __overrideJsAction; }
            set
            {
                if (__overrideJsAction == value)
                    return;
                __overrideJsAction = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set to false by any missing or unparsable id. All four checks still run, so each
            // problem gets logged.
            bool isRequestValid = true;
            //collect the request object parameters here:
            if (Request.QueryString["itemId"] == null || !long.TryParse(Request.QueryString["itemId"].ToString(), out __workItemId))
            {
                // A failed TryParse still writes 0 into the backing field.
                LoggingManager.Debug("WorkItem Id has not been passed to the page or not valid.");
                isRequestValid = false;
            }
            if (Request.QueryString["objectId"] == null || !long.TryParse(Request.QueryString["objectId"].ToString(), out __objectItemId))
            {
                LoggingManager.Debug("Object Id has not been passed to the page or not valid.");
                isRequestValid = false;
            }
            if (Request.QueryString["contextId"] == null || !long.TryParse(Request.QueryString["contextId"].ToString(), out __contextId))
            {
                LoggingManager.Debug("Context Id has not been passed to the page or not valid.");
                isRequestValid = false;
            }
            if (Request.QueryString["activityId"] == null || !int.TryParse(Request.QueryString["activityId"].ToString(), out __activityId))
            {
                LoggingManager.Debug("ActivityId Id has not been passed to the page or not valid.");
                isRequestValid = false;
            }
            // The popup name is optional: when it is absent or not a valid script name, this is
            // only logged and the field stays null.
            if (string.IsNullOrEmpty(Request.QueryString["defPopup"]) || !IsScriptName(Request.QueryString["defPopup"]))
            {
                LoggingManager.Debug("Default parent popup clientinstancename has not been passed to the page or not valid.");
            }
            else
            {
                this.__parentPopupName = Request.QueryString["defPopup"];
            }

            // An end callback that fails IsScriptName is treated the same as a missing one.
            if (!string.IsNullOrEmpty(Request.QueryString["endCb"]) && IsScriptName(Request.QueryString["endCb"]))
            {
                this.__operationEndCallback = Request.QueryString["endCb"];
            }
            else
            {
                LoggingManager.Debug("State machine operation EndCallback has not been passed to the page or not valid.");
            }

            // cEndCb is optional, and nothing is logged when it is absent.
            if (!string.IsNullOrEmpty(Request.QueryString["cEndCb"]) && IsScriptName(Request.QueryString["cEndCb"]))
            {
                this.__overrideJsAction = Request.QueryString["cEndCb"];
            }




            // Runs on every request, not just the first, because a control added with LoadControl
            // is not recreated by ASP.NET on a postback or callback and must be added again each
            // time.
            if (isRequestValid)
            {
                LoadWorkItemControl(__workItemId, __objectItemId, __contextId, __activityId);
            }
        }

        /// <summary>
        /// Accepts only a dotted chain of JavaScript-style identifiers: "popMain.Hide" matches,
        /// "x;y" and "a..b" do not.
        /// </summary>
        private static bool IsScriptName(string name)
        {
            return Regex.IsMatch(name, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        }

        /// <summary>
        /// activityId arrives as a long and is narrowed to int for ExceptionDetail; it came from
        /// int.TryParse, so the cast keeps its value.
        /// </summary>
        private void LoadWorkItemControl(long workItemId, long objectId, long contextId, long activityId)
        {
            try
            {
                // The context id decides which detail control gets loaded.
                var itemRelatedObj = StateMachineHelper.GetUnderlyingItemType(contextId);
                switch (itemRelatedObj)
                {
                    case StateMachineHelper.ItemObjectEnum.Exception:
                        // Exceptions open in Edit mode and also receive the activity id and the
                        // OverrideJsAction name.
                        var wiDetail = (ExceptionDetail)this.LoadControl("~/UserControls/ExceptionDetail.ascx");
                        wiDetail.WorkItemId = workItemId;
                        wiDetail.ExceptionId = objectId;
                        wiDetail.ActivityId = (int)activityId;
                        wiDetail.DefaultPopupName = this.__parentPopupName;
                        wiDetail.OperationMode = ExceptionDetail.OperationModeEnum.Edit;
                        // The client close handler cancels server processing and hides the
                        // window.parent popup whose name is read from the sender's cpPopName
                        // property.
                        wiDetail.CloseClientClick = @"function(s,e){e.processOnServer=false; eval('window.parent.'+s.cpPopName+'.Hide()'); return false;}";
                        // A missing end callback is passed on as an empty string rather than null.
                        wiDetail.OperationEndCallback = (this.__operationEndCallback != null) ? this.__operationEndCallback : "";
                        wiDetail.OverrideJsAction = this.__overrideJsAction;
                        // Clearing first keeps a single detail control in the panel.
                        this.cbpWorkItemDetailControlContent.Controls.Clear();
                        this.cbpWorkItemDetailControlContent.Controls.Add(wiDetail);
                        break;
                    case StateMachineHelper.ItemObjectEnum.Override:
                        // Overrides open in View mode and receive neither an activity id nor
                        // OverrideJsAction.
                        var ovrdDetail = (OverrideDetail)this.LoadControl("~/UserControls/OverrideDetail.ascx");
                        ovrdDetail.WorkItemId = workItemId;
                        ovrdDetail.OverrideId = objectId;
                        ovrdDetail.DefaultPopupName = this.__parentPopupName;
                        ovrdDetail.OperationMode = OverrideDetail.OperationModeEnum.View;
                        ovrdDetail.CloseClientClick = @"function(s,e){e.processOnServer=false; eval('window.parent.'+s.cpPopName+'.Hide()'); return false;}";
                        ovrdDetail.OperationEndCallback = (this.__operationEndCallback != null) ? this.__operationEndCallback : "";
                        this.cbpWorkItemDetailControlContent.Controls.Clear();
                        this.cbpWorkItemDetailControlContent.Controls.Add(ovrdDetail);
                        break;
                    // Unknown, and any item type not listed, loads no control.
                    case StateMachineHelper.ItemObjectEnum.Unknown:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from the type lookup or from loading the control are logged and
                // swallowed, so the page still renders, without a detail control.
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Has no body; a callback still runs Page_Load, which loads the detail control again.
        /// </summary>
        protected void WorkItemDetail_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

        }

    }
}
