/*
 * Renders a toolbar of state-machine transitions for one work item, with a note box and a label
 * showing the item's current state. Page_Load calls CreateToolbar on every load. CreateToolbar
 * reads the session user and asks StateMachineHelper which transitions that user may take on
 * WorkItemId. It then turns each transition into a ToolbarItem whose Command is the transition id.
 * WorkItemId, and optionally StateMachinesService and ActionClientClick, must be set before
 * Page_Load runs for any buttons to appear. Errors while loading, building or pre-rendering are
 * logged through LoggingManager rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Presentation.Helpers.Controls;
using TALLENEX.GalveVo.Service.StateMachine;
using DevExpress.Web.ASPxEditors;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.UI
{
    public partial class StateToolbar : BaseControl
    {
        #region "members"

        private string _userId;
        private long? _workItemId;
        /// <summary>
        /// Created on demand in CreateToolbar when nothing was assigned, then reused by later calls
        /// on this instance.
        /// </summary>
        private StateMachineManagerService _stateMachinesService;
        /// <summary>
        /// Client-side script attached unchanged to every transition button's Click event; null
        /// becomes an empty string.
        /// </summary>
        private string _actionClientClick;
        private string _transitionNote;

        #endregion

        #region "properties"

        /// <summary>
        /// Gets the UserId.
        /// </summary>
        public string UserId
        {
            get { return _userId; }
            // A value set here does not last, because CreateToolbar reloads _userId from
            // SessionCommon.UserName on every call.
            protected set
            {
                if (_userId == value)
                {
                    return;
                }

                _userId = value;
            }
        }

        /// <summary>
        /// Gets or sets the WorkItemId.
        /// </summary>
        public long? WorkItemId
        {
            get { return _workItemId; }
            set
            {
                if (_workItemId == value)
                {
                    return;
                }

                _workItemId = value;
            }
        }

        /// <summary>
        /// Gets or sets the StateMachinesService.
        /// </summary>
        public StateMachineManagerService StateMachinesService
        {
            get { return _stateMachinesService; }
            set
            {
                if (_stateMachinesService == value)
                {
                    return;
                }

                _stateMachinesService = value;
            }
        }

        /// <summary>
        /// Gets or sets the ActionClientClick.
        /// </summary>
        public string ActionClientClick
        {
            get { return _actionClientClick; }
            set
            {
                if (_actionClientClick == value)
                {
                    return;
                }

                _actionClientClick = value;
            }
        }

        /// <summary>
        /// Gets the transition note.
        /// </summary>
        public string TransitionNote
        {
            get
            {
                // The getter refreshes the field from the text box, so a value assigned through
                // the setter is replaced by txtNote.Text on the next read.
                _transitionNote = txtNote.Text;

                return _transitionNote;
            }
            set
            {
                if (_transitionNote == value)
                {
                    return;
                }

                _transitionNote = value;
            }
        }

        #endregion

        #region "Events"

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs on every load, including postbacks, so the buttons reflect the transitions
                // available at that request.
                CreateToolbar();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Creates a toolbar item for each transition available to the current user on the work item
        /// and shows the work item's current state.
        /// </summary>
        public void CreateToolbar()
        {
            try
            {
                // The session user is read on each call; without it, or without a WorkItemId, the
                // else branch hides the whole control.
                _userId = SessionCommon.UserName;
                if (!string.IsNullOrEmpty(_userId) && _workItemId != null)
                {
                    if (_stateMachinesService == null)
                    {
                        _stateMachinesService = new StateMachineManagerService();
                    }
                    var items = new List<ToolbarItem>();
                    var nextTransition = StateMachineHelper.GetAvailableNextTransitions(_stateMachinesService, _userId, (long)_workItemId);
                    // All is used only to visit each transition; the lambda always returns true,
                    // so no transition stops the loop.
                    nextTransition.All(
                        a =>
                        {
                            // For a transition named Approve with id 12 and no command, the ID is
                            // btnApprove_12_, while Command carries just "12" to identify the
                            // transition on click.
                            var actionButton = new ToolbarItem
                            {
                                ID = string.Format("btn{0}_{1}_{2}", a.TransitionName, a.StateTransitionId.ToString(), a.Command ?? "")
                              , Command = a.StateTransitionId.ToString()
                              , Text = a.TransitionLabel
                            };

                            // Reject and Cancel bulk operations turn off page validation, so the
                            // user can refuse or abandon a work item without filling required
                            // fields.
                            if (a.BulkOperationId != null)
                            {
                                // BulkOperationId is mapped to BulkOperationType by its numeric
                                // value.
                                var bulkOperationType =
                                    (BulkOperationType)
                                    Enum.ToObject(typeof(BulkOperationType), a.BulkOperationId);
                                if (bulkOperationType == BulkOperationType.Reject || bulkOperationType == BulkOperationType.Cancel)
                                {
                                    actionButton.CausesValidation = false;
                                }
                            }

                            actionButton.ClientSideEvents.Click = _actionClientClick ?? "";

                            items.Add(actionButton);

                            return true;
                        });

                    stateMachineToolbar.ItemList = items;
                    // With no transitions, the buttons, the note container and the note box are
                    // hidden; the status label is handled separately below.
                    if (items.Count <= 0)
                   {
                        btnContainer.Visible = false;
                        noteContainer.Visible = false;
                        txtNote.Visible = false;
                    }
                    else
                    {
                        btnContainer.Visible = true;
                        noteContainer.Visible = true;
                        txtNote.Visible = true;
                    }
                    //Display Current State of the WorkItem
                    var currentState = StateHelper.GetState((long)_workItemId);
                    // The status label is made visible only when StateHelper returns a state;
                    // otherwise it keeps its earlier visibility and a debug message is logged.
                    if (currentState != null)
                    {
                        lblCurrentStatus.Visible = true;
                        lblCurrentStatus.Text = "Status: " + currentState.StateName;
                    }
                    else
                    {
                        LoggingManager.Debug("currentState is null.");
                    }
                }
                else
                {
                    // With no user or no work item, the note, the status and the buttons are all
                    // hidden.
                    txtNote.Visible = false;
                    lblCurrentStatus.Visible = false;
                    btnContainer.Visible = false;
                    noteContainer.Visible = false;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                // Wraps the base pre-render so that exceptions from it are logged instead of
                // reaching the page.
                base.OnPreRender(e);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }
    }
}
