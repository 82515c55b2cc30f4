/*
 * Runs a user control for managing import schedule plans: a plan list grid and, for the selected
 * plan, a grid of plan tasks whose edit form holds acquisition schedule fields. Client callbacks
 * send key/value parameters that CallbackHelper.GetParameters parses, and each handler branches on
 * which keys are present. The selected plan's id and name are copied into lblPlanId and
 * lblPlanName, and later handlers read the plan id back from there, so those labels must be filled
 * before saves and reloads run. Task saves go through the admin services, then cancel the grid's
 * own data operation and point dsPlanTasks at the plan again. Whether a task is scheduled or
 * immediate depends on the file format's type and on whether the import definition has an FTP
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxHiddenField;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxPanel;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxSplitter;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Schedule.Helpers;
using TALLENEX.GalveVo.Service.Import.ImportHelpers;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Its handlers respond to the postbacks and callbacks raised by the controls declared below,
    /// and every read or write of plans, tasks and schedules goes through admin objects built over
    /// the shared _ddlService.
    /// </summary>
    public class ctlScheduler : BaseControl
    {
        #region Controls

        protected ObjectDataSource dsTimeZones;
        protected ObjectDataSource dsPlans;
        /// <summary>
        /// Data source for grdTasks, limited to one plan by its plan id and inactive select
        /// parameters, which only LoadPlanTasksGrid and ClearFields set.
        /// </summary>
        protected ObjectDataSource dsPlanTasks;
        protected ObjectDataSource dsFIDs;
        protected ObjectDataSource dsFDDs;
        protected ASPxHiddenField hidControls;
        protected ASPxRoundPanel rpnlHeader;
        protected PanelContent PanelContent3;
        protected ASPxCallbackPanel cbpMain;
        protected PanelContent PanelContent6;
        protected ASPxSplitter SchedulerSplitter;
        protected SplitterContentControl LHSPane;
        /// <summary>
        /// Its first selected row is the source of the plan id and description that
        /// SetHeaderPlanIdAndName and loadScheduleDetails copy into the header labels.
        /// </summary>
        protected ASPxGridView grdPlanList;
        protected SplitterContentControl SplitterContentControl1;
        protected ASPxCallbackPanel cbpPlanDetails;
        protected HtmlGenericControl headerBox;
        /// <summary>
        /// Holds the current plan id as text. SaveDetails and the task insert, update and delete
        /// handlers parse it with Convert.ToInt64, so it must hold a number when they run; an empty
        /// string throws FormatException.
        /// </summary>
        protected ASPxLabel lblPlanId;
        protected ASPxLabel lblPlanName;
        protected ASPxGridView grdTasks;
        protected ASPxGridViewExporter gridExporter;
        protected ASPxPopupControl popupNewSchedulePlan;
        protected PopupControlContentControl PopupControlContentControl5;
        protected ASPxCallbackPanel cbkNewSchedulePlan;
        protected ASPxLabel lblName;
        /// <summary>
        /// Name typed for a new plan; OnNewValidation checks it against existing import plans, and
        /// cbkNewSchedulePlan_Callback reads its IsValid flag before creating anything.
        /// </summary>
        protected ASPxTextBox txtNewPlanName;
        protected ASPxPopupControl popEditSchedulePlan;
        protected PopupControlContentControl PopupControlContentControl6;
        protected ASPxLabel lblPopId;
        protected ASPxTextBox txtPopText;
        protected ASPxPopupMenu popMenu;

        #endregion

        #region Objects and Variables

        /// <summary>
        /// One DDLService per control instance, shared by every admin object created in the
        /// handlers below.
        /// </summary>
        DDLService _ddlService = new DDLService();
        #endregion

        #region Overides

        /// <summary>
        /// Runs the base initialisation, then leaves the tasks grid disabled unless the hosting
        /// page reports that the Schedule tab was the last one loaded.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // The hard cast means the control only works on a pagACInvest page; any other page
            // throws InvalidCastException here.
            if (((pagACInvest)this.Page).LastLoadedTabControl != BasePage.ControlTabType.Schedule)
            {
                // Disable the default tasks grid if this Schedule control hasn't been seen
                grdTasks.Enabled = false;
            }
        }

        #endregion

        #region Page Events
        /// <summary>
        /// Runs on every load, callbacks included, so that later handlers in the same request can
        /// read the selected plan's id from lblPlanId.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            SetHeaderPlanIdAndName();
        }
        #endregion

        #region SetHeaderPlanIdAndName()
        protected void SetHeaderPlanIdAndName()
        {
            // GetSelectedFieldValues returns one entry per selected row. With none selected the
            // labels keep their current text; with several, only the first selected row is used.
            if (grdPlanList.GetSelectedFieldValues("SchedulePlanId").Count > 0)
            {
                lblPlanId.Text = grdPlanList.GetSelectedFieldValues("SchedulePlanId")[0].ToString();
                lblPlanName.Text = grdPlanList.GetSelectedFieldValues("SchedulePlanDesc")[0].ToString();
            }
        }
        #endregion

        #region CallbackHandlers

        /// <summary>
        /// Handles the main callback panel. An empty parameter string is ignored, and a
        /// 'saveEditPlan' key renames the plan whose id arrives under 'saveEditPlanId'.
        /// </summary>
        protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("remove"))
            {
                return;
            }

            if (parameters.ContainsKey("saveEditPlan"))
            {
                // The labels are set before SaveDetails because SaveDetails reads the id and the
                // new name back from them instead of taking arguments. Reversing the order would
                // save the plan shown before.
                lblPlanName.Text = parameters["saveEditPlan"];
                lblPlanId.Text = parameters["saveEditPlanId"];
                SaveDetails();
                // Rebinding lets the list show the new description. loadScheduleDetails then
                // refills the header labels from the selected row and points the tasks grid at
                // that plan again.
                grdPlanList.DataBind();
                loadScheduleDetails();
            }
        }
        #endregion

        #region Plan Details Callback
        /// <summary>
        /// Handles the plan details panel. 'selectedplan' loads the plan chosen in the list and
        /// stops, 'newplanid' loads a newly created plan by id, and 'new' blanks the header for a
        /// plan not yet saved. The last two are checked independently, so a parameter string that
        /// carries both runs both, in that order.
        /// </summary>
        protected void cbpPlanDetails_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("selectedplan"))
            {
                loadScheduleDetails();
                return;
            }

            if (parameters.ContainsKey("newplanid"))
            {
                SchedulePlanAdmin spa = new SchedulePlanAdmin(_ddlService);
                // Convert.ToInt64 throws on a non-numeric id, and the returned plan is
                // dereferenced directly, so the id must belong to an existing plan.
                SchedulePlan plan = spa.GetSchedulePlanById(Convert.ToInt64(parameters["newplanid"]));
                lblPlanId.Text = plan.SchedulePlanId.ToString();
                lblPlanName.Text = plan.SchedulePlanDesc;
                LoadPlanTasksGrid(Convert.ToInt64(parameters["newplanid"]));
            }

            if (parameters.ContainsKey("new"))
            {
                ClearFields();
                lblPlanName.Focus();
            }
        }
        #endregion

        #region LoadScheduleDetails()

        /// <summary>
        /// Enables the tasks grid and abandons any edit in progress. When a plan row is selected,
        /// it copies the row's id and description into the header and limits dsPlanTasks to that
        /// id; with no selection the grid is enabled but its data source keeps its previous plan
        /// id.
        /// </summary>
        protected void loadScheduleDetails()
        {

            grdTasks.Enabled = true;
            // Cancelling first stops an edit form opened on the previous plan's task from staying
            // open once the task list changes.
            grdTasks.CancelEdit();

            if (grdPlanList.GetSelectedFieldValues("SchedulePlanId").Count > 0)
            {
                lblPlanId.Text = grdPlanList.GetSelectedFieldValues("SchedulePlanId")[0].ToString();
                lblPlanName.Text = grdPlanList.GetSelectedFieldValues("SchedulePlanDesc")[0].ToString();
                LoadPlanTasksGrid(Convert.ToInt64(grdPlanList.GetSelectedFieldValues("SchedulePlanId")[0].ToString()));
            }
        }
        #endregion

        #region ClearFields()
        /// <summary>
        /// Blanks the header labels and both task data source parameters, so no earlier plan's
        /// tasks stay selected. It runs when starting a new plan and after creating one.
        /// </summary>
        protected void ClearFields()
        {
            #region Be sure we are not pointing to the last record selected.
            lblPlanId.Text = string.Empty;
            lblPlanName.Text = string.Empty;

            // Be certain the selected plan's task list is empty.
            dsPlanTasks.SelectParameters["SchedulePlanId"].DefaultValue = string.Empty;
            dsPlanTasks.SelectParameters["inactive"].DefaultValue = string.Empty;

            #endregion
        }
        #endregion

        #region LoadPlanTasksGrid()
        /// <summary>
        /// Limits dsPlanTasks to the given plan and sets its inactive filter from the chkInactive
        /// box in the task grid's title template. It only sets parameters and never calls DataBind.
        /// Example: Id 42 with the box checked gives plan id "42" and inactive "true". If the box
        /// is missing or unchecked, inactive is "false".
        /// </summary>
        protected void LoadPlanTasksGrid(long Id)
        {
            dsPlanTasks.SelectParameters["schedulePlanId"].DefaultValue = Id.ToString();

            ASPxCheckBox chkInactive = grdTasks.FindTitleTemplateControl("chkInactive") as ASPxCheckBox;
            if (chkInactive != null && chkInactive.Checked)
            {
                dsPlanTasks.SelectParameters["inactive"].DefaultValue = "true";
            }
            else
            {
                dsPlanTasks.SelectParameters["inactive"].DefaultValue = "false";
            }
        }
        #endregion

        #region cbkNewSchedulePlan_Callback()
        /// <summary>
        /// Creates a new import plan from txtNewPlanName and reports to the client through the
        /// cpNewPlanId JS property: -1 when the name failed validation, otherwise the id returned
        /// by SchedulePlanAdmin.Add.
        /// </summary>
        protected void cbkNewSchedulePlan_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase callbackEventArgsBase)
        {

            if (!txtNewPlanName.IsValid)
            {
                // JSProperties is a dictionary, and Add throws when the key already exists, so an
                // existing key is overwritten through the indexer instead.
                if (cbkNewSchedulePlan.JSProperties.ContainsKey("cpNewPlanId"))
                {
                    cbkNewSchedulePlan.JSProperties["cpNewPlanId"] = -1;
                }
                else
                {
                    cbkNewSchedulePlan.JSProperties.Add("cpNewPlanId", -1);
                }

                return;
            }

            // Enabling the tasks grid lets tasks be added to the new plan straight away.
            grdTasks.Enabled = true;

            SchedulePlanAdmin ssa = new SchedulePlanAdmin(_ddlService);
            SchedulePlan ss = new SchedulePlan();

            ss.SchedulePlanDesc = txtNewPlanName.Text;
            // Every plan created here has the type "import", the same type that OnNewValidation
            // searches and that SaveDetails writes back.
            ss.SchedulePlanType = "import";

            long newPlanId = ssa.Add(ss);

            // Clearing after the insert leaves the header and the task data source empty until a
            // later 'newplanid' callback loads the new plan.
            ClearFields();

            // Flag the UI that the new record is ready, return the id newly created.
            if (cbkNewSchedulePlan.JSProperties.ContainsKey("cpNewPlanId"))
            {
                cbkNewSchedulePlan.JSProperties["cpNewPlanId"] = newPlanId;
            }
            else
            {
                cbkNewSchedulePlan.JSProperties.Add("cpNewPlanId", newPlanId);
            }
        }

        #endregion
        #region grdPlanList_ProcessColumnAutoFilter()
        /// <summary>
        /// While the grid applies auto-filters, filter row visibility follows the flag in
        /// SessionCommon that grdPlanList_CustomCallback sets.
        /// </summary>
        protected void grdPlanList_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {
            ((ASPxGridView)sender).Settings.ShowFilterRow = SessionCommon.ShowAcqusitionSchedPlansListGridFilterRow;
        }
        #endregion
        #region grdPlanList_CustomCallback()
        /// <summary>
        /// Acts on the first matching key only: 'newplanid' rebinds and selects the new plan,
        /// 'showFilterRow' and 'hideFilterRow' toggle the filter row and store the choice in
        /// SessionCommon, 'reload' rebinds, and 'refresh' clears the selection and rebinds.
        /// </summary>
        protected void grdPlanList_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameters);

            if (parameters.ContainsKey("newplanid"))
            {
                // Rebinding first puts the newly added plan among the rows before the search
                // below.
                grdPlanList.DataBind();
                grdPlanList.Selection.UnselectAll();
                // Ids are compared as strings, so the parameter "42" matches a numeric row value
                // 42. Rows with a null id are skipped.
                for (int i = 0; i < grdPlanList.VisibleRowCount; i++)
                {
                    if (grdPlanList.GetRowValues(i, "SchedulePlanId") != null)
                    {
                        if (grdPlanList.GetRowValues(i, "SchedulePlanId").ToString() == parameters["newplanid"].ToString())
                        {
                            // Only for the matching row, focus is cleared, the row is selected and
                            // the grid moves to its last page. If no row matches, the selection
                            // stays empty.
                            grdPlanList.FocusedRowIndex = -1;
                            grdPlanList.Selection.SelectRow(i);
                            grdPlanList.PageIndex = grdPlanList.PageCount - 1;
                        }
                    }
                }
            }
            else if (parameters.ContainsKey("showFilterRow"))
            {
                SessionCommon.ShowAcqusitionSchedPlansListGridFilterRow = true;
                ((ASPxGridView)sender).Settings.ShowFilterRow = true;
            }
            else if (parameters.ContainsKey("hideFilterRow"))
            {
                SessionCommon.ShowAcqusitionSchedPlansListGridFilterRow = false;
                ((ASPxGridView)sender).Settings.ShowFilterRow = false;
            }
            else if (parameters.ContainsKey("reload"))
            {
                grdPlanList.DataBind();
            }
            else if (parameters.ContainsKey("refresh"))
            {
                grdPlanList.Selection.UnselectAll();
                grdPlanList.DataBind();
            }
        }
        #endregion
        #region SaveDetails()
        /// <summary>
        /// Loads the plan whose id is in lblPlanId, sets its type to "import" and its description
        /// to lblPlanName, and writes it back with Update. Callers must fill both labels first, as
        /// cbpMain_CallBack does.
        /// </summary>
        protected void SaveDetails()
        {
            SchedulePlanAdmin ssa = new SchedulePlanAdmin(_ddlService);

            // Throws FormatException when the label is empty, for example after ClearFields.
            long id = Convert.ToInt64(lblPlanId.Text);

            SchedulePlan ss = ssa.GetSchedulePlanById(id);
            ss.SchedulePlanType = "import";

            ss.SchedulePlanDesc = lblPlanName.Text;

            ssa.Update(ss);
        }
        #endregion

        #region MoveSelection
        /// <summary>
        /// Guards a move of the selected task rows by offset. It returns early when nothing is
        /// selected or when CanMoveSelection rejects the offset. grdTasks_Callback passes -1 for up
        /// and 1 for down.
        /// </summary>
        protected void MoveSelection(int offset)
        {
            //If there are no selected rows, up or down moving is not possible
            if (grdTasks.Selection.Count < 1) return;

            //If any of the currently selected rows would move outside the grid,
            //moving is not possible.
            if (!CanMoveSelection(offset)) return;
        }

        /// <summary>
        /// Finds the lowest and highest visible index i for which row i + 1 reports selected, then
        /// checks that the range shifted by offset stays inside the grid.
        /// </summary>
        protected bool CanMoveSelection(int offset)
        {

            int firstSelectedRow = int.MaxValue;
            int lastSelectedRow = int.MinValue;


            for (int i = 0; i < grdTasks.VisibleRowCount; i++)
            {
                if (grdTasks.Selection.IsRowSelected(i + 1) == true)
                {
                    if (i < firstSelectedRow) firstSelectedRow = i;
                    if (i > lastSelectedRow) lastSelectedRow = i;
                }
            }

            // Example with 5 visible rows and matches at i = 1 and 2: offset -1 gives 0 > -1 and 1
            // < 4, so true; offset 1 with a match at i = 3 gives 4 < 4, so false. With no matches,
            // the int.MaxValue and int.MinValue sentinels wrap on overflow in unchecked
            // arithmetic, which makes one side false for either offset, so the result is false.
            return firstSelectedRow + offset > -1 && lastSelectedRow + offset < grdTasks.VisibleRowCount - 1;
        }

        #endregion

        #region Toolbar menu
        protected void mnuToolbar_ItemClick(object source, MenuItemEventArgs e)
        {
            string toolbarResult = e.Item.Name;
        }
        #endregion
        #region cbpRefreshEndTime_CallBack
        /// <summary>
        /// Recomputes the displayed end of the acquisition window as start time plus interval ×
        /// retries minutes, formatted HH:mm. It finds the controls by walking grdTasks' edit form
        /// template, and returns unchanged when interval or retries is blank. Example: start 08:30,
        /// interval 15, retries 4 gives 60 minutes and shows 09:30.
        /// </summary>
        protected void cbpRefreshEndTime_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {

            ASPxRoundPanel ImportAcqSchedule = (ASPxRoundPanel)grdTasks.FindEditFormTemplateControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox");
            ASPxTextBox txtInterval = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtInterval");
            if (txtInterval.Text == "") { return; }
            ASPxTextBox txtRetry = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtRetry");
            if (txtRetry.Text == "") { return; }

            ASPxTimeEdit startTime = (ASPxTimeEdit)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("timeEditStart");
            // A time-only string parses to today's date at that time, so only the time part
            // matters. Non-numeric interval or retries text throws in Convert.ToInt32.
            DateTime endTime = DateTime.Parse(startTime.Text);
            int totalMinutes = Convert.ToInt32(txtInterval.Text) * Convert.ToInt32(txtRetry.Text);
            endTime = endTime.AddMinutes(totalMinutes);
            ASPxLabel endTimeHolder = (ASPxLabel)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cbpRefreshEndTime").FindControl("timeEditEnd");
            // Only hours and minutes are shown, so a window past midnight wraps: 23:30 plus 60
            // minutes shows 00:30.
            endTimeHolder.Text = endTime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion


        /// <summary>
        /// Responds to a change of file import definition in the task edit form ('selFid'). It
        /// loads the definition and its file format, and shows the acquisition schedule panel only
        /// when the format's file type is 13 or the definition has an FTP location, resetting the
        /// panel's fields when it is shown.
        /// </summary>
        protected void cbpToggleTaskSchedule_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            //Change selected File Definition from combo box
            if (parameters.ContainsKey("selFid"))
            {
                // Convert.ToInt32 limits the id to the int range before it widens to long; a
                // larger value throws OverflowException.
                long fid = Convert.ToInt32(parameters["selFid"]);
                ImportDataFileImportDefinitionAdmin importService = new ImportDataFileImportDefinitionAdmin(_ddlService);

                ImportDataFileImportDefinition importDef = importService.GetFileImportDefinitionById(fid);
                ImportDataFileFormatAdmin fileFormatAdmin = new ImportDataFileFormatAdmin(_ddlService);
                ImportDataFileFormat fileFormat = fileFormatAdmin.GetFileFormatById(importDef.FileFormatId);

                ASPxRoundPanel ImportAcqSchedule = (ASPxRoundPanel)grdTasks.FindEditFormTemplateControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox");

                //Enable scheduling for Absence files and files with a ftp location. 13 = Absence file format
                if (fileFormat.FileTypeId == 13 || importDef.FtpLocationId != null)
                {
                    ImportAcqSchedule.ClientVisible = true;
                    ASPxTimeEdit startTime = (ASPxTimeEdit)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("timeEditStart");
                    // The start time defaults to the server's current time, and the end time
                    // starts equal to it, as if interval × retries were zero, until
                    // cbpRefreshEndTime recalculates it.
                    startTime.Text = DateTime.Now.ToShortTimeString();
                    ASPxLabel endTimeHolder = (ASPxLabel)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cbpRefreshEndTime").FindControl("timeEditEnd");
                    endTimeHolder.Text = startTime.Text;

                    ASPxComboBox tzCbs = (ASPxComboBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cboTimeZones");
                    // Preselects the server's standard time zone name. IndexOfValue returns -1
                    // when no item has that value, which leaves nothing selected.
                    tzCbs.SelectedIndex = tzCbs.Items.IndexOfValue(TimeZone.CurrentTimeZone.StandardName);

                    ASPxDropDownEdit ddeDaysofWeek = (ASPxDropDownEdit)ImportAcqSchedule.FindControl("ddeDaysofWeek");
                    ddeDaysofWeek.Text = string.Empty;

                    ASPxRoundPanel importGroup = (ASPxRoundPanel)ImportAcqSchedule.FindControl("ImportFileGroupBox");
                    // The load time group is shown only for definitions with an FTP location, so
                    // file type 13 without FTP gets the schedule panel but not this group.
                    importGroup.ClientVisible = importDef.FtpLocationId != null;
                }
                else
                {
                    ImportAcqSchedule.ClientVisible = false;
                }
            }
        }

        #region grdTasks Event handlers

        #region grdTasks_Callback()
        /// <summary>
        /// 'up' and 'down' are checked independently, so a parameter string with both runs
        /// MoveSelection(-1) and then MoveSelection(1).
        /// </summary>
        protected void grdTasks_Callback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
        {
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameters);

            if (parameters.ContainsKey("up"))
            {
                MoveSelection(-1);
            }

            if (parameters.ContainsKey("down"))
            {
                MoveSelection(1);
            }
        }
        #endregion

        #region grdTasks_StartRowEditing()

        /// <summary>
        /// Set by grdTasks_StartRowEditing and consumed once by grdTasks_HtmlEditFormCreated, so
        /// the form is filled from the stored task only in the request that starts editing. It is
        /// an instance field and starts false in every other request, so later renders of the form
        /// keep what the user typed.
        /// </summary>
        bool __isEditFormNeeded;

        protected void grdTasks_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
        {
            __isEditFormNeeded = true;
        }

        #endregion

        #region grdTasks_InitNewRow
        /// <summary>
        /// Fills the edit form for a new task. The id box shows NEW, the sequence is the position
        /// after the visible rows (3 visible rows give 4), the task is active, and the schedule
        /// fields are blanked and hidden until a file definition choice shows them again.
        /// </summary>
        protected void grdTasks_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
        {
            //Check if Task Id has been created and set it as new.
            ASPxTextBox txtTaskId = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("txtTaskId");
            txtTaskId.Text = "NEW";

            // Set the new rows default sequence based on the number of task rows.
            ASPxTextBox txtSequence = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("txtSequence");
            int seq = ((ASPxGridView)sender).VisibleRowCount + 1;
            txtSequence.Text = seq.ToString();

            //Check mark the active checkbox
            ASPxCheckBox chkActive = (ASPxCheckBox)((ASPxGridView)sender).FindEditFormTemplateControl("chkActive");
            chkActive.Checked = true;

            //Clear the New Edit Form
            ASPxRoundPanel ImportAcqSchedule = (ASPxRoundPanel)grdTasks.FindEditFormTemplateControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox");
            // The panel is made visible while its fields are cleared and hidden again at the end,
            // so the result is an empty, hidden schedule section.
            if (ImportAcqSchedule != null)
            {
                ImportAcqSchedule.ClientVisible = true;
                ASPxTimeEdit startTime = (ASPxTimeEdit)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("timeEditStart");
                startTime.Text = string.Empty;
                ASPxComboBox tzCbs = (ASPxComboBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cboTimeZones");
                tzCbs.SelectedIndex = -1;
                ASPxDropDownEdit ddeDaysofWeek = (ASPxDropDownEdit)ImportAcqSchedule.FindControl("ddeDaysofWeek");
                ddeDaysofWeek.Text = string.Empty;
                ImportAcqSchedule.ClientVisible = false;
            }
        }
        #endregion

        #region grdTasks_HtmlEditFormCreated()
        /// <summary>
        /// When editing has just started, loads the task behind the editing row and copies its id,
        /// sequence, active and deleted flags, file definition and schedule into the edit form. It
        /// leaves the form as rendered when the row index is -1, the PlanTaskId is 0 or no task is
        /// found.
        /// </summary>
        protected void grdTasks_HtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
        {
            if (__isEditFormNeeded)
            {
                int id = ((ASPxGridView)sender).EditingRowVisibleIndex;
                __isEditFormNeeded = false;
                if (id > -1)
                {
                    SchedulePlanTaskAdmin service = new SchedulePlanTaskAdmin(_ddlService);
                    // A null row value converts to 0 and ends the method on the next line.
                    long planTaskId = Convert.ToInt64(((ASPxGridView)sender).GetRowValues(id, "PlanTaskId"));
                    if (planTaskId == 0) return;
                    SchedulePlanTask t = service.GetSchedulePlanTaskById(planTaskId);

                    if (t == null)
                    {
                        return;
                    }

                    ASPxTextBox txtTaskId = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtTaskId");
                    txtTaskId.Text = t.PlanTaskId.ToString();
                    ASPxTextBox txtSquence = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtSequence");
                    txtSquence.Text = t.Sequence.ToString();

                    ASPxCheckBox chkActive = (ASPxCheckBox)e.EditForm.Controls[0].FindControl("chkActive");
                    chkActive.Checked = t.Enabled;

                    HiddenField hidDeleted = (HiddenField)e.EditForm.Controls[0].FindControl("hidDeleted");
                    // The Deleted flag travels through this hidden field; grdTasks_RowUpdating
                    // parses it back with Boolean.Parse, so it must hold "True" or "False".
                    hidDeleted.Value = t.Deleted.ToString();

                    ASPxComboBox cboImportFID = (ASPxComboBox)e.EditForm.Controls[0].FindControl("cboImportFID");
                    // Binding here makes the combo's items exist before the stored definition id
                    // is looked up among them.
                    cboImportFID.DataBind();
                    long fileDefId = Convert.ToInt32(t.FileDefinitionId);

                    ImportDataFileImportDefinitionAdmin importService = new ImportDataFileImportDefinitionAdmin(_ddlService);
                    ImportDataFileImportDefinition importDef = importService.GetFileImportDefinitionById(fileDefId);
                    ImportDataFileFormatAdmin fileFormatAdmin = new ImportDataFileFormatAdmin(_ddlService);
                    ImportDataFileFormat fileFormat = fileFormatAdmin.GetFileFormatById(importDef.FileFormatId);

                    ASPxRoundPanel ImportAcqSchedule = (ASPxRoundPanel)e.EditForm.Controls[0].FindControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox");
                    // The rest of the form is filled only when the stored definition id is one of
                    // the combo's items. Otherwise the combo keeps its default selection and the
                    // schedule fields stay as rendered.
                    if (ImportAcqSchedule != null && cboImportFID.Items.FindByValue(Convert.ToInt32(t.FileDefinitionId)) != null)
                    {
                        cboImportFID.SelectedIndex = cboImportFID.Items.FindByValue(Convert.ToInt32(t.FileDefinitionId)).Index;

                        //Enable scheduling for Absence files and files with a ftp location. 13 = Absence file format
                        if (fileFormat.FileTypeId == 13 || importDef.FtpLocationId != null)
                        {
                            ASPxTimeEdit startTime = (ASPxTimeEdit)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("timeEditStart");
                            if (t.StartTime != null)
                            {
                                string _starttime = t.StartTime.Trim();
                                if (t.StartTime.Length > 0)
                                {
                                    // Stored times are rewritten through DateTime.Parse into
                                    // 24-hour HH:mm, so a stored "14:05:00" shows as "14:05".
                                    DateTime storedstart = DateTime.Parse(_starttime);
                                    _starttime = storedstart.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                    startTime.Text = _starttime;
                                }
                            }
                            if (t.Timezone != null)
                            {
                                ASPxComboBox tzCbs = (ASPxComboBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cboTimeZones");
                                // Bound before the lookup so the time zone items exist; a stored
                                // zone that is not among them leaves the selection unchanged.
                                tzCbs.DataBind();
                                if (tzCbs.Items.FindByValue(t.Timezone) != null)
                                {
                                    tzCbs.SelectedIndex = tzCbs.Items.FindByValue(t.Timezone).Index;
                                }
                            }

                            ASPxRoundPanel importGroup = (ASPxRoundPanel)ImportAcqSchedule.FindControl("ImportFileGroupBox");
                            if (importDef.FtpLocationId != null)
                            {
                                // This sets server-side Visible, unlike the ClientVisible used
                                // elsewhere, and grdTasks_RowValidating checks this same Visible
                                // value before it validates the load time.
                                importGroup.Visible = true;
                                ASPxTimeEdit loadTimeBox = (ASPxTimeEdit)importGroup.FindControl("timeEditLoad");
                                if (t.LoadTime != null)
                                {
                                    string _loadTime = t.LoadTime.Trim();
                                    if (t.LoadTime.Length > 0)
                                    {
                                        DateTime storedLoadTime = DateTime.Parse(_loadTime);
                                        _loadTime = storedLoadTime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                        loadTimeBox.Text = _loadTime;
                                    }
                                }
                            }
                            else
                            {
                                importGroup.Visible = false;
                            }
                            if (t.StartTime != null && t.StartTime.Trim().Length > 0)
                            {
                                ASPxLabel endTimeHolder = (ASPxLabel)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cbpRefreshEndTime").FindControl("timeEditEnd");
                                string endTime = "";
                                // TrimEnd with an empty array trims trailing white space. The end
                                // is start plus Interval × Retries minutes: 06:00 with 30 and 3
                                // gives 07:30.
                                DateTime start = DateTime.Parse(t.StartTime.TrimEnd(new char[] { }));
                                int totalMinutes = t.Interval * t.Retries;
                                endTime = start.AddMinutes(totalMinutes).ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                endTimeHolder.Text = endTime;
                            }
                            ASPxCheckBox chkDaylight = (ASPxCheckBox)ImportAcqSchedule.FindControl("chkDaylightSave");
                            chkDaylight.Checked = t.AutoAdjustedDLSaving;

                            ASPxTextBox txtInterval = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtInterval");
                            txtInterval.Text = t.Interval.ToString();

                            ASPxTextBox txtRetry = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtRetry");
                            txtRetry.Text = t.Retries.ToString();

                            ASPxDropDownEdit ddeDaysofWeek = (ASPxDropDownEdit)ImportAcqSchedule.FindControl("ddeDaysofWeek");
                            var list = new List<string>();
                            // Day descriptions are joined with ';' into the drop-down text, for
                            // example "Monday;Friday". grdTasks_RowValidating requires this text
                            // to be non-empty for scheduled tasks.
                            foreach (ScheduleTaskDay d in t.Days)
                            {
                                list.Add(d.DayDesc);
                            }
                            ddeDaysofWeek.Text = String.Join(";", list.ToArray());
                        }
                        else if (importDef.FileLocationId != null || t.Immediate)
                        {
                            //non-absence files without a ftp location have no scheduling.
                            ImportAcqSchedule.ClientVisible = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region grdTasks_RowInserting()
        /// <summary>
        /// Builds a SchedulePlanTask from the edit form and saves it through
        /// SchedulePlanTaskAdmin.Add. For scheduled tasks it also saves a ScheduleTaskSchedule
        /// linked by the returned PlanTaskId. The grid's own insert is then cancelled, because the
        /// services did the saving, and dsPlanTasks is pointed at the current plan again.
        /// </summary>
        protected void grdTasks_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {

            #region Add data for the new row
            SchedulePlanTask t = new SchedulePlanTask();
            t.PlanTaskId = 0;
            t.Enabled = true;

            //Get FileImportDefinitionId.
            ASPxComboBox cboImportFID = (ASPxComboBox)((ASPxGridView)sender).FindEditFormTemplateControl("cboImportFID");
            // An item must be selected in cboImportFID; grdTasks_RowValidating adds an error when
            // its value is empty.
            t.FileDefinitionId = Convert.ToInt64(cboImportFID.SelectedItem.Value);
            t.FileDistributionId = null;

            // Find the next free Sequence position
            t.Sequence = grdTasks.VisibleRowCount + 1;

            // Make sure you have the PlanId.
            this.SetHeaderPlanIdAndName();
            // The labels are refreshed just before the conversion, so the task is attached to the
            // plan currently selected in grdPlanList.
            t.SchedulePlanId = Convert.ToInt64(lblPlanId.Text);

            ASPxCheckBox chkActive = (ASPxCheckBox)grdTasks.FindEditFormTemplateControl("chkActive");
            // The checkbox value replaces the Enabled = true set above.
            t.Enabled = chkActive.Checked;

            ImportDataFileImportDefinitionAdmin importService = new ImportDataFileImportDefinitionAdmin(_ddlService);
            ImportDataFileImportDefinition importDef = importService.GetFileImportDefinitionById(t.FileDefinitionId);
            ImportDataFileFormatAdmin fileFormatAdmin = new ImportDataFileFormatAdmin(_ddlService);
            ImportDataFileFormat fileFormat = fileFormatAdmin.GetFileFormatById(importDef.FileFormatId);

            // A task is scheduled (Immediate false) for file type 13 or an FTP-located definition,
            // and immediate otherwise. The same test decides panel visibility in
            // cbpToggleTaskSchedule_CallBack and which rules grdTasks_RowValidating applies.
            if (fileFormat.FileTypeId == 13 || importDef.FtpLocationId != null)
            {
                t.Immediate = false;
            }
            else
            {
                t.Immediate = true;
            }

            ASPxRoundPanel ImportAcqSchedule = (ASPxRoundPanel)grdTasks.FindEditFormTemplateControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox");
            // The task itself is saved only inside this block, so nothing is written when the
            // schedule panel is missing from the edit form.
            if (ImportAcqSchedule != null)
            {
                if (!t.Immediate)
                {
                    ASPxTextBox txtInterval = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtInterval");
                    // A blank interval or retries box leaves the task's own value for that field.
                    if (txtInterval.Text.Trim().Length > 0)
                    {
                        t.Interval = Convert.ToInt32(txtInterval.Text);
                    }
                    ASPxTextBox txtRetry = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtRetry");
                    if (txtRetry.Text.Trim().Length > 0)
                    {
                        t.Retries = Convert.ToInt32(txtRetry.Text);
                    }
                    ASPxCheckBox chkDaylight = (ASPxCheckBox)ImportAcqSchedule.FindControl("chkDaylightSave");
                    t.AutoAdjustedDLSaving = chkDaylight.Checked;

                    ASPxDropDownEdit ddeDaysofWeek = (ASPxDropDownEdit)ImportAcqSchedule.FindControl("ddeDaysofWeek");
                    if (ImportAcqSchedule != null && ddeDaysofWeek != null)
                    {
                        // Each selected weekday item adds its value as a DayId; with none
                        // selected, Days becomes an empty list.
                        ASPxListBox lstDaysofWeek = (ASPxListBox)ddeDaysofWeek.FindControl("lstDaysofWeek");
                        var DayList = new List<ScheduleTaskDay>();
                        foreach (ListEditItem item in lstDaysofWeek.SelectedItems)
                        {
                            var day = new ScheduleTaskDay();
                            day.DayId = Convert.ToInt64(item.Value);
                            DayList.Add(day);
                        }
                        t.Days = DayList;
                    }
                }

                #endregion

                #region Save new schedule
                SchedulePlanTaskAdmin service = new SchedulePlanTaskAdmin(_ddlService);
                // Add returns the new PlanTaskId, which links the schedule row created below to
                // this task.
                long planTaskId = service.Add(t);
                #endregion

                if (!t.Immediate)
                {
                    #region Save new task schedule
                    ScheduleTaskScheduleAdmin scheduleService = new ScheduleTaskScheduleAdmin(_ddlService);
                    ScheduleTaskSchedule schedule = new ScheduleTaskSchedule();
                    schedule.PlanTaskId = planTaskId;

                    //StartTime
                    ASPxTimeEdit startTimeBox = (ASPxTimeEdit)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("timeEditStart");
                    // Times are stored as the editors' text, in the form the edit controls display
                    // them.
                    schedule.StartTime = startTimeBox.Text;

                    //StartTimeFTP
                    ASPxRoundPanel importGroup = (ASPxRoundPanel)ImportAcqSchedule.FindControl("ImportFileGroupBox");
                    if (importDef.FtpLocationId != null)
                    {
                        ASPxTimeEdit loadTimeBox = (ASPxTimeEdit)importGroup.FindControl("timeEditLoad");
                        schedule.LoadTime = loadTimeBox.Text;
                    }
                    else
                    {
                        // Definitions without an FTP location store an empty load time.
                        schedule.LoadTime = "";
                    }


                    schedule.TaskScheduleId = 0;
                    ASPxComboBox cboTz = (ASPxComboBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cboTimeZones");
                    // When no time zone is selected, the schedule stores an empty string.
                    schedule.Timezone = cboTz.SelectedItem != null ? cboTz.SelectedItem.Value.ToString() : "";
                    scheduleService.Add(schedule);
                    #endregion
                }
            }
            #region Clean up and update main grid
            // Cancelling stops the grid from running its own insert against the data source.
            // CancelEdit closes the form, and the reload points the task list at the current plan
            // again.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            this.LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));

            #endregion
        }
        #endregion

        #region grdTasks_RowUpdating()
        /// <summary>
        /// Rebuilds the task from the edit form using the row key. For a scheduled task it saves
        /// the days and either updates or adds its schedule row; for an immediate task it zeroes
        /// interval, retries, daylight saving and days and blanks any existing schedule row. As
        /// with inserting, the grid's own update is cancelled and the list reloaded.
        /// </summary>
        protected void grdTasks_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            SchedulePlanTaskAdmin service = new SchedulePlanTaskAdmin(_ddlService);
            service.GetSchedulePlanTaskById(Convert.ToInt64(e.Keys[0]));

            #region Building up Schedule Plan Task

            SchedulePlanTask t = new SchedulePlanTask();
            // The row key e.Keys[0] is the PlanTaskId, so the update targets the existing task
            // instead of creating one.
            t.PlanTaskId = Convert.ToInt64(e.Keys[0]);
            t.Enabled = true;

            ASPxComboBox cboImportFID = (ASPxComboBox)((ASPxGridView)sender).FindEditFormTemplateControl("cboImportFID");
            t.FileDefinitionId = Convert.ToInt64(cboImportFID.SelectedItem.Value);
            t.FileDistributionId = null;

            ASPxTextBox txtSequence = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("txtSequence");
            // Unlike insertion, the sequence comes from the edit form, so a position the user
            // edited is kept; non-numeric text throws.
            t.Sequence = Convert.ToInt32(txtSequence.Text);

            // Get current id to determine which planid to attach.
            this.SetHeaderPlanIdAndName();
            t.SchedulePlanId = Convert.ToInt64(lblPlanId.Text);

            ASPxCheckBox chkActive = (ASPxCheckBox)grdTasks.FindEditFormTemplateControl("chkActive");
            t.Enabled = chkActive.Checked;

            HiddenField hidDeleted = (HiddenField)grdTasks.FindEditFormTemplateControl("hidDeleted");
            // Restores the Deleted flag that grdTasks_HtmlEditFormCreated loaded into hidDeleted,
            // so an update keeps the task's deleted state as it was.
            t.Deleted = Boolean.Parse(hidDeleted.Value);

            ImportDataFileImportDefinitionAdmin importService = new ImportDataFileImportDefinitionAdmin(_ddlService);
            ImportDataFileImportDefinition importDef = importService.GetFileImportDefinitionById(t.FileDefinitionId);
            ImportDataFileFormatAdmin fileFormatAdmin = new ImportDataFileFormatAdmin(_ddlService);
            ImportDataFileFormat fileFormat = fileFormatAdmin.GetFileFormatById(importDef.FileFormatId);

            if (fileFormat.FileTypeId == 13 || importDef.FtpLocationId != null)
            {
                t.Immediate = false;
            }
            else
            {
                t.Immediate = true;
            }

            ASPxRoundPanel ImportAcqSchedule = (ASPxRoundPanel)grdTasks.FindEditFormTemplateControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox");
            if (ImportAcqSchedule != null)
            {
                if (!t.Immediate)
                {
                    ASPxTextBox txtInterval = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtInterval");
                    if (txtInterval.Text.Trim().Length > 0)
                    {
                        t.Interval = Convert.ToInt32(txtInterval.Text);
                    }
                    ASPxTextBox txtRetry = (ASPxTextBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("txtRetry");
                    if (txtRetry.Text.Trim().Length > 0)
                    {
                        t.Retries = Convert.ToInt32(txtRetry.Text);
                    }
                    ASPxCheckBox chkDaylight = (ASPxCheckBox)ImportAcqSchedule.FindControl("chkDaylightSave");
                    t.AutoAdjustedDLSaving = chkDaylight.Checked;

                    ASPxDropDownEdit ddeDaysofWeek = (ASPxDropDownEdit)ImportAcqSchedule.FindControl("ddeDaysofWeek");
                    if (ImportAcqSchedule != null && ddeDaysofWeek != null)
                    {
                        ASPxListBox lstDaysofWeek = (ASPxListBox)ddeDaysofWeek.FindControl("lstDaysofWeek");
                        var DayList = new List<ScheduleTaskDay>();
                        foreach (ListEditItem item in lstDaysofWeek.SelectedItems)
                        {
                            var day = new ScheduleTaskDay();
                            day.DayId = Convert.ToInt64(item.Value);
                            DayList.Add(day);
                        }
                        t.Days = DayList;

                        #endregion

                        #region Save plan task schedule
                        //Add changes to dayofweek table.
                        service.Update(t);
                    }

                    //Add changes to task sechdule table.

                    ASPxTimeEdit startTimeBox = (ASPxTimeEdit)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("timeEditStart");
                    ASPxComboBox cboTz = (ASPxComboBox)ImportAcqSchedule.FindControl("GetFileGroupBox").FindControl("cboTimeZones");

                    // The schedule row is written only when a time zone is selected; otherwise it
                    // is left as it is.
                    if (cboTz.SelectedItem != null)
                    {
                        ScheduleTaskScheduleAdmin scheduleService = new ScheduleTaskScheduleAdmin(_ddlService);
                        // The returned schedule is dereferenced directly, and its TaskScheduleId
                        // decides below between Update for an existing row and Add for a new one.
                        ScheduleTaskSchedule schedule = scheduleService.GetScheduleTaskScheduleByPlanTaskId(t.PlanTaskId);
                        schedule.AutoadjustedDLSaving = chkDaylight.Checked;
                        schedule.PlanTaskId = t.PlanTaskId;
                        schedule.StartTime = startTimeBox.Text;
                        ASPxRoundPanel importGroup = (ASPxRoundPanel)ImportAcqSchedule.FindControl("ImportFileGroupBox");
                        if (importDef.FtpLocationId != null)
                        {
                            ASPxTimeEdit loadTimeBox = (ASPxTimeEdit)importGroup.FindControl("timeEditLoad");
                            schedule.LoadTime = loadTimeBox.Text;
                        }
                        else
                        {
                            schedule.LoadTime = "";
                        }
                        schedule.TaskScheduleId = schedule.TaskScheduleId;
                        schedule.Timezone = cboTz.SelectedItem.Value.ToString();

                        // Example: a returned schedule with TaskScheduleId 7 is updated in place,
                        // while one with 0 is inserted as a new row.
                        if (schedule.TaskScheduleId > 0)
                        {
                            scheduleService.Update(schedule);
                        }
                        else
                        {
                            scheduleService.Add(schedule);
                        }
                    }
                }
                else
                {
                    #region Save plan task

                    //Clear intervals, retries and daylightsaving items used in non-Absence files.
                    t.Interval = 0;
                    t.Retries = 0;
                    t.AutoAdjustedDLSaving = false;
                    t.Days = new List<ScheduleTaskDay>();

                    #endregion

                    #region Save updated plan task

                    service.Update(t);
                    service.Update(t);
                    #endregion

                    #region Check for null records and update 

                    ScheduleTaskScheduleAdmin scheduleService = new ScheduleTaskScheduleAdmin(_ddlService);
                    ScheduleTaskSchedule schedule = scheduleService.GetScheduleTaskScheduleByPlanTaskId(t.PlanTaskId);
                    // An immediate task keeps its existing schedule row but has its times, time
                    // zone and daylight flag blanked. When no row exists (TaskScheduleId 0),
                    // nothing is written.
                    if (schedule.TaskScheduleId > 0)
                    {
                        schedule.AutoadjustedDLSaving = false;
                        schedule.StartTime = "";
                        schedule.LoadTime = "";
                        schedule.Timezone = "";
                        scheduleService.Update(schedule);
                    }
                    #endregion
                }
            }

            #endregion

            #region Clean up and update main grid
            // Cancelling stops the grid from updating through the data source, because the
            // services above have already saved.
            e.Cancel = true;
            (sender as ASPxGridView).CancelEdit();
            this.LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));
            #endregion
        }


        #endregion

        #region grdTasks_OnRowDeleting()
        /// <summary>
        /// Deletes by flag: the task is reloaded, marked Deleted and updated, and the grid's own
        /// delete is cancelled so the stored row remains. The header is then refreshed and the task
        /// list pointed at the current plan again.
        /// </summary>
        protected void grdTasks_OnRowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            SchedulePlanTaskAdmin service = new SchedulePlanTaskAdmin(_ddlService);

            SchedulePlanTask t = service.GetSchedulePlanTaskById(Convert.ToInt64(e.Keys[0]));
            t.Deleted = true;
            service.Update(t);

            e.Cancel = true;

            // Update the planId so that we reload the new list.
            this.SetHeaderPlanIdAndName();
            LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));
        }
        #endregion 

        #region grdTasks_RowValidating()
        /// <summary>
        /// Validates the task edit form before it is saved. A zero definition id fails. For
        /// scheduled definitions (file type 13 or an FTP location), the start time must be filled
        /// and not 00:00, the computed end must not pass the load time when the load group is
        /// visible, and at least one weekday must be chosen. Each failure marks its column and adds
        /// to the message set as RowError.
        /// </summary>
        protected void grdTasks_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
        {
            string errorFlyOutText = "";

            GridViewColumnCollection col = (sender as ASPxGridView).Columns;

            ASPxComboBox cboImportFID = (ASPxComboBox)(sender as ASPxGridView).FindEditFormTemplateControl("cboImportFID");
            cboImportFID.DataBind();

            // Convert.ToInt32 on a null Value gives 0, so no selection counts as a missing
            // definition.
            long fid = Convert.ToInt32(cboImportFID.Value);
            if (fid == 0)
            {
                e.Errors.Add(col["ImportOrDistribution"], "");
                errorFlyOutText += "- Select a File Import Definition  ";
            }

            else
            {
                ImportDataFileImportDefinitionAdmin importService = new ImportDataFileImportDefinitionAdmin(_ddlService);
                ImportDataFileImportDefinition importDef = importService.GetFileImportDefinitionById(fid);
                ImportDataFileFormatAdmin fileFormatAdmin = new ImportDataFileFormatAdmin(_ddlService);
                ImportDataFileFormat fileFormat = fileFormatAdmin.GetFileFormatById(importDef.FileFormatId);

                //Validate rows for Absence files and files with a ftp location. 13 = Absence file format
                if (fileFormat.FileTypeId == 13 || importDef.FtpLocationId != null)
                {
                    ASPxRoundPanel importGroup = (ASPxRoundPanel)((sender as ASPxGridView).FindEditFormTemplateControl("cbpToggleTaskSchedule").FindControl("AcqScheduleGroupBox"));
                    if (importGroup != null)
                    {
                        ASPxTimeEdit starttime = (ASPxTimeEdit)importGroup.FindControl("GetFileGroupBox").FindControl("timeEditStart");
                        // "00:00" counts as unset, so a start at midnight is rejected as missing.
                        starttime.IsValid = starttime.Text.Trim().Length > 0 && starttime.Text != "00:00";
                        if (!starttime.IsValid)
                        {
                            e.Errors.Add(col["StartTime"], "");
                            errorFlyOutText += "- Start time required ";
                        }
                        ASPxLabel endTimeHolder = (ASPxLabel)importGroup.FindControl("GetFileGroupBox").FindControl("cbpRefreshEndTime").FindControl("timeEditEnd");

                        ASPxTextBox txtInterval = (ASPxTextBox)importGroup.FindControl("GetFileGroupBox").FindControl("txtInterval");
                        ASPxTextBox txtRetry = (ASPxTextBox)importGroup.FindControl("GetFileGroupBox").FindControl("txtRetry");

                        DateTime endtime;
                        // TryParse leaves endtime at DateTime.MinValue when the start text does
                        // not parse.
                        DateTime.TryParse(starttime.Text, out endtime);

                        if (importDef.FtpLocationId != null)
                        {
                            ASPxRoundPanel importGroup2 = (ASPxRoundPanel)importGroup.FindControl("ImportFileGroupBox");
                            if (importGroup2 != null && importGroup2.Visible == true)
                            {
                                ASPxTimeEdit loadTime = (ASPxTimeEdit)importGroup2.FindControl("timeEditLoad");
                                if (loadTime.Text != "")
                                {
                                    DateTime loadBeforeT = DateTime.Parse(loadTime.Text);
                                    if (txtInterval.Text == "")
                                    {
                                        // A blank interval or retries box counts as zero, and the
                                        // zero is written back into the box.
                                        txtInterval.Text = "0";
                                    }
                                    if (txtRetry.Text == "")
                                    {
                                        txtRetry.Text = "0";
                                    }
                                    int totalMinutes = Convert.ToInt32(txtInterval.Text) * Convert.ToInt32(txtRetry.Text);
                                    endtime = endtime.AddMinutes(totalMinutes);

                                    // Example: start 06:00, interval 15 and retries 4 end at
                                    // 07:00. A load time of 06:45 fails and 07:30 passes; an equal
                                    // 07:00 passes, since only a strictly later end fails. Both
                                    // values carry today's date, so a window that crosses midnight
                                    // ends after any load time that day.
                                    if (endtime > loadBeforeT)
                                    {
                                        endTimeHolder.Text = endtime.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                        e.Errors.Add(col["LoadTime"], "");

                                        errorFlyOutText += "- Load time must be greater than combined Start time, interval and number of retries";
                                    }
                                }
                            }
                        }
                        ASPxDropDownEdit ddeDaysofWeek = (ASPxDropDownEdit)importGroup.FindControl("ddeDaysofWeek");
                        if (ddeDaysofWeek.Text == "")
                        {
                            e.Errors.Add(col["Days of Week"], "");
                            errorFlyOutText += "- Days of Week missing";
                        }
                    }
                }
            }
            if (e.Errors.Count > 0)
            {
                // The message is a fixed prefix followed by one "- ..." fragment for each failed
                // check, in the order the checks ran.
                e.RowError = "Unable to save changes " + errorFlyOutText;
            }
        }

        #endregion

        #region OnNewValidation()
        /// <summary>
        /// Checks that txtNewPlanName is unique among import-type plans by exact, case-sensitive
        /// description match; any existing plan with the same text makes it invalid.
        /// </summary>
        protected void OnNewValidation(object sender, DevExpress.Web.ASPxEditors.ValidationEventArgs e)
        {
            SchedulePlanAdmin ssa = new SchedulePlanAdmin(_ddlService);
            e.IsValid = ssa.GetSchedulePlansByPlanType("import")
                .FirstOrDefault(s => s.SchedulePlanDesc == txtNewPlanName.Text) == null;
            // The error text is set on every call, including valid ones, and is built from the
            // name as typed.
            e.ErrorText = string.Format("Schedule Plan named {0} allready exist.", txtNewPlanName.Text);
        }
        #endregion

        #endregion

    } // end class
} // end namespace
