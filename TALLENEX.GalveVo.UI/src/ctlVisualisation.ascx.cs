/*
 * Lets a user pick a composition and one of its view versions, choose which columns to show, and
 * then browse that view's rows in a grid, with per-row history, view labels and on-demand
 * distribution. A two-view MultiView switches between a Design view, which holds the available and
 * chosen column lists, and a Results view, which holds the data grid. State between requests lives
 * in Session under the ctlVisualisation.* keys: the cached composition and version lists, both
 * column lists, the fetched DataTables, the active view index and the selected view. Page_Load
 * restores that state in a fixed order before the callback handlers run. Column choices, grid
 * layout and filters are also saved and reloaded through grid calls keyed by tab name, composition
 * and view, and user name.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web;
using DevExpress.Web.ASPxGridView.Export;
using TALLENEX.GalveVo.Service.RulesManagement;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridLookup;
using TALLENEX.GalveVo.Presentation.Helpers;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Web.Core.Controls.Extensions;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Framework.ContractModel.Override;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.Metadata.Manager;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.GalveVo.Framework.ContractModel.Distribution;
using TALLENEX.GalveVo.Service.Distribution;
using TALLENEX.GalveVo.Framework.ContractModel.Scheduler.DataTypes;
using TALLENEX.GalveVo.Service.SchedulerOnDemand;



namespace TALLENEX.GalveVo.UI
{
    public partial class ctlVisualisation : BaseControl
    {
        /// <summary>
        /// Key columns of every fetched row. loadVisualisationGrid appends both to the requested
        /// columns and BindGridView hides them. The cell click script and the history popup read
        /// them from the row. Both are filtered out of the available and chosen column lists, so
        /// they do not appear as column choices.
        /// </summary>
        const string CompositionSourceRowIdFieldName = "source_row_id";
        const string CompositionViewIdFieldName = "composition_view_id";
        #region Session params

        /// <summary>
        /// The numeric values are used directly as MultiView indexes, Design as 0 and Results as 1,
        /// so this order must stay in step with the order of the MultiView's views.
        /// </summary>
        public enum ViewsEnum
        {
            Design,
            Results
        }

        /// <summary>
        /// Holds the MultiView index as a boxed int. loadLastView only accepts values from 0 to 2,
        /// and InitControl resets it to 0, the Design view.
        /// </summary>
        public readonly string ACTIVE_VIEW_INDEX = "ctlVisualisation.ActiveViewIndex";
        /// <summary>
        /// Holds the CompositionViewSelection picked by the "load" command, or null. Page_Load, the
        /// "view" command, BindGridView and the distribution callback all read it back from here.
        /// </summary>
        public readonly string ACTIVE_VIS = "ctlVisualisation.VisDataInputForm";
        /// <summary>
        /// Cached DataTable for the Results grid. Any change to the chosen columns, and every
        /// "load", sets it to null so the next loadVisualisationGrid queries again instead of
        /// binding a table with the old columns.
        /// </summary>
        public readonly string VISUALISATION_DATA = "ctlVisualisation.VisualisationData";
        /// <summary>
        /// History DataTable for the focused Results row. Page_Init rebinds the history grid only
        /// while this is set.
        /// </summary>
        public readonly string VISUALISATION_HIST_DATA = "ctlVisualisation.VisualisationHistData";
        /// <summary>
        /// List of distinct compositions for the lookup, fetched once and reused until InitControl
        /// clears it.
        /// </summary>
        public readonly string COMP_LIST = "ctlVisualisation.CompList";
        /// <summary>
        /// Versions of the currently chosen composition. cbpReloadVersions_Callback replaces it
        /// whenever the composition changes.
        /// </summary>
        public readonly string COMP_VERSION_LIST = "ctlVisualisation.CompVersionList";
        public readonly string COMP_VIEW_ID = "ctlVisualisation.CompViewId";
        /// <summary>
        /// Column names shown in lbAvailable, kept as a List&lt;string&gt; so the list box can be
        /// rebuilt on each request.
        /// </summary>
        public readonly string AVAILABLE_COLUMNS = "ctlVisualisation.AvailableColumns";
        /// <summary>
        /// Column names the user chose. While this key is set, GetStoredSelectedColumns ignores the
        /// saved column preference, so the session list wins.
        /// </summary>
        public readonly string CHOSEN_COLUMNS = "ctlVisualisation.ChosenColumns";

        #endregion
        #region Properties
        /// <summary>
        /// Source of schema metadata: the "adm" description entity, the composition entities in
        /// "cdm", and the connection used for history queries.
        /// </summary>
        private DDLService _ddlService = new DDLService();

        /// <summary>
        /// When no instance has been assigned, each read of this property creates a new
        /// CompositionService, because the fallback is not stored in __service.
        /// </summary>
        public CompositionService service
        {
            get
            {
                return this.__service ?? new CompositionService();
            }
            set
            {
                this.__service = value;
            }
        }

        /// <summary>
        /// Works like service: without an assigned helper, each read returns a new
        /// VisualizationHelper that is not kept.
        /// </summary>
        public VisualizationHelper Helper
        {
            get
            {
                return this.__helper ?? new VisualizationHelper();
            }
            set
            {
                this.__helper = value;
            }
        }

        /// <summary>
        /// Created on first read and kept in __gridScripts. Assigning the instance that is already
        /// held does nothing.
        /// </summary>
        public StringBuilder GridScripts
        {
            get
            {
                if (this.__gridScripts == null)
                {
                    this.__gridScripts = new StringBuilder();
                }
                return this.__gridScripts;
            }
            set
            {
                if (object.Equals(this.__gridScripts, value))
                {
                    return;
                }
                this.__gridScripts = value;
            }
        }
        #endregion

        private VisualizationHelper __helper;
        private CompositionService __service;

        /// <summary>
        /// Per-request copy of Session[ACTIVE_VIS]. Page_Load fills it earlier in the request than
        /// the callback handlers, and cbkLabelCompView_Callback depends on that because it uses the
        /// field without reading Session again.
        /// </summary>
        private CompositionViewSelection __activeVisualization;
        /// <summary>
        /// Shared by loadCompCombo and loadCompVersionGrid, so it holds whichever list,
        /// compositions or versions, was loaded last. Later calls read the session keys, not this
        /// field.
        /// </summary>
        List<CompositionViewSelection> allviews;

        /// <summary>
        /// Unboxes the lookup value straight to long, so it only works when the lookup holds a
        /// boxed long. A null or another numeric type throws, which HtmlDataCellPrepared catches
        /// and logs.
        /// </summary>
        private long GetCompositionMasterRuleid()
        {

            ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
            return (long)glComposition.Value;
        }

        private StringBuilder __gridScripts;

        /// <summary>
        /// If several version rows are selected, the last selected value is used. No selection
        /// gives 0. The value is parsed with int.Parse, so it must fit in an int even though the
        /// method returns long.
        /// </summary>
        private long GetCompositionRuleVersionId()
        {
            DevExpress.Web.ASPxGridView.ASPxGridView grdCompositionVersions = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");
            List<object> IDs;
            IDs = grdCompositionVersions.GetSelectedFieldValues("VersionedCompositionId");
            if (IDs.Count == 0) { return 0; }
            return int.Parse(IDs[IDs.Count - 1].ToString());
        }


        /// <summary>
        /// Resets every visualisation session key and returns to the Design view. The one exception
        /// is a postback where this tab was already the last one loaded. State therefore survives
        /// callbacks within the tab but starts fresh on a first request or when the user arrives
        /// from another tab.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.Visualisation && IsPostBack)
            {
                return;
            }
            Session[this.COMP_LIST] = null;
            Session[this.COMP_VERSION_LIST] = null;
            Session[this.VISUALISATION_DATA] = null;
            Session[this.VISUALISATION_HIST_DATA] = null;
            Session[this.AVAILABLE_COLUMNS] = null;
            Session[this.CHOSEN_COLUMNS] = null;
            Session[this.ACTIVE_VIEW_INDEX] = 0;
            Session[this.ACTIVE_VIS] = null;
        }


        /// <summary>
        /// During the history grid's own callbacks, the grid is rebound from the cached history
        /// table as early as Init, so its data is in place before the callback is processed.
        /// Without cached history nothing is bound here.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            try
            {
                if (Session[this.VISUALISATION_HIST_DATA] != null
                    && gvwVizHistItemGridView.IsCallback)
                {
                    this.BindHistoryGridView();
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// The order matters. The view index must be restored before LoadViewContent switches on
        /// it, and the composition lookup must be bound before loadCompVersionGrid reads its value
        /// to fetch versions. If any step throws, the rest of the load is skipped and the error is
        /// logged.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this.loadLastView(this.mView);
                this.loadCompCombo();
                this.loadCompVersionGrid();

                this.__activeVisualization = this.Session[this.ACTIVE_VIS] as CompositionViewSelection;
                this.LoadViewContent(this.mView, this.__activeVisualization);
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// In Design, a selection with an empty CompositionName leaves the panel's visibility
        /// unchanged and loads no column lists. A null selection hides the active view's panel. The
        /// header is refreshed in every case, but LoadVisualizationHeader leaves its labels
        /// untouched when v is null.
        /// </summary>
        private void LoadViewContent(MultiView mv, CompositionViewSelection v)
        {
            try
            {
                switch (mv.ActiveViewIndex)
                {
                    case (int)ViewsEnum.Design:
                        if (v != null)
                        {
                            if (!string.IsNullOrEmpty(v.CompositionName))
                            {
                                this.SetViewContentVisibility(ViewsEnum.Design, true);
                                this.loadAvailableColumnsList();
                                this.loadChosenColumnsList();
                            }
                        }
                        else
                        {
                            this.SetViewContentVisibility(ViewsEnum.Design, false);
                        }
                        break;
                    case (int)ViewsEnum.Results:
                        if (v != null)
                        {
                            this.SetViewContentVisibility(ViewsEnum.Results, true);
                            this.loadVisualisationGrid();
                        }
                        else
                        {
                            this.SetViewContentVisibility(ViewsEnum.Results, false);
                        }
                        break;
                }
                this.LoadVisualizationHeader(v);
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Only the panel that belongs to viewName is changed; the other view's panel keeps its
        /// current visibility.
        /// </summary>
        public void SetViewContentVisibility(ViewsEnum viewName, bool isVisible)
        {
            try
            {
                switch (viewName)
                {
                    case ViewsEnum.Design:
                        this.designViewCBP.Visible = isVisible;
                        break;
                    case ViewsEnum.Results:
                        this.SummaryViewRP.Visible = isVisible;
                        break;
                };
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Writes the four captions, for example "View Id: 17" and "Version Id: 3". A null
        /// selection leaves the previous captions in place.
        /// </summary>
        public void LoadVisualizationHeader(CompositionViewSelection vis)
        {
            try
            {
                if (vis != null)
                {
                    this.lblViewID.Text = "View Id: " + vis.CompositionViewId;
                    this.lblViewName.Text = "Name: " + vis.CompositionName;
                    this.lblViewVersId.Text = "Version Id: " + vis.VersionedCompositionId;
                    this.lblViewLabel.Text = "Label: " + vis.Label;
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        protected void lhsCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.Parameter))
                {
                    return;
                }
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
                if (parameters != null && parameters.Count > 0)
                {
                    string command;
                    if ((command = parameters.Keys.FirstOrDefault()) == null)
                    {
                        return;
                    }
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Copies the current list box contents into the two column keys, leaving the key columns
        /// out of the chosen list. It then clears both cached tables so the next grid or history
        /// load queries with the new columns. The "view" command passes true to also record the
        /// grid's current layout as its default for clearing; "moveall" passes false.
        /// </summary>
        protected void refreshColumnSessionLists(bool storeLayout)
        {
            try
            {
                // Update available columns in session
                List<string> availableColumns = lbAvailable.Items.Cast<ListEditItem>().Select(s => s.Value.ToString()).ToList();
                Session[this.AVAILABLE_COLUMNS] = availableColumns;

                List<string> chosenColumns = lbChosen.Items.Cast<ListEditItem>().Where(item => item.Value.ToString() != CompositionSourceRowIdFieldName
                                                                                        && item.Value.ToString() != CompositionViewIdFieldName)
                                                                                .Select(item => item.Value.ToString())
                                                                                .ToList();

                // Update chosen columns in session
                Session[this.CHOSEN_COLUMNS] = chosenColumns;

                // Clear current data
                Session[this.VISUALISATION_DATA] = null;
                Session[this.VISUALISATION_HIST_DATA] = null;

                // pass in 'false' to use the existing layout
                if (storeLayout)
                {
                    gvwVisualisation.StoreDefaultLayoutForClearing();
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// A session value outside 0..2, or a missing value read as -1, leaves the MultiView index
        /// as it is. The button offers the other view, and its two texts are exactly the strings
        /// the "view" command in contentCBP_Callback compares against.
        /// </summary>
        private void loadLastView(MultiView mv)
        {
            try
            {
                object index = Session[this.ACTIVE_VIEW_INDEX];
                int view = index != null ? (int)index : -1;
                if (view > -1 && view < 3)
                {
                    mv.ActiveViewIndex = view;
                }

                if (mv.ActiveViewIndex != (int)ViewsEnum.Design)
                {
                    this.btnViewMode.Text = "View Design";
                }
                else
                {
                    this.btnViewMode.Text = "View Results";
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Dispatches on the first parameter key. "view" switches between Design and Results,
        /// "load" opens the version selected in the version grid, and "moveall" transfers every
        /// column between the two list boxes. The chain of negated tests acts as an if/else-if on
        /// those names.
        /// </summary>
        protected void contentCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Parameter))
                {
                    Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
                    if (parameters != null && parameters.Count > 0)
                    {
                        object index = Session[this.ACTIVE_VIEW_INDEX];
                        int viewIndex = index != null ? (int)index : -1;
                        string command;
                        if ((command = parameters.Keys.FirstOrDefault()) != null)
                        {
                            if (!(command == "save"))
                            {
                                if (!(command == "view"))
                                {
                                    if (!(command == "load"))
                                    {
                                        if (!(command == "moveall"))
                                        {
                                        }
                                        else //moveall
                                        {
                                            ASPxListBox sourceListBox;
                                            ASPxListBox destinationListBox;
                                            // The value "available" moves everything from
                                            // lbAvailable to lbChosen; any other value moves the
                                            // other way. Each item is copied by text and value
                                            // before the source is cleared, and the session lists
                                            // are then refreshed without storing a layout.
                                            if (parameters["moveall"] == "available")
                                            {
                                                sourceListBox = this.lbAvailable;
                                                destinationListBox = this.lbChosen;
                                            }
                                            else
                                            {
                                                sourceListBox = this.lbChosen;
                                                destinationListBox = this.lbAvailable;
                                            }
                                            for (int itemCount = sourceListBox.Items.Count, item = 0; item < itemCount; item++)
                                            {
                                                ListEditItem listEditItem3 = sourceListBox.Items[item];
                                                destinationListBox.Items.Add(listEditItem3.Text, listEditItem3.Value);
                                            }
                                            sourceListBox.Items.Clear();
                                            this.refreshColumnSessionLists(false);
                                        }
                                    }
                                    else //load
                                    {
                                        // CHOSEN_COLUMNS must be cleared first, because
                                        // GetStoredSelectedColumns ignores saved preferences while
                                        // that key is set. When saved columns exist for this
                                        // composition and view, they go into session and the
                                        // Results view opens. Otherwise the Design view opens so
                                        // the user can pick columns.
                                        Session[this.VISUALISATION_DATA] = null;
                                        Session[this.VISUALISATION_HIST_DATA] = null;
                                        Session[this.AVAILABLE_COLUMNS] = null;
                                        Session[this.CHOSEN_COLUMNS] = null;
                                        if (!this.GetStoredSelectedColumns())
                                        {
                                            this.mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                            Session[this.ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Design;
                                            this.loadLastView(this.mView);
                                        }
                                        else
                                        {
                                            this.mView.ActiveViewIndex = (int)ViewsEnum.Results;
                                            Session[this.ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Results;
                                            this.loadLastView(this.mView);
                                        }
                                        // The last selected row in the version grid supplies the
                                        // view id. If no row is selected, the callback ends here,
                                        // after the caches have already been cleared and the view
                                        // index changed.
                                        DevExpress.Web.ASPxGridView.ASPxGridView grdCompositionVersions = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");
                                        List<object> IDs = grdCompositionVersions.GetSelectedFieldValues("CompositionViewId");
                                        if (IDs.Count == 0) { return; }
                                        long viewId = Convert.ToInt64(IDs[IDs.Count - 1]);
                                        List<CompositionViewSelection> lstSelections = (List<CompositionViewSelection>)Session[COMP_VERSION_LIST];
                                        // Looks the id up in the cached version list. A missing
                                        // list or an unknown id stores null, which LoadViewContent
                                        // treats as no selection and uses to hide the active
                                        // panel.
                                        Session[this.ACTIVE_VIS] = lstSelections != null ? lstSelections.Find(cv => cv.CompositionViewId == viewId) : null;
                                        this.__activeVisualization = Session[this.ACTIVE_VIS] as CompositionViewSelection;
                                        this.LoadViewContent(this.mView, this.__activeVisualization);
                                        // For Results, the saved layout is applied first, that
                                        // state is then kept as the default for clearing, and the
                                        // saved filter is applied last.
                                        if (this.mView.ActiveViewIndex == (int)ViewsEnum.Results)
                                        {
                                            this.LoadLayout();
                                            gvwVisualisation.StoreDefaultLayoutForClearing();
                                            RestoreFilter();
                                        }
                                    }
                                }
                                else //view
                                {
                                    //get active visualisation view
                                    this.__activeVisualization = Session[this.ACTIVE_VIS] as CompositionViewSelection;
                                    // "View Design" switches to Design unconditionally. "View
                                    // Results" switches only when a selection is active and
                                    // lbChosen holds at least one item; otherwise Design is
                                    // forced. Reading parameters["view"] cannot miss, because
                                    // "view" is the key that was just matched.
                                    string viewIndexString;
                                    if ((viewIndexString = parameters["view"]) != null)
                                    {
                                        if (viewIndexString == "View Design")
                                        {
                                            Session[this.ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Design;
                                            this.mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                            this.loadLastView(this.mView);
                                        }
                                        else
                                        {
                                            if (viewIndexString == "View Results")
                                            {
                                                if (this.__activeVisualization != null && chosenColumnsExist())
                                                {
                                                    Session[this.ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Results;
                                                    this.mView.ActiveViewIndex = (int)ViewsEnum.Results;
                                                    // Storing the chosen columns and dropping the cached
                                                    // table before the switch makes the following
                                                    // LoadViewContent fetch data for exactly the columns
                                                    // now in lbChosen.
                                                    this.refreshColumnSessionLists(true);
                                                    this.loadLastView(this.mView);
                                                }
                                                else
                                                {
                                                    this.mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                                    Session[this.ACTIVE_VIEW_INDEX] = (int)ViewsEnum.Design;
                                                    this.loadLastView(this.mView);
                                                }
                                            }
                                        }
                                    }
                                    // Content and layout are rebuilt only for an active selection;
                                    // without one, the panels keep what Page_Load set.
                                    if (this.__activeVisualization != null)
                                    {
                                        this.LoadViewContent(this.mView, this.__activeVisualization);
                                        this.LoadLayout();
                                    }
                                }
                            }
                            else //save
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Fetches the distinct composition list only when the session key is empty and reuses the
        /// cached list otherwise. The lookup itself is rebound on every call.
        /// </summary>
        protected void loadCompCombo()
        {
            try
            {
                if (Session[this.COMP_LIST] != null)
                    this.allviews = Session[this.COMP_LIST] as List<CompositionViewSelection>;
                else
                {
                    this.allviews = CompositionViewSelection.GetAllDistinctCompositionViews();
                    Session[this.COMP_LIST] = this.allviews;
                }

                ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                glComposition.DataSource = allviews;
                glComposition.DataBind();
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// The version list is fetched only when none is cached and a composition is chosen;
        /// cbpReloadVersions_Callback refreshes the cache before calling here. Setting KeyFieldName
        /// to CompositionViewId means row selection is tracked by view id.
        /// </summary>
        protected void loadCompVersionGrid()
        {
            try
            {
                DevExpress.Web.ASPxGridView.ASPxGridView cg = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");
                if (Session[this.COMP_VERSION_LIST] == null)
                {
                    ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                    if (glComposition.Value == null)
                    {
                        return;
                    }
                    long compositionMasterRuleId = Convert.ToInt64(glComposition.Value);
                    this.allviews = CompositionViewSelection.GetAllCompositionViewsByCompositionId(compositionMasterRuleId);
                    Session[this.COMP_VERSION_LIST] = this.allviews;
                }
                cg.KeyFieldName = "CompositionViewId";
                cg.DataSource = Session[this.COMP_VERSION_LIST] as List<CompositionViewSelection>;
                cg.DataBind();
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// The list is built only when the session key is empty. Columns of the last selected view
        /// are read from the composition entity named by the second ';'-separated segment of the
        /// lookup text, so "7; Sales" gives "Sales". Key columns are dropped, then chosen columns
        /// are removed case-insensitively, so ["Amount","Name"] with chosen ["name"] leaves
        /// ["Amount"].
        /// </summary>
        protected void loadAvailableColumnsList()
        {
            try
            {
                if (Session[this.AVAILABLE_COLUMNS] == null)
                {
                    ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                    if (glComposition.Value == null)
                    {
                        return;
                    }
                    DevExpress.Web.ASPxGridView.ASPxGridView grdCompositionVersions = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");
                    List<object> IDs = new List<object>();
                    IDs = grdCompositionVersions.GetSelectedFieldValues("CompositionViewId");
                    if (IDs.Count == 0) { return; }

                    long compositionViewId = Convert.ToInt64(IDs[IDs.Count - 1]);
                    List<long> compositionViewIds = new List<long> { compositionViewId };
                    TALLENEX.TM.Framework.DDL.Entity compositionViewDescriptionAttributesEntity = this._ddlService.Schemas["adm"].Entities["composition_view_description"];
                    using (SimpleDataAccess simpleDataAccess = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(DDLService.GetDefaultConnectionString()))
                    {
                        var entit = this.service.GetCompositionEntity(glComposition.Text.Split(';')[1].Trim(), this._ddlService);
                        var availableColumns = new List<CompositionService.CompositionAttribute>();
                        this.service.GetCompositionViewAttributes(entit, compositionViewIds, compositionViewDescriptionAttributesEntity, simpleDataAccess, out availableColumns);
                        var res = availableColumns.Where(a => a.ColumnName != CompositionSourceRowIdFieldName
                                                           && a.ColumnName != CompositionViewIdFieldName)
                                                 .Select(s => s.ColumnName.ToString()).ToList();
                        if (Session[this.CHOSEN_COLUMNS] != null)
                        {
                            var chosenColumns = (List<string>)Session[this.CHOSEN_COLUMNS];
                            Session[this.AVAILABLE_COLUMNS] = res.Except(chosenColumns, StringComparer.OrdinalIgnoreCase).ToList();
                        }
                        else
                            Session[this.AVAILABLE_COLUMNS] = res;
                    }
                }
                // The list box is cleared and rebound from the session list on every call, so the
                // session copy, not earlier changes to the box, decides what it shows.
                this.lbAvailable.Items.Clear();
                this.lbAvailable.DataSource = (List<string>)Session[this.AVAILABLE_COLUMNS];
                this.lbAvailable.DataBind();
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// lbChosen is cleared first, so an empty session key leaves it empty. The filter keeps the
        /// two key columns out of the box even when the session list holds them, since
        /// loadVisualisationGrid appends both names to the list it takes from this key.
        /// </summary>
        protected void loadChosenColumnsList()
        {
            try
            {
                this.lbChosen.Items.Clear();
                if (Session[this.CHOSEN_COLUMNS] != null)
                {
                    this.lbChosen.DataSource = (from item in (List<string>)Session[this.CHOSEN_COLUMNS]
                                                where item != CompositionSourceRowIdFieldName && item != CompositionViewIdFieldName
                                                select item).ToList<string>();
                    this.lbChosen.DataBind();
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        protected void designTransferCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Parameter))
                {
                    Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
                    if (parameters != null && parameters.Count > 0)
                    {
                        string command;
                        if ((command = parameters.Keys.FirstOrDefault()) == null)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Moves every selected item in lbChosen by offset as a block. For a positive offset the
        /// loop walks from the end, so an item that was moved down is not visited again. With
        /// [A,B,C,D], B and C selected and offset 1, C moves first to give [A,B,D,C], then B gives
        /// [A,D,B,C]. Walking forward would meet B again after moving it.
        /// </summary>
        protected void MoveSelection(int offset)
        {
            try
            {
                if (this.lbChosen.Items.Count < 1)
                {
                    return;
                }
                else if (!this.CanMoveSelection(offset)) { return; }

                for (int n = 0; n < this.lbChosen.Items.Count; n++)
                {
                    int i = offset > 0 ? this.lbChosen.Items.Count - 1 - n : n;
                    if (this.lbChosen.Items[i].Selected)
                    {
                        this.lbChosen.Items.Move(i, i + offset);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        /// <summary>
        /// Returns true only when the whole selected range still fits after shifting. With five
        /// items and indexes 0 and 2 selected, offset 1 passes (3 &lt; 5) but -1 fails (-1 is not
        /// &gt; -1). With nothing selected, the sentinels wrap in C#'s default unchecked arithmetic
        /// (int.MaxValue + 1 becomes int.MinValue), so offsets 1 and -1 both give false.
        /// </summary>
        protected bool CanMoveSelection(int offset)
        {
            try
            {
                int minimumSelectedIndex = int.MaxValue;
                int maximumSelectedIndex = int.MinValue;
                for (int i = 0; i < this.lbChosen.Items.Count; i++)
                {
                    if (this.lbChosen.Items[i].Selected)
                    {
                        if (i < minimumSelectedIndex) minimumSelectedIndex = i;
                        if (i > maximumSelectedIndex) maximumSelectedIndex = i;
                    }
                }
                return minimumSelectedIndex + offset > -1 && maximumSelectedIndex + offset < this.lbChosen.Items.Count;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }

        }

        //reload


        protected void cbpReloadData_Callback(object source, CallbackEventArgsBase e)
        {
            this.loadVisualisationGrid();
        }

        /// <summary>
        /// lbChosen is rebound from session first, so the emptiness check reflects the session
        /// list. Data is queried only on a cache miss, and that needs a chosen composition and a
        /// selected version; otherwise the method returns before binding. Saved preferences are
        /// used only when CHOSEN_COLUMNS is empty. Otherwise lbChosen's values are used, written to
        /// session and saved as the user's column preference.
        /// </summary>
        protected void loadVisualisationGrid()
        {
            try
            {
                using (TALLENEX.TM.Framework.DDL.SimpleDataAccess simpleDataAccess = new TALLENEX.TM.Framework.DDL.SimpleDataAccess(DDLService.GetDefaultConnectionString()))
                {
                    this.loadChosenColumnsList();
                    if (!this.chosenColumnsExist())
                    {
                        return;
                    }
                    if (this.Session[this.VISUALISATION_DATA] == null)
                    {
                        ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                        if (glComposition.Value == null)
                        {
                            return;
                        }

                        DevExpress.Web.ASPxGridView.ASPxGridView grdCompositionVersions = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");
                        List<object> IDs = grdCompositionVersions.GetSelectedFieldValues("CompositionViewId");
                        if (IDs.Count == 0)
                        {
                            return;
                        }

                        long viewId = Convert.ToInt64(IDs[IDs.Count - 1]);

                        var entit = this.service.GetCompositionEntity(glComposition.Text.Split(';')[1].Trim(), this._ddlService);

                        TALLENEX.TM.Framework.DDL.Entity descriptionEntity = this._ddlService.Schemas["adm"].Entities["composition_view_description"];

                        var selectedColumns = new List<string>();
                        if (this.GetStoredSelectedColumns())
                            selectedColumns = Session[this.CHOSEN_COLUMNS] as List<string>;
                        else
                        {
                            selectedColumns = lbChosen.Items.Cast<ListEditItem>().Select(s => s.Value.ToString()).ToList();
                            Session[this.CHOSEN_COLUMNS] = selectedColumns;
                            this.SetStoredSelectedColumns();
                        }

                        // The key columns are appended after SetStoredSelectedColumns has run, so
                        // the saved preference holds only user columns while the query still
                        // returns the two key columns the grid needs.
                        selectedColumns.Add(CompositionSourceRowIdFieldName);
                        selectedColumns.Add(CompositionViewIdFieldName);

                        DataTable viewData = this.service.GetCompositionView(
                                                            entit,
                                                            descriptionEntity,
                                                            viewId,
                                                            null,
                                                            null,
                                                            false,
                                                            null,
                                                            null,
                                                            null,
                                                            simpleDataAccess,
                                                            selectedColumns,
                                                            true);

                        Session[this.VISUALISATION_DATA] = viewData;
                    }
                    this.BindGridView();
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Counts the items in lbChosen, not the session list, so the result depends on the list
        /// box having been bound in this request.
        /// </summary>
        protected bool chosenColumnsExist()
        {
            if (this.lbChosen.Items == null)
            {
                return false;
            }
            var selectedColumns = lbChosen.Items.Cast<ListEditItem>().Select(s => s.Value.ToString()).ToList();
            return selectedColumns.Count > 0;
        }

        /// <summary>
        /// Columns are cleared so none from an earlier table remain. With no cached table,
        /// loadVisualisationGrid queries, caches and calls back into this method, which sets
        /// DataSource and binds; the outer call then binds again. The header template needs
        /// Session[ACTIVE_VIS]; when it is null the exception is logged before DataBind. The key
        /// and record_name columns are hidden after binding, each only if present.
        /// </summary>
        protected void BindGridView()
        {
            try
            {
                this.gvwVisualisation.Columns.Clear();
                this.gvwVisualisation.KeyFieldName = CompositionSourceRowIdFieldName;
                if (this.Session[this.VISUALISATION_DATA] != null)
                {
                    this.gvwVisualisation.DataSource = this.Session[this.VISUALISATION_DATA];
                }
                else
                {
                    this.loadVisualisationGrid();
                }
                CompositionColumnHeaderTemplate template = new CompositionColumnHeaderTemplate(((CompositionViewSelection)Session[ACTIVE_VIS]).CompositionViewId);
                gvwVisualisation.Templates.HeaderCaption = template;
                this.gvwVisualisation.DataBind();
                if (this.gvwVisualisation.Columns[CompositionViewIdFieldName] != null)
                {
                    this.gvwVisualisation.Columns[CompositionViewIdFieldName].Visible = false;
                }
                if (this.gvwVisualisation.Columns[CompositionSourceRowIdFieldName] != null)
                {
                    this.gvwVisualisation.Columns[CompositionSourceRowIdFieldName].Visible = false;
                }
                if (this.gvwVisualisation.Columns["record_name"] != null)
                {
                    this.gvwVisualisation.Columns["record_name"].Visible = false;
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// A "clear" key first unselects every version row. The chosen composition's versions are
        /// then fetched again, bypassing the session cache, and stored before loadCompVersionGrid
        /// rebinds the grid. Without a chosen composition, nothing happens.
        /// </summary>
        protected void cbpReloadVersions_Callback(object source, CallbackEventArgsBase e)
        {
            try
            {
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

                ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                if (glComposition.Value == null)
                {
                    return;
                }

                DevExpress.Web.ASPxGridView.ASPxGridView grdCompositionVersions = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");
                if (parameters.ContainsKey("clear"))
                {
                    grdCompositionVersions.Selection.UnselectAll();
                }

                long compositionMasterRuleId = Convert.ToInt64(glComposition.Value);
                List<CompositionViewSelection> newComposition = CompositionViewSelection.GetAllCompositionViewsByCompositionId(compositionMasterRuleId);

                this.Session[this.COMP_VERSION_LIST] = newComposition;
                this.loadCompVersionGrid();
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        #region Layout Persistance

        //The identifier is used to store the current view state
        protected string GetIdentifier() //This a specified string specific to this page that must be unique
        {
            long mrId = Convert.ToInt64(glComposition.Value);
            if (mrId == 0) { return ""; }
            List<object> IDs = grdCompositionVersions.GetSelectedFieldValues("CompositionViewId");
            if (IDs.Count == 0) { return ""; }
            return mrId.ToString() + "|" + IDs[IDs.Count - 1].ToString();
        }

        #region Column Persistence

        /// <summary>
        /// Joins the chosen list with '|', so ["Amount","Name"] gives "Amount|Name". It saves the
        /// result under the current tab name, GetIdentifier() and user name, the same three keys
        /// GetStoredSelectedColumns reads back.
        /// </summary>
        protected void SetStoredSelectedColumns()
        {
            var columnList = Session[CHOSEN_COLUMNS] as List<string>;
            string columns = String.Join("|", columnList.ToArray());
            gvwVisualisation.SaveSelectedColumns(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), GetIdentifier(), columns, SessionCommon.UserName);
        }

        /// <summary>
        /// Returns false when nothing is stored or when the stored text holds only separators, such
        /// as "||". Otherwise a value like "Amount|Name" is split back into ["Amount","Name"] and
        /// placed in session for the next column loads.
        /// </summary>
        protected bool GetStoredSelectedColumns()
        {
            if (Session[this.CHOSEN_COLUMNS] != null) return false; //ignore stored columns, something was set the session key

            var selectedColumns = gvwVisualisation.GetSelectedColumns(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), GetIdentifier(), SessionCommon.UserName);
            if (selectedColumns == null) { return false; }
            if (selectedColumns.Replace("|", "").Length == 0) { return false; }
            Session[CHOSEN_COLUMNS] = selectedColumns.Split(new char[] { '|' }).ToList<string>();
            return true;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Saves the grid layout under the tab name, GetIdentifier() and user name.
        /// gvwVisualisation_ClientLayout calls it only in the Results view.
        /// </summary>
        private void SaveLayout()
        {
            gvwVisualisation.SaveLayout(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), GetIdentifier(), SessionCommon.UserName);
        }

        #endregion

        #region Filter

        /// <summary>
        /// Filters are keyed by "identifier|" plus GetIdentifier(), for example "identifier|42|17",
        /// while layout and columns use the bare identifier. RestoreFilter reads with the same
        /// prefix.
        /// </summary>
        private void SaveFilter(string filterExpression)
        {
            gvwVisualisation.SaveFilter(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), "identifier|" + GetIdentifier(), filterExpression, SessionCommon.UserName);
        }

        /// <summary>
        /// After the saved layout is applied, the Distribute Now button in the grid's title
        /// template is shown only when the AllowDistributeNow app setting parses as true, in any
        /// letter case. A missing or unparsable setting hides it, and nothing changes if the button
        /// is not found.
        /// </summary>
        private void LoadLayout()
        {
            gvwVisualisation.LoadLayout(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), GetIdentifier(), SessionCommon.UserName);
            //show or hide distribute now button
            ASPxButton btnDistribute = gvwVisualisation.FindTitleTemplateControl("btnDistributeNow") as ASPxButton;
            bool isDistributeVisible = false;
            if (btnDistribute != null)
                btnDistribute.Visible = bool.TryParse(ConfigurationManager.AppSettings["AllowDistributeNow"], out isDistributeVisible)
                                                    ? isDistributeVisible
                                                    : false;        
        }

        /// <summary>
        /// Applies the same button visibility rule after restoring the filter, so the setting holds
        /// whichever of the two methods runs.
        /// </summary>
        private void RestoreFilter()
        {
            gvwVisualisation.LoadFilter(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), "identifier|" + GetIdentifier(), SessionCommon.UserName);
            //show or hide distribute now button
            ASPxButton btnDistribute = gvwVisualisation.FindTitleTemplateControl("btnDistributeNow") as ASPxButton;
            bool isDistributeVisible = false;
            if (btnDistribute != null)
                btnDistribute.Visible = bool.TryParse(ConfigurationManager.AppSettings["AllowDistributeNow"], out isDistributeVisible)
                                                    ? isDistributeVisible
                                                    : false;
        }
        #endregion

        /// <summary>
        /// "ClearPreferences" drops the saved grid settings for the current tab, composition view
        /// and user. A failure there is logged under its own prefix so the grid is still rebound.
        /// Any other non-empty command only rebinds.
        /// </summary>
        protected void gvwVisualisation_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Parameters))
                {
                    Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameters);
                    if (parameters != null && parameters.Count > 0)
                    {
                        string command;
                        if ((command = parameters.Keys.FirstOrDefault()) != null)
                        {
                            if (command == "ClearPreferences")
                            {
                                try
                                {
                                    gvwVisualisation.ClearGridSettings(((pagACInvest)this.Page).LastLoadedTabControl.ToString(), GetIdentifier(), SessionCommon.UserName);
                                }
                                catch (Exception err)
                                {
                                    LoggingManager.LogGalveVoSystemError("[Clear Preferences]:", err);
                                }
                            }
                        }
                        this.BindGridView();
                    }
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        #region Layout callbacks
        /// <summary>
        /// Layout events are ignored unless the Results view is active, so requests in Design mode
        /// neither save nor load the grid layout.
        /// </summary>
        protected void gvwVisualisation_ClientLayout(object sender, ASPxClientLayoutArgs e)
        {
            if (mView.ActiveViewIndex != (int)ViewsEnum.Results) return;

            if (e.LayoutMode == ClientLayoutMode.Saving)
            {
                SaveLayout();
            }
            else //layout mode: loading
            {
                this.LoadLayout();
            }
        }

        /// <summary>
        /// Each time the auto filter builds criteria, their text is saved. A null criteria fails
        /// the type test and is saved as an empty string.
        /// </summary>
        protected void gvwVisualisation_ProcessColumnAutoFilter(object sender, ASPxGridViewAutoFilterEventArgs e)
        {
            if (e.Kind == GridViewAutoFilterEventKind.CreateCriteria)
            {
                SaveFilter(e.Criteria is DevExpress.Data.Filtering.CriteriaOperator ? e.Criteria.ToString() : string.Empty);
            }
        }

        protected void gvwVisualisation_DataBound(object sender, EventArgs e)
        {

        }
        #endregion
        /// <summary>
        /// Keeps row selection in step with focus. FocusedRowIndex -1 means no row is focused, so
        /// nothing is selected.
        /// </summary>
        protected void gvwVisualisation_FocusedRowChanged(object sender, EventArgs e)
        {
            if (gvwVisualisation.FocusedRowIndex > -1)
            {
                ((ASPxGridView)sender).Selection.SelectRow(((ASPxGridView)sender).FocusedRowIndex);
            }
        }

        /// <summary>
        /// Gives each data cell an onMouseDown call to VIZOnCellClick. The arguments are, in order:
        /// the quoted, URL-encoded cell value; the view id; the source row id; the quoted column
        /// name; the composition id; the version id; and last the grid's client name, which is {0}
        /// placed at the end. Apostrophes become %27 after encoding so none can close the quoted
        /// string, turning "it's" into "it%27s". A null value throws and is logged, leaving that
        /// cell without a handler.
        /// </summary>
        protected void gvwVisualisation_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            try
            {
                ASPxGridView gv = sender as ASPxGridView;

                try
                {
                    string compositionViewId = e.GetValue("composition_view_id").ToString();
                    string sourceRowId = e.GetValue("source_row_id").ToString();
                    string columnName = e.DataColumn.FieldName.ToString();

                    long masterruleid = GetCompositionMasterRuleid();
                    string fieldmasterruleid = masterruleid.ToString();

                    long compverid = GetCompositionRuleVersionId();
                    string fieldversionid = compverid.ToString();

                    string cellvalue = e.CellValue.ToString();

                    var vizpopupdata = HttpUtility.UrlEncode(cellvalue).Replace("'", "%27");

                    e.Cell.Attributes.Add("onMouseDown",
                                          String.Format(
                                                        "VIZOnCellClick('{1}',{2},{3},'{4}',{5},{6},{0})",
                                                        gv.ClientInstanceName,
                                                        vizpopupdata,
                                                        compositionViewId,
                                                        sourceRowId,
                                                        columnName,
                                                        fieldmasterruleid,
                                                        fieldversionid
                                                        ));
                }
                catch (Exception er)
                {
                    LoggingManager.LogGalveVoSystemError(er);
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Adds "Empty" and "Not Empty" at positions 1 and 2, right after the list's first entry.
        /// For a field Amount, the queries read "[Amount] is null OR [Amount] = ''" and "[Amount]
        /// is not null AND [Amount] != ''", so blank strings count as empty.
        /// </summary>
        protected void gvwVisualisation_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
        {
            try
            {
                FilterValue emptyFilterValue = new FilterValue("Empty", null);
                emptyFilterValue.Query = string.Format("[{0}] is null OR [{0}] = ''", e.Column.FieldName);
                e.Values.Insert(1, emptyFilterValue);

                FilterValue notEmptyFilterValue = new FilterValue("Not Empty", null);
                notEmptyFilterValue.Query = string.Format("[{0}] is not null AND [{0}] != ''", e.Column.FieldName);
                e.Values.Insert(2, notEmptyFilterValue);
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Each known item name flips one grid display setting; unknown names change nothing.
        /// </summary>
        protected void ASPxPopupMenu1_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            try{
            if (e.Item != null)
            {
                string id;
                if ((id = e.Item.Name) != null)
                {
                    if (id == "Preview")
                    {
                        gvwVisualisation.Settings.ShowPreview = !gvwVisualisation.Settings.ShowPreview;
                        return;
                    }
                    if (id == "GroupBy")
                    {
                        gvwVisualisation.Settings.ShowGroupPanel = !gvwVisualisation.Settings.ShowGroupPanel;
                        return;
                    }
                    if (id == "FilterRow")
                    {
                        gvwVisualisation.Settings.ShowFilterRow = !gvwVisualisation.Settings.ShowFilterRow;
                        return;
                    }
                    if (id == "HeaderFilter")
                    {
                        gvwVisualisation.Settings.ShowHeaderFilterButton = !gvwVisualisation.Settings.ShowHeaderFilterButton;
                    }
                }
                }
                }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// "Filter" and "ColumnsChooser" return at once. The three exports set landscape, an 8pt
        /// font and kept group row states, and the PDF export also sets 1-unit margins; each writes
        /// straight to the response without rebinding. The grid already holds rows, because
        /// Page_Load rebinds it through LoadViewContent when Results is active with a selection.
        /// Any other name, including null, rebinds the grid.
        /// </summary>
        protected void mnuToolbar_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            try{
            string id;
            if ((id = e.Item.Name) != null)
            {
                if (id == "Filter" || id == "ColumnsChooser")
                    return;

                if (id == "ExportToExcel")
                {
                    this.gridExporter.Landscape = true;
                    this.gridExporter.Styles.Default.Font.Name = "Gill Sans MT";
                    this.gridExporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    this.gridExporter.PreserveGroupRowStates = true;
                    this.gridExporter.WriteXlsToResponse();
                    return;
                }
                if (id == "ExportToCSV")
                {
                    this.gridExporter.Landscape = true;
                    this.gridExporter.Styles.Default.Font.Name = "Gill Sans MT";
                    this.gridExporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    this.gridExporter.PreserveGroupRowStates = true;
                    this.gridExporter.WriteCsvToResponse();
                    return;
                }
                if (id == "ExportToPDF")
                {
                    this.gridExporter.Landscape = true;
                    this.gridExporter.LeftMargin = 1;
                    this.gridExporter.RightMargin = 1;
                    this.gridExporter.TopMargin = 1;
                    this.gridExporter.BottomMargin = 1;
                    this.gridExporter.Styles.Default.Font.Name = "Gill Sans MT";
                    this.gridExporter.Styles.Default.Font.Size = new FontUnit("8pt");
                    this.gridExporter.PreserveGroupRowStates = true;
                    this.gridExporter.WritePdfToResponse();
                    return;
                }
            }
            this.BindGridView();
            }
                    catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        //popup function
        protected void cbpVizHistoryLoad_Callback(object source, CallbackEventArgsBase e)
        {
            try
            {
                if (this.gvwVisualisation.FocusedRowIndex == -1) { this.gvwVisualisation.FocusedRowIndex = 0; }
                this.loadVisualisationHistoryGrid();
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Reads the source row id and view id from the focused Results row. It then finds the
        /// "cdm" entity whose label equals the composition name taken from the lookup text, and
        /// queries that entity's history entity through the DDL service's own connection. The table
        /// is only stored in session; BindHistoryGridView does the binding. If no entity matches
        /// the label, the null reference is logged.
        /// </summary>
        protected void loadVisualisationHistoryGrid()
        {
            try
            {
                ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                if (glComposition.Value == null)
                {
                    return;
                }

                //get rows focused
                long sourceRowId = Convert.ToInt64(this.gvwVisualisation.GetRowValues(this.gvwVisualisation.FocusedRowIndex, CompositionSourceRowIdFieldName));
                long compositionViewId = Convert.ToInt64(this.gvwVisualisation.GetRowValues(this.gvwVisualisation.FocusedRowIndex, CompositionViewIdFieldName));
                long compositionId = Convert.ToInt64(glComposition.Value);

                string compositionName = glComposition.Text.Split(';')[1].Trim();
                CompositionService service = new CompositionService();

                using (SimpleDataAccess simpleDataAccess = new SimpleDataAccess((SqlConnection)this._ddlService.DataContext.Connection))
                {
                    TALLENEX.TM.Framework.DDL.Entity masterentity = this._ddlService.Schemas["cdm"].Entities.Where(e => e.EntityLabel == compositionName).FirstOrDefault();

                    TALLENEX.TM.Framework.DDL.Entity descriptionEntity = this._ddlService.Schemas["adm"].Entities["composition_view_description"];

                    var viewData = service.GetCompositionRowHistory(masterentity.HistoryEntity, compositionId, compositionViewId, sourceRowId, descriptionEntity, simpleDataAccess);

                    this.Session[this.VISUALISATION_HIST_DATA] = viewData;

                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Binds the cached history table keyed by view id, then hides the id columns and
        /// record_name where the grid has them. On an empty cache, the loader fills the session key
        /// and DataBind runs with the grid's current DataSource.
        /// </summary>
        protected void BindHistoryGridView()
        {
            try
            {
                if (this.Session[this.VISUALISATION_HIST_DATA] != null)
                {
                    this.gvwVizHistItemGridView.DataSource = this.Session[this.VISUALISATION_HIST_DATA];
                }
                else
                {
                    this.loadVisualisationHistoryGrid();
                }
                this.gvwVizHistItemGridView.KeyFieldName = CompositionViewIdFieldName;
                this.gvwVizHistItemGridView.DataBind();
                if (this.gvwVizHistItemGridView.Columns[CompositionViewIdFieldName] != null)
                {
                    this.gvwVizHistItemGridView.Columns[CompositionViewIdFieldName].Visible = false;
                }
                if (this.gvwVizHistItemGridView.Columns["composition_id"] != null)
                {
                    this.gvwVizHistItemGridView.Columns["composition_id"].Visible = false;
                }
                if (this.gvwVizHistItemGridView.Columns["bucket_id"] != null)
                {
                    this.gvwVizHistItemGridView.Columns["bucket_id"].Visible = false;
                }

                if (this.gvwVizHistItemGridView.Columns["master_rule_id"] != null)
                {
                    this.gvwVizHistItemGridView.Columns["master_rule_id"].Visible = false;
                }

                if (this.gvwVizHistItemGridView.Columns["record_name"] != null)
                {
                    this.gvwVizHistItemGridView.Columns["record_name"].Visible = false;
                }

            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Each export rebinds the history grid first so the exporter has rows. Only the PDF export
        /// sets margins and keeps group row states. A null name, "Filter", "ColumnsChooser" and any
        /// unknown name return without action.
        /// </summary>
        protected void mnuToolbarHistory_ItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            try{
            string id;
            if ((id = e.Item.Name) == null || id == "Filter" || id == "ColumnsChooser")
            {
                return;
            }
            if (id == "ExportToExcel")
            {
                this.BindHistoryGridView();
                this.ASPxGridViewExporter1.Landscape = true;
                this.ASPxGridViewExporter1.Styles.Default.Font.Name = "Gill Sans MT";
                this.ASPxGridViewExporter1.Styles.Default.Font.Size = new FontUnit("8pt");
                this.ASPxGridViewExporter1.WriteXlsToResponse();
                return;
            }
            if (id == "ExportToCSV")
            {
                this.BindHistoryGridView();
                this.ASPxGridViewExporter1.Landscape = true;
                this.ASPxGridViewExporter1.Styles.Default.Font.Name = "Gill Sans MT";
                this.ASPxGridViewExporter1.Styles.Default.Font.Size = new FontUnit("8pt");
                this.ASPxGridViewExporter1.WriteCsvToResponse();
                return;
            }
            if (!(id == "ExportToPDF"))
            {
                return;
            }
            this.BindHistoryGridView();
            this.ASPxGridViewExporter1.Landscape = true;
            this.ASPxGridViewExporter1.LeftMargin = 1;
            this.ASPxGridViewExporter1.RightMargin = 1;
            this.ASPxGridViewExporter1.TopMargin = 1;
            this.ASPxGridViewExporter1.BottomMargin = 1;
            this.ASPxGridViewExporter1.PreserveGroupRowStates = true;
            this.ASPxGridViewExporter1.Styles.Default.Font.Name = "Gill Sans MT";
            this.ASPxGridViewExporter1.Styles.Default.Font.Size = new FontUnit("8pt");
            this.ASPxGridViewExporter1.WritePdfToResponse();
            }
                    catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Rebinds on every custom callback so the history grid has its data while handling it.
        /// </summary>
        protected void gvwVizHistItemGridView_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
        {
            this.BindHistoryGridView();
        }

        /// <summary>
        /// Rebinds after a page change so the new page is drawn from the cached history table.
        /// </summary>
        protected void gvwVizHistItemGridView_PageIndexChanged(object sender, EventArgs e)
        {
            this.BindHistoryGridView();
        }

        //popup mange label
        protected void cbkLabelCompView_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            try
            {
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

                this.lblCompLabelMessage.Text = "";

                string label = parameters["labeltext"];

                //update complabel into schema
                CompositionHelper.AddCompositionViewLabel(this.__activeVisualization.CompositionId, this.__activeVisualization.CompositionViewId, label);
                e.Result = "0";
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// With a "loadlabel" key, copies the label of the last selected version row into the text
        /// box. With no row selected, the box keeps its current text.
        /// </summary>
        protected void cbpCompViewLoadLabel_Callback(object source, CallbackEventArgsBase e)
        {

            try
            {
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

                switch (parameters.ContainsKey("loadlabel"))
                {
                    case true:
                        DevExpress.Web.ASPxGridView.ASPxGridView vergrid = (DevExpress.Web.ASPxGridView.ASPxGridView)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("cbpReloadVersions").FindControl("grdCompositionVersions");

                        if (vergrid != null)
                        {
                            List<object> Labels;
                            Labels = vergrid.GetSelectedFieldValues("Label");
                            if (Labels.Count == 0) { return; }
                            txtCompViewLabel.Text = Labels[Labels.Count - 1].ToString();
                        }
                        break;
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        //load candidates

        protected void loadDistributionFids()
        {
            try
            {
                //call candidate service to get the fids 
                DistributionService service = new DistributionService();

                //get composition selected
                ASPxGridLookup glComposition = (ASPxGridLookup)rplMain.FindControl("compviewSplitter").FindControl("lhsCBP").FindControl("glComposition");
                ListDistributionFidsRequest request = new ListDistributionFidsRequest();
                request.CompositionId = Convert.ToInt64(glComposition.Value);

                if (request.CompositionId > 0)
                {
                    this.cboDistributionFids.DataSource = service.ListDistributionFids(request).DistributionFidSummarys.ToList();
                    this.cboDistributionFids.ValueType = typeof(long);
                    this.cboDistributionFids.ValueField = "DistributionFidId";
                    this.cboDistributionFids.TextField = "DistributionFidName";
                    this.cboDistributionFids.DataBind();
                    this.cboDistributionFids.SelectedIndex = -1;
                }
            }
            catch (Exception er)
            {
                LoggingManager.LogGalveVoSystemError(er);
            }
        }

        /// <summary>
        /// Refills the distribution file definition combo for the currently chosen composition.
        /// </summary>
        protected void cbDistributionFids_CallBack(object source, CallbackEventArgsBase e)
        {
            this.loadDistributionFids();
        }

        //fire distribution
        protected void cbkDistributeNow_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)
        {
            this.lblDistributeMessage.Text = "";
            e.Result = "0";

            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            if (WorkflowHelper.IsWorkerWaiting("Distribution", this.cboDistributionFids.Text))
            {
                e.Result = "-2";
                return;
            }
            if (WorkflowHelper.IsWorkerInProcess("Distribution", this.cboDistributionFids.Text))
            {
                e.Result = "-3";
                return;
            }

            //get all the required values
            this.__activeVisualization = Session[this.ACTIVE_VIS] as CompositionViewSelection;

            SchedulerOnDemandService work = new SchedulerOnDemandService();

            SetDistributionWorkerRequest request = new SetDistributionWorkerRequest()
                {
                    CompositionViewId = this.__activeVisualization.CompositionViewId,
                    DistributionName = string.Empty,
                    FileDefinitionId = Convert.ToInt64(this.cboDistributionFids.Value)
                };

            work.SetDistributionWorker(request);   
        }
        #endregion
    }
}
