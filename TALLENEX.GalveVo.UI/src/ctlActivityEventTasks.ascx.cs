/*
 * Lets a user edit the ordered tasks that belong to activity events: choosing an event in a tree,
 * listing its tasks, and editing one task's fields, SQL command and parameter list. Client
 * callbacks carry text that CallbackHelper.GetParameters turns into a key/value dictionary, and
 * each handler acts on the keys it recognises. The handlers share state through three Session
 * entries: the chosen activity event id, the id of the task being edited, and the cached Task
 * object itself. An activity event must be chosen in the tree before tasks can be listed, created
 * or saved. A task must be loaded into the session before its parameters can be reordered, added
 * or removed, because the parameter handlers read the cached Task or the stored task id. A rules
 * popup section switches navbar groups and fills source and destination attribute lists from the
 * selected tree nodes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using TALLENEX.TM.Utilities;
using DevExpress.Data;
using DevExpress.Web;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Framework;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.DataInput;
using TALLENEX.GalveVo.Framework.Metadata.Service;
using TALLENEX.GalveVo.Framework.Membership;
using TALLENEX.GalveVo.Service.DataRequest;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents;
using ParameterType = TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents.ParameterType;
using TALLENEX.GalveVo.Presentation.Helpers;


namespace TALLENEX.GalveVo.UI
{
    public partial class ctlActivityEventTasks : BaseControl
    {

        #region Properties

        /// <summary>
        /// Session keys used by the callbacks below: the id of the activity event picked in the
        /// tree, the id of the task shown in the right-hand panel, and the Task object cached while
        /// it is edited.
        /// </summary>
        private readonly string ACTIVE_ACTIVITY_EVENT_ID = "ctlActivityEventTasks.ActivityEventId";
        private readonly string ACTIVE_TASK_ID = "ctlActivityEventTasks.TaskId";
        private readonly string SEL_TASK = "ctlActivityEventTasks.Task";

        /// <summary>
        /// When nothing has been assigned, reads fall back to the shared LookupHelper.Instance; the
        /// setter lets another helper take its place.
        /// </summary>
        private LookupHelper __helper;
        private LookupHelper helper
        {
            get
            {
                return __helper ?? LookupHelper.Instance;
            }
            set
            {
                __helper = value;
            }
        }

        /// <summary>
        /// When no manager has been assigned, every read of this property constructs a new
        /// ActivityEventManager, so separate calls within one handler do not share an instance.
        /// </summary>
        private ActivityEventManager __manager;
        private ActivityEventManager manager
        {
            get
            {
                return __manager ?? new ActivityEventManager();
            }
            set
            {
                __manager = value;
            }
        }

        /// <summary>
        /// Caches the designer-generated tlActivityEvents control on first use and returns the same
        /// reference afterwards.
        /// </summary>
        ASPxTreeList __ActivityEventsTree;
        ASPxTreeList GetActivityEventsTree()
        {
            if (__ActivityEventsTree == null)
            {
                __ActivityEventsTree = tlActivityEvents;
            }
            return __ActivityEventsTree;
        }


        #endregion

        #region Events

        #region Form

        #region Standard
        /// <summary>
        /// The cast requires the hosting page to be a pagACInvest; any other page type throws
        /// InvalidCastException. If this tab was the last one the page loaded, the session
        /// selection is kept. Otherwise all three session entries are cleared, so arriving from
        /// another tab starts with no event or task selected.
        /// </summary>
        public override void InitControl()
        {

            base.InitControl();
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.ActivityEventTasks)
            {
                return;
            }
            Session[SEL_TASK] = null;
            Session[ACTIVE_TASK_ID] = null;
            Session[ACTIVE_ACTIVITY_EVENT_ID] = null;
        }
        protected void Page_Init(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Rebinds the activity event tree on every request, including callbacks, so
        /// cbpTasks_Callback can look nodes up by key. When a task id is stored, the right-hand
        /// panel is refilled from the cached or freshly read task.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            
            LoadActivityEventsTreeList();

            if (Session[ACTIVE_TASK_ID] != null)
            {
                LoadPageControls((int)Session[ACTIVE_TASK_ID]);
            }
        }
        #endregion

        #region Toolbars
        /// <summary>
        /// Handles the "remove" key. It deletes the Task cached under SEL_TASK, rebinds the task
        /// list for the session's activity event, and clears the panel and both task session
        /// entries. An empty parameter string returns at once.
        /// </summary>
        protected void cbpMain_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;//Do Nothing

            var parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("remove"))
            {
                int activityEventId = Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]);
                manager.GetAllActivityEventTasks(activityEventId);

                // The task to delete comes from the session cache filled by LoadPageControls or
                // Save, not from the callback text; a null cache makes selectedTask.Id throw.
                Task selectedTask = (Task)Session[SEL_TASK];

                manager.DeleteTask(selectedTask.Id);

                //re-bind lib;
                lbTasks.DataSource = manager.GetAllActivityEventTasks(Convert.ToInt32(activityEventId));
                lbTasks.DataBind();

                ClearTaskFields();
                Session[ACTIVE_TASK_ID] = null;
                Session[SEL_TASK] = null;

               
            }
        }
        #endregion

        #region New Task Popup
        /// <summary>
        /// Builds a new task with the typed name, type SqlScript and an empty command. It saves the
        /// task under the activity event id held in session and returns the integer from SaveTask,
        /// as text, as the callback result.
        /// </summary>
        protected void cbkNewTask_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            Task task = new Task();
            task.Name = txtNewName.Text.Trim();
            task.Type = TaskType.SqlScript;
            task.Command = "";
            int taskPosition = manager.SaveTask(Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]),task);
            e.Result = taskPosition.ToString();

          

        }

        /// <summary>
        /// Binds the tree to manager.GetActivityEventTree() and expands every node, so all nodes
        /// are visible when GetVisibleNodes is searched later.
        /// </summary>
        public void LoadActivityEventsTreeList()
        {
            ASPxTreeList tlActivityEvents = GetActivityEventsTree();

            tlActivityEvents.DataSource = manager.GetActivityEventTree();
            tlActivityEvents.DataBind();
            tlActivityEvents.ExpandAll();
        }



        #endregion

        #region Tasks
        protected void cbpActivityEvents_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {


            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
        }

        /// <summary>
        /// Each recognised key is tested on its own, so one callback text carrying several keys
        /// runs several branches in the order activitychanged, newtaskid, up, down.
        /// </summary>
        protected void cbpTasks_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            

            if (parameters.ContainsKey("activitychanged"))
            {
                // The node whose key matches the callback value supplies both its tree level and
                // its FieldId. Level 1 empties the task list and clears the task session entries
                // but leaves the stored activity event id unchanged. Any other level treats
                // FieldId as the activity event id. For example, a level 2 node with FieldId 7
                // lists the tasks of event 7 and stores 7 in session.
                var level = tlActivityEvents.GetVisibleNodes().Find(node => node.Key == parameters["activitychanged"]).Level;
                var fieldId = (int)tlActivityEvents.GetVisibleNodes().Find(node => node.Key == parameters["activitychanged"]).GetValue("FieldId");
                if (level == 1) //Tasks are at the Activity event level.
                {
                    lbTasks.DataSource = null;
                    Session[SEL_TASK] = null;
                    Session[ACTIVE_TASK_ID] = null;
                }
                else
                {
                    lbTasks.DataSource = manager.GetAllActivityEventTasks(Convert.ToInt32(fieldId));
                    Session[ACTIVE_ACTIVITY_EVENT_ID] = fieldId;
                }

                lbTasks.DataBind();
                
            }
            // After a new task is created, the list is rebound and its last item selected. This
            // assumes GetAllActivityEventTasks returns the newest task last; an empty list would
            // make the index -1 and throw.
            if (parameters.ContainsKey("newtaskid"))
            {
                var activityEventId = Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]);

                lbTasks.DataSource = manager.GetAllActivityEventTasks(activityEventId);
                lbTasks.DataBind();
                lbTasks.Items[lbTasks.Items.Count - 1].Selected = true;

            }
            // The task id comes from the callback value. ChangeActivityEventTaskOrder receives
            // true for up and false for down, and the list is rebound afterwards so the new order
            // shows.
            if (parameters.ContainsKey("up"))
            {
                int activityEventId = Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]);
                var taskId = Convert.ToInt32(parameters["up"]);

                manager.ChangeActivityEventTaskOrder(activityEventId, taskId, true);

                //re-bind lib;
                lbTasks.DataSource = manager.GetAllActivityEventTasks(Convert.ToInt32(activityEventId));
                lbTasks.DataBind();
            }

            if (parameters.ContainsKey("down"))
            {
                int activityEventId = Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]);
                var taskId = Convert.ToInt32(parameters["down"]);

                manager.ChangeActivityEventTaskOrder(activityEventId, taskId, false);

                //re-bind lib;
                lbTasks.DataSource = manager.GetAllActivityEventTasks(Convert.ToInt32(activityEventId));
                lbTasks.DataBind();
                
            }
        }
        #endregion

        #region RHS

        /// <summary>
        /// Recognises loadtask, save and clear, and returns after the first key it finds, so only
        /// one action runs per callback.
        /// </summary>
        protected void cbpRHS_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;//Do Nothing

            var parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters.ContainsKey("loadtask"))
            {
                int taskId = Convert.ToInt32(parameters["loadtask"]);
                // ClearTaskFields and the next line both null SEL_TASK. This forces
                // LoadPageControls to fetch the task through manager.GetTask instead of showing a
                // previously cached one; the id is stored again afterwards.
                ClearTaskFields();
                    
                    Session[SEL_TASK] =  null;
                LoadPageControls(taskId);
                    txtTaskName.Focus();
                    Session[ACTIVE_TASK_ID] = taskId;
                return;
            }


            if (parameters.ContainsKey("save"))
            {
                // The id from the callback is used only when no task is cached; otherwise Save
                // updates the cached Task whatever id was sent.
                int taskId = Convert.ToInt32(parameters["save"]);
                Save(taskId);
               
                return;
            }

            if (parameters.ContainsKey("clear"))
            {
                ClearTaskFields();
                return;
            }
        }

        /// <summary>
        /// Besides emptying the inputs, this resets the IsValid flags so no error marks from an
        /// earlier save remain. It also drops the cached task, so the next load or save re-reads
        /// it.
        /// </summary>
        protected void ClearTaskFields()
        {
            txtTaskName.Text = "";
             txtSQL.Text = "";
            txtSQL.IsValid = true;
            cboConnection.SelectedIndex = -1;
            cboConnection.IsValid = true;
            cboType.Text = "";
            chkAsynchronous.Checked = false;
            grdParameters.DataSource = null;
            grdParameters.DataBind();
            grdParameters.Selection.UnselectAll();
            Session[SEL_TASK] = null;
        }


        /// <summary>
        /// Checks the name first and stops there if it is empty. Otherwise it sets IsValid on both
        /// the SQL editor and the connection combo before testing them, so both show their error
        /// marks in the same round trip.
        /// </summary>
        protected bool IsComplete()
        {
            lblMessage.Text = "";
            // Appending "" turns a null Text into an empty string, so null and empty names are
            // both rejected.
            if (txtTaskName.Text + "" == "")
            {
                lblMessage.Text = "Select or create composition before saving";
                return false;
            }

            txtSQL.IsValid = (txtSQL.Text.Trim().Length > 0);
            cboConnection.IsValid = (!(cboConnection.SelectedIndex == -1));

            if (!txtSQL.IsValid || !cboConnection.IsValid)
            {
                lblMessage.Text = "Mandatory fields need completing";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless IsComplete passes. It then takes the cached task, or reads it by id
        /// and caches it, copies every panel field onto it, and saves it under the session's
        /// activity event.
        /// </summary>
        protected void Save(int taskId)
        {
            if (!IsComplete())
                return;

            Task selectedTask = (Task)Session[SEL_TASK];
            if (selectedTask == null)
            {
                selectedTask = manager.GetTask(taskId);
                Session[SEL_TASK] = selectedTask;
            }
        

            selectedTask.Name = txtTaskName.Text.Trim();
            // The combos are rebound before SelectedItem is read. The casts to long and int unbox
            // the item values, so they must match the ValueType set in LoadConnections (Int64) and
            // LoadTaskTypes (int) exactly.
            LoadConnections(cboConnection);
            selectedTask.RepositoryId = (long)cboConnection.SelectedItem.Value;
            LoadTaskTypes(cboType);
            selectedTask.Asynchronous = chkAsynchronous.Checked;
            selectedTask.Type = LookupHelper.Instance.GetTaskType((int)cboType.SelectedItem.Value);
            selectedTask.Command = txtSQL.Text.Trim();
            
            manager.SaveTask(Convert.ToInt32( Session[ACTIVE_ACTIVITY_EVENT_ID]), selectedTask);

        }

        /// <summary>
        /// Fills the right-hand panel from the cached task, or from manager.GetTask when nothing is
        /// cached, and caches the result. Connection and type are selected by value; when the
        /// stored value is not among the bound items, the selection is cleared to -1.
        /// </summary>
        protected void LoadPageControls(int taskId)
        {
            Task selectedTask = (Task)Session[SEL_TASK];
            if (selectedTask == null)
            {
                selectedTask = manager.GetTask(taskId);
                Session[SEL_TASK] = selectedTask;
            }

            txtTaskName.Text = selectedTask.Name;
            LoadConnections(cboConnection);
            if (cboConnection.Items.FindByValue(selectedTask.RepositoryId) != null)
            {
                cboConnection.SelectedIndex = cboConnection.Items.FindByValue(selectedTask.RepositoryId).Index;
            }
            else
            {
                cboConnection.SelectedIndex = -1;

            }

            LoadTaskTypes(cboType);
            if (cboType.Items.FindByValue(selectedTask.Type.TaskTypeId) != null)
            {
                cboType.SelectedIndex = cboType.Items.FindByValue(selectedTask.Type.TaskTypeId).Index;
            }
            else
            {
                cboType.SelectedIndex = -1;

            }


            chkAsynchronous.Checked = selectedTask.Asynchronous;

            // The parameter grid is always filled from the manager by task id, not from the cached
            // task's Parameters list.
            LoadParametersGrid(grdParameters, taskId);

            txtSQL.Text = selectedTask.Command;


            // Storing the id lets Page_Load refill the panel on later requests and lets the
            // parameter callbacks know which task they act on.
            Session[ACTIVE_TASK_ID] = taskId;
        }

        /// <summary>
        /// The value field is declared Int64 so that Save's unboxing cast to long succeeds and
        /// FindByValue can match RepositoryId.
        /// </summary>
        public void LoadConnections(ASPxComboBox cbx)
        {
            cbx.DataSource = helper.GetAllRepositories();
            cbx.ValueField = "RepositoryId";
            cbx.TextField = "RepositoryName";
            cbx.ValueType = typeof(Int64);
            cbx.DataBind();
        }

        /// <summary>
        /// The value field is declared int to match the unboxing cast in Save and the TaskTypeId
        /// lookup in LoadPageControls.
        /// </summary>
        public void LoadTaskTypes(ASPxComboBox cbx)
        {
            cbx.DataSource = helper.GetAllTaskType();
            cbx.ValueField = "TaskTypeId";
            cbx.TextField = "TaskTypeName";
            cbx.ValueType = typeof(int);
            cbx.DataBind();
        }
        #endregion

        #endregion

        #region Parameters
        /// <summary>
        /// The add-row button is looked up on grdParameters and enabled, while the data is bound to
        /// the grid passed in; each caller in this control passes grdParameters.
        /// </summary>
        protected void LoadParametersGrid(ASPxGridView grd, int taskId)
        {
                       
            ASPxButton newOrder = (ASPxButton)grdParameters.FindTitleTemplateControl("btnAddRow");			
			newOrder.Enabled = true;

            grd.DataSource = manager.GetTaskParameters(taskId);
            grd.DataBind();

        }

        /// <summary>
        /// Only the first key of the parsed dictionary selects the action. The activity event and
        /// task ids come from session, so a task must already have been loaded.
        /// </summary>
        protected void cbpParameterGrid_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
                return;

            var parameters = CallbackHelper.GetParameters(e.Parameter);
            if (parameters != null && parameters.Count > 0)
            {
                int activityEventId = Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]);
                int taskId = Convert.ToInt32(Session[ACTIVE_TASK_ID]);

                
                switch (parameters.Keys.FirstOrDefault())
                {
                    case "down":
                        // Moves the selected parameter down by its Id and clears the cached task,
                        // so the next load reads the new order. The 1-based Order values of the
                        // selected rows are captured before rebinding and used to move the
                        // selection: visible index Order-1 is unselected and index Order is
                        // selected. For example, Order 2 among 3 rows moves the selection from
                        // index 1 to index 2; the down button then stays enabled only while
                        // Order+1 < VisibleRowCount, which is 3 < 3, false, because the row is now
                        // last.
                        List<object> pos = grdParameters.GetSelectedFieldValues("Id");
                        if (pos.Count > 0)
                        {
                            manager.ChangeTaskParameterOrder(taskId, Convert.ToInt32(pos[0]), false);
                            Session[SEL_TASK] = null;
                        }
                        List<object> selectedRows = grdParameters.GetSelectedFieldValues("Order");
                        LoadParametersGrid(grdParameters, taskId);
                        //test since it has been sorted. gridview sorts before binding.
                        foreach (int row in selectedRows)
                        {
                            if (row < grdParameters.VisibleRowCount)
                            {
                                grdParameters.Selection.UnselectRow(row - 1);
                                grdParameters.Selection.SelectRow(row);
                            }
                        }
                        ASPxButton newOrderDown = (ASPxButton)grdParameters.FindTitleTemplateControl("btnDownRow");
                        ASPxButton newOrderUp = (ASPxButton)grdParameters.FindTitleTemplateControl("btnUpRow");

                        newOrderDown.Enabled = (Convert.ToInt32(selectedRows[0])+1 < grdParameters.VisibleRowCount);
                        newOrderUp.Enabled = true;
                        //Remove Row
                        ASPxButton removeOrder = (ASPxButton)grdParameters.FindTitleTemplateControl("btnRemRow");
                        removeOrder.Enabled = true;

                        //Edit Row
                        ASPxButton editOrder = (ASPxButton)grdParameters.FindTitleTemplateControl("btnEditRow");
                        editOrder.Enabled = true;

                        break;

                    // Mirror of "down". A row with Order 3 is unselected at index 2 and index 1 is
                    // selected. The up button stays enabled only while Order-1 > 1: Order 3 gives
                    // 2 > 1, enabled, since the row now sits second; Order 2 gives 1 > 1,
                    // disabled, since the row is now first.
                    case "up":
                        pos = grdParameters.GetSelectedFieldValues("Id");
                        if (pos.Count > 0)
                        {
                            manager.ChangeTaskParameterOrder(taskId, Convert.ToInt32(pos[0]), true);
                            Session[SEL_TASK] = null;
                        }

                        selectedRows = grdParameters.GetSelectedFieldValues("Order");
                        LoadParametersGrid(grdParameters, taskId);
                        //test since it has been sorted. gridview sorts before binding.
                        foreach (int row in selectedRows)
                        {
                            if (row != 0)
                            {
                                grdParameters.Selection.UnselectRow(row - 1);
                                grdParameters.Selection.SelectRow(row - 2);
                            }
                        }

                        newOrderDown = (ASPxButton)grdParameters.FindTitleTemplateControl("btnDownRow");
                        newOrderUp = (ASPxButton)grdParameters.FindTitleTemplateControl("btnUpRow");

                        newOrderDown.Enabled = true;
                        newOrderUp.Enabled = (Convert.ToInt32(selectedRows[0])-1 > 1);
                        //Remove Row
                        removeOrder = (ASPxButton)grdParameters.FindTitleTemplateControl("btnRemRow");
                        removeOrder.Enabled = true;

                        //Edit Row
                        editOrder = (ASPxButton)grdParameters.FindTitleTemplateControl("btnEditRow");
                        editOrder.Enabled = true;

                        break;

                    case "refresh":
                        LoadParametersGrid(grdParameters, taskId);
                        break;

                    // Works on the Task cached in SEL_TASK, removing each selected Id from its
                    // Parameters list. The whole task is then saved under the session's activity
                    // event, and the grid is cleared of selection and rebound. The edited task is
                    // cached again afterwards.
                    case "remove":
                        Task selectedTask = (Task)Session[SEL_TASK];
                        var pPosition = grdParameters.GetSelectedFieldValues("Id");
                        foreach (int id in pPosition)
                        {
                            selectedTask.Parameters.Remove(selectedTask.Parameters.Where(pt => pt.Id == id).FirstOrDefault());
                        }

                        manager.SaveTask(activityEventId,selectedTask);
                        grdParameters.Selection.UnselectAll();
                        LoadParametersGrid(grdParameters, taskId);
                       
                       
                        Session[SEL_TASK] = selectedTask;
                        
                        break;
                }
            }


            
        }

        protected void grdParameters_PageIndexChanged(object sender, EventArgs e)
        {
            (sender as ASPxGridView).DataBind();
        }

        /// <summary>
        /// Validates the value text against the data type chosen by the combo's display text:
        /// "Date", "Number", "Decimal" or "Boolean"; any other name is accepted unchecked. For
        /// example, Number with "12.5" fails int.TryParse and the result becomes "Err". A valid
        /// value is saved as a new parameter when the id box is empty and as an edit otherwise. The
        /// parameter's Id is returned as the result.
        /// </summary>
        protected void cbkTaskParam_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {

            Task selectedTask = (Task)Session[SEL_TASK];
            int pId=0;
             int dataType = Convert.ToInt32( cboTaskParamDataType.SelectedItem.Value);
             string dataTypeValue = cboTaskParamDataType.SelectedItem.Text;
             string val= btnEditValue.Text;
             e.Result = "0"; //Start off

             switch (dataTypeValue)
             {
                 case "Date":
                     DateTime dateValue;
                     if (!DateTime.TryParse(val, out dateValue))
                     {
                         e.Result = "Err";
                     }
                     break;
                 case "Number":
                       int intValue;
                     if (!int.TryParse(val, out intValue))
                     {
                         e.Result = "Err";
                     }
                     break;
                 case "Decimal":
                       decimal decimalValue;
                     if (!decimal.TryParse(val, out decimalValue))
                     {
                         e.Result = "Err";
                     }
                     break;
                 case "Boolean":
                       bool boolValue;
                     if (!bool.TryParse(val, out boolValue))
                     {
                         e.Result = "Err";
                     }
                     break;
             }
             if (e.Result != "Err")
             {
                 if (txtTaskParamId.Text.Length == 0)
                 {
                     //Create New

                     TaskParameter param = new TaskParameter();

                     param.TaskId = selectedTask.Id;
                     param.Name = txtTaskParamName.Text.Trim();
                     // Order is 1-based and the parameter is appended last: a task with 3
                     // parameters gives the new one Order 4.
                     param.Order = selectedTask.Parameters.Count + 1;
                     var type = new DataType(dataType,dataTypeValue);
                     param.DataType = type;
                     // Parameter-type combo value 1 means Literal; every other value means
                     // Variable.
                     if (Convert.ToInt32(cboTaskParamType.SelectedItem.Value) == 1)
                     {
                         param.Type = ParameterType.Literal;
                     }
                     else
                     {
                         param.Type = ParameterType.Variable;
                     }
                     param.Value = val;


                     selectedTask.Parameters.Add(param);
                     manager.SaveTask(Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]), selectedTask);
                     // The new parameter's Id is taken from the last list entry after SaveTask
                     // runs and sent back as the callback result.
                     pId = selectedTask.Parameters[selectedTask.Parameters.Count-1].Id;

                 }
                 else
                 {
                     //Edit
                     pId = Convert.ToInt32(txtTaskParamId.Text);

                     // The edited parameter is looked up by Id in the cached task's list. Its
                     // changes are saved through the same SaveTask call used for the whole task.
                     var param = selectedTask.Parameters.Where(pt => pt.Id == pId).FirstOrDefault();

                     param.Name = txtTaskParamName.Text.Trim();
                     param.Order = param.Order;
                     param.DataType = new DataType(dataType, dataTypeValue);
                     if (Convert.ToInt32(cboTaskParamType.SelectedItem.Value) == 1)
                     {
                         param.Type = ParameterType.Literal;
                     }
                     else
                     {
                         param.Type = ParameterType.Variable;
                     }
                     param.Value = val;

                     manager.SaveTask(Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]),selectedTask);
                   

                 }
                 //Pass back the Id value.
                 e.Result = pId.ToString();
             }
             
        }
        /// <summary>
        /// Prepares the parameter popup. "loadtaskparam" fills it from the first selected grid row
        /// and returns early when nothing is selected. "newtaskparam" empties and hides the id
        /// field, which is what makes cbkTaskParam_Callback create rather than edit on the next
        /// save.
        /// </summary>
        protected void cbpParameter_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
                return;

            var parameters = CallbackHelper.GetParameters(e.Parameter);
            if (parameters != null && parameters.Count > 0)
            {
                    int activityEventId = Convert.ToInt32(Session[ACTIVE_ACTIVITY_EVENT_ID]);
                    int taskId = Convert.ToInt32(Session[ACTIVE_TASK_ID]);
                

                switch (parameters.Keys.FirstOrDefault())
                {
                    case "loadtaskparam":
                        Task selectedTask = (Task)Session[SEL_TASK];
                        List<object> taskParamId = grdParameters.GetSelectedFieldValues("Id");
                        if (taskParamId.Count == 0)
                            return;
                           int pId = Convert.ToInt32(taskParamId[0]);
                       
                        lblParamId.Visible = true;
                        txtTaskParamId.Visible = true;
                        // A non-empty id box is the signal cbkTaskParam_Callback uses to edit an
                        // existing parameter instead of adding one.
                        txtTaskParamId.Text = taskParamId[0] + "";
                        var param = selectedTask.Parameters.Where(pt => pt.Id == pId).FirstOrDefault();
                        txtTaskParamName.Text =   param.Name;
                        // Both combos are matched by display text, the parameter type name and the
                        // data type name, and are cleared to -1 when no item has that text.
                        if (cboTaskParamType.Items.FindByText(param.Type.ParameterTypeName) != null)
                        {
                            cboTaskParamType.SelectedIndex = cboTaskParamType.Items.FindByText(param.Type.ParameterTypeName).Index;
                        }
                        else
                        {
                            cboTaskParamType.SelectedIndex = -1;
                        }

                        if (cboTaskParamDataType.Items.FindByText(param.DataType.DataTypeName) != null)
                        {
                            cboTaskParamDataType.SelectedIndex = cboTaskParamDataType.Items.FindByText(param.DataType.DataTypeName).Index;
                        }
                        else
                        {
                            cboTaskParamDataType.SelectedIndex = -1;
                        }
                        
                        btnEditValue.Text = param.Value + "";
                        return;
                    case "newtaskparam":
                        lblParamId.Visible = false;
                        txtTaskParamId.Visible = false;
                        txtTaskParamId.Text = "";
                        txtTaskParamName.Text = "";
                        cboTaskParamType.SelectedIndex = -1;
                        cboTaskParamDataType.SelectedIndex = -1;
                        btnEditValue.Text = "";
                        return;

                   }
            }
        }
        #endregion

        #region RulesPopup
        /// <summary>
        /// Shows exactly one of the four navbar groups: "ldm" shows group 0, "source" group 1,
        /// "fixedvalue" group 2 and "function" group 3. Any other text leaves visibility unchanged.
        /// </summary>
        protected void cbpEntryOptions_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            if (e.Parameter == "ldm")
            {
                navbarColValueSelectOptions.Groups[0].Visible = true;
                navbarColValueSelectOptions.Groups[1].Visible = false;
                navbarColValueSelectOptions.Groups[2].Visible = false;
                navbarColValueSelectOptions.Groups[3].Visible = false;
                return;
            }
            if (e.Parameter == "source")
            {
                navbarColValueSelectOptions.Groups[0].Visible = false;
                navbarColValueSelectOptions.Groups[1].Visible = true;
                navbarColValueSelectOptions.Groups[2].Visible = false;
                navbarColValueSelectOptions.Groups[3].Visible = false;
                return;
            }
            if (e.Parameter == "fixedvalue")
            {
                navbarColValueSelectOptions.Groups[0].Visible = false;
                navbarColValueSelectOptions.Groups[1].Visible = false;
                navbarColValueSelectOptions.Groups[2].Visible = true;
                navbarColValueSelectOptions.Groups[3].Visible = false;
                return;
            }
            if (e.Parameter == "function")
            {
                navbarColValueSelectOptions.Groups[0].Visible = false;
                navbarColValueSelectOptions.Groups[1].Visible = false;
                navbarColValueSelectOptions.Groups[2].Visible = false;
                navbarColValueSelectOptions.Groups[3].Visible = true;
                return;

            }

        }

        /// <summary>
        /// The tree sits inside the cbpLDM panel of group 0 and is rebound to the dsLDMSchema data
        /// source control on each callback.
        /// </summary>
        protected void cbpLDM_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxTreeList position = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
            position.DataSourceID = "dsLDMSchema";
            position.DataBind();
        }

        /// <summary>
        /// Same as the LDM handler, but for the tree in group 1 bound to dsSourceSchemas.
        /// </summary>
        protected void cbpSource_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxTreeList position = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
            position.DataSourceID = "dsSourceSchemas";
            position.DataBind();
        }

        /// <summary>
        /// Reads the table name from the "srctxt" key; text without that key throws
        /// KeyNotFoundException. It collects the FieldLabel of every selected node in the source
        /// tree and binds the list box to the attributes MetadataHelper returns for that table and
        /// those labels.
        /// </summary>
        protected void lstSource_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            var parameters = CallbackHelper.GetParameters(e.Parameter);

            string tableName = parameters["srctxt"].ToString();

            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[1].FindControl("cbpSource").FindControl("treSource");
            List<string> tables = new List<string>();

            // When the root node itself is selected, no labels are collected and an empty list is
            // passed. Otherwise the iterator walks the tree from the root node and adds each
            // selected node's FieldLabel.
            if (tree.RootNode.Selected == false)
            {
                TreeListNodeIterator iter = new TreeListNodeIterator(tree.RootNode);
                while (iter.Current != null)
                {
                    if (iter.Current.Selected)
                    {
                        tables.Add(iter.Current.GetValue("FieldLabel").ToString());
                    }
                    iter.GetNext();
                }
            }

            (source as ASPxListBox).DataSource = MetadataHelper.GetSourceAttributeList(tableName, tables).ToList();
            (source as ASPxListBox).DataBind();

        }

        /// <summary>
        /// Destination counterpart of lstSource_Callback. It uses the "desttxt" key and the LDM
        /// tree in group 0, and passes false as the third argument of GetDestinationAttributeList.
        /// </summary>
        protected void lstDestination_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
                return;

            var parameters = CallbackHelper.GetParameters(e.Parameter);

            string tableName = parameters["desttxt"].ToString();

            ASPxTreeList tree = (ASPxTreeList)navbarColValueSelectOptions.Groups[0].FindControl("cbpLDM").FindControl("treLDM");
            List<string> tables = new List<string>();

            if (tree.RootNode.Selected == false)
            {
                TreeListNodeIterator iter = new TreeListNodeIterator(tree.RootNode);
                while (iter.Current != null)
                {
                    if (iter.Current.Selected)
                    {
                        tables.Add(iter.Current.GetValue("FieldLabel").ToString());
                    }
                    iter.GetNext();
                }
            }
            (source as ASPxListBox).DataSource = MetadataHelper.GetDestinationAttributeList(tableName, tables, false).ToList();
            (source as ASPxListBox).DataBind();

        }

        #endregion

        #region Parameter List Popup
        /// <summary>
        /// Each detail grid filters its data source by the key of its master row. Appending ""
        /// turns a null key into an empty string.
        /// </summary>
        protected void grdParameterList_BeforePerformDataSelect(object sender, EventArgs e)
        {

            dsFunctionParams.SelectParameters["ruleId"].DefaultValue = (sender as ASPxGridView).GetMasterRowKeyValue() + "";

        }
        #endregion

        #region Parameter List 
        /// <summary>
        /// The event fires for each data cell. Each time, the row's hypFuncParam link is looked up
        /// and coloured by the row's "Type" value, with DataSource and any unlisted type shown in
        /// black.
        /// </summary>
        protected void grdParameterList_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            ASPxHyperLink hypColumnValue = (ASPxHyperLink)(sender as ASPxGridView).FindRowCellTemplateControl(e.VisibleIndex, null, "hypFuncParam");
            ResultType resultType = (ResultType)(sender as ASPxGridView).GetRowValues(e.VisibleIndex, "Type");

            switch (resultType)
            {
                case ResultType.DataSource:
                    hypColumnValue.ForeColor = Color.Black;
                    break;
                case ResultType.FixedValue:
                    hypColumnValue.ForeColor = Color.Orange;
                    break;
                case ResultType.ErrorResults:
                    hypColumnValue.ForeColor = Color.Purple;
                    break;
                case ResultType.Function:
                    hypColumnValue.ForeColor = Color.Maroon;
                    break;
                case ResultType.Group:
                    hypColumnValue.ForeColor = Color.Gray;
                    break;
                case ResultType.Message:
                    hypColumnValue.ForeColor = Color.Green;
                    break;
                case ResultType.ComplianceTest:
                    hypColumnValue.ForeColor = Color.Teal;
                    break;
                case ResultType.Evaluation:
                    hypColumnValue.ForeColor = Color.Blue;
                    break;
                default:
                    hypColumnValue.ForeColor = Color.Black;
                    break;
            }
        }

        /// <summary>
        /// Clears the selection when the page changes, so rows picked on one page do not stay
        /// selected on another.
        /// </summary>
        protected void grid_PageIndexChanged(object sender, EventArgs e)
        {
            (sender as ASPxGridView).Selection.UnselectAll();
        }

        #endregion

        #endregion
    }
}
