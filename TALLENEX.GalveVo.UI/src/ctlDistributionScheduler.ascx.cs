namespace TALLENEX.GalveVo.UI
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using TALLENEX.GalveVo.Schedule.Helpers;
    using TALLENEX.GalveVo.Service.Matching;
    using TALLENEX.TM.Framework.DDL;

    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.ASPxMenu;
    using DevExpress.Web.ASPxPanel;
    using DevExpress.Web.Data;

    using TALLENEX.GalveVo.Presentation.Helpers;

    #endregion

    /// <summary>
    /// Control to manage the distribution scheduling to manage distribution scheduling
    /// </summary>
    public partial class ctlDistributionScheduler : BaseControl
    {
        #region Fields

        /// <summary>
        /// The _ddl service.
        /// </summary>
        DDLService _ddlService = new DDLService();

        /// <summary>
        /// The __is edit form needed.
        /// </summary>
        private bool __isEditFormNeeded;

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Initialize the component
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // Nothing more to do when the distribution schedule tab was the last one loaded,
            // otherwise the task grid is disabled.
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.DistributionSchedule)
            {
                return;
            }

            this.grdTasks.Enabled = false;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            SetHeaderPlanIdAndName();
        }

        /// <summary>
        /// Events on the main callback to Saves grids and calls updates to sync the data
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void cbpMain_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }

            Dictionary<string, string> callbackParameters = CallbackHelper.GetParameters(e.Parameter);

            // the plan save to save plan details
            if (callbackParameters.ContainsKey("save"))
            {
                SaveDetails();

                // rebind grid
                if (grdPlanList != null)
                {
                    grdPlanList.DataBind();

                    // grab the planid and planname to setup the schedule details header
                    List<object> tempKeys = grdPlanList.GetSelectedFieldValues("SchedulePlanId");
                    List<object> values = grdPlanList.GetSelectedFieldValues("SchedulePlanDesc");
                    if (tempKeys.Count != 0)
                    {
                        this.lblPlanId.Text = tempKeys[0].ToString();
                        this.lblPlanName.Text = values[0].ToString();

                        // load the task grid and position at the first task
                        LoadPlanTasksGrid(Convert.ToInt64(tempKeys[0]));
                    }
                }
            }
            else if (callbackParameters.ContainsKey("saveEditPlan"))
            {
                this.lblPlanName.Text = callbackParameters["saveEditPlan"].ToString();
                this.lblPlanId.Text = callbackParameters["saveEditPlanId"].ToString();
                SaveDetails();
                this.grdPlanList.DataBind();

                // load the task grid and position at the first task
                LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));
            }
        }

        /// <summary>
        /// The set header plan id and name.
        /// </summary>
        protected void SetHeaderPlanIdAndName()
        {
            if (grdPlanList.GetSelectedFieldValues("SchedulePlanId").Count > 0)
            {
                lblPlanId.Text = grdPlanList.GetSelectedFieldValues("SchedulePlanId")[0].ToString();
                lblPlanName.Text = grdPlanList.GetSelectedFieldValues("SchedulePlanDesc")[0].ToString();
            }
        }

        /// <summary>
        /// The cbp plan details_ call back.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void cbpPlanDetails_CallBack(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }

            Dictionary<string, string> callbackParameters = CallbackHelper.GetParameters(e.Parameter);
            if (callbackParameters.ContainsKey("selectedplan"))
            {
                this.grdTasks.Enabled = true;
                // close the task grid row editing panel
                this.grdTasks.CancelEdit();

                // grab the planid and planname to setup the schedule details header
                List<object> tempKeys = this.grdPlanList.GetSelectedFieldValues("SchedulePlanId");
                List<object> values = this.grdPlanList.GetSelectedFieldValues("SchedulePlanDesc");
                if (tempKeys.Count != 0)
                {
                    lblPlanId.Text = tempKeys[0].ToString();
                    lblPlanName.Text = values[0].ToString();

                    // load the task grid and position at the first task
                    LoadPlanTasksGrid(Convert.ToInt64(tempKeys[0]));
                }

                return;
            }

            // new plan
            if (callbackParameters.ContainsKey("newplanid"))
            {
                var schedapp = new SchedulePlanAdmin(this._ddlService);
                var plans = schedapp.GetSchedulePlanById(Convert.ToInt64(callbackParameters["newplanid"]));
                lblPlanId.Text= plans.SchedulePlanId.ToString();
                lblPlanName.Text = plans.SchedulePlanDesc;
                LoadPlanTasksGrid(Convert.ToInt64(callbackParameters["newplanid"]));
            }
            if (callbackParameters.ContainsKey("new"))
            {
                ClearFields();

                // set focus to the name control
                this.lblPlanName.Focus();
            }
        }

        /// <summary>
        /// The clear fields.
        /// </summary>
        protected void ClearFields()
        {
            this.lblPlanId.Text = string.Empty;
            this.lblPlanName.Text = string.Empty;
            this.dsPlanTasks.SelectParameters["SchedulePlanId"].DefaultValue = string.Empty;
            this.dsPlanTasks.SelectParameters["inactive"].DefaultValue = string.Empty;
        }

        /// <summary>
        /// The load plan tasks grid.
        /// </summary>
        /// <param name="Id">
        /// The id.
        /// </param>
        protected void LoadPlanTasksGrid(long Id)
        {
            this.dsPlanTasks.SelectParameters["schedulePlanId"].DefaultValue = Id.ToString();
            ASPxCheckBox ckInactive = this.grdTasks.FindTitleTemplateControl("chkInactive") as ASPxCheckBox;
            if (ckInactive != null && ckInactive.Checked)
            {
                this.dsPlanTasks.SelectParameters["inactive"].DefaultValue = "true";
            }
            else
            {
                this.dsPlanTasks.SelectParameters["inactive"].DefaultValue = "false";
            }
        }

        /// <summary>
        /// The cbk new schedule plan_ callback.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="callbackEventArgsBase">
        /// The callback event args base.
        /// </param>
        protected void cbkNewSchedulePlan_Callback(object source, CallbackEventArgsBase callbackEventArgsBase)
        {
            // If the user passes validation we can proceed
            if (!this.txtNewPlanName.IsValid)
            {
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

            var spApp = new SchedulePlanAdmin(this._ddlService);
            var spItem = new SchedulePlan();
            spItem.SchedulePlanDesc = this.txtNewPlanName.Text;
            spItem.SchedulePlanType = "distribution";

            long planId = spApp.Add(spItem);
            ClearFields();
            this.grdTasks.Enabled = true;

            // Send the processed callback parameters back to the callback panel. If you were
            // using a standard callback then you would send this parameter collection via the
            // return value. This is done within the controls callback    
            if (cbkNewSchedulePlan.JSProperties.ContainsKey("cpNewPlanId"))
            {
                cbkNewSchedulePlan.JSProperties["cpNewPlanId"] = planId;
            }
            else
            {
                cbkNewSchedulePlan.JSProperties.Add("cpNewPlanId", planId);
            }
        }

        /// <summary>
        /// Show hide the filter row if user chooses to show/hide using the auto filter
        /// control. Need to track this setting to keep across sessions
        ///
        /// Refer to http://documentation.devexpress.com/AspNet/DevExpressWebASPxGridView.Settings.ShowFilterRowMenuForDetailRows.property.aspx
        /// and http://supportcenter.devexpress.com/ticket/details/S152957/persisting-auto-filter-state-between-post-backs#
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdPlanList_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {
            ((ASPxGridView)sender).Settings.ShowFilterRow = SessionCommon.ShowDistributionSchedPlansListGridFilterRow;
        }

        /// <summary>
        /// Called after callback for the plan grid
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// An ASPxGridViewCustomCallbackEventArgs object
        /// that contains an account of the
        /// ASPxGridViewCustomCallbackEventHandler action.
        /// </param>
        protected void grdPlanList_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            Dictionary<string, string> callbackParameters = CallbackHelper.GetParameters(e.Parameters);

            // highlight the newly created plan
            if (callbackParameters.ContainsKey("newplanid"))
            {
                this.grdPlanList.DataBind();
                this.grdPlanList.Selection.UnselectAll();
                for (int i = 0; i < this.grdPlanList.VisibleRowCount; i++)
                {
                    if (this.grdPlanList.GetRowValues(i, "SchedulePlanId") != null)
                    {
                        if (this.grdPlanList.GetRowValues(i, "SchedulePlanId").ToString()
                            == callbackParameters["newplanid"].ToString())
                        {
                            this.grdPlanList.Selection.SelectRow(i);
                            this.grdPlanList.PageIndex = (this.grdPlanList.PageCount) - 1;
                        }
                    }
                }
            }
            else if (callbackParameters.ContainsKey("showFilterRow"))
            {
                SessionCommon.ShowDistributionSchedPlansListGridFilterRow = true;
                ((ASPxGridView)sender).Settings.ShowFilterRow = true;
            }
            else if (callbackParameters.ContainsKey("hideFilterRow"))
            {
                SessionCommon.ShowDistributionSchedPlansListGridFilterRow = false;
                ((ASPxGridView)sender).Settings.ShowFilterRow = false;
            }
            else if (callbackParameters.ContainsKey("reload"))
            {
                this.grdPlanList.DataBind();
            }
            else if (callbackParameters.ContainsKey("refresh"))
            {
                this.grdPlanList.Selection.UnselectAll();
                this.grdPlanList.DataBind();
            }
        }

        /// <summary>
        /// The save details.
        /// </summary>
        protected void SaveDetails()
        {
            var spApp = new SchedulePlanAdmin(this._ddlService);
            long spId = Convert.ToInt64(lblPlanId.Text);
            var spItem = spApp.GetSchedulePlanById(spId);
            spItem.SchedulePlanType = "distribution";
            spItem.SchedulePlanDesc = this.lblPlanName.Text;

            spApp.Update(spItem);
        }

        /// <summary>
        /// Events on the GMTStart callback to ;making sure the GMT and GMTComplete fields
        /// are corectly placed and reflect the same time typed into the start time fields
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void cbpGMTStart_CallBack(object source, CallbackEventArgsBase e)
        {
            // grab the composition and distribution time fields plus the daydesc and timezone typed
            var pnlTaskSchedule = (ASPxPanel)this.grdTasks.FindEditFormTemplateControl("pnlTaskSchedule");
            var timeEditTmpDist = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
            if (timeEditTmpDist == null)
            {
                return;
            }

            var timeEditTmpComp = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
            if (timeEditTmpComp == null)
            {
                return;
            }

            var dropTimeZones = (ASPxComboBox)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cboTimeZones");
            if (dropTimeZones == null)
            {
                return;
            }

            if (dropTimeZones.SelectedItem == null)
            {
                return;
            }

            // convert now to utc times for storage in the db.
            if (timeEditTmpDist.Text.Length > 0 && dropTimeZones.SelectedIndex != -1)
            {
                string dateComponent = DateTime.Now.ToShortDateString();
                dateComponent = dateComponent + " " + timeEditTmpDist.Text.Trim();
                timeEditTmpDist.DateTime = DateTime.Parse(dateComponent);

                // a) convert passed composition date from local to UTC
                var timeEditGMT = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cbpGMTStart").FindControl("timeEditGMT");
                var sourceZone = TimeZoneInfo.FindSystemTimeZoneById(dropTimeZones.SelectedItem.Value.ToString());
                timeEditGMT.Text = TimeZoneInfo.ConvertTimeToUtc(timeEditTmpDist.DateTime, sourceZone).ToShortTimeString();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Implement schedule task moving up/down the grid
        /// </summary>
        /// <param name="offset">
        /// The offset.
        /// </param>
        protected void MoveSelection(int offset)
        {
            // bail if nothing selected so more than one selected
            if (this.grdTasks.Selection.Count < 1)
            {
                return;
            }

            // can it be moved
            if (!this.CanMoveSelection(offset))
            {
                return;
            }

            // get the grid's plan tasks and sort
            var tasks = Enumerable.Range(0, this.grdTasks.VisibleRowCount).Select(i => (SchedulePlanTask)this.grdTasks.GetRow(i)).ToList();
            tasks.Sort((x, y) => x.Sequence.CompareTo(y.Sequence));

            // count tasks
            int taskCount = tasks.Count;

            // initialize the first array
            var first = new SchedulePlanTask[taskCount];

            // fill in first array with selected starting at the offset
            for (int i = 0; i < taskCount; i++)
            {
                if (this.grdTasks.Selection.IsRowSelected(i))
                {
                    first[i + offset] = tasks[i];
                }
            }

            // track index
            int j = 0;

            // fill in leftover spots in first array with non selected
            for (int i = 0; i < taskCount; i++)
            {
                if (this.grdTasks.Selection.IsRowSelected(i))
                {
                    continue;
                }

                // get next slot
                while (first[j] != null)
                {
                    j++;
                }

                first[j] = tasks[i];
                j++;
            }

            // update the sequence field in each of the tasks
            var app = new SchedulePlanTaskAdmin(this._ddlService);
            for (int i = 0; i < taskCount; i++)
            {
                first[i].Sequence = i + 1;
                app.Update(first[i]);
            }

            tasks.Clear();
            tasks.AddRange(first);
            this.grdTasks.DataSource = tasks;
            this.grdTasks.DataBind();
        }

        /// <summary>
        /// The can move selection.
        /// </summary>
        /// <param name="offset">
        /// The offset.
        /// </param>
        /// <returns>
        /// The can move selection.
        /// </returns>
        protected bool CanMoveSelection(int offset)
        {
            int minSel = int.MaxValue;
            int maxSel = int.MinValue;

            for (int i = 0; i < this.grdTasks.VisibleRowCount; i++)
            {
                if (this.grdTasks.Selection.IsRowSelected(i))
                {
                    if (i < minSel)
                    {
                        minSel = i;
                    }

                    if (i > maxSel)
                    {
                        maxSel = i;
                    }
                }
            }

            return (minSel + offset > -1 && maxSel + offset < this.grdTasks.VisibleRowCount);
        }

        /// <summary>
        /// The mnu task_ item click.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void mnuToolbar_ItemClick(object source, MenuItemEventArgs e)
        {
            string name = e.Item.Name;
        }

        /// <summary>
        /// Disable/enable timeedit fields on event of immediate checkbox toggle
        /// return them to the same default startup time if toggled back on if not set
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void cbpToggleTaskSchedule_CallBack(object source, CallbackEventArgsBase e)
        {
            // grab the composition and distribution time fields plus the daydesc and timezone typed
            var pnlTaskSchedule = (ASPxPanel)this.grdTasks.FindEditFormTemplateControl("pnlTaskSchedule");
            if (pnlTaskSchedule != null)
            {
                var chkImmediate = (ASPxCheckBox)this.grdTasks.FindEditFormTemplateControl("chkImmediate");
                if (chkImmediate.Checked)
                {
                    var timeEdit = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
                    timeEdit.Text = string.Empty;
                    var timeEdit2 = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
                    timeEdit2.Text = string.Empty;
                    var zones = (ASPxComboBox)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cboTimeZones");
                    zones.SelectedIndex = -1;
                    var timeEditGMT = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cbpGMTStart").FindControl("timeEditGMT");
                    timeEditGMT.Text = string.Empty;
                    var days = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");
                    days.Text = string.Empty;
                }
                else
                {
                    var timeEdit = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
                    timeEdit.Text = DateTime.Now.ToShortTimeString();
                    var timeEdit2 = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
                    timeEdit2.Text = DateTime.Now.AddMinutes(10).ToShortTimeString();
                    var zones = (ASPxComboBox)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cboTimeZones");
                    zones.SelectedIndex = zones.Items.FindByValue(TimeZone.CurrentTimeZone.StandardName).Index;
                    var timeEditGMT = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cbpGMTStart").FindControl("timeEditGMT");
                    var sourceZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZone.CurrentTimeZone.StandardName);
                    timeEditGMT.Text = TimeZoneInfo.ConvertTimeToUtc(timeEdit.DateTime, sourceZone).ToShortTimeString();
                    var days = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");
                    days.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Enforce initial values when adding a new row:
        /// Sequence number is the grd.VisibleRowCount + 1
        /// Check the Active checkbox
        /// Initialize TimeEdit composition with current time
        /// Initialize TimeEdit distribution with current time + 1 hour
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {
            var txtTaskId = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("txtTaskId");
            txtTaskId.Text = "NEW";

            var txtSequence = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("txtSequence");
            int number = (((ASPxGridView)sender).VisibleRowCount) + 1;
            txtSequence.Text = number.ToString();

            var chkActive = (ASPxCheckBox)this.grdTasks.FindEditFormTemplateControl("chkActive");
            chkActive.Checked = true;

            // edit the composition and distribution time fields
            var pnlTaskSchedule = (ASPxPanel)this.grdTasks.FindEditFormTemplateControl("pnlTaskSchedule");

            var timeEdit2 = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
            timeEdit2.Text = DateTime.Now.ToShortTimeString();
            var timeEdit = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
            timeEdit.Text = DateTime.Now.AddHours(1).ToShortTimeString();
        }

        /// <summary>
        /// The grd tasks_ callback.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_Callback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            Dictionary<string, string> callbackParameters = CallbackHelper.GetParameters(e.Parameters);

            if (callbackParameters.ContainsKey("up"))
            {
                this.MoveSelection(-1);
            }

            if (callbackParameters.ContainsKey("down"))
            {
                this.MoveSelection(1);
            }
        }

        /// <summary>
        /// On task row being edit start, mark the edit form to *be* create on the HTMLEditFormCreated event
        /// avoiding an unnecessary refresh where we just toggle standard/html
        /// this is a hack to setup the clientside daysofweek listbox with default checks passed from a previous render
        /// it needs to be populated on every render after the first, and currently inside the 'new task' handlers
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_StartRowEditing(object sender, ASPxStartRowEditingEventArgs e)
        {
            __isEditFormNeeded = true;
        }

        /// <summary>
        /// On task row being edit start, mark the edit form to *be* create on the HTMLEditFormCreated event
        /// avoiding an unnecessary refresh where we just toggle standard/html
        /// this is a hack to setup the clientside daysofweek listbox with default checks passed from a previous render
        /// it needs to be populated on every render after the first, and currently inside the 'new task' handlers
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_HtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e)
        {
            if (__isEditFormNeeded)
            {
                __isEditFormNeeded = false;
                int editRow = ((ASPxGridView)sender).EditingRowVisibleIndex;

                if (editRow > -1)
                {
                    // existing task, load up from the model
                    var add = new SchedulePlanTaskAdmin(this._ddlService);
                    long taskId = Convert.ToInt64(((ASPxGridView)sender).GetRowValues(editRow, "PlanTaskId"));

                    // get this task
                    if (taskId == 0)
                    {
                        return;
                    }

                    SchedulePlanTask task = add.GetSchedulePlanTaskById(taskId);
                    if (task == null)
                    {
                        return;
                    }

                    var txtTaskId = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtTaskId");
                    txtTaskId.Text = task.PlanTaskId.ToString();
                    var txtSequence = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtSequence");
                    txtSequence.Text = task.Sequence.ToString();
                    var cboDistFID = (ASPxComboBox)e.EditForm.Controls[0].FindControl("cboDistFID");
                    cboDistFID.DataBind();

                    // COMBOBOX
                    if (cboDistFID.Items.FindByValue(Convert.ToInt32(task.FileDistributionId)) != null)
                    {
                        cboDistFID.SelectedIndex = cboDistFID.Items.FindByValue(Convert.ToInt32(task.FileDistributionId)).Index;
                    }

                    var txtInterval = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtInterval");
                    txtInterval.Text = task.Interval.ToString();
                    var txtRetry = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtRetry");
                    txtRetry.Text = task.Retries.ToString();
                    var chkActive = (ASPxCheckBox)e.EditForm.Controls[0].FindControl("chkActive");
                    chkActive.Checked = task.Enabled;

                    // deleted
                    var hidDeleted = (HiddenField)e.EditForm.Controls[0].FindControl("hidDeleted");
                    hidDeleted.Value = task.Deleted.ToString();

                    // immediate checkbox
                    var chkImmediate = (ASPxCheckBox)e.EditForm.Controls[0].FindControl("chkImmediate");
                    chkImmediate.Checked = task.Immediate;

                    // TimeEdit composition
                    var pnlTaskSchedule = (ASPxPanel)e.EditForm.Controls[0].FindControl("pnlTaskSchedule");
                    if (pnlTaskSchedule != null)
                    {
                        var taskScheduleTxtTaskId = (ASPxTextBox)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("txtTaskScheduleId");
                        var timeEditStartComp = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
                        if (timeEditStartComp != null)
                        {
                            if (task.TaskSchedules != null)
                            {
                                timeEditStartComp.Text = task.TaskSchedules[(int)ScheduleTaskType.Composition].StartTime.Trim();
                            }
                            else
                            {
                                timeEditStartComp.Text = "";
                            }
                        }

                        // TimeEdit distribution
                        var timeEditStartDist = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
                        if (timeEditStartDist != null)
                        {
                            if (task.TaskSchedules != null)
                            {
                                timeEditStartDist.Text = task.TaskSchedules[(int)ScheduleTaskType.Distribution].StartTime.Trim();
                            }
                            else
                            {
                                timeEditStartDist.Text = "";
                            }
                        }

                        // DropDownEdit default values for selectedindices in the client daysofweek listbox
                        var ddeDaysOfWeek = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");
                        List<string> listSelIndices = new List<string>();
                        foreach (ScheduleTaskDay day in task.Days)
                        {
                            listSelIndices.Add(day.DayDesc);
                        }

                        ddeDaysOfWeek.Text = string.Join(";", listSelIndices.ToArray());
                    }
                }
                else
                {
                    // new task, initialize the fields manually
                    var txtTaskId = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtTaskId");
                    txtTaskId.Text = "NEW";
                    var txtSequence = (ASPxTextBox)e.EditForm.Controls[0].FindControl("txtSequence");

                    // appears the seq#s on inserts with an IDENTITY don't include deleted rows
                    var num = this.grdTasks.VisibleRowCount;
                    if (num == 0)
                    {
                        txtSequence.Text = "1";
                    }
                    else
                    {
                        txtSequence.Text = num.ToString();
                    }

                    var chkActive = (ASPxCheckBox)e.EditForm.Controls[0].FindControl("chkActive");
                    chkActive.Checked = true;
                    var chkImmediate = (ASPxCheckBox)e.EditForm.Controls[0].FindControl("chkImmediate");
                    chkImmediate.Checked = false;
                    var hidDeleted = (HiddenField)e.EditForm.Controls[0].FindControl("hidDeleted");
                    hidDeleted.Value = "false";
                    var pnlTaskSchedule = (ASPxPanel)e.EditForm.Controls[0].FindControl("pnlTaskSchedule");
                    if (pnlTaskSchedule != null)
                    {
                        var timeEdit2 = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
                        timeEdit2.Text = DateTime.Now.ToShortTimeString();
                        var timeEdit = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
                        timeEdit.Text = DateTime.Now.AddHours(1).ToShortTimeString();
                        var days = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");
                        days.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// The grd tasks_ row inserting.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            var add = new SchedulePlanTaskAdmin(this._ddlService);

            SchedulePlanTask task = new SchedulePlanTask();
            task.PlanTaskId = 0;
            task.Enabled = true;
            var cboDistFID = (ASPxComboBox)((ASPxGridView)sender).FindEditFormTemplateControl("cboDistFID");

            if (cboDistFID.SelectedItem != null)
            {
                task.FileDistributionId = Convert.ToInt64(cboDistFID.SelectedItem.Value);
            }
            else
            {
                task.FileDistributionId = null;
            }

            task.FileDefinitionId = null;
            var txtInterval = (ASPxTextBox)this.grdTasks.FindEditFormTemplateControl("txtInterval");
            if (txtInterval.Text.Trim().Length > 0)
            {
                task.Interval = Convert.ToInt32(txtInterval.Text);
            }

            var txtRetry = (ASPxTextBox)this.grdTasks.FindEditFormTemplateControl("txtRetry");
            if (txtRetry.Text.Trim().Length > 0)
            {
                task.Retries = Convert.ToInt32(txtRetry.Text);
            }

            task.Sequence = this.grdTasks.VisibleRowCount + 1;

            // need the planid to set as the foreign key for the task, may need to refresh the header 
            // to get a new id of a save just occurred
            this.SetHeaderPlanIdAndName();
            task.SchedulePlanId = Convert.ToInt64(lblPlanId.Text);

            var chkActive = (ASPxCheckBox)this.grdTasks.FindEditFormTemplateControl("chkActive");
            task.Enabled = chkActive.Checked;
            var chkImmediate = (ASPxCheckBox)this.grdTasks.FindEditFormTemplateControl("chkImmediate");
            task.Immediate = chkImmediate.Checked;

            var pnlTaskSchedule = (ASPxPanel)this.grdTasks.FindEditFormTemplateControl("pnlTaskSchedule");

            // attach days
            var ddeDaysOfWeek = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");

            if (ddeDaysOfWeek != null)
            {
                var lstDaysOfWeek = (ASPxListBox)ddeDaysOfWeek.FindControl("lstDaysofWeek");
                var days = new List<ScheduleTaskDay>();
                foreach (ListEditItem item in lstDaysOfWeek.SelectedItems)
                {
                    var day = new ScheduleTaskDay();
                    day.DayId = Convert.ToInt64(item.Value);
                    days.Add(day);
                }

                task.Days = days;
            }

            // insert new task
            long listItem = add.Add(task);

            // if control was visible, update/create existing task schedule row
            if (pnlTaskSchedule != null)
            {
                if (!chkImmediate.Checked)
                {
                    // lookup existing task schedule items
                    var tsAdd = new ScheduleTaskScheduleAdmin(this._ddlService);

                    // new composition time
                    var tempScheduleItem = new ScheduleTaskSchedule();
                    var timeEditGMT = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cbpGMTStart").FindControl("timeEditGMT");
                    tempScheduleItem.GMTStartTime = this.GetCompositionGMTStartTime(pnlTaskSchedule, timeEditGMT.Text);
                    tempScheduleItem.PlanTaskId = listItem;
                    var timeEditStartComp = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
                    tempScheduleItem.StartTime = timeEditStartComp.Text;
                    tempScheduleItem.TaskScheduleId = 0;
                    tempScheduleItem.TaskScheduleType = (int)ScheduleTaskType.Composition;
                    tempScheduleItem.Timezone = "GMT Standard Time";

                    tsAdd.Add(tempScheduleItem);

                    // new distribution time
                    tempScheduleItem = new ScheduleTaskSchedule();
                    tempScheduleItem.GMTStartTime = timeEditGMT.Text;
                    tempScheduleItem.PlanTaskId = listItem;
                    var timeEditStartDist = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
                    tempScheduleItem.StartTime = timeEditStartDist.Text;
                    tempScheduleItem.TaskScheduleId = 0;
                    tempScheduleItem.TaskScheduleType = (int)ScheduleTaskType.Distribution;
                    tempScheduleItem.Timezone = "GMT Standard Time";

                    tsAdd.Add(tempScheduleItem);
                }
            }

            // this is a hack to prevent exceptions because the gridview reloads the data
            // on the postback thats causes a DB insert
            e.Cancel = true;
            ((ASPxGridView)sender).CancelEdit();
            this.LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));
        }

        /// <summary>
        /// Implement an update WITHOUT the grid refreshing, which causes multiple-updates
        /// this must set the Cancel flag to avoid the full grid refresh which happens on call to the .Update() method
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var add = new SchedulePlanTaskAdmin(this._ddlService);
            var tempItem = add.GetSchedulePlanTaskById(Convert.ToInt64(e.Keys[0]));
            SchedulePlanTask task = new SchedulePlanTask();
            task.PlanTaskId = Convert.ToInt64(e.Keys[0]);
            task.Enabled = true;
            var cboDistFID = (ASPxComboBox)((ASPxGridView)sender).FindEditFormTemplateControl("cboDistFID");

            if (cboDistFID.SelectedItem != null)
            {
                task.FileDistributionId = Convert.ToInt64(cboDistFID.SelectedItem.Value);
            }
            else
            {
                task.FileDistributionId = null;
            }

            task.FileDefinitionId = null;
            var txtInterval = (ASPxTextBox)this.grdTasks.FindEditFormTemplateControl("txtInterval");
            task.Interval = (txtInterval != null && !string.IsNullOrEmpty(txtInterval.Text))
                                ? Convert.ToInt32(txtInterval.Text)
                                : tempItem.Interval;
            var txtRetry = (ASPxTextBox)this.grdTasks.FindEditFormTemplateControl("txtRetry");
            if (txtRetry.Text.Trim().Length > 0)
            {
                task.Retries = Convert.ToInt32(txtRetry.Text);
            }

            var txtSequence = (ASPxTextBox)((ASPxGridView)sender).FindEditFormTemplateControl("txtSequence");
            task.Sequence = Convert.ToInt32(txtSequence.Text);

            // need the planid to set as the foreign key for the task, may need to refresh the header 
            // to get a new id of a save just occurred
            this.SetHeaderPlanIdAndName();
            task.SchedulePlanId = Convert.ToInt64(lblPlanId.Text);

            var chkActive = (ASPxCheckBox)this.grdTasks.FindEditFormTemplateControl("chkActive");
            task.Enabled = chkActive.Checked;
            var hidDeleted = (HiddenField)this.grdTasks.FindEditFormTemplateControl("hidDeleted");
            task.Deleted = bool.Parse(hidDeleted.Value);

            // calc and set the immediate flag
            var chkImmediate = (ASPxCheckBox)this.grdTasks.FindEditFormTemplateControl("chkImmediate");
            task.Immediate = chkImmediate.Checked;

            var pnlTaskSchedule = (ASPxPanel)this.grdTasks.FindEditFormTemplateControl("pnlTaskSchedule");

            // attach days
            var ddeDaysOfWeek = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");

            if (ddeDaysOfWeek != null)
            {
                var lstDaysOfWeek = (ASPxListBox)ddeDaysOfWeek.FindControl("lstDaysofWeek");
                var days = new List<ScheduleTaskDay>();
                foreach (ListEditItem item in lstDaysOfWeek.SelectedItems)
                {
                    var day = new ScheduleTaskDay();
                    day.DayId = Convert.ToInt64(item.Value);
                    days.Add(day);
                }

                task.Days = days;
                add.Update(task);
            }

            // if control was visible, update/create existing task schedule row
            if (pnlTaskSchedule != null)
            {
                if (!chkImmediate.Checked)
                {
                    var timeEditGMT = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cbpGMTStart").FindControl("timeEditGMT");
                    var timeEditStartComp = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
                    var timeEditStartDist = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");

                    // get existing task schedules
                    var tsAdd = new ScheduleTaskScheduleAdmin(this._ddlService);
                    List<ScheduleTaskSchedule> schedules = tsAdd.TaskSchedulesByPlanTaskId(task.PlanTaskId);
                    if (schedules.Count == 0)
                    {
                        // if they don't exist, insert them
                        // new composition time
                        var tempScheduleItem = new ScheduleTaskSchedule();
                        tempScheduleItem.GMTStartTime = this.GetCompositionGMTStartTime(pnlTaskSchedule, timeEditGMT.Text);
                        tempScheduleItem.PlanTaskId = task.PlanTaskId;
                        tempScheduleItem.StartTime = timeEditStartComp.Text;
                        tempScheduleItem.TaskScheduleId = 0;
                        tempScheduleItem.TaskScheduleType = (int)ScheduleTaskType.Composition;
                        tempScheduleItem.Timezone = "GMT Standard Time";

                        tsAdd.Add(tempScheduleItem);

                        // new distribution time
                        tempScheduleItem = new ScheduleTaskSchedule();
                        tempScheduleItem.GMTStartTime = timeEditGMT.Text;
                        tempScheduleItem.PlanTaskId = task.PlanTaskId;
                        tempScheduleItem.StartTime = timeEditStartDist.Text;
                        tempScheduleItem.TaskScheduleId = 0;
                        tempScheduleItem.TaskScheduleType = (int)ScheduleTaskType.Distribution;
                        tempScheduleItem.Timezone = "GMT Standard Time";

                        tsAdd.Add(tempScheduleItem);
                    }
                    else
                    {
                        // else update them
                        // cannot ID them by type, so have to parse all until 2 found
                        foreach (ScheduleTaskSchedule schedule in schedules)
                        {
                            schedule.GMTStartTime = schedule.TaskScheduleType == (int)ScheduleTaskType.Composition
                                                     ? this.GetCompositionGMTStartTime(pnlTaskSchedule, timeEditGMT.Text)
                                                     : timeEditGMT.Text;
                            schedule.PlanTaskId = task.PlanTaskId;
                            schedule.StartTime = schedule.TaskScheduleType == (int)ScheduleTaskType.Composition
                                                     ? timeEditStartComp.Text
                                                     : timeEditStartDist.Text;
                            schedule.TaskScheduleId = schedule.TaskScheduleId;
                            schedule.Timezone = "GMT Standard Time";
                            schedule.TaskScheduleType = schedule.TaskScheduleType;

                            if (schedule.TaskScheduleId > 0)
                            {
                                tsAdd.Update(schedule);
                            }
                            else
                            {
                                tsAdd.Add(schedule);
                            }
                        }
                    }
                }
            }

            // cancel the automatic update of the task table and rebind
            e.Cancel = true;
            ((ASPxGridView)sender).CancelEdit();

            this.LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));
        }

        /// <summary>
        /// Event called before a row is deleted.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_OnRowDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            var add = new SchedulePlanTaskAdmin(this._ddlService);
            var tempItem = add.GetSchedulePlanTaskById(Convert.ToInt64(e.Keys[0]));
            tempItem.Deleted = true;
            add.Update(tempItem);

            // cancel the rebind
            e.Cancel = true;

            this.SetHeaderPlanIdAndName();
            this.LoadPlanTasksGrid(Convert.ToInt64(lblPlanId.Text));
        }

        /// <summary>
        /// The grd tasks_ row validating.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void grdTasks_RowValidating(object sender, ASPxDataValidationEventArgs e)
        {
            string errorText = "";
            var columns = (sender as ASPxGridView).Columns;
            var cboDistFID = (ASPxComboBox)((ASPxGridView)sender).FindEditFormTemplateControl("cboDistFID");
            if (cboDistFID.Text == "")
            {
                e.Errors.Add(columns["File Definition Name"], "");
                errorText += "- Distribution definition missing";
            }

            var pnlTaskSchedule = (ASPxPanel)((ASPxGridView)sender).FindEditFormTemplateControl("pnlTaskSchedule");
            var timeEditStartComp = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
            var chkImmediate = (ASPxCheckBox)((ASPxGridView)sender).FindEditFormTemplateControl("chkImmediate");
            if (!chkImmediate.Checked && timeEditStartComp.Text == "")
            {
                e.Errors.Add(columns["Composition Start Time"], "");
                errorText += "- Composition Start Time missing";
            }

            var timeEditStartDist = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartDist");
            if (!chkImmediate.Checked && timeEditStartDist.Text == "")
            {
                e.Errors.Add(columns["Distribution Start Time"], "");
                errorText += "- Distribution Start Time missing";
            }

            DateTime compTime = timeEditStartComp.DateTime;
            DateTime distTime = timeEditStartDist.DateTime;

            // raise an error on the client for illogical times
            if (!chkImmediate.Checked && (compTime.TimeOfDay).Ticks >= distTime.TimeOfDay.Ticks)
            {
                e.Errors.Add(columns["Composition Start Time"], "");
                errorText += "- Composition and Distribution Start Times invalid";
                timeEditStartComp.IsValid = false;
                timeEditStartComp.ValidationSettings.ErrorText = "Composition time must be before Distribution time";
                timeEditStartDist.IsValid = false;
                timeEditStartDist.ValidationSettings.ErrorText = "Distribution time must be after Composition time";
            }

            var ddeDaysOfWeek = (ASPxDropDownEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("ddeDaysofWeek");
            if (!chkImmediate.Checked && ddeDaysOfWeek.Text == "")
            {
                e.Errors.Add(columns["Days of Week"], "");
                errorText += "- Days of Week missing";
            }

            if (e.Errors.Count > 0)
            {
                e.RowError = "Unable to save changes " + errorText;
            }
        }

        /// <summary>
        /// The on new validation.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void OnNewValidation(object sender, ValidationEventArgs e)
        {
            var schedapp = new SchedulePlanAdmin(this._ddlService);
            e.IsValid = schedapp.GetSchedulePlansByPlanType("distribution").FirstOrDefault(s => s.SchedulePlanDesc == txtNewPlanName.Text) == null;
            e.ErrorText = string.Format("Schedule Plan named {0} allready exist.", txtNewPlanName.Text);
        }

        /// <summary>
        /// Converts the composition start time to GMT using the selected time zone.
        /// </summary>
        private string GetCompositionGMTStartTime(ASPxPanel pnlTaskSchedule, string gmtStartTime)
        {
            var timeEditStartComp = (ASPxTimeEdit)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("timeEditStartComp");
            var dropTimeZones = (ASPxComboBox)pnlTaskSchedule.FindControl("cbpToggleTaskSchedule").FindControl("cboTimeZones");
            if (timeEditStartComp == null || dropTimeZones == null || dropTimeZones.SelectedItem == null || timeEditStartComp.Text.Trim().Length == 0)
            {
                return gmtStartTime;
            }

            DateTime compTime = DateTime.Parse(DateTime.Now.ToShortDateString() + " " + timeEditStartComp.Text.Trim());
            var sourceZone = TimeZoneInfo.FindSystemTimeZoneById(dropTimeZones.SelectedItem.Value.ToString());
            return TimeZoneInfo.ConvertTimeToUtc(compTime, sourceZone).ToShortTimeString();
        }

        #endregion

        /// <summary>
        /// The schedule task type.
        /// </summary>
        private enum ScheduleTaskType
        {
            /// <summary>
            /// The composition.
            /// </summary>
            Composition, 

            /// <summary>
            /// The distribution.
            /// </summary>
            Distribution
        }
        #endregion
    }
}
