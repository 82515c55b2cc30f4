/*
 * Edits composition rules in an ASP.NET user control built on DevExpress grids and callbacks. It
 * offers a rule list to pick or create a rule, a detail form for the rule's settings, a design
 * grid of its output columns with optional sample data, a preview grid with export, and scheduling
 * of a composition run. Client callbacks send key~value arguments that
 * CallbackHelper.GetParameters turns into a lookup, and each handler acts on the key it finds. The
 * working rule lives in SessionCommon.CompositionRule, alongside the grid table, previewer,
 * preview, active id, column filter and sample-data flag, and it is written through
 * CompositionRuleManager only by the new and save paths. After a rule change, LoadCompositionGrid
 * rebuilds the session DataTable, BindCompositionGrid recreates the grid columns with
 * CompColumnTemplate cells, and grdComposition_HtmlDataCellPrepared fills those cells and wires
 * client scripts, so the rule must be in session before the grid is loaded.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.XtraGrid;
using TALLENEX.TM.Utilities;
using TALLENEX.GalveVo.Utilities;
using TALLENEX.GalveVo.Utilities.Lookups;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Schedule.Helpers;
using TALLENEX.GalveVo.Service.SchedulerOnDemand;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlComposition : BaseControl
    {
        /// <summary>
        /// Each match is a run that starts with any character other than a dot and goes on with
        /// word characters, hyphens, '#' or whitespace, so a dot-separated entry text yields one
        /// match per non-empty part. For example "S1.source.G.7" gives four matches, and "S1" is
        /// first. cbkComposition_CallBack uses the match count and the first match to pick a
        /// column's data source.
        /// </summary>
        private static readonly Regex _attributeRegEx = new Regex(@"([^\.][\w\d\-_\#\s]*)", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Placeholder text for an empty Rule cell. HtmlDataCellPrepared also compares a rule
        /// link's text with this value to decide whether a matching sample cell is highlighted.
        /// </summary>
        private const string DEFAULT_DATA_TEXT = "<add data>";
        private const string DEFAULT_TOOLTIP = "Click to add data to column";
        /// <summary>
        /// This key and the next are appSettings names that LoadQualities reads only when the
        /// rule's stored quality is 0.
        /// </summary>
        private const string OTHER_SOURCES_QUALITY_KEY = "OtherSourcesMatchingQuality";
        private const string DEFAULT_SOURCE_QUALITY_KEY = "DefaultSourceMatchingQuality";
        /// <summary>
        /// Read once per control instance. Its only use is building the LogicEngineAdmin that
        /// resolves conditional rules.
        /// </summary>
        private readonly string ConnectionString = DDLService.GetDefaultConnectionString();


        /// <summary>
        /// Backing field for compositionRuleManager. While it is null, each read of the property
        /// hands out a separate manager.
        /// </summary>
        private CompositionRuleManager __manager;
        private CompositionRuleManager compositionRuleManager
        {
            // When no manager has been assigned, every read builds a new CompositionRuleManager;
            // the instance is never cached.
            get { return __manager ?? new CompositionRuleManager(); }
            set { __manager = value; }
        }

        /// <summary>
        /// Walks from the finder callback panel through its nested panels by ID. If an inner panel
        /// is missing, the chained FindControl call throws. A missing grid casts to null, which
        /// some callers test for.
        /// </summary>
        private ASPxGridView FindRuleListGrid()
        {
            return (ASPxGridView)this.cbpFinder.FindControl("pnlFinder").FindControl("pnlResults").FindControl("grdRuleList");
        }

        /// <summary>
        /// Leaves session state untouched, so InitControl is what decides whether composition state
        /// is reset.
        /// </summary>
        public ctlComposition()
        {
            
        }

        /// <summary>
        /// This constructor resets all composition session state and queues the given id for the
        /// next Page_Load.
        /// </summary>
        public ctlComposition(string param)
        {
            // With every composition key cleared, the next Page_Load starts with no working rule,
            // grid table, previewer or preview. The list matches the resets in InitControl.
            SessionCommon.CompositionRule = null;
            SessionCommon.CompositionPreviewer = null;
            SessionCommon.CompositionPreview = null;
            SessionCommon.CompositionGridData = null;
            SessionCommon.ActivecvId = null;
            SessionCommon.ActivecvName = null;
            SessionCommon.CompositionGridFilter = null;
            Common.InvalidateCache("MetaDataDependencyCacheKey");
            SessionCommon.CompositionShowSampleData = false;
            // Page_Load reads this value with Convert.ToInt32, so param has to be integer text, or
            // that load throws.
            Session[PARAM_COMPOSITION_ID] = param;
        }

        /// <summary>
        /// Session key shared by the parameter constructor and Page_Load. The text is fixed, so
        /// every instance uses the same slot.
        /// </summary>
        private readonly string PARAM_COMPOSITION_ID = "ctlComposition.paramCompId";
        public override void InitControl()
        {
            base.InitControl();

            // The cast assumes the hosting page is a pagACInvest. Any other page makes InitControl
            // throw InvalidCastException.
            pagACInvest currentAppPage = (pagACInvest)Page;
            // When the composition tab was the last one loaded, the session state is kept and not
            // reset.
            if (currentAppPage.LastLoadedTabControl == BasePage.ControlTabType.Composition)
                return;

            // Resets the same session keys as the parameter constructor, without queuing an id.
            // ActivecvId and ActivecvName are cleared here but not in ClearCompositionFields.
            SessionCommon.CompositionRule = null;
            SessionCommon.CompositionPreviewer = null;
            SessionCommon.CompositionPreview = null;
            SessionCommon.CompositionGridData = null;
            SessionCommon.ActivecvId = null;
            SessionCommon.ActivecvName = null;
            SessionCommon.CompositionGridFilter = null;
            Common.InvalidateCache("MetaDataDependencyCacheKey");
            SessionCommon.CompositionShowSampleData = false;
        }

        /// <summary>
        /// Runs on the first load, every postback and every callback. It handles a queued
        /// composition id first, then rebuilds the design grid for grid or design callbacks, then
        /// re-binds the preview when the preview tab is active.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            // A composition id stored by the parameter constructor is used once, to open and
            // select that composition, and then cleared.
            if (Session[PARAM_COMPOSITION_ID] != null)
            {
                DataBind();

                // Convert.ToInt32 accepts either a boxed number or numeric text here. Anything
                // else throws before the composition is loaded.
                var compositionId = Convert.ToInt32(Session[PARAM_COMPOSITION_ID]);
                LoadCompositionControls(compositionId, false);
                var grdRuleList = FindRuleListGrid();
                grdRuleList.Selection.SelectRowByKey((long)compositionId);

                // Cleared so later requests go through the normal callback handling instead of
                // reopening the same composition.
                Session[PARAM_COMPOSITION_ID] = null;
                // Returning here skips the grid rebuild and preview steps below for this request.
                return;
            }

            // Grid columns are created in code and are not persisted, so they are rebuilt from the
            // session table on every grid or design callback.
            if (grdComposition.IsCallback || cbpDesignView.IsCallback)
            {
                // Without a session table there is nothing to rebuild. BindCompositionGrid would
                // return at once anyway.
                if (SessionCommon.CompositionGridData != null)
                {
                    this.BindCompositionGrid();
                    // Runs after binding because the show, hide and refresh sample buttons are
                    // looked up in the grid's title template.
                    this.SetupCompositionGridView();
                }
            }

            // Keeps -1 when the active id cannot be parsed. In that case SetupPreview is not
            // called.
            int cvId = -1;
            object activeTab;
            // The preview is re-bound on preview-grid callbacks or when the stored active tab is
            // the preview tab. The load-preview callback is skipped because it does its own setup.
            if (grdPreview.IsCallback || (hidPageStore.TryGet("ActiveTab", out activeTab) && activeTab.ToString() == "tabPreview"))
            {
                if (!cbpLoadPreview.IsCallback)
                {
                    if (SessionCommon.ActivecvId != null)
                    {
                        // ActivecvId is set from both int and long values in different handlers,
                        // so it is parsed from its text rather than cast.
                        if (int.TryParse(SessionCommon.ActivecvId.ToString(), out cvId))
                        {
                            SetupPreview(cvId);
                        }
                    }
                }
            }
        }

        protected void cbpFinder_Callback(object source, CallbackEventArgsBase e)
        {
            var args = CallbackHelper.GetParameters(e.Parameter);
            if (args.ContainsKey("showhideresults"))
            {
                return;
            }

            if (args.ContainsKey("clearfilter"))
            {
                return;
            }

            if (args.ContainsKey("search"))
            {
                return;
            }
        }

        /// <summary>
        /// Clearing the selection on a page change keeps rows ticked on another page out of later
        /// actions that read the selected RuleId values, such as remove and selectedRule.
        /// </summary>
        protected void grdRuleList_PageIndexChanged(object sender, EventArgs e)
        {
            ((ASPxGridView)sender).Selection.UnselectAll();
        }

        /// <summary>
        /// Keyed arguments (newruleid, refresh) are looked up first. The plain strings
        /// showFilterRow and hideFilterRow are compared against the whole parameter text after
        /// that.
        /// </summary>
        protected void grdRuleList_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
        {
            var args = CallbackHelper.GetParameters(e.Parameters);
            if (args.ContainsKey("newruleid"))
            {
                 ((ASPxGridView)sender).DataBind();
                 ((ASPxGridView)sender).Selection.UnselectAll();


                 // Stays 0 only as a starting value. If no row matches, the page index and
                 // selection are left as the rebind set them.
                 int newPageIndex = 0;

                 // The loop index is used as an absolute row index across the grid, which the page
                 // calculation below relies on.
                 for (int i = 0; i < ((ASPxGridView)sender).VisibleRowCount; i++)
                 {
                     // Rows without a RuleId are skipped. The value is compared as text because
                     // the argument arrives as a string.
                     if (((ASPxGridView)sender).GetRowValues(i, "RuleId") != null)
                     {
                         if (((ASPxGridView)sender).GetRowValues(i, "RuleId").ToString() == args["newruleid"].ToString())
                         {
                             // The page holding the new rule comes from integer division. Row 23
                             // with a page size of 10 is on page 2.
                             newPageIndex = i / ((ASPxGridView)sender).SettingsPager.PageSize;
                             ((ASPxGridView)sender).PageIndex = newPageIndex;
                             ((ASPxGridView)sender).Selection.SelectRow(i);

                             // Collapses the first pane of the composition splitter once the new
                             // rule has been found and selected.
                             this.compositionSplitter.Panes[0].Collapsed = true;
                             break;
                         }
                     }
                 }            
                 return;
            }

            if (args.ContainsKey("refresh"))
            {
                // Clears the form and session working state before re-querying, so no stale rule
                // stays open over a changed list.
                this.ClearCompositionFields();
                // Runs the rules data source query before the grid is rebound and its selection
                // cleared.
                this.dsRules.Select();
                ((ASPxGridView)sender).DataBind();
                ((ASPxGridView)sender).Selection.UnselectAll();
                return;
            }

            // The session flag keeps the filter-row choice across requests, and
            // grdRuleList_ProcessColumnAutoFilter applies it again during filtering.
            if (e.Parameters == "showFilterRow")
            {
                SessionCommon.ShowCompositionRuleListGridFilterRow = true;
                ((ASPxGridView)sender).Settings.ShowFilterRow = true;
                return;
            }
            else if (e.Parameters == "hideFilterRow")
            {
                SessionCommon.ShowCompositionRuleListGridFilterRow = false;
                ((ASPxGridView)sender).Settings.ShowFilterRow = false;
                return;
            }
        }

        /// <summary>
        /// Reapplies the stored filter-row flag each time a column filter is processed, so
        /// filtering does not change whether the filter row is shown.
        /// </summary>
        protected void grdRuleList_ProcessColumnAutoFilter(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewAutoFilterEventArgs e)
        {
            ((ASPxGridView)sender).Settings.ShowFilterRow = SessionCommon.ShowCompositionRuleListGridFilterRow;
        }

        /// <summary>
        /// Creates a composition from the name typed in the new-composition popup and makes it the
        /// active id. The client reads e.Result to choose its next step.
        /// </summary>
        protected void cbkNewComposition_Callback(object source, CallbackEventArgs e)
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                // Result codes: "0" is the default, "-1" means a duplicate name, "-2" means
                // invalid characters, and otherwise the new composition id is returned.
                e.Result = "0";

                // Trimmed before both checks, so surrounding spaces neither produce a distinct
                // name nor trip the character test.
                var ruleName = txtNewName.Text.Trim();
                var grdRuleList = FindRuleListGrid();
                if (grdRuleList != null)
                {
                    // Duplicate names are checked only against the rows the rule list grid
                    // currently holds. The comparison is exact and case-sensitive.
                    for (int i = 0; i < grdRuleList.VisibleRowCount; i++)
                    {
                        if (grdRuleList.GetRowValues(i, "RuleName").ToString() == ruleName)
                        {
                            e.Result = "-1";
                            return;
                        }
                    }
                }

                if (StringUtils.HasInvalidNameCharacters(ruleName))
                {
                    e.Result = "-2";
                    return;
                }

                // The name is passed to the constructor and also set as CompositionName.
                // SaveComposition gets true as its third argument here, and false when an existing
                // rule is saved.
                CompositionRule compRule = new CompositionRule(ruleName);
                compRule.CompositionName = ruleName;
                // The id returned by SaveComposition becomes the active id and is also sent back
                // as the callback result.
                SessionCommon.ActivecvId = compositionRuleManager.SaveComposition(compRule, SessionCommon.UserName, true);
                // ClearCompositionFields also nulls the session rule, so the form stays empty
                // until the new id is loaded by a later callback.
                this.ClearCompositionFields();
                e.Result = SessionCommon.ActivecvId.ToString();
            }
        }

        #region "Run composition popup"

        /// <summary>
        /// Validates the open form first. It then refuses to schedule when a composition worker
        /// with the same rule name is waiting or running, and otherwise asks
        /// SchedulerOnDemandService to start one.
        /// </summary>
        protected void cbkRunComposition_Callback(object source, CallbackEventArgs e)
        {
            // Result codes: "-1" means incomplete, "-2" means a run is already waiting, "-3" means
            // a run is in process, and "0" means the job was scheduled.
            if (!IsCompositionComplete())
            {
                e.Result = "-1";
                return;
            }

            lblRunMessage.Text = "";
            e.Result = "0";
            var args = CallbackHelper.GetParameters(e.Parameter);

            CompositionRule compRule;
            // The rule held in session is preferred. It is loaded by the posted id only when the
            // session holds none.
            if (SessionCommon.CompositionRule != null)
            {
                compRule = SessionCommon.CompositionRule;
            }
            else
            {
                // Falls back to the database copy keyed by the runcomp argument, which must be
                // numeric text.
                compRule = compositionRuleManager.GetCompositionRule(Convert.ToInt32(args["runcomp"]));
            }

            // Workers are looked up by rule name, and the waiting check runs before the in-process
            // check, so a rule in both states reports -2.
            if (WorkflowHelper.IsWorkerWaiting(WorkflowHelper.WorkerTypes.Composition, compRule.RuleName))
            {
                e.Result = "-2";
                return;
            }
            else if (WorkflowHelper.IsWorkerInProcess(WorkflowHelper.WorkerTypes.Composition, compRule.RuleName))
            {
                e.Result = "-3";
                return;
            }

            SchedulerOnDemandService schedulerOnDemandService = new SchedulerOnDemandService();
            // MasterRuleId and RuleName identify the composition to the worker, and the note typed
            // in the run popup is sent with it.
            schedulerOnDemandService.SetCompositionWorker(new SetCompositionWorkerRequest()
            {
                CompositionId = compRule.MasterRuleId,
                CompositionName = compRule.RuleName,
                CompositionNote = txtRunNote.Text
            });
            lblMessage.Text = "Composition Job Scheduled - view status in Dashboard";
            
            return;
        }
        #endregion

        /// <summary>
        /// Selects the two matching-quality combos from the rule, substituting the configured
        /// defaults for unset (0) values.
        /// </summary>
        private void LoadQualities(CompositionRule compRule)
        {
            // A quality of 0 means unset, and the default comes from appSettings. The value must
            // exist in the combo items, or the Index read throws.
            var defaultSourceMatchingQuality = compRule.DefaultSourceMatchingQuality == 0 ? ConfigurationManager.AppSettings[DEFAULT_SOURCE_QUALITY_KEY] : compRule.DefaultSourceMatchingQuality.ToString();
            var otherSourcesMatchingQuality = compRule.OtherSourcesMatchingQuality == 0 ? ConfigurationManager.AppSettings[OTHER_SOURCES_QUALITY_KEY] : compRule.OtherSourcesMatchingQuality.ToString();

            // Items are matched by their value text, so the appSettings entries must be written
            // exactly as the combo item values are.
            cboDefaultSourceQuality.SelectedIndex = cboDefaultSourceQuality.Items.FindByValue(defaultSourceMatchingQuality).Index;
            cboOtherSourcesQuality.SelectedIndex = cboOtherSourcesQuality.Items.FindByValue(otherSourcesMatchingQuality).Index;
        }

        #region "Rule Detail panel"

        /// <summary>
        /// Runs the base dirty-save handling first and then saves the form. The result is "0" even
        /// when the rule is incomplete and SaveCompositionToDatabase only keeps it in session.
        /// </summary>
        public override void cbkIsDirtySave_Callback(object source, CallbackEventArgs e)
        {
            base.cbkIsDirtySave_Callback(source, e);

            SaveCompositionToDatabase();
            e.Result = "0";
        }

        /// <summary>
        /// Each argument key selects one action for the detail panel. Most branches end by
        /// reloading the form from the database or the session copy, so the panel re-renders with
        /// current values.
        /// </summary>
        protected void cbpRuleDetail_CallBack(object source, CallbackEventArgsBase e)
        {

            // An empty parameter means a plain re-render with no action.
            if (e.Parameter.Length == 0)
            {
                return;
            }

            var args = CallbackHelper.GetParameters(e.Parameter);
            // Editors are re-enabled on each callback. The default data store is enabled only
            // while the focus text contains LDM, the same test IsCompositionComplete uses for its
            // mandatory fields.
            cboFocus.ClientEnabled = true;
            cboDefaultDS.ClientEnabled = cboFocus.Text.Contains("LDM");
            cboRefDataSource.ClientEnabled = true;

            if (args.ContainsKey("selectedRule"))
            {
                var grdRuleList = FindRuleListGrid();
                if (grdRuleList != null)
                {
                    // Reads the RuleId of every ticked row. Grid columns are then cleared because
                    // they are rebuilt from the session table.
                    var selectedRuleIdList = grdRuleList.GetSelectedFieldValues("RuleId");
                    this.grdComposition.Columns.Clear();

                    // When several rules are ticked, the last selected id is the one opened.
                    var compId = Convert.ToInt32(selectedRuleIdList[selectedRuleIdList.Count - 1]);
                    SessionCommon.ActivecvId = compId;

                    // Clearing before loading also nulls the session rule, previewer and grid
                    // table, so the load starts from the database copy.
                    ClearCompositionFields();
                    LoadCompositionControls(compId, false);
                    // Clearing the cached preview forces it to be rebuilt for the newly selected
                    // composition.
                    SessionCommon.CompositionPreview = null;

                    //if we tick a composition and there are no columns selected, expand the bottom pane
                    if (grdComposition.VisibleRowCount == 0)
                    {
                        this.RHSHorizSplitter.Panes[0].Collapsed = false;
                    }
                    else
                    {
                        this.RHSHorizSplitter.Panes[0].Collapsed = true;
                    }
                }
            }
            else if (args.ContainsKey("selectnewrule"))
            {
                // Opens a rule by the id the client sends, usually one just created. The bottom
                // pane is expanded without the column-count test that selectedRule applies.
                var compId = Convert.ToInt32(args["selectnewrule"]);
                SessionCommon.ActivecvId = compId;
                ClearCompositionFields();
                this.RHSHorizSplitter.Panes[0].Collapsed = false;
                LoadCompositionControls(compId, false);
                this.txtMemo.Focus();
            }
            else if (args.ContainsKey("reloadFromMemory"))
            {
                // Form values are copied into the session rule first, and the form is then
                // reloaded from that copy (fromSession true). Unsaved edits survive, and dependent
                // lists such as scope are rebound.
                SaveCompositionIntoSession();
                LoadCompositionControls((long)SessionCommon.ActivecvId, true);
                this.txtMemo.Focus();
            }
            else if (args.ContainsKey("save"))
            {
                // SaveCompositionToDatabase already reloads the config editors.
                // LoadCompositionGrid then rebuilds the column grid from the session rule.
                SaveCompositionToDatabase();
                LoadCompositionGrid();
            }
            else if (args.ContainsKey("remove"))
            {
                var grdRuleList = FindRuleListGrid();
                if (grdRuleList != null)
                {
                    // Every ticked rule is deleted, not only the one open in the form, and the
                    // form is cleared afterwards.
                    var RuleIdList = grdRuleList.GetSelectedFieldValues("RuleId");
                    for (int i = 0; i < RuleIdList.Count; i++)
                    {
                        this.compositionRuleManager.DeleteComposition(Convert.ToInt32(RuleIdList[i]));
                    }
                    ClearCompositionFields();
                }
            }
            else if (args.ContainsKey("runcomp"))
            {
                // Reloads from the session copy rather than the database, so the editors and grid
                // reflect the rule as it was when the run was requested.
                LoadCompositionControls((long)SessionCommon.ActivecvId, true);
                LoadCompositionGrid();
            }
        }

        /// <summary>
        /// Resets every detail editor and validation mark, empties the column grid, and nulls all
        /// composition session state except ActivecvId and ActivecvName, which the callers set
        /// themselves.
        /// </summary>
        protected void ClearCompositionFields()
        {
            lblRuleId.Text = "";
            lblHeadLabel.Text = "";

            txtName.Text = "";
            txtMemo.Text = "";

            cboFocus.SelectedIndex = -1;
            cboRefDataSource.Text = "";

            // Scope is moved to its first item, and the next line blanks its visible text.
            cboScope.SelectedIndex = 0;
            cboScope.Text = "";
            cboDefaultDS.SelectedIndex = -1;
            cboDataSource.Text = "";

            cboDataSource.IsValid = true;
            cboFocus.IsValid = true;
            cboDefaultDS.IsValid = true;
            lblMessage.Text = string.Empty;

            cboDefaultSourceQuality.SelectedIndex = -1;
            cboOtherSourcesQuality.SelectedIndex = -1;

            // Columns and data source are both cleared before rebinding, so the grid renders empty
            // instead of keeping the previous rule's columns.
            this.grdComposition.Columns.Clear();
            this.grdComposition.DataSource = null;
            this.grdComposition.DataBind();

            SessionCommon.CompositionPreview = null;

            SessionCommon.CompositionRule = null;
            SessionCommon.CompositionPreviewer = null;
            SessionCommon.CompositionGridData = null;
            SessionCommon.CompositionGridFilter = null;
            SessionCommon.CompositionShowSampleData = false;
        }

        /// <summary>
        /// Save the data set in the form only into session
        /// </summary>
        protected void SaveCompositionIntoSession()
        {
            // Works on the session rule in place. It must already be loaded, or the first
            // assignment throws NullReferenceException.
            CompositionRule _Rule = SessionCommon.CompositionRule;
            _Rule.CompositionName = txtName.Text;
            _Rule.Notes = txtMemo.Text;

            // Store takes the combo's text, while LoadCompositionConfigControls later finds the
            // store by item value. Text and value must agree for the default data store to show
            // again.
            _Rule.Store = cboDefaultDS.Text;
            // With no focus selected, Focus and FocusAttributeGroup keep their previous values.
            if (cboFocus.SelectedIndex > -1)
            {
                // An entity focus clears the attribute group. A group focus stores the group and
                // derives Focus from the group's owning entity.
                if ((ObjectViewType)cboFocus.SelectedItem.GetValue("ObjectType") == ObjectViewType.Entity)
                {
                    _Rule.Focus = Convert.ToInt32(cboFocus.SelectedItem.Value.ToString());
                    _Rule.FocusAttributeGroup = 0;
                }
                else
                {
                    _Rule.FocusAttributeGroup = Convert.ToInt32(cboFocus.SelectedItem.Value.ToString());
                    _Rule.Focus = Convert.ToInt32(SessionCommon.DdlManagerInstance.Get<AttributeGroup>(Convert.ToInt64(_Rule.FocusAttributeGroup)).Entity.EntityID);
                }
            }

            // Empty text leaves the previously stored data sources unchanged.
            if (cboDataSource.Text.Length > 0)
                _Rule.DataSources = cboDataSource.Text.Split(';').ToList();

            // The scope list depends on the focus entity, so it is rebound before its selection is
            // read. No selection stores scope 0.
            dsScope.SelectParameters["entityname"].DefaultValue = GetFocusEntityFullName();
            // Rebinding can change the scope items, so SelectedItem is read from the freshly bound
            // list.
            this.cboScope.DataBind();

            if (cboScope.SelectedItem != null)
            {
                _Rule.Scope = Convert.ToInt64(cboScope.SelectedItem.Value);
            }
            else
            {
                _Rule.Scope = 0;
            }

            // Entities are rebuilt on each save, so empty reference-combo text results in an empty
            // list on the rule.
            List<long> entities = new List<long>();
            if (cboRefDataSource.Text.Length > 0)
            {
                // The list box sits inside the reference combo's template and is found by its ID.
                ASPxListBox listbox = (ASPxListBox)cboRefDataSource.FindControl("lstRefDataSource");
                foreach (ListEditItem item in listbox.SelectedItems)
                {
                    entities.Add(Convert.ToInt64(item.Value));
                }
            }
            _Rule.Entities = entities;

            // Both quality combos must have a selection here. A null SelectedItem throws.
            _Rule.DefaultSourceMatchingQuality = Convert.ToInt32(cboDefaultSourceQuality.SelectedItem.Value);
            _Rule.OtherSourcesMatchingQuality = Convert.ToInt32(cboOtherSourcesQuality.SelectedItem.Value);
        }

        /// <summary>
        ///  Save all the data on the form
        /// </summary>
        protected void SaveCompositionToDatabase()
        {
            // Runs first so the completeness check and the save both see the current form values.
            SaveCompositionIntoSession();
            // Incomplete rules are still kept in session, and the controls are reloaded either
            // way, so validation marks stay visible.
            if (IsCompositionComplete())
            {
                CompositionRuleManager Manager = new CompositionRuleManager();
                // Persists the session rule under the current user name. The false argument marks
                // an update, in contrast with the true used when a new composition is created.
                Manager.SaveComposition(SessionCommon.CompositionRule, SessionCommon.UserName, false);
                // Dropping the cached preview makes the preview tab rebuild from the saved rule.
                SessionCommon.CompositionPreview = null;
            }
            // Reloads the editors from the session rule whether or not it was saved, so validation
            // marks and lblMessage stay visible.
            LoadCompositionConfigControls(SessionCommon.CompositionRule);
        }

        #endregion

        #region "Design Composition panel"

        /// <summary>
        /// Handles the design panel's filter button and changes to the data source list. Any other
        /// argument leaves the panel as it is.
        /// </summary>
        protected void cbpDesignView_Callback(object source, CallbackEventArgsBase e)
        {
            var args = CallbackHelper.GetParameters(e.Parameter);
            //Filter button
            if (args.ContainsKey("Filter"))
            {
                // Cleared first, so an empty filter box removes any existing filter before the
                // grid is rebuilt.
                SessionCommon.CompositionGridFilter = null;
                if (grdComposition.Columns.Count > 0)
                {
                    // Columns[4] is ColumnName, and its header template carries the filter text
                    // box. This fails if the fixed column order changes.
                    ASPxTextBox filterText = grdComposition.FindHeaderTemplateControl(grdComposition.Columns[4], "txtColumnName") as ASPxTextBox;

                    if (filterText.Text.Length > 0)
                        SessionCommon.CompositionGridFilter = filterText.Text;

                    LoadCompositionGrid();
                }
                return;
            }

            //DataSource list has been altered
            if (args.ContainsKey("DataSourceListChanged"))
            {
                // The session rule must be loaded here, since its DataSources list is joined right
                // away.
                var comRule = SessionCommon.CompositionRule;

                // Joined the same way the combo shows the list, so a shorter combo text is taken
                // to mean that a source was removed.
                var oldDatasources = string.Join(";", comRule.DataSources.ToArray());

                //Datasource has been removed from list, remove columns that belong to it.
                if (cboDataSource.Text.Length < oldDatasources.Length)
                {
                    // Only input columns with entry text carry a data source part that can be
                    // tested against the list.
                    List<CompositionRuleColumn> todelete = comRule.Columns.Where(compCol => compCol.ColumnRuleEntry.Type == ParameterType.Input && !String.IsNullOrEmpty(compCol.ColumnRuleEntry.Text)).ToList();
                    foreach (var column in todelete)
                    {
                        string[] temp = column.ColumnRuleEntry.ToString().Split(new char[] { '.' });
                        string datasrc = temp[0]; //datastore may set as datasource

                        // LDM columns are always kept. Source columns whose data source is no
                        // longer named in the list are dropped.
                        if (datasrc != DataStoreEnumerator.LDM && !cboDataSource.Text.Contains(datasrc))
                            comRule.Columns.Remove(column);
                    }

                    // The pruned rule is stored before the reload so LoadCompositionGrid builds
                    // from it. The preview is dropped because its columns changed.
                    SessionCommon.CompositionRule = comRule;
                    LoadCompositionGrid();
                    SessionCommon.CompositionPreview = null;
                    // Copies the form, including the shortened data source list, into the session
                    // rule.
                    SaveCompositionIntoSession();
                }
            }
        }
        
        /// <summary>
        /// Central callback for the design grid. Apart from "new", it first copies the form into
        /// the session rule and reloads the editors, then handles one action key. Most actions edit
        /// SessionCommon.CompositionRule, rebuild the grid and null the cached preview.
        /// </summary>
        protected void cbkComposition_CallBack(object source, CallbackEventArgsBase e)
        {

            // Keys are looked up in a fixed order, so a request carrying several action keys runs
            // only the first one found.
            var args = CallbackHelper.GetParameters(e.Parameter);

            if (args.ContainsKey("new"))
            {
                ClearCompositionFields();
                return;
            }

            // Running this before every action means grid actions never lose form edits. It also
            // requires a session rule to exist at this point.
            SaveCompositionIntoSession();
            LoadCompositionConfigControls(SessionCommon.CompositionRule);

            //[SampleData]
            if (args.ContainsKey("SampleData"))
            {
                //Is CompRule complete to show sampleData??
                if (!IsCompositionComplete())
                {
                    // An incomplete rule still gets a grid rebuild, and IsCompositionComplete has
                    // already written the reason to lblMessage.
                    LoadCompositionGrid();
                    return;
                }
                else if (args.ContainsKey("Refresh"))
                {
                    // Refresh turns sample mode on and drops the cached previewer, so
                    // LoadCompositionGridAndData creates and runs a new one.
                    SessionCommon.CompositionShowSampleData = true;
                    var compRule = SessionCommon.CompositionRule;
                    SessionCommon.CompositionPreviewer = null;
                    LoadCompositionGrid();
                    SessionCommon.CompositionPreview = null;
                    return;
                }
                else if (args.ContainsKey("Show"))
                {
                    // Show keeps any cached previewer, so the sample shown is the one built
                    // earlier if it still exists.
                    SessionCommon.CompositionShowSampleData = true;
                    LoadCompositionGrid();
                    return;
                }
                else if (args.ContainsKey("Hide"))
                {
                    // Hide switches LoadCompositionGrid to the plain table with no sample columns.
                    SessionCommon.CompositionShowSampleData = false;
                    LoadCompositionGrid();
                    return;
                }
            }
            //Filter button
             else if (args.ContainsKey("Filter"))
            {
                SessionCommon.CompositionGridFilter = null;
                if (grdComposition.Columns.Count > 0)
                {
                    // Same filter lookup as the design-panel callback. It relies on ColumnName
                    // staying at column index 4.
                    ASPxTextBox filterText = grdComposition.FindHeaderTemplateControl(grdComposition.Columns[4], "txtColumnName") as ASPxTextBox;

                    if (filterText.Text.Length > 0)
                        SessionCommon.CompositionGridFilter = filterText.Text;

                    LoadCompositionGrid();
                }
                return;
            }

            //Pop up
            else if (args.ContainsKey("pop"))
            {

                // Opens a composition picked in a popup. Columns are cleared because the load
                // below recreates them from the database copy of the rule.
                this.grdComposition.Columns.Clear();

                var compId = Convert.ToInt32(args["cvID"]);
                SessionCommon.ActivecvId = compId;
                // Sample data is turned off, so the reopened rule is shown without sample columns.
                SessionCommon.CompositionShowSampleData = false;

                LoadCompositionControls(compId, false);
                SessionCommon.CompositionPreview = null;
            } 
            else if (args.ContainsKey("ShowDetail"))
            {
                // ShowDetail and RefreshCols both just rebuild the grid from the session rule and
                // drop the cached preview.
                var compRule = SessionCommon.CompositionRule;

                LoadCompositionGrid();
                SessionCommon.CompositionPreview = null;
            }
            else if (args.ContainsKey("RefreshCols"))
            {
                var compRule = SessionCommon.CompositionRule;
                LoadCompositionGrid();
                SessionCommon.CompositionPreview = null;
            }
            else if (args.ContainsKey("DirectDeleteCol"))
            {

                // DirectDeleteCol carries a ColumnOrder value, not a list index. An order that
                // matches no column leaves the rule unchanged.
                if (args["DirectDeleteCol"] == null)
                {
                    return;
                }

                //Delete from compRule
                var compRule = SessionCommon.CompositionRule;

                CompositionRuleColumn deleteCol = compRule.Columns.Where(col => col.ColumnOrder == Convert.ToInt32(args["DirectDeleteCol"])).FirstOrDefault();
                if (deleteCol != null)
                {
                    // Only the matching column is removed. The remaining columns keep their
                    // ColumnOrder values until the next grid load resyncs them.
                    compRule.Columns.Remove(deleteCol);
                    SessionCommon.CompositionRule = compRule;
                    LoadCompositionGrid();
                    SessionCommon.CompositionPreview = null;
                }

            }
            else if (args.ContainsKey("DefaultDatasourceChanged"))
            {
                CompositionRule compRule = SessionCommon.CompositionRule;

                // The combo's Value becomes the new store, and LDM columns are re-pointed at it
                // below.
                compRule.Store = cboDefaultDS.Value.ToString();

                // Only input entries can reference a store. Logic, list and fixed entries are left
                // as they are.
                List<CompositionRuleColumn> todelete = compRule.Columns.Where(compCol => compCol.ColumnRuleEntry.Type == ParameterType.Input).ToList();
                foreach (var column in todelete)
                {
                    if (!String.IsNullOrEmpty(column.ColumnRuleEntry.Text))
                    {

                        // The text is expected to have at least four dot-separated parts, since
                        // parts 2 and 3 are reused in the rewritten path.
                        string[] temp = column.ColumnRuleEntry.ToString().Split(new char[] { '.' });
                        string datastore = temp[0];

                        if (datastore == DataStoreEnumerator.LDM)
                        {
                            column.DataSource = compRule.Store.ToString().Trim();
                            column.DataStore = DataStoreEnumerator.LDM;
                            // Only the data source part of an LDM path is replaced, and the group
                            // and attribute are kept. "ldm.A.G.7" with new default B becomes
                            // "ldm.B.G.7". The cached label is cleared so it is looked up again.
                            column.ColumnRuleEntry.Text = string.Format("ldm.{0}.{1}.{2}", cboDefaultDS.Value.ToString(), temp[2], temp[3]);
                            column.AttributeLabel = null;
                        }

                    }
                }

                //add new selected datasource as datasource
                if (!cboDataSource.Text.Contains(compRule.Store))
                {
                    // When the store is missing from the combo text, it is appended to the rule's
                    // list and the combo is rewritten in its ';'-joined form.
                    compRule.DataSources.Add(compRule.Store);
                    cboDataSource.Text = string.Join(";", compRule.DataSources.ToArray());
                }


                // Stored back before the rebuild so LoadCompositionGrid reads the re-pointed
                // columns.
                SessionCommon.CompositionRule = compRule;

                LoadCompositionGrid();
                SessionCommon.CompositionPreview = null;

            }
            else if (args.ContainsKey("AddColumn"))
            {
                //Update the rule with a new explicit column
                if (args["AddColumn"] == null || args["AddColumn"] == "")
                {
                    return;
                }

                // The number of blank columns requested by the popup. A count of 0 or less adds
                // none, but the grid is still rebound.
                var colNos = Convert.ToInt32(args["AddColumn"]);

                var compRule = SessionCommon.CompositionRule;

                // The session grid table must already exist, because rows are appended to it
                // directly.
                var tabContents = SessionCommon.CompositionGridData;

                // Add as many new columns as requested from pop-up
                for (int colNo = 0; colNo < colNos; colNo++)
                {
                    CompositionRuleColumn newRuleColumn = new CompositionRuleColumn();
                    // Names and orders follow the current count. With 3 columns the next one is
                    // "New Col:4" with ColumnOrder 4.
                    newRuleColumn.Name = "New Col:" + (compRule.Columns.Count + 1);
                    // GetUniqueAttributeName receives the whole rule along with the new name, so
                    // the generated attribute name is worked out against the rule's current
                    // columns.
                    newRuleColumn.CompositionAttributeName = compositionRuleManager.GetUniqueAttributeName(newRuleColumn.Name, 0, compRule);
                    newRuleColumn.ColumnOrder = compRule.Columns.Count + 1;
                    compRule.Columns.Add(newRuleColumn);

                    // The row is appended to the session grid table directly, so the grid is
                    // rebound instead of rebuilt from the rule.
                    DataRow row = tabContents.NewRow();
                    row["Position"] = newRuleColumn.ColumnOrder;
                    row["ColumnName"] = newRuleColumn.Name;
                    row["Rule"] = "";
                    tabContents.Rows.Add(row);
                }

                SessionCommon.CompositionRule = compRule;
                // The table is written back even though it was changed in place, keeping the
                // session slot pointing at the edited copy.
                SessionCommon.CompositionGridData = tabContents;
                BindCompositionGrid();
                SetupCompositionGridView();
                // Called for its side effects on validation marks and lblMessage. The returned
                // value is not used.
                IsCompositionComplete();

                SessionCommon.CompositionPreview = null;

                // Moves to the last page so the newly added columns are in view.
                grdComposition.PageIndex = grdComposition.PageCount - 1;

            }
            else if (args.ContainsKey("CopyColumn"))
            {
                //Update the rule with a new explicit column
                if (args["CopyColumn"] == null)
                {
                    return;
                }

                // CopyColumnNo is the zero-based list index of the column to copy. CopyColumn
                // carries the composition id used when no rule is in session.
                int colNo = Convert.ToInt32(args["CopyColumnNo"]);

                CompositionRule compRule;

                if (SessionCommon.CompositionRule != null)
                {
                    compRule = SessionCommon.CompositionRule;
                }
                else
                {

                    compRule = compositionRuleManager.GetCompositionRule(Convert.ToInt32(args["CopyColumn"]));
                    SessionCommon.CompositionRule = compRule;
                }

                // The source column is read before the orders change, so colNo refers to the list
                // position the user picked.
                CompositionRuleColumn ruleColumn = compRule.Columns[colNo];

                var position = 0;
                // Orders below colNo stay equal to their list index, and the rest move up by one,
                // which frees the slot colNo for the copy.
                foreach (var compCol in compRule.Columns)
                {
                    if (position < colNo)
                    {
                        compCol.ColumnOrder = position;
                    }
                    else
                        compCol.ColumnOrder = position + 1;
                    position = position + 1;
                }

                // With three columns and colNo 1, the loop gives orders 0, 2 and 3, and the copy
                // below takes order 1. The copy is added at the end of the list and takes its
                // place by order.
                CompositionRuleColumn newRuleColumn = new CompositionRuleColumn();
                newRuleColumn.ColumnRuleEntry = new RuleEntry();
                newRuleColumn.ColumnRuleEntry.RuleId = ruleColumn.ColumnRuleEntry.RuleId;
                newRuleColumn.ColumnRuleEntry.Text = ruleColumn.ColumnRuleEntry.Text;
                newRuleColumn.ColumnRuleEntry.Type = ruleColumn.ColumnRuleEntry.Type;
                newRuleColumn.ColumnRuleEntry.ExecuteByRuleName = ruleColumn.ColumnRuleEntry.ExecuteByRuleName;
                // Parameters go through CloneParameters instead of the copy sharing the original's
                // parameter object. The other fields are copied field by field.
                newRuleColumn.ColumnRuleEntry.Parameters = ruleColumn.ColumnRuleEntry.Parameters.CloneParameters();
                newRuleColumn.DataSource = ruleColumn.DataSource;
                newRuleColumn.DataStore = ruleColumn.DataStore;
                newRuleColumn.AttributeLabel = ruleColumn.AttributeLabel;
                // The copy's name appends "Col:" and the index, so "Price" copied at index 1
                // becomes "PriceCol:1".
                newRuleColumn.Name = ruleColumn.Name + "Col:" + colNo;
                newRuleColumn.CompositionAttributeName = compositionRuleManager.GetUniqueAttributeName(newRuleColumn.Name, 0, compRule);
                newRuleColumn.ColumnOrder = colNo;
                compRule.Columns.Add(newRuleColumn);
                SessionCommon.CompositionRule = compRule;
                LoadCompositionGrid();
                SessionCommon.CompositionPreview = null;
            }
            else if (args.ContainsKey("RemoveRule"))
            {

                // Clears the rule attached to a column matched by ColumnOrder while keeping the
                // column itself. Both RemoveRule and cvID must be posted.
                if (args["RemoveRule"] == null || args["cvID"] == null)
                {
                    return;
                }

                var compDetailId = Convert.ToInt32(args["RemoveRule"]);
                var compId = Convert.ToInt32(args["cvID"]);

                var compRule = SessionCommon.CompositionRule;
                CompositionRuleColumn ruleDetail = compRule.Columns.Where(col => col.ColumnOrder == compDetailId).FirstOrDefault();
                if (ruleDetail != null)
                {
                    // A fresh empty RuleEntry replaces the old one, so the column shows the "<add
                    // data>" prompt after the rebuild.
                    ruleDetail.ColumnRuleEntry = new RuleEntry();
                    SessionCommon.CompositionRule = compRule;
                    LoadCompositionGrid();
                    SessionCommon.CompositionPreview = null;
                }

            }
            else if (args.ContainsKey("cvID") && args.ContainsKey("cvdetailID"))
            {
                // Any edit through this path invalidates the preview, including one that returns
                // early below.
                SessionCommon.CompositionPreview = null;

                //If no ID is passed, return null and renders nothing
                if ((args["cvID"] ?? "") == "" || (args["cvdetailID"] ?? "") == "")
                {
                    return;
                }

                // cvdetailID is the grid Position that the client scripts built in
                // grdComposition_HtmlDataCellPrepared send back.
                var compDetailId = Convert.ToInt32(args["cvdetailID"].ToString());
                var compId = Convert.ToInt32(args["cvID"].ToString());

                CompositionRule compRule;

                if (SessionCommon.CompositionRule != null)
                {
                    compRule = SessionCommon.CompositionRule;
                }
                else
                {
                    // Falls back to the database copy when no rule is in session, and caches it
                    // there for the edits below.
                    compRule = compositionRuleManager.GetCompositionRule(compId);
                    SessionCommon.CompositionRule = compRule;
                }

                // cvdetailID is the 1-based grid Position, so the column list is indexed at
                // Position - 1. This assumes the list is sorted by ColumnOrder.
                CompositionRuleColumn ruleColumn = compRule.Columns[compDetailId - 1];

                //Since the rule detail columns are basically operated by way of a few other callbacks, this is the best place
                //to gobble up the parse arguments and create the entries.

                //Renaming of Column
                if (args.ContainsKey("ColName"))
                {
                    // A rename is refused when another column (a different ColumnOrder) already
                    // has that name. The cell is then cleared and marked invalid.
                    CompositionRuleColumn ruleDetails = compRule.Columns.Find(col => col.Name == args["ColName"].ToString() && col.ColumnOrder != compDetailId);
                    if (ruleDetails != null)
                    {
                        // The grid is rebuilt before the cell is marked, because marking works on
                        // the freshly created template controls.
                        LoadCompositionGrid();
                        lblMessage.Text = "Column name not allowed, duplicate found.";
                        lblMessage.ForeColor = System.Drawing.Color.Red;

                        GridViewDataTextColumn col0 = grdComposition.Columns["ColumnName"] as GridViewDataTextColumn;
                        ASPxTextBox inputColName = grdComposition.FindRowCellTemplateControl(compDetailId - 1, col0, "ColumnName") as ASPxTextBox;
                        inputColName.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                        inputColName.ValidationSettings.ErrorText = "";
                        inputColName.ValidationSettings.Display = Display.Dynamic;
                        inputColName.IsValid = false;
                        inputColName.Text = "";
                        inputColName.Focus();
                        
                        return;
                    }
                    else
                    {
                        // Only Name changes here. CompositionAttributeName keeps the value
                        // generated when the column was created.
                        ruleColumn.Name = args["ColName"].ToString();
                        SessionCommon.CompositionRule = compRule;

                        //Also update the gridview
                        DataTable tabColData = SessionCommon.CompositionGridData;
                        // The session grid table is updated in place, so only a rebind is needed
                        // instead of a full reload.
                        tabColData.Rows[compDetailId - 1]["ColumnName"] = args["ColName"].ToString();
                        SessionCommon.CompositionGridData = tabColData;

                        BindCompositionGrid();
                        SetupCompositionGridView();
                        return;
                    }
                }

                //Update All Columns
                if (args.ContainsKey("defaultcol"))
                {
                    // Clearing IsPartOfRecordName on every other column and toggling this one
                    // keeps at most one primary column.
                    List<CompositionRuleColumn> compCol = compRule.Columns.Where(col => col.ColumnOrder != Convert.ToInt32(args["defaultcol"])).ToList();
                    foreach (CompositionRuleColumn lb in compCol)
                    {
                        lb.IsPartOfRecordName = false;
                    }

                    // Toggling means a second request for the same column unsets it, leaving no
                    // primary column, which IsCompositionComplete rejects while the rule has
                    // columns.
                    ruleColumn.IsPartOfRecordName = !ruleColumn.IsPartOfRecordName;

                    SessionCommon.CompositionRule = compRule;
                    LoadCompositionGrid();
                    return;
                }
                else if (args.ContainsKey("rulescope") && args["rulescope"] == "conditional")
                {
                    //Lookup the rule for the id
                    LogicEngineAdmin logicAdmin = new LogicEngineAdmin(ConnectionString);
                    LogicRule rule = logicAdmin.GetRuleByAlternateId(Convert.ToInt32(args["subruleid"]));
                    var conditionalRule = new ConditionalRule(rule);

                    RuleEntry ruleEntry = new RuleEntry();
                    ruleEntry.RuleId = conditionalRule.AlternateId;
                    ruleEntry.Text = conditionalRule.BaseRule.Label;
                    ruleEntry.Type = ParameterType.Logic;
                    ruleColumn.ColumnRuleEntry = ruleEntry;

                }
                else if (args.ContainsKey("rulescope") && args["rulescope"] == "script")
                {
                    // A script entry is stored exactly as posted, taking its id from subruleid and
                    // its text from subrulevalue.
                    RuleEntry ruleEntry = new RuleEntry();
                    ruleEntry.RuleId = Convert.ToInt32(args["subruleid"]);
                    ruleEntry.Text = args["subrulevalue"];
                    ruleEntry.Type = ParameterType.Logic;
                    ruleColumn.ColumnRuleEntry = ruleEntry;
                }
                else if (args.ContainsKey("rulescope") && args["rulescope"] == "simple" && SessionCommon.SimpleRuleEntry != null)
                {
                    // Type "R" takes the entry prepared in session as is. The other types build an
                    // entry from the posted id and value.
                    if (args["subruletype"].ToString() == "R")
                    {
                        ruleColumn.ColumnRuleEntry = SessionCommon.SimpleRuleEntry;
                    }
                    else
                    {
                        // Attribute, List and Fixed map to Input, InputValueList and InputValue.
                        // Any other type keeps Input.
                        ParameterType ruleEntryType = ParameterType.Input;
                        switch (args["subruletype"])
                        {
                            case SimpleRuleTypeEnumerator.Attribute:
                                ruleEntryType = ParameterType.Input;
                                if (args["subruletype"] == SimpleRuleTypeEnumerator.AttributeLabel)
                                {
                                    ruleEntryType = ParameterType.AttributeName;
                                }

                                // A changed attribute drops the cached sample previewer, so the
                                // next sample view composes a new record.
                                SessionCommon.CompositionPreviewer = null;
                                break;
                            case SimpleRuleTypeEnumerator.List:
                                ruleEntryType = ParameterType.InputValueList;
                                break;
                            case SimpleRuleTypeEnumerator.Fixed:
                                ruleEntryType = ParameterType.InputValue;
                                break;
                            default:
                                break;
                        }
                        // The column itself is passed in and its return value is not kept, so the
                        // entry is applied to ruleColumn by this call.
                        CompositionHelper.GetRuleEntry(ruleColumn, Convert.ToInt32(args["subruleid"]), args["subrulevalue"], ruleEntryType);
                        // Cleared so the next grid load looks the label up again from the new
                        // entry text.
                        ruleColumn.AttributeLabel = null;
                    }
                    // The prepared entry is used once and then removed from session.
                    SessionCommon.SimpleRuleEntry = null;
                }

                // Columns without an entry stop here, and no grid rebuild happens in that case.
                if (ruleColumn.ColumnRuleEntry == null)
                    return;

                // Input entries with text are normalised into ldm.{source}.{group}.{attr} or
                // {source}.source.{group}.{attr} form before the grid reload. Other entry types
                // only take a posted column data source.
                if (ruleColumn.ColumnRuleEntry.Type == ParameterType.Input)
                {
                    if ((ruleColumn.ColumnRuleEntry.Text ?? "") != "")
                    {

                        // The posted value needs at least three dot-separated parts, because index
                        // 2 is read as the group.
                        string[] t2 = args["subrulevalue"].Split(new char[] { '.' });
                        // The stored entry text has four dot-separated parts (store or source,
                        // data source, group, attribute id). The group is taken from the posted
                        // subrulevalue and the attribute id from the entry.
                        string[] t1 = ruleColumn.ColumnRuleEntry.ToString().Split(new char[] { '.' });
                        string attrGroup = t2[2];
                        string attrId = t1[3];

                        string datasrc = t1[0];
                        // An LDM entry takes the posted column data source when there is one and
                        // the rule's store otherwise. "ldm.A.G.7" with ColDataSource B becomes
                        // "ldm.B.G.7".
                        if (datasrc == DataStoreEnumerator.LDM)
                        {
                            if (args.ContainsKey("ColDataSource") && (args["ColDataSource"] ?? "") != "")
                            {
                                ruleColumn.DataSource = args["ColDataSource"].ToString().Trim();
                                ruleColumn.ColumnRuleEntry.Text = string.Format("ldm.{0}.{1}.{2}", args["ColDataSource"], t1[2], t1[3]);
                                ruleColumn.DataStore = DataStoreEnumerator.LDM;
                            }
                            else
                            {
                                ruleColumn.DataSource = compRule.Store.ToString().Trim();
                                ruleColumn.ColumnRuleEntry.Text = string.Format("ldm.{0}.{1}.{2}", compRule.Store, t1[2], t1[3]);
                                ruleColumn.DataStore = DataStoreEnumerator.LDM;
                            }
                            // Unlike the source branch, the LDM branch looks the full label up
                            // right away instead of leaving it for the grid load.
                            ruleColumn.AttributeLabel = MetadataHelper.GetFullAttributeLabel(ruleColumn.ColumnRuleEntry.Text);
                        }
                        else
                        {
                            // Source entries take their data source from ColDataStore when it is
                            // posted, or else from the first of exactly four regex matches in the
                            // current text. Otherwise the column's DataSource stays as it was.
                            if (args.ContainsKey("ColDataSource") && (args["ColDataSource"] ?? "") != ""
                                && (args.ContainsKey("ColDataStore") || _attributeRegEx.IsMatch(ruleColumn.ColumnRuleEntry.Text)))
                            {
                                var dsources = _attributeRegEx.Matches(ruleColumn.ColumnRuleEntry.Text);

                                if (args.ContainsKey("ColDataStore"))
                                    ruleColumn.DataSource = args["ColDataStore"].ToString().Trim();
                                else if (dsources.Count == 4)
                                {
                                    System.Text.RegularExpressions.Match regsrc = dsources.Cast<System.Text.RegularExpressions.Match>().FirstOrDefault();
                                    if (regsrc != null && regsrc.Groups.Count > 0)
                                    {
                                        ruleColumn.DataSource = regsrc.Groups[0].Value;
                                    }
                                }

                                // Source-bound entries take the form
                                // "{dataSource}.source.{group}.{attributeId}".
                                ruleColumn.ColumnRuleEntry.Text = string.Format("{0}.source.{1}.{2}", ruleColumn.DataSource, attrGroup, attrId);
                                // The column is marked as source-bound, and its cached label is
                                // cleared so the grid load fetches it again.
                                ruleColumn.DataStore = DataStoreEnumerator.Source;
                                ruleColumn.AttributeLabel = null;

                                // A data source used by a column is added to the rule's list if it
                                // is missing. Contains is a substring test on the joined text.
                                if (!cboDataSource.Text.Contains(args["ColDataSource"].ToString()))
                                {
                                    compRule.DataSources.Add(args["ColDataSource"].ToString());
                                    cboDataSource.Text = string.Join(";", compRule.DataSources.ToArray());
                                }
                            }
                            else
                            {
                                // Without a posted data source, the column keeps its own source
                                // part but the text is rebuilt with the rule's store.
                                // "S1.source.G.7" with store D and posted group G becomes
                                // "D.source.G.7".
                                ruleColumn.DataSource = datasrc.Trim();
                                ruleColumn.ColumnRuleEntry.Text = string.Format("{0}.source.{1}.{2}", compRule.Store, attrGroup, attrId);
                                ruleColumn.DataStore = DataStoreEnumerator.Source;
                                ruleColumn.AttributeLabel = null;

                                if (!cboDataSource.Text.Contains(compRule.Store))
                                {
                                    compRule.DataSources.Add(compRule.Store);
                                    cboDataSource.Text = string.Join(";", compRule.DataSources.ToArray());
                                }
                            }
                        }
                        // Both the LDM and source branches finish here with one store and rebuild.
                        SessionCommon.CompositionRule = compRule;
                        LoadCompositionGrid();
                        return;
                    }
                }
                else
                {
                    // Non-input entries only take a posted column data source. An empty or missing
                    // value falls through to a plain reload.
                    if (args.ContainsKey("ColDataSource"))
                    {
                        if ((args["ColDataSource"] ?? "") != "")
                        {
                            ruleColumn.DataSource = args["ColDataSource"].ToString().Trim();
                            SessionCommon.CompositionRule = compRule;
                            LoadCompositionGrid();
                            return;
                        }
                    }

                    SessionCommon.CompositionRule = compRule;
                    LoadCompositionGrid();
                }
            }
        }

        /// <summary>
        /// Sets ActivecvId and lblRuleId, picks the rule from the database or session, then fills
        /// the editors and rebuilds the grid. Both of those steps read the session rule set here.
        /// </summary>
        protected void LoadCompositionControls(long cvID, bool fromSession)
        {
            // Id 0 clears the form and leaves session state unchanged.
            if (cvID == 0)
            {
                // Blanks the same editors as ClearCompositionFields but leaves the grid and all
                // session state untouched.
                lblRuleId.Text = "";
                lblHeadLabel.Text = "";

                txtName.Text = "";
                txtMemo.Text = "";

                cboFocus.SelectedIndex = -1;
                cboRefDataSource.Text = "";

                cboScope.SelectedIndex = 0;
                cboScope.Text = "";
                cboDefaultDS.SelectedIndex = -1;
                cboDataSource.Text = "";

                cboDataSource.IsValid = true;
                cboFocus.IsValid = true;
                cboDefaultDS.IsValid = true;
                lblMessage.Text = string.Empty;

                cboDefaultSourceQuality.SelectedIndex = -1;
                cboOtherSourcesQuality.SelectedIndex = -1;

                return;
            }

            // Validation marks and messages from a previously open rule are reset before the new
            // one is shown.
            cboDataSource.IsValid = true;
            cboFocus.IsValid = true;
            cboDefaultDS.IsValid = true;
            lblMessage.Text = string.Empty;

            // Set before the editors are filled, because LoadCompositionConfigControls reads
            // lblRuleId's text from ActivecvId.
            SessionCommon.ActivecvId = cvID;

            lblRuleId.Text = cvID.ToString();

            CompositionRule compRule;
            // fromSession keeps unsaved edits held in session instead of reloading the rule from
            // the database.
            if (!fromSession)
            {
                // Loads a fresh copy and replaces the session rule, discarding any unsaved edits
                // held there.
                compRule = compositionRuleManager.GetCompositionRule((int)cvID);
                SessionCommon.CompositionRule = compRule;
            }
            else
            {
                compRule = SessionCommon.CompositionRule;
            }

            LoadCompositionConfigControls(compRule);
            LoadCompositionGrid();
        }

        /// <summary>
        /// Copies a rule into the editors. Focus is bound and selected before scope, because the
        /// scope data source is filtered by the focus entity's full name.
        /// </summary>
        private void LoadCompositionConfigControls(CompositionRule compRule)
        {
            // Uses the session id rather than a value on the rule, so ActivecvId must be set
            // before this runs.
            lblRuleId.Text = SessionCommon.ActivecvId.ToString();
            lblHeadLabel.Text = compRule.CompositionName;

            txtName.Text = compRule.CompositionName;
            txtMemo.Text = compRule.Notes;

            //Select the focus
            cboFocus.DataBind();
            // The focus list holds attribute group ids as well as entity ids. A set
            // FocusAttributeGroup takes precedence over Focus.
            ListEditItem focusItems = cboFocus.Items.FindByValue(Convert.ToInt64(compRule.FocusAttributeGroup == 0 ? compRule.Focus : compRule.FocusAttributeGroup));
            // A focus value missing from the list leaves nothing selected, and
            // IsCompositionComplete then flags the focus as invalid.
            cboFocus.SelectedIndex = focusItems != null ? focusItems.Index : -1;

            // The scope query parameter follows the focus just selected, so the scope list matches
            // that entity.
            dsScope.SelectParameters["entityname"].DefaultValue = GetFocusEntityFullName();

            // Text is blanked after binding, and the scope selection below then sets the shown
            // item.
            cboScope.DataBind();
            cboScope.Text = "";

            // An unknown or missing scope falls back to the first list item.
            if (cboScope.Items.FindByValue((int)compRule.Scope) != null)
            {
                // The long scope is cast to int to match the item values. The same item is looked
                // up twice, once for the test and once here.
                cboScope.SelectedIndex = cboScope.Items.FindByValue((int)compRule.Scope).Index;
            }
            else
            {
                cboScope.SelectedIndex = 0;
            }

            //Set the default datastore
            ListEditItem items = cboDefaultDS.Items.FindByValue(compRule.Store.ToString());
            // Store is matched by item value. No match clears the default data store selection.
            if (items != null)
            {
                cboDefaultDS.SelectedIndex = items.Index;
            }
            else
            {
                cboDefaultDS.SelectedIndex = -1;
            }

            // Written in the same ';'-joined form that SaveCompositionIntoSession splits, so "A;B"
            // round-trips as two sources.
            cboDataSource.Text = string.Join(";", compRule.DataSources.ToArray());

            //DropDown
            List<string> selected = new List<string>();
            // The entity list box is the template child of the reference combo, the same one read
            // when the form is saved.
            ASPxListBox entitylistbox = (ASPxListBox)cboRefDataSource.FindControl("lstRefDataSource");
            entitylistbox.SelectedIndex = -1;
            // Ids stored on the rule but missing from the list box are skipped silently and drop
            // out on the next save.
            if (compRule.Entities.Count > 0)
            {
                foreach (long temp in compRule.Entities)
                {
                    // Entity ids are looked up as Int32, matching the list box item values.
                    var item = entitylistbox.Items.FindByValue(Convert.ToInt32(temp));
                    if (item != null)
                    {
                        item.Selected = true;
                        selected.Add(item.Text);
                    }
                }
            }
            // The combo text lists the ticked items' texts joined by ';'.
            // SaveCompositionIntoSession reads the list box only when this text is non-empty.
            cboRefDataSource.Text = string.Join(";", selected.ToArray());

            LoadQualities(compRule);
        }

        /// <summary>
        /// Shows Hide and Refresh in sample mode and Show otherwise. LoadCompositionGrid does the
        /// same toggle, while this method serves paths that only rebind.
        /// </summary>
        private void SetupCompositionGridView()
        {
            if (SessionCommon.CompositionShowSampleData)
            {
                ASPxButton btnShowSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnShowSampleData");
                ASPxButton btnHideSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnHideSampleData");
                ASPxButton btnRefreshSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnRefreshSampleData");

                btnShowSample.Visible = false;
                btnHideSample.Visible = true;
                btnRefreshSample.Visible = true;
            }
            else
            {
                ASPxButton btnHideSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnHideSampleData");
                ASPxButton btnShowSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnShowSampleData");
                ASPxButton btnRefreshSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnRefreshSampleData");

                btnHideSample.Visible = false;
                btnShowSample.Visible = true;
                btnRefreshSample.Visible = false;
            }
        }

        /// <summary>
        /// Rebinds the scope list for the current focus without touching the rule. A previous
        /// selection is not restored.
        /// </summary>
        protected void cbpScopeRefresh_CallBack(object source, CallbackEventArgsBase e)
        {
            ASPxComboBox scope = cboScope;
            dsScope.SelectParameters["entityname"].DefaultValue = GetFocusEntityFullName();
            scope.DataBind();
        }
        #endregion

        /// <summary>
        /// Returns the focus entity's full name, resolving a selected attribute group to its owning
        /// entity. With no focus it returns an empty string, which the scope data source then
        /// receives.
        /// </summary>
        protected string GetFocusEntityFullName()
        {
            if (cboFocus.SelectedIndex == -1) return string.Empty;

            if ((ObjectViewType)cboFocus.SelectedItem.GetValue("ObjectType") == ObjectViewType.Entity)
                return cboFocus.SelectedItem.GetValue("ObjectFullName").ToString();
            else
                return SessionCommon.DdlManagerInstance.Get<AttributeGroup>(Convert.ToInt64(cboFocus.SelectedItem.Value)).Entity.FullName;
        }


        protected bool IsCompositionComplete()
        {
            // Cleared first, so a stale message never survives a successful check.
            lblMessage.Text = "";

            // lblRuleId is empty after ClearCompositionFields or a load with id 0, which is how
            // the form knows no rule is open.
            if (lblRuleId.Text == "")
            {
                lblMessage.Text = "Select or create composition before saving";
                return false;
            }

            // The name in the form is checked with the same rule cbkNewComposition applies to new
            // names.
            if (StringUtils.HasInvalidNameCharacters(txtName.Text))
            {
                lblMessage.Text = "Rule name may not contain special characters";
                return false;
            }

            // valueSelected is true when nothing is chosen, so the focus is marked invalid in that
            // case.
            var valueSelected = cboFocus.SelectedIndex == -1;
            cboFocus.IsValid = !valueSelected;

            // LDM focuses also require at least one data source and a default data store. Other
            // focuses skip those checks.
            if (cboFocus.Text.Contains("LDM"))
            {
                // A data source list made only of spaces counts as empty.
                cboDataSource.IsValid = (cboDataSource.Text.Trim().Length > 0);
                var indexSelected = cboDefaultDS.SelectedIndex == -1;
                cboDefaultDS.IsValid = !indexSelected;
            }
            else
            {
                cboDataSource.IsValid = true;
                cboDefaultDS.IsValid = true;
            }



            // All three marks are set before this test, so every invalid editor shows its mark at
            // once.
            if (!cboDataSource.IsValid || !cboDefaultDS.IsValid || !cboFocus.IsValid)
            {
                lblMessage.Text = "Mandatory fields need completing";
                return false;
            }

            // The session rule is read here, so callers that copy the form into session first
            // check the latest columns.
            var comRule = SessionCommon.CompositionRule;
            // A primary column is required only once the rule has columns. An empty rule passes.
            if (comRule != null)
            {
                if (comRule.Columns.Count > 0)
                {
                    if (!comRule.Columns.Any(a => a.IsPartOfRecordName))
                    {
                        lblMessage.Text = "Primary column needs to be assigned";
                        return false;
                    }
                }
            }

            return true;
        }

        protected void popContextMenu_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
        }

        /// <summary>
        /// Picks the table with or without sample data by the session flag and then toggles the
        /// title buttons. Errors are logged and rethrown so the callback still fails.
        /// </summary>
        protected void LoadCompositionGrid()
        {
            try
            {
                if (SessionCommon.CompositionShowSampleData)
                {
                    this.LoadCompositionGridAndData();

                    //Change the buttons to show and hide
                    ASPxButton btnShowSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnShowSampleData");
                    ASPxButton btnHideSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnHideSampleData");
                    ASPxButton btnRefreshSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnRefreshSampleData");

                    btnShowSample.Visible = false;
                    btnHideSample.Visible = true;
                    btnRefreshSample.Visible = true;
                }
                else
                {
                    this.LoadCompositionGridNoData();

                    //Change the buttons to show and hide
                    ASPxButton btnHideSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnHideSampleData");
                    ASPxButton btnShowSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnShowSampleData");
                    ASPxButton btnRefreshSample = (ASPxButton)grdComposition.FindTitleTemplateControl("btnRefreshSampleData");

                    btnHideSample.Visible = false;
                    btnShowSample.Visible = true;
                    btnRefreshSample.Visible = false;

                }
            }
            catch (Exception e)
            {
                // Logged here because the callbacks that call this method do not log it
                // themselves, and the bare throw keeps the original stack trace.
                LoggingManager.LogGalveVoSystemError(e);
                throw;
            }

        }

        /// <summary>
        /// Builds the session grid table from the rule, one row per column with Position,
        /// ColumnName and a Rule cell. The three hidden columns stay empty in this mode.
        /// </summary>
        protected void LoadCompositionGridNoData()
        {
            this.grdComposition.Columns.Clear();
            CompositionRule compRule = SessionCommon.CompositionRule;

            DataTable tabData = new DataTable();


            // Column order matters. BindCompositionGrid adds grid columns by ordinal, and the
            // Filter callbacks reach ColumnName as grid column 4.
            var colDataStore = new DataColumn("DataStore");
            tabData.Columns.Add(colDataStore);
            var colDataSource = new DataColumn("DataSource");
            tabData.Columns.Add(colDataSource);
            var colTablename = new DataColumn("Entity");
            tabData.Columns.Add(colTablename);
            var colPosition = new DataColumn("Position");
            tabData.Columns.Add(colPosition);
            var colColumnName = new DataColumn("ColumnName");
            tabData.Columns.Add(colColumnName);
            var colRule = new DataColumn("Rule");
            tabData.Columns.Add(colRule);

            //DataSource LDM/Source etc...
            string dataSrc = "";

            // Columns are resynced before rows are built because later code indexes rows and
            // columns by ColumnOrder.
            compRule.Columns = Rules.ResyncColumns(compRule);

            // Collect rule information from meta data
            using (LoggingManager.LogGalveVoPerformance())
            {
                foreach (CompositionRuleColumn ruleDetail in compRule.Columns)
                {

                    RuleEntry re = ruleDetail.ColumnRuleEntry;
                    // Rows are added in compRule.Columns order, so a row's index follows the
                    // column list rather than its Position value.
                    DataRow row = tabData.NewRow();
                    row["Position"] = ruleDetail.ColumnOrder;
                    row["ColumnName"] = ruleDetail.Name;
                    row["Rule"] = "";

                    if (re.Type == ParameterType.Input)
                    {
                        // The full label is looked up once and cached on the column for later
                        // loads.
                        if (string.IsNullOrEmpty(ruleDetail.AttributeLabel))
                            ruleDetail.AttributeLabel = MetadataHelper.GetFullAttributeLabel(re.Text);

                        if (!string.IsNullOrEmpty(ruleDetail.AttributeLabel))
                        {
                            string[] temp = ruleDetail.AttributeLabel.Split(new char[] { '.' });

                            // An LDM label yields an [L] cell. Any other first part is shown with
                            // the entry text as an [S] cell.
                            if (temp[0] == DataStoreEnumerator.LDM)
                            {
                                dataSrc = temp[1];
                                dataSrc = DataStoreEnumerator.LDM;
                            }
                            else
                            {
                                dataSrc = temp[0];
                                dataSrc = DataStoreEnumerator.Source;
                            }

                            if (dataSrc == DataStoreEnumerator.LDM)
                            {
                                // Rule cells carry a prefix for their kind: [L] for LDM
                                // attributes, [S] for source attributes, [R] for logic rules. The
                                // "[R]." text is later used to colour the cell.
                                row["Rule"] = string.Format("[L].{0}", ruleDetail.AttributeLabel);
                            }
                            else
                            {
                                row["Rule"] = string.Format("[S].{0}", ruleDetail.ColumnRuleEntry.Text);
                            }
                        }
                    }
                    else if (re.Type == ParameterType.Logic)
                    {
                        //if there is a rule set then add it else leave the string empty
                        if (ruleDetail.ColumnRuleEntry.Text.Length > 0)
                        {
                            row["Rule"] = "[R]." + ruleDetail.ColumnRuleEntry.Text;
                        }
                    }
                    else if (re.Type == ParameterType.InputValueList)
                    {
                        // List entries show their text without a prefix, so they get no special
                        // colouring.
                        if (ruleDetail.ColumnRuleEntry.Text.Length > 0)
                        {
                            row["Rule"] = ruleDetail.ColumnRuleEntry.Text;
                        }
                    }
                    // Entry types not handled above still get a row, with an empty Rule cell that
                    // shows the "<add data>" prompt.
                    tabData.Rows.Add(row);
                }
            }

            // The finished table replaces the session copy, which rebinds and in-place edits use
            // from then on.
            SessionCommon.CompositionGridData = tabData;
            BindCompositionGrid();
        }

        /// <summary>
        /// Works like the no-data build, but adds SelectedData and one column per sample source.
        /// These are filled from a cached CompositionPreviewer, SelectedData by rule column name
        /// and source columns by attribute id.
        /// </summary>
        protected void LoadCompositionGridAndData()
        {

            this.grdComposition.Columns.Clear();
            CompositionRule compRule = SessionCommon.CompositionRule;

            DataTable tabData = new DataTable();


            //Create all the required columns

            #region define columns

            var colDataStore = new DataColumn("DataStore");
            tabData.Columns.Add(colDataStore);
            var colDataSource = new DataColumn("DataSource");
            tabData.Columns.Add(colDataSource);
            var colTablename = new DataColumn("Entity");
            tabData.Columns.Add(colTablename);
            var colPosition = new DataColumn("Position");
            tabData.Columns.Add(colPosition);
            var colColumnName = new DataColumn("ColumnName");
            tabData.Columns.Add(colColumnName);
            var colRule = new DataColumn("Rule");
            tabData.Columns.Add(colRule);
            // SelectedData is the seventh fixed column. Later code counts on exactly seven fixed
            // columns before the dynamic ones.
            var colSelectedData = new DataColumn("SelectedData");
            colSelectedData.Caption = "Selected Data";
            tabData.Columns.Add(colSelectedData);

            #region dynamic data columns

            //Create the columns and add them to the new datatable
            RelatedRecordSet preObj = new RelatedRecordSet();
            ComposedRecord compData = null;
            CompositionPreviewer m_Previewer;

            //Only get sample if there are complete datasources and columns
            if (compRule.DataSources != null &&
                compRule.DataSources.Count > 0 &&
                compRule.Columns != null &&
                compRule.Columns.Count > 0)
            {

                // The previewer is cached in session, so the sample is built once until a callback
                // clears it, as Refresh does.
                if (SessionCommon.CompositionPreviewer != null)
                {
                    m_Previewer = SessionCommon.CompositionPreviewer;
                }
                else
                {
                    m_Previewer = new CompositionPreviewer(SessionCommon.CompositionRule);
                    SessionCommon.CompositionPreviewer = m_Previewer;
                    // CreateSingleComposedRecord runs once for each newly created previewer. Its
                    // results are read back from ComposedRecord and ConsumedData.
                    m_Previewer.CreateSingleComposedRecord();
                }

                // Stays null when the rule has no data sources or no columns, and then no
                // SelectedData values are filled.
                compData = m_Previewer.ComposedRecord;

                //Only use the consumed data if data has been found for the ComposedRecord
                if (m_Previewer.ConsumedData != null)
                {
                    preObj = m_Previewer.ConsumedData;
                }
            }

            if (preObj != null)
            {
                foreach (Schema schemaObj in SessionCommon.DdlManagerInstance.SourceSchemas)
                {
                    bool foundEntity = false;

                    // A sample column per selected source schema is added only when the focus
                    // entity has no LDM schema type. These columns are named
                    // "ldm.{schema}.{entityName}".
                    if (compRule.Focus != 0)
                    {
                        // The focus entity is looked up again on each pass of the schema loop.
                        var entityDef = SessionCommon.DdlManagerInstance.Get<Entity>(compRule.Focus);
                        if (entityDef != null)
                        {
                            if (entityDef.SchemaTypes.FirstOrDefault(st => st.SchemaTypeID == SchemaTypeEnum.Logical) != null)
                                foundEntity = true;
                        }

                        List<string> multiDataSourceSession = compRule.DataSources;
                        if (!foundEntity && multiDataSourceSession.Contains(schemaObj.Name.ToString()))
                        {
                            DataColumn colData = tabData.Columns.Add();
                            // The column name uses the entity name and the caption the entity
                            // label. Both use the schema name as their middle part.
                            colData.ColumnName = string.Format("ldm.{0}.{1}", schemaObj.Name, entityDef.EntityName);
                            colData.Caption = string.Format("ldm.{0}.{1}", schemaObj.Name, entityDef.EntityLabel);
                        }
                    }
                }

                if (preObj.RelatedDataRows.Count > 0)
                {
                    for (int i = 0; i < preObj.RelatedDataRows.Count; i++)
                    {

                        // RelatedDataRows keys become column names unchanged. The matching step
                        // below finds its sample row through the same key.
                        string colName = string.Format("{0}", preObj.RelatedDataRows.Keys.ToList()[i]);

                        // Keys already added as schema columns are not added again.
                        if (!tabData.Columns.Contains(colName))
                        {
                            DataColumn colData = tabData.Columns.Add();
                            colData.ColumnName = string.Format("{0}", colName);
                            colData.Caption = string.Format("{0}", colName);
                        }
                    }
                }
            }

            #endregion

            #endregion

            //DataSource LDM/Source etc...
            string dataSrc = "";
            // These keep their values between rows, and each input row with text overwrites them.
            string datasource = "";
            string datastore = "";

            // Resynced before the rows are built, as in the no-data build.
            compRule.Columns = Rules.ResyncColumns(compRule);
            // Collect rule information from meta data
            using (LoggingManager.LogGalveVoPerformance())
            {
                foreach (CompositionRuleColumn ruleDetail in compRule.Columns)
                {
                    RuleEntry re = ruleDetail.ColumnRuleEntry;
                    DataRow row = tabData.NewRow();
                    row["Position"] = ruleDetail.ColumnOrder;
                    row["ColumnName"] = ruleDetail.Name;
                    row["Rule"] = "";


                    if (re.Type == ParameterType.Input)
                    {
                        if (string.IsNullOrEmpty(ruleDetail.AttributeLabel))
                        {
                            ruleDetail.AttributeLabel = MetadataHelper.GetFullAttributeLabel(re.Text);
                        }
                        if (!string.IsNullOrEmpty(ruleDetail.ColumnRuleEntry.Text))
                        {
                            // For "ldm.A.G.7" the row gets DataStore LDM, DataSource A and Entity
                            // G. For "S1.source.G.7" it gets DataSource S1 and Entity G.
                            string[] samp = ruleDetail.ColumnRuleEntry.Text.Split(new char[] { '.' });
                            string schemaId = samp[3];
                            datastore = samp[2];

                            if (samp[0] == DataStoreEnumerator.LDM)
                            {
                                datasource = samp[1];
                                dataSrc = DataStoreEnumerator.LDM;
                            }
                            else
                            {
                                datasource = samp[0];
                                dataSrc = DataStoreEnumerator.Source;
                            }

                            row["DataStore"] = dataSrc.ToString();
                            row["DataSource"] = datasource;
                            row["Entity"] = datastore.ToString();

                            if (dataSrc == DataStoreEnumerator.LDM)
                            {
                                row["Rule"] = string.Format("[L].{0}", ruleDetail.AttributeLabel);
                            }
                            else
                            {
                                row["Rule"] = string.Format("[S].{0}", ruleDetail.ColumnRuleEntry.Text);
                            }
                        }
                    }
                    else if (re.Type == ParameterType.Logic)
                    {
                        //if there is a rule set then add it else leave the string empty
                        if (ruleDetail.ColumnRuleEntry.Text.Length > 0)
                        {
                            row["Rule"] = "[R]." + ruleDetail.ColumnRuleEntry.Text;
                        }
                    }
                    else if (re.Type == ParameterType.InputValueList)
                    {
                        if (ruleDetail.ColumnRuleEntry.Text.Length > 0)
                        {
                            row["Rule"] = ruleDetail.ColumnRuleEntry.Text;
                        }
                    }

                    //get the data set from created preview data and set it into the specific column and row
                    if (compData != null && (compRule.DataSources.Count > 0 && compData != null))
                    {
                        // Sample values are matched to rule columns by column name, so unnamed
                        // columns show no sample.
                        if ((ruleDetail.Name ?? "") != ""  && compData[ruleDetail.Name] != null)
                            row["SelectedData"] = compData[ruleDetail.Name].Value;
                    }

                    // Every rule column produces a row, so row count equals column count, which
                    // the fill step below relies on.
                    tabData.Rows.Add(row);
                }

                #region matching attributes data

                //Go get data back for the cross datasource references
                if (tabData.Columns.Count > 7)
                {
                    // The first seven table columns are always DataStore, DataSource, Entity,
                    // Position, ColumnName, Rule and SelectedData. Any column from index 7 on is a
                    // per-source sample column added in the dynamic data columns region.
                    for (int i = 7; i < tabData.Columns.Count; i++)
                    {
                        // Find the sample row that belongs to this column.
                        var relatedSourceData = preObj.RelatedDataRows.AsParallel().FirstOrDefault(f => f.Key == tabData.Columns[i].ColumnName);

                        // for each of the matching attributes
                        var items = compRule.Columns
                              .Where(w => w.ColumnRuleEntry.Type == ParameterType.Input);

                        // All() is used only to visit every item. The lambda always returns true,
                        // so the loop never stops early.
                        items.All(a =>
                                  {
                                      // Every input entry is split, and only four-part texts go on
                                      // to the key lookup.
                                      string[] samp = a.ColumnRuleEntry.Text.Split(new char[] { '.' });

                                      // An input entry reads source.store.group.attribute, so only
                                      // four-part texts with an attribute id can match a sample
                                      // key.
                                      if (samp.Length == 4 && !string.IsNullOrEmpty(samp[3]))
                                      {
                                          // A key with no sample row gives a default pair whose
                                          // Value is null, so such columns are skipped. Matching
                                          // uses the attribute id part only.
                                          if (relatedSourceData.Value != null && relatedSourceData.Value.Keys.AsParallel().Contains(samp[3]))
                                          {
                                              // Rows are added one per column in compRule.Columns
                                              // order after ResyncColumns, so ColumnOrder - 1 is
                                              // taken as the row index. Column 3 writes to row 2.
                                              // This only holds while ColumnOrder runs 1..n with
                                              // no gaps.
                                              tabData.Rows[a.ColumnOrder - 1][i] = relatedSourceData.Value[samp[3]];
                                          }
                                      }
                                      // Returning true keeps All going through every input column.
                                      return true;
                                  }
                            );
                    }
                }

                #endregion
            }

            // Replaces the session copy with the table including sample columns.
            SessionCommon.CompositionGridData = tabData;
            BindCompositionGrid();
        }

        /// <summary>
        /// Binds and refreshes the Composition Data Grid
        /// </summary>
        private void BindCompositionGrid()
        {
            // With no session table, the grid keeps whatever it last showed.
            if (SessionCommon.CompositionGridData == null) return;

            var tabData = new DataTable();
            // The copy is filtered and bound so that the table kept in session stays whole.
            tabData = SessionCommon.CompositionGridData.Copy();

            // Position is the row key, which is why callbacks address rows by Position.
            grdComposition.KeyFieldName = "Position";
            string filterText = string.Empty;

            if (SessionCommon.CompositionGridFilter != null)
            {
                //Create the filter

                DataTable newDataList = new DataTable();
                // The user's text is escaped before it goes into the LIKE expression. For example,
                // "50%" becomes "50[%]" and "O'Neil" becomes "O''Neil".
                filterText = string.Format("ColumnName like '%{0}%'", EscapeLikeValue(SessionCommon.CompositionGridFilter));
                newDataList = tabData.Clone();

                // Select applies the LIKE expression, and matching rows are imported into an empty
                // clone that has the same schema.
                foreach (DataRow row in tabData.Select(filterText))
                    newDataList.ImportRow(row);

                grdComposition.DataSource = newDataList;
            }
            else
            {
                grdComposition.DataSource = tabData;
            }

            // Grid columns come from the full table's columns even when a filtered copy is bound.
            // All is used only to visit each column.
            tabData.Columns.Cast<DataColumn>().All(dc =>
                {
                    GridViewColumnCollection columns = grdComposition.Columns;
                    GridViewDataTextColumn newCol = new GridViewDataTextColumn();
                    newCol.FieldName = dc.ColumnName;
                    newCol.Caption = dc.Caption;
                    newCol.VisibleIndex = dc.Ordinal;
                    newCol.ToolTip = dc.Caption;
                    // Each column gets a CompColumnTemplate, so its cells render the controls that
                    // HtmlDataCellPrepared fills later.
                    newCol.DataItemTemplate = new CompColumnTemplate(dc);
                    columns.Add(newCol);

                    return true;
                });

            // Only the columns added above are shown, not ones generated from the bound table.
            grdComposition.AutoGenerateColumns = false;

            // Columns are hidden after binding, and the sample-mode widths below are also set
            // after binding.
            grdComposition.DataBind();

            // The hidden columns stay bound so their values remain available to cell templates.
            if (grdComposition.Columns["DataStore"] != null)
            {
                grdComposition.Columns["DataStore"].Visible = false;
            }

            if (grdComposition.Columns["DataSource"] != null)
            {
                grdComposition.Columns["DataSource"].Visible = false;
            }

            if (grdComposition.Columns["Entity"] != null)
            {
                grdComposition.Columns["Entity"].Visible = false;
            }

            if (SessionCommon.CompositionShowSampleData)
            {
                // Columns were added in DataTable ordinal order, so index 3 is Position, 4 is
                // ColumnName, 5 is Rule and 6 is SelectedData. Indexes 0-2 are the hidden columns
                // and are skipped. The widths are applied only in sample-data mode (the refresh
                // button is set visible for it only after the grid is bound).
                for (int i = 3; i < grdComposition.Columns.Count; i++)
                {
                    // In sample mode, index 3 is Position, 4 ColumnName, 5 Rule and 6
                    // SelectedData. Indexes from 7 on are the dynamic source columns.
                    GridViewDataTextColumn dataCol = grdComposition.Columns[i] as GridViewDataTextColumn;
                    if (dataCol.Index == 3)
                    {
                        dataCol.CellStyle.HorizontalAlign = HorizontalAlign.Center;
                        dataCol.Width = Unit.Pixel(60);
                    }
                    else if (dataCol.Index == 4)
                    {
                        dataCol.Width = Unit.Pixel(160);
                        // A new header template is made on each bind and given the stored filter
                        // text, so the filter box keeps what the user typed.
                        var hdrTemplate = new hdrCompositionHeaderTitleTemplate(grdComposition);
                        if (SessionCommon.CompositionGridFilter != null)
                        {
                            hdrTemplate.ColNameFilterText = SessionCommon.CompositionGridFilter;
                        }
                        else
                        {
                            hdrTemplate.ColNameFilterText = string.Empty;
                        }

                        // This header template carries the filter box that the Filter callbacks
                        // read back.
                        grdComposition.Columns[4].HeaderTemplate = hdrTemplate;
                    }
                    else if (dataCol.Index == 5)
                    {
                        dataCol.Width = Unit.Pixel(320);
                    }
                    else if (dataCol.Index == 6)
                    {
                        dataCol.Width = Unit.Pixel(150);
                    }
                    else
                    {
                        // Dynamic column width grows with the header length. A 30-character field
                        // name falls in the 26-35 band and gets 180 + 30 = 210 px.
                        var txtLength = Convert.ToInt32((dataCol.FieldName.ToString().Length));
                        // A 12-character name gets 160 + 12 = 172 px. Names longer than 60
                        // characters fall through to 250 px plus their length.
                        if (txtLength > 0 && txtLength < 26)
                        {
                            dataCol.Width = Unit.Pixel(160 + txtLength);
                        }
                        else if (txtLength > 25 && txtLength < 36)
                        {
                            dataCol.Width = Unit.Pixel(180 + txtLength);
                        }
                        else if (txtLength > 35 && txtLength < 41)
                        {
                            dataCol.Width = Unit.Pixel(200 + txtLength);
                        }
                        else if (txtLength > 40 && txtLength < 61)
                        {
                            dataCol.Width = Unit.Pixel(240 + txtLength);
                        }
                        else
                        {
                            dataCol.Width = Unit.Pixel(250 + txtLength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Escapes a value for use inside a DataTable LIKE expression
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            // Characters that are special in a DataTable LIKE pattern are wrapped in brackets so
            // they match literally, and a single quote is doubled. "a[b]*" becomes "a[[]b[]][*]".
            var escaped = new StringBuilder(value.Length);
            // Called only with a stored filter that is not null. A null value would throw on
            // Length above.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        escaped.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        escaped.Append("''");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Rebuilding on a page change keeps the generated columns and their templates in place for
        /// the new page.
        /// </summary>
        protected void grdComposition_PageIndexChanged(object sender, EventArgs e)
        {
            LoadCompositionGrid();

        }


        /// <summary>
        /// Fills the template controls made by CompColumnTemplate, choosing by the column's
        /// DataTable type and, for strings, by field name. It also attaches client scripts for
        /// renaming, context menus and cell clicks.
        /// </summary>
        protected void grdComposition_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {

            var gridView = (ASPxGridView)sender;
            // Columns without a CompColumnTemplate are left as the grid rendered them.
            if (e.DataColumn == null || e.DataColumn.DataItemTemplate == null) return;

            GridViewDataTextColumn col = gridView.Columns[e.DataColumn.FieldName] as GridViewDataTextColumn;

            // Columns created with new DataColumn(name) or Columns.Add() are string-typed, so
            // design table cells take the String branch.
            switch (((CompColumnTemplate)e.DataColumn.DataItemTemplate).DataCol.DataType.Name)
            {

                case "String":
                    StringBuilder sbColumn = new StringBuilder();
                    ASPxHyperLink lnkValue;
                    var strValue = string.Empty;
                    CompositionRule compRule;
                    CompositionRuleColumn ruleColumn;
                    ASPxLabel lblValue;
                    ASPxTextBox txtRename;

                    switch (e.DataColumn.FieldName)
                    {
                        case "DataStore":
                        case "DataSource":
                        case "Entity":
                            break;
                        case "Position":
                            // The Position label and its grey background mark the row number. The
                            // column is centred as well.
                            var lblPosition = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxLabel;
                            lblPosition.Text = Convert.ToString(e.CellValue);
                            e.Cell.BackColor = System.Drawing.Color.Gainsboro;
                            col.CellStyle.HorizontalAlign = HorizontalAlign.Center;
                            break;
                        case "ColumnName":
                            // The rename box gets the current name, and its client handler posts
                            // the new text back to cbkComposition_CallBack.
                            txtRename = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxTextBox;
                            txtRename.Text = Convert.ToString(e.CellValue);
                            // Builds the "key~value|key~value" callback string that
                            // CallbackHelper.GetParameters splits. An empty rulescope sends it
                            // into the rename path.
                            txtRename.ClientSideEvents.TextChanged = string.Format("function(s, e) {{ var str='cvID~{0}|cvdetailID~{1}|rulescope~|ColName~' + s.GetText(); c_cbkComposition.PerformCallback(str); mainAppMenu.cpIsDirty = true;}}", SessionCommon.ActivecvId, e.GetValue("Position"));
                            txtRename.ToolTip = Convert.ToString(e.CellValue);

                            compRule = SessionCommon.CompositionRule;
                            if (compRule != null)
                            {
                                // Position - 1 indexes the rule's column list, so the list order
                                // has to match the grid's Position values.
                                var thisColumnSelected = compRule.Columns[Convert.ToInt32(e.GetValue("Position")) - 1];
                                if (thisColumnSelected.IsPartOfRecordName)
                                {
                                    txtRename.ForeColor = System.Drawing.Color.Red;
                                    txtRename.Font.Bold = true;
                                    txtRename.ToolTip = txtRename.ToolTip + " - Primary Column";
                                }
                            }

                            // The border is removed so the rename box looks like plain cell text.
                            txtRename.Border.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(0);

                            // The context-menu handler cancels the browser menu, stores this row's
                            // position in c_hidCV, and opens the grid context menu at the mouse
                            // position.
                            sbColumn.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                            sbColumn.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
                            sbColumn.AppendFormat("c_hidCV.Set('selectedcol', '{0}'); c_popCompGridContextMenu.ShowAtPos(evt.pageX,evt.pageY);", e.GetValue("Position"));
                            sbColumn.Append("});return false;");
                            txtRename.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", sbColumn.ToString());
                            e.Cell.Wrap = false;
                            break;
                        case "Rule":
                            // The Rule cell is a hyperlink, and its text carries the [L], [S] or
                            // [R] prefix set when the table was built.
                            lnkValue = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxHyperLink;

                            // Doubled single quotes are removed from the shown rule text.
                            strValue = e.CellValue.ToString().Replace("''", "");
                            lnkValue.Text = Convert.ToString(strValue);
                            lnkValue.ToolTip = Convert.ToString(strValue);
                            lnkValue.ForeColor = System.Drawing.Color.DarkBlue;

                            if (lnkValue.Text.Contains("[R]."))
                            {
                                e.Cell.Style.Add("background-color", "Orange");
                            }


                            compRule = SessionCommon.CompositionRule;
                            if (compRule != null)
                            {
                                // Looked up by Position again so the context menu can send the
                                // column's RuleId to the client.
                                var thisColumnSelected = compRule.Columns[Convert.ToInt32(e.GetValue("Position")) - 1];

                                sbColumn.Append("$('#'+s.name).bind('contextmenu', function(evt) {");
                                sbColumn.Append(" if (evt.preventDefault) {evt.preventDefault();evt.stopPropagation();}");
                                // The values are JavaScript-escaped because they go inside
                                // single-quoted strings. RuleId is numeric and inserted as is.
                                sbColumn.AppendFormat("c_hidCV.Set('selectedcolid', '{0}'); c_hidCV.Set('selectedcolname', '{1}'); c_hidCV.Set('selectedruleid', '{2}'); c_hidCV.Set('selectedrulename', '{3}'); c_popActionMenu.ShowAtPos(evt.pageX,evt.pageY);",
                                    HttpUtility.JavaScriptStringEncode(Convert.ToString(e.GetValue("Position"))),
                                    HttpUtility.JavaScriptStringEncode(Convert.ToString(e.GetValue("ColumnName"))),
                                    thisColumnSelected.ColumnRuleEntry.RuleId,
                                    HttpUtility.JavaScriptStringEncode(strValue));
                                sbColumn.Append("});return false;");
                                lnkValue.ClientSideEvents.Init = string.Format("function(s,e){{{0}}}", sbColumn.ToString());

                                // Input and attribute-name entries keep the displayed text as
                                // tooltip. Other entries show the entry's ToString form instead.
                                if (thisColumnSelected.ColumnRuleEntry.Type != ParameterType.Input && thisColumnSelected.ColumnRuleEntry.Type != ParameterType.AttributeName)
                                    lnkValue.ToolTip = thisColumnSelected.ColumnRuleEntry.ToString();
                            }

                            // Hover turns the link red. The mouse-out colour below depends on
                            // whether the cell is empty.
                            lnkValue.Attributes.Add("onmouseover", "this.style.color='Red'");
                            // An empty rule shows the red "<add data>" prompt and keeps it red on
                            // mouse out.
                            if (lnkValue.Text.Length == 0)
                            {
                                lnkValue.Text = DEFAULT_DATA_TEXT;
                                lnkValue.ToolTip = DEFAULT_TOOLTIP;
                                lnkValue.ForeColor = System.Drawing.Color.Red;
                                lnkValue.Attributes.Add("onmouseout", "this.style.color='Red'");
                            }
                            else
                            {
                                lnkValue.Attributes.Add("onmouseout", "this.style.color='DarkBlue'");
                            }

                            e.Cell.Wrap = false;
                            break;
                        case "SelectedData":
                            // Sample values are read-only labels on a grey background.
                            lblValue = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxLabel;

                            lblValue.Text = Convert.ToString(e.CellValue);
                            e.Cell.BackColor = System.Drawing.Color.Gainsboro;
                            e.Cell.Wrap = false;
                            break;
                        default:

                            // Dynamic sample columns find the rule column for this row by
                            // Position.
                            ruleColumn = SessionCommon.CompositionRule.Columns[Convert.ToInt32(e.GetValue("Position")) - 1];

                            lblValue = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxLabel;

                            lblValue.Text = Convert.ToString(e.CellValue);
                            lblValue.ToolTip = Convert.ToString(e.CellValue);

                            // Dynamic field names need at least three dot-separated parts; fewer
                            // throw here. The first part is used as the data source and the second
                            // as the entity.
                            string[] headerColumns = e.DataColumn.FieldName.ToString().Split('.');
                            var currentDataSource = headerColumns[0];
                            var currentEntity = headerColumns[1];
                            // Only the first three header parts are kept. For "ldm.S1.Customer"
                            // the prefix is the whole name.
                            string fieldNameHeader = String.Format("{0}.{1}.{2}", headerColumns[0], headerColumns[1], headerColumns[2]);

                            //Cascade Default
                            e.Cell.Attributes.Add("onclick", string.Format("COMPOnCellClick(this,{0}, '{1}','{2}','{3}','{4}')", SessionCommon.ActivecvId,
                                HttpUtility.JavaScriptStringEncode(Convert.ToString(e.GetValue("Position"))),
                                HttpUtility.JavaScriptStringEncode(currentDataSource),
                                HttpUtility.JavaScriptStringEncode(currentEntity),
                                HttpUtility.JavaScriptStringEncode(fieldNameHeader)));

                            //check if the rule column is set for old rule column changes
                            if (ruleColumn != null)
                            {

                                var col1 = gridView.Columns["Rule"] as GridViewDataTextColumn;

                                // The Rule link of the same row is needed to tell an empty rule
                                // from one with text.
                                var rule = gridView.FindRowCellTemplateControl(e.VisibleIndex, col1, "Rule") as ASPxHyperLink;

                                //Highlight this cell if it matches the ones configured
                                //Compare on Source and DataStore and then AttributeGroup.AttributeID
                                if (e.DataColumn.FieldName.ToLower().Contains(ruleColumn.DataSource.ToLower()) &&
                                        e.DataColumn.FieldName.ToLower().Contains(ruleColumn.DataStore.ToLower()))
                                {
                                    //Only highlight if there is information
                                    if (ruleColumn.ColumnRuleEntry.Type == ParameterType.Logic && (ruleColumn.ColumnRuleEntry.Text ?? "") == "")
                                    {
                                        // Logic columns with empty entry text are highlighted only
                                        // when the Rule link does not show the "<add data>"
                                        // prompt.
                                        if (rule.Text != DEFAULT_DATA_TEXT)
                                            e.Cell.Style.Add("background-color", "Orange");
                                    }
                                    else if (ruleColumn.ColumnRuleEntry.Type == ParameterType.Input && (ruleColumn.ColumnRuleEntry.Text ?? "") != "")
                                    {
                                        // The first three parts of the entry text are compared
                                        // with the header prefix, so "S1.source.G.7" highlights a
                                        // column whose prefix is "S1.source.G".
                                        string[] inputs = ruleColumn.ColumnRuleEntry.Text.Split(new char[] { '.' });
                                        var inputsource = (inputs[0] + "." + inputs[1] + "." + inputs[2]);

                                        if (currentDataSource.ToLower() != DataStoreEnumerator.LDM)
                                            inputsource = (inputs[0] + "." + inputs[1] + "." + inputs[2]);
                                        else
                                            inputsource = (inputs[0] + "." + inputs[1] + "." + inputs[2]);

                                        //Highlight this cell if it matches the current entity
                                        e.Cell.Style.Add("background-color", fieldNameHeader == inputsource ? "Orange" : "Transparent");
                                    }
                                    else
                                    {
                                        // Any other entry type is left transparent even when the
                                        // source and store match.
                                        e.Cell.Style.Add("background-color", "Transparent");
                                    }
                                }
                            }

                            e.Cell.Wrap = false;
                            break;
                    }

                    break;
                
                case "Int32":
                case "Int64":
                    // Typed columns get their value written into the control that
                    // CompColumnTemplate created for the same type.
                    ASPxTextBox txtInt = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxTextBox;
                    txtInt.Text = Convert.ToString(e.CellValue);
                    break;

                case "DateTime":

                    ASPxDateEdit txtDate = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxDateEdit;
                    DateTime datetime;
                    // A null or unparsable value leaves the date editor empty.
                    if (e.CellValue != null && DateTime.TryParse(e.CellValue.ToString(), out datetime))
                        txtDate.Date = datetime;

                    break;

                case "Decimal":

                    ASPxTextBox txtDec = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxTextBox;
                    txtDec.Text = Convert.ToString(e.CellValue);
                    break;

                case "Boolean":

                    // Items are rebuilt on each prepare, so the combo always has exactly these two
                    // choices.
                    ASPxComboBox blnCombo = gridView.FindRowCellTemplateControl(e.VisibleIndex, col, e.DataColumn.FieldName) as ASPxComboBox;
                    blnCombo.Items.Clear();
                    // "Yes" is index 0 and "No" is index 1, which the selection below relies on.
                    blnCombo.Items.AddRange(new List<ListEditItem>() { new ListEditItem("Yes", true), new ListEditItem("No", false) });
                    bool blnValue;
                    if (e.CellValue != null && bool.TryParse(e.CellValue.ToString(), out blnValue))
                        blnCombo.SelectedIndex = (blnValue) ? 0 : 1;

                    break;
            }

        }

        /// <summary>
        /// Binds the cached preview table and hides its id and record name columns by name. A
        /// column missing from the table is skipped by the null tests.
        /// </summary>
        protected void BindPreviewGrid()
        {
            using (LoggingManager.LogGalveVoPerformance())
            {
                grdPreview.DataSource = SessionCommon.CompositionPreview;
                grdPreview.DataBind();
                // Sorting compares cell values.
                grdPreview.SettingsBehavior.SortMode = ColumnSortMode.Value;

                if (grdPreview.Columns["composition_view_id"] != null)
                {
                    grdPreview.Columns["composition_view_id"].Visible = false;
                }

                if (grdPreview.Columns["bucket_id"] != null)
                {
                    grdPreview.Columns["bucket_id"].Visible = false;
                }

                if (grdPreview.Columns["composition_view_id"] != null)
                {
                    grdPreview.Columns["composition_view_id"].Visible = false;
                }

                if (grdPreview.Columns["bucket_id"] != null)
                {
                    grdPreview.Columns["bucket_id"].Visible = false;
                }

                if (grdPreview.Columns["record_name"] != null)
                {
                    grdPreview.Columns["record_name"].Visible = false;
                }
            }
        }

        /// <summary>
        /// Builds or reuses the preview when the preview tab loads. An incomplete rule sends the
        /// user back to the first tab and no preview is built.
        /// </summary>
        protected void cbpLoadPreview_Callback(object source, CallbackEventArgsBase e)
        {
            if (e.Parameter.Length == 0)
            {
                return;
            }

            var args = CallbackHelper.GetParameters(e.Parameter);

            if (args.ContainsKey("load"))
            {
                try
                {
                    int compositionViewId = -1;
                    if (SessionCommon.ActivecvId != null)
                    {
                        if (int.TryParse(SessionCommon.ActivecvId.ToString(), out compositionViewId))
                        {
                            // The trimmed name in the form is kept in session as the active name.
                            SessionCommon.ActivecvName = this.txtName.Text.Trim();

                            if (!IsCompositionComplete())
                            {                                
                                // Switching to tab 0 shows the form where IsCompositionComplete
                                // has just written its message.
                                pagComposition.ActiveTabIndex = 0;
                                return;
                            }
                            

                            SetupPreview(compositionViewId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so the callback completes without a
                    // preview.
                    LoggingManager.LogGalveVoSystemError(ex);
                }
            }
        }

        /// <summary>
        /// Builds the preview only when none is cached, from the database copy of the rule rather
        /// than the session working copy, and then binds it.
        /// </summary>
        private void SetupPreview(int compositionViewId)
        {
            try
            {
                // The preview is cached in session. Callbacks that change the rule set it to null
                // so the next view rebuilds it.
                if (SessionCommon.CompositionPreview == null)
                {
                    CompositionRuleManager Manager = new CompositionRuleManager();
                    CompositionRule compRule = Manager.GetCompositionRule(compositionViewId);

                    // A rule whose DataSources is null produces no preview and leaves the cache
                    // empty.
                    if (compRule.DataSources == null)
                    {
                        return;
                    }

                    // The previewer is created from the rule's MasterRuleId rather than from the
                    // rule object.
                    CompositionPreviewer Previewer = new CompositionPreviewer(compRule.MasterRuleId);
                    // The flag is true only when the BestFitBucketForSampleRow setting is present
                    // and parses as true. A non-boolean value throws and is logged below.
                    DataTable compositionPreview = Previewer.CreatePreview(50, 0, (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["BestFitBucketForSampleRow"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["BestFitBucketForSampleRow"])));

                    SessionCommon.CompositionPreview = compositionPreview;
                    // A null result is only logged at debug level, and the grid is not rebound.
                    if (SessionCommon.CompositionPreview == null)
                    {
                        LoggingManager.Debug("SessionCommon.CompositionPreview is null.");
                        return;
                    }
                }

                // Runs for both a fresh and a cached preview, so the grid always shows the session
                // table.
                BindPreviewGrid();
                // A focused row index of -1 leaves no row focused after binding.
                grdPreview.FocusedRowIndex = -1;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Exports the preview through the grdPreviewExp exporter. All three formats use landscape
        /// layout and the same 8pt font, and PDF also sets margins of 1.
        /// </summary>
        protected void mnuToolbar_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            switch (e.Item.Name)
            {                
                case "ExportToExcel":
                    grdPreviewExp.Landscape = true;
                    grdPreviewExp.Styles.Default.Font.Name = "Gill Sans MT";
                    grdPreviewExp.Styles.Default.Font.Size = new FontUnit("8pt");
                    grdPreviewExp.WriteXlsToResponse();
                    break;
                case "ExportToCSV":
                    grdPreviewExp.Landscape = true;
                    grdPreviewExp.Styles.Default.Font.Name = "Gill Sans MT";
                    grdPreviewExp.Styles.Default.Font.Size = new FontUnit("8pt");
                    grdPreviewExp.WriteCsvToResponse();
                    break;
                case "ExportToPDF":
                    grdPreviewExp.Landscape = true;
                    grdPreviewExp.LeftMargin = 1;
                    grdPreviewExp.RightMargin = 1;
                    grdPreviewExp.TopMargin = 1;
                    grdPreviewExp.BottomMargin = 1;
                    grdPreviewExp.Styles.Default.Font.Name = "Gill Sans MT";
                    grdPreviewExp.Styles.Default.Font.Size = new FontUnit("8pt");
                    grdPreviewExp.WritePdfToResponse();
                    break;
                case "Filter":
                case "ColumnsChooser":
                default:
                    break;
            }
        }

        /// <summary>
        /// Each header-text callback builds a context line from the composition name in the form
        /// and the column sent by the client. A null parameter leaves Result unset.
        /// </summary>
        protected void cbkSetFixedValuePopupHeaderText_Callback(object source, CallbackEventArgs e)
        {
            if (e.Parameter == null)
                return;

            e.Result = string.Format("Context: Applying Fixed Value to Composition: {0} and Column: {1}", txtName.Text, e.Parameter);
        }

        protected void cbkSetAttributePopupHeaderText_Callback(object source, CallbackEventArgs e)
        {
            if (e.Parameter == null)
                return;

            e.Result = string.Format("Context: Applying Attribute to Composition: {0} and Column: {1}", txtName.Text, e.Parameter);
        }

        protected void cbkSetFunctionPopupHeaderText_Callback(object source, CallbackEventArgs e)
        {
            if (e.Parameter == null)
                return;

            e.Result = string.Format("Context: Applying Function to Composition: {0} and Column: {1}", txtName.Text, e.Parameter);
        }

        protected void cbkSetRulePopupHeaderText_Callback(object source, CallbackEventArgs e)
        {
            if (e.Parameter == null)
                return;

            e.Result = string.Format("Context: Applying Rule to Composition: {0} and Column: {1}", txtName.Text, e.Parameter);
        }

        protected void cbkSetColPickerPopupHeaderText_Callback(object source, CallbackEventArgs e)
        {
            if (e.Parameter == null)
                return;

            // Unlike the other header callbacks, this one does not include the composition name.
            e.Result = "Select Attributes from: " + e.Parameter.ToString();
        }

        /// <summary>
        /// Marks the page-size option that matches the preview grid's current page size as
        /// selected.
        /// </summary>
        protected string WriteSelectedIndex(int pageSize)
        {
            // Returns attribute text for an HTML option element. A pageSize of 20 against a grid
            // page size of 20 gives selected='selected'.
            if (pageSize == grdPreview.SettingsPager.PageSize) { return "selected='selected'"; }
            return string.Empty;
        }

        /// <summary>
        /// Cell template tied to one DataTable column. BindCompositionGrid creates one for each
        /// grid column.
        /// </summary>
        public class CompColumnTemplate : ITemplate
        {
            /// <summary>
            /// The column whose type, and for strings whose name, decides which control each cell
            /// gets.
            /// </summary>
            DataColumn dc;
            public DataColumn DataCol
            {
                get { return dc; }
                set
                {
                    // Assigning the same column again does nothing.
                    if (dc == value)
                        return;
                    dc = value;
                }
            }

            /// <summary>
            /// The column is stored directly, without passing through the DataCol setter.
            /// </summary>
            public CompColumnTemplate(DataColumn dc)
                : base()
            {
                this.dc = dc;
            }

            public void InstantiateIn(Control container)
            {
                // The control created per cell depends on the column's data type and, for strings,
                // on its name. grdComposition_HtmlDataCellPrepared finds these controls by column
                // name and casts them to the same types.
                switch (dc.DataType.Name)
                {
                    case "String":

                        switch (dc.ColumnName)
                        {
                            case "DataStore":
                            case "DataSource":
                            case "Entity":
                                ASPxLabel lblData = new ASPxLabel();
                                // Each control's ID is the column name, which is how
                                // FindRowCellTemplateControl locates it in HtmlDataCellPrepared.
                                lblData.ID = dc.ColumnName;
                                lblData.ClientInstanceName = dc.ColumnName;
                                lblData.Width = Unit.Percentage(100);
                                container.Controls.Add(lblData);
                                break;

                            // Position, ColumnName and SelectedData use 8pt Verdana, while the
                            // hidden DataStore, DataSource and Entity labels keep the default
                            // font.
                            case "Position":
                                ASPxLabel lblValue = new ASPxLabel();
                                lblValue.ID = dc.ColumnName;
                                lblValue.ClientInstanceName = dc.ColumnName;
                                lblValue.Width = Unit.Percentage(100);
                                lblValue.Font.Size = new FontUnit(8);
                                lblValue.Font.Name = "Verdana";
                                container.Controls.Add(lblValue);
                                break;

                            // A text box rather than a label, so the name can be edited in place
                            // and posted back by its TextChanged script.
                            case "ColumnName":
                                ASPxTextBox txtName = new ASPxTextBox();
                                txtName.ID = dc.ColumnName;
                                txtName.ClientInstanceName = dc.ColumnName;
                                txtName.Width = Unit.Percentage(100);
                                txtName.Font.Size = new FontUnit(8);
                                txtName.Font.Name = "Verdana";
                                container.Controls.Add(txtName);
                                break;

                            // A hyperlink with a pointer cursor. Its text and context menu are set
                            // per row in HtmlDataCellPrepared.
                            case "Rule":
                                ASPxHyperLink lblRule = new ASPxHyperLink();
                                lblRule.ID = dc.ColumnName;
                                lblRule.ClientInstanceName = dc.ColumnName;
                                lblRule.Width = Unit.Percentage(100);
                                lblRule.Font.Underline = true;
                                lblRule.Font.Size = new FontUnit(8);
                                lblRule.Font.Name = "Verdana";
                                lblRule.Style.Add("cursor", "pointer");
                                container.Controls.Add(lblRule);
                                break;
                            case "SelectedData":
                                ASPxLabel lblSelectedData = new ASPxLabel();
                                lblSelectedData.ID = dc.ColumnName;
                                lblSelectedData.ClientInstanceName = dc.ColumnName;
                                lblSelectedData.Width = Unit.Percentage(100);
                                lblSelectedData.Font.Size = new FontUnit(8);
                                lblSelectedData.Font.Name = "Verdana";
                                container.Controls.Add(lblSelectedData);
                                break;
                            // Dynamic sample columns fall here and start with empty text until
                            // HtmlDataCellPrepared fills them.
                            default:
                                ASPxLabel lblSum = new ASPxLabel();
                                lblSum.ID = dc.ColumnName;
                                lblSum.ClientInstanceName = dc.ColumnName;
                                lblSum.Width = Unit.Percentage(100);
                                lblSum.Font.Size = new FontUnit(8);
                                lblSum.Font.Name = "Verdana";
                                lblSum.Text = "";
                                container.Controls.Add(lblSum);
                                break;
                        }
                        break;

                    // Int32 and Int64 columns share one text box with digit-only validation.
                    case "Int32":
                    case "Int64":
                        ASPxTextBox txtInt = new ASPxTextBox();
                        txtInt.ID = dc.ColumnName;
                        txtInt.ClientInstanceName = dc.ColumnName;
                        txtInt.Width = Unit.Percentage(100);
                        txtInt.ValidationSettings.RequiredField.IsRequired = false;
                        txtInt.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                        // The integer, date and decimal editors all use this orange focus border
                        // and a red invalid style.
                        txtInt.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(255, 153, 51);
                        txtInt.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                        txtInt.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                        txtInt.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                        txtInt.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                        txtInt.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                        txtInt.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                        // Integer cells accept digits only, so signs and empty text fail
                        // validation on leave.
                        txtInt.ValidationSettings.RegularExpression.ValidationExpression = @"^\d+$";
                        txtInt.ValidationSettings.RegularExpression.ErrorText = "Please input whole numbers only.";
                        // Validation runs when the editor loses focus.
                        txtInt.ValidationSettings.ValidateOnLeave = true;
                        container.Controls.Add(txtInt);
                        break;

                    // Date cells get a date editor with the same focus and invalid styling, but no
                    // pattern check.
                    case "DateTime":
                        ASPxDateEdit dates = new ASPxDateEdit();
                        dates.ID = dc.ColumnName;
                        dates.ClientInstanceName = dc.ColumnName;
                        dates.Width = Unit.Percentage(100);
                        dates.ValidationSettings.RequiredField.IsRequired = false;
                        dates.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                        dates.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(255, 153, 51);
                        dates.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                        dates.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                        dates.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                        dates.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                        dates.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                        dates.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                        container.Controls.Add(dates);
                        break;

                    case "Decimal":
                        ASPxTextBox txtDec = new ASPxTextBox();
                        txtDec.ID = dc.ColumnName;
                        txtDec.ClientInstanceName = dc.ColumnName;
                        txtDec.Width = Unit.Percentage(100);
                        // The required-field and error-display settings below repeat these two
                        // lines.
                        txtDec.ValidationSettings.RequiredField.IsRequired = false;
                        txtDec.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                        txtDec.ValidationSettings.RequiredField.IsRequired = false;
                        txtDec.ValidationSettings.ErrorDisplayMode = ErrorDisplayMode.ImageWithTooltip;
                        txtDec.FocusedStyle.Border.BorderColor = System.Drawing.Color.FromArgb(255, 153, 51);
                        txtDec.FocusedStyle.Border.BorderStyle = BorderStyle.Solid;
                        txtDec.FocusedStyle.Border.BorderWidth = Unit.Pixel(1);
                        txtDec.InvalidStyle.BackColor = System.Drawing.Color.FromArgb(255, 245, 245);
                        txtDec.InvalidStyle.Border.BorderColor = System.Drawing.Color.Red;
                        txtDec.InvalidStyle.Border.BorderStyle = BorderStyle.Solid;
                        txtDec.InvalidStyle.Border.BorderWidth = Unit.Pixel(1);
                        // Decimal cells allow an optional sign and at most one dot. The empty
                        // string also matches.
                        txtDec.ValidationSettings.RegularExpression.ValidationExpression = @"^[-+]?\d*\.?\d*$";
                        txtDec.ValidationSettings.RegularExpression.ErrorText = "Please input decimal only.";
                        txtDec.ValidationSettings.ValidateOnLeave = true;
                        container.Controls.Add(txtDec);
                        break;

                    // Boolean cells get a Yes/No combo whose item values are true and false.
                    case "Boolean":
                        ASPxComboBox cboBoolean = new ASPxComboBox();
                        cboBoolean.ID = dc.ColumnName;
                        cboBoolean.ClientInstanceName = dc.ColumnName;
                        cboBoolean.Width = Unit.Percentage(100);
                        cboBoolean.Items.Clear();
                        // These items match the ones HtmlDataCellPrepared rebuilds, Yes at index 0
                        // and No at index 1.
                        cboBoolean.Items.AddRange(new List<ListEditItem>() { new ListEditItem("Yes", true), new ListEditItem("No", false) });
                        container.Controls.Add(cboBoolean);
                        break;
                }
            }
        }
    }
}
