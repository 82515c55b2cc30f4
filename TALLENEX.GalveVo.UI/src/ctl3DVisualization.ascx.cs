/*
 * Runs a web user control for building, searching and browsing visualizations of entities, either
 * from a source schema or from the LDM. On the left, two tree lists (source and LDM) are rebuilt
 * from lists of VisualizationView cached in Session; tree edit events and the lhsCBP callback add,
 * rename or remove entries in those lists and then rebind the trees. On the right, a MultiView
 * holds Browse, Design and Search views: contentCBP picks the view and LoadViewContent fills it
 * from the active Visualization. Design moves attributes into VisualizationColumns, Search turns
 * the search grid's editor cells into VisualizationValues, and Browse shows focus-entity and
 * related-entity rows. Every request restores the active visualization from Session in Page_Load,
 * so each handler that changes it writes it back to Session. InitControl clears all Session keys
 * unless the request is a postback and this tab was the last one loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Data;
using DevExpress.Web;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Data.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Web.Data;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Framework.Visualization3D;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Drawing;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctl3DVisualization : BaseControl
    {

        /// <summary>
        /// The numeric values double as tab indexes of schemaTypeTabs, 0 for source and 1 for LDM,
        /// as the "load" branch of contentCBP_Callback and the "rem" branch of lhsCBP_Callback
        /// assume.
        /// </summary>
        public enum VisualizationEnum
        {
            Source = 0,
            Ldm
        }

        /// <summary>
        /// The values must match the order of the MultiView's views, because LoadViewContent
        /// switches on mView.ActiveViewIndex as 0, 1 and 2. They also serve as the item values of
        /// ddeSwitchViews, so that FindByValue(ActiveViewIndex) can select the matching entry.
        /// </summary>
        public enum ViewsEnum
        {
            Browse = 0,
            Design,
            Search
        }

        #region PageProperties

        /// <summary>
        /// Session key for the MultiView index, stored as a boxed int. LoadLastView and
        /// contentCBP_Callback read it back with a direct (int) cast.
        /// </summary>
        public const string ActiveViewIndex = "ctl3DVisualization.ActiveViewIndex";

        /// <summary>
        /// Session key for the active Visualization object. The _activeVisualization field only
        /// lives for one request, so any change that must last is written back under this key.
        /// </summary>
        public const string ActiveVis = "ctl3DVisualization.Visualization";

        /// <summary>
        /// Session key for the cached source-tree list. GetVisualizationViewsbyType fills it on
        /// first use. Setting it to null makes the next read load the list from VisualizationHelper
        /// again.
        /// </summary>
        public const string SrcVisViews = "ctl3DVisualization.SrcVisualizationViews";

        /// <summary>
        /// Session key for the cached LDM-tree list. It follows the same lazy fill and null reset
        /// as the source list.
        /// </summary>
        public const string LdmVisViews = "ctl3DVisualization.LdmVisualizationViews";

        public const string ActiveVisSourceId = "ctl3DVisualization.DefaultSourceId";

        public const string SelectedAttrGroup = "ctl3DVisualization.SelectedAttributeGroup";

        /// <summary>
        /// Session key for the focus-entity row id picked in Browse. LoadViewContent uses it with
        /// BrowseRelatedEntityName to reload the related grid after a callback. The "search" action
        /// resets it to null, while "clearRelatedEntity" sets it to an empty string.
        /// </summary>
        public const string BrowseFocusEntityRowId = "ctl3DVisualization.BrowseFocusEntityRowId";

        /// <summary>
        /// Session key for the related entity name picked in Browse. It is reselected in
        /// lbxRelEntities by its text.
        /// </summary>
        public const string BrowseRelatedEntityName = "ctl3DVisualization.BrowseRelatedEntityName";

        private VisualizationHelper _helper;
        /// <summary>
        /// Instance-level helper calls such as GetSourceSchemas and GetSearchTable go through this
        /// property, while static calls use the VisualizationHelper type directly.
        /// </summary>
        public VisualizationHelper Helper
        {
            set { _helper = value; }
            // When no helper was assigned, each read builds a new VisualizationHelper without
            // storing it, so two calls in one request may use different instances.
            get { return _helper == null ? new VisualizationHelper() : _helper; }
        }

        private Visualization _activeVisualization;
        /// <summary>
        /// Wraps the per-request field. contentCBP_Callback reads it through this property after
        /// assigning the field from Session.
        /// </summary>
        public Visualization ActiveVisualization
        {
            set { _activeVisualization = value; }
            get { return _activeVisualization; }
        }

        public int ActiveVisualizationId { get; set; }

        #endregion

        #region PageEvents

        #region Events Overrides

        /// <summary>
        /// Clears all state except when this is a postback and the hosting page reports that this
        /// 3D tab was the last one loaded. So a first load, or a switch from another tab, starts
        /// with an empty control. The cast to pagACInvest throws if the control sits on any other
        /// page type.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.ThreeDVisualization && IsPostBack)
            {
                return;
            }
            // we reset, to a virgin state
            Session[ActiveViewIndex] = null;
            // Each of these keys is set to null so that the later reads, all of which use "as"
            // casts or null checks, fall back to their defaults.
            Session[ActiveVis] = null;
            Session[SrcVisViews] = null;
            Session[LdmVisViews] = null;
            Session[ActiveVisSourceId] = null;
            Session[BrowseFocusEntityRowId] = null;
            Session[BrowseRelatedEntityName] = null;
            Session[SelectedAttrGroup] = null;
        }

        /// <summary>
        /// Sets the thread culture from the request before anything is parsed or formatted. It then
        /// binds both trees early, so that later tree events in the same request (inserting,
        /// updating, deleting, and the "load" callback) can find nodes by key.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);
            LoadLhsTreeContent(srcTree, VisualizationEnum.Source);
            LoadLhsTreeContent(ldmTree, VisualizationEnum.Ldm);
        }


        /// <summary>
        /// Runs on every request, callbacks included. It selects the LDM tab, fills the view
        /// switcher, binds the source and schema combos, restores the view index and active
        /// visualization from Session, and then fills the current view.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            schemaTypeTabs.ActiveTabIndex = (int)VisualizationEnum.Ldm;
            // Each item's value is the ViewsEnum integer, so it equals the MultiView index it
            // selects.
            ddeSwitchViews.Items.AddRange(new List<ListEditItem>() { new ListEditItem(ViewsEnum.Browse.ToString(), (int)ViewsEnum.Browse), new ListEditItem(ViewsEnum.Design.ToString(), (int)ViewsEnum.Design), new ListEditItem(ViewsEnum.Search.ToString(), (int)ViewsEnum.Search) });
            LoadSources(ddeSwitchSrc);
            LoadAllSchemas();
            LoadLastView(mView);
            // May be null, for example right after InitControl reset the state. LoadViewContent
            // then hides the panels of the current view.
            _activeVisualization = Session[ActiveVis] as Visualization;
            LoadViewContent(mView, _activeVisualization);
        }

        #endregion

        #region Callbacks
        protected void cbpVisualization_Callback(object sender, CallbackEventArgsBase e)
        {
        }

        /// <summary>
        /// The parameter string is split into a dictionary by CallbackHelper.GetParameters, and the
        /// first key names the action. "add", "rem" and "refresh" rely on _activeVisualization,
        /// which Page_Load restored from Session earlier in the same request.
        /// </summary>
        protected void lhsCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            var kvp = CallbackHelper.GetParameters(e.Parameter);
            if (kvp != null && kvp.Count > 0)
            {
                switch (kvp.Keys.FirstOrDefault())
                {
                    case "add":
                        // All three keys must be present, or nothing happens. "sch" is the schema
                        // name from the popup, "ent" is the entity and "name" is the new
                        // visualization name.
                        if (kvp.ContainsKey("sch") && kvp.ContainsKey("ent") && kvp.ContainsKey("name"))
                        {
                            var tabIndex = schemaTypeTabs.ActiveTabIndex;
                            if (!string.IsNullOrEmpty(kvp["ent"]))
                            {
                                Session[ActiveVis] = null;
                                // A schema of "LDM" or an empty one yields an LDM visualization
                                // with a null SchemaName and IsSource false. Any other schema
                                // yields a source visualization. For example, sch=LDM,
                                // ent=Customer, name=V1 gives SchemaName null, IsSource false, and
                                // goes to the LDM list.
                                _activeVisualization = new Visualization { VisualizationName = kvp["name"], SchemaName = (kvp["sch"] != "LDM" && !string.IsNullOrEmpty(kvp["sch"])) ? kvp["sch"] : null, EntityName = kvp["ent"], IsSource = kvp["sch"] != "LDM" && !string.IsNullOrEmpty(kvp["sch"]) };
                                Session[ActiveVis] = _activeVisualization;
                            }

                            // If "ent" was empty, the visualization restored in Page_Load is used
                            // here instead of a new one.
                            var vws = GetVisualizationViewsbyType(_activeVisualization.IsSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                            // Id -1 marks the entry as unsaved. The "load" branch of
                            // contentCBP_Callback turns any negative id at level 2 into a fresh
                            // Visualization rather than a store lookup.
                            vws.Add(new VisualizationView(-1, _activeVisualization.VisualizationName, _activeVisualization.EntityName, _activeVisualization.IsSource, _activeVisualization.SchemaName, false));
                            Session[_activeVisualization.IsSource ? SrcVisViews : LdmVisViews] = vws;
                            // Rebinds only the tree of the affected type, so the new entry shows
                            // under its entity group.
                            LoadLhsTreeContent(_activeVisualization.IsSource ? srcTree : ldmTree, _activeVisualization.IsSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                        }
                        break;
                    case "rem":
                        // The active visualization is dropped from Session at once, but
                        // _activeVisualization still holds it for the rest of this request, and
                        // the branch below uses it.
                        Session[ActiveVis] = null;
                        // Maps the source flag to the tab index, 0 for source and 1 for LDM,
                        // matching VisualizationEnum.
                        var schemaTypeTabIndex = _activeVisualization.IsSource ? 0 : 1;
                        // A positive id means the visualization is stored. It is removed from the
                        // store and filtered out of the cached list by id.
                        if (_activeVisualization.VisualizationId > 0)
                        {
                            VisualizationHelper.RemoveVisualization(_activeVisualization);
                            var vis = GetVisualizationViewsbyType(schemaTypeTabIndex == 0 ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                            vis = vis.Where(a => a.VisualizationId != _activeVisualization.VisualizationId).ToList();
                            Session[schemaTypeTabIndex == 0 ? SrcVisViews : LdmVisViews] = vis;
                        }
                        else
                        {
                            var vis = GetVisualizationViewsbyType(schemaTypeTabIndex == 0 ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                            // Keeps every entry that differs in schema, entity or name. So it
                            // drops all unsaved entries that match all three, duplicates included.
                            vis = vis.Where(a => a.SchemaName != _activeVisualization.SchemaName || a.EntityName != _activeVisualization.EntityName || (a.SchemaName == _activeVisualization.SchemaName && a.EntityName == _activeVisualization.EntityName && a.VisualizationName != _activeVisualization.VisualizationName)).ToList();
                            Session[schemaTypeTabIndex == 0 ? SrcVisViews : LdmVisViews] = vis;
                        }
                        break;
                    case "remEntity":
                        // Only forgets the active visualization. The cached lists and trees stay
                        // as they are.
                        Session[ActiveVis] = null;
                        var schemaTypeTabIndx = _activeVisualization.IsSource;
                        break;
                    

                    case "refresh":
                        var isSrc = _activeVisualization.IsSource;
                        // Clearing the cached list makes LoadLhsTreeContent, through
                        // GetVisualizationViewsbyType, fetch the list again from
                        // VisualizationHelper.
                        Session[_activeVisualization.IsSource ? SrcVisViews : LdmVisViews] = null;
                        LoadLhsTreeContent(_activeVisualization.IsSource ? srcTree : ldmTree, _activeVisualization.IsSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                        break;
                }
            }
        }

        #endregion

        #region Events Helpers

        #region MainContent

        /// <summary>
        /// Only indexes from 0 to 2 (ViewsEnum has three names) are applied. A missing or
        /// out-of-range value, such as a stored 5, leaves the MultiView on its current view, and
        /// the combo then shows whatever view is active.
        /// </summary>
        private void LoadLastView(MultiView mv)
        {
            var storedViewIndex = Session[ActiveViewIndex];
            var viewIndex = (storedViewIndex != null) ? (int)storedViewIndex : -1;
            if (viewIndex > -1 && viewIndex < Enum.GetNames(typeof(ViewsEnum)).Length)
            {
                mv.ActiveViewIndex = viewIndex;
            }
            ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(mv.ActiveViewIndex);
        }

        /// <summary>
        /// A null visualization leaves the three labels unchanged.
        /// </summary>
        public void LoadVisualizationHeader(Visualization vis)
        {
            if (vis != null)
            {
                lblVisID.Text = "ID: " + vis.VisualizationId;
                lblVisName.Text = "Name: " + vis.VisualizationName;
                lblFocusEntity.Text = "Focus Entity: " + vis.EntityName;
            }
        }

        #region Views

        /// <summary>
        /// Fills only the view the MultiView currently shows, with case numbers following
        /// ViewsEnum. For a null visualization it hides that view's panels. The header labels are
        /// refreshed at the end in every case.
        /// </summary>
        private void LoadViewContent(MultiView mv, Visualization v)
        {
            switch (mv.ActiveViewIndex)
            {
                case 0:
                    if (v != null)
                    {
                        SetViewContentVisibility(ViewsEnum.Browse, true);
                        // An LDM visualization can be browsed against any source, so the source
                        // combo is rebound and selected by schema name, or set to the first item.
                        // A source visualization already has a fixed schema, so the combo is
                        // hidden.
                        if (!v.IsSource)
                        {
                            LoadSources(ddeSwitchSrc);
                            if (!string.IsNullOrEmpty(v.SchemaName))
                            {
                                ddeSwitchSrc.SelectedItem = ddeSwitchSrc.Items.FindByText(v.SchemaName);
                            }
                            else
                            {
                                ddeSwitchSrc.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            ddeSwitchSrc.Visible = false;
                        }

                        // Passes no source id, so LoadFocusEntity takes the source from
                        // ddeSwitchSrc or, failing that, from Session.
                        LoadFocusEntity(v, null);
                        LoadDefinedRelatedEntityList(lbxRelEntities, v);
                        ///Select from the single state variable SrcRelAEntity in wuth the value of BrowseRelatedEntityName
                        if (Session[BrowseRelatedEntityName] != null && lbxRelEntities.Items.Count > 0)
                        {
                            // FindByText returns null when the stored name is not in the list,
                            // which leaves nothing selected and skips the reload below.
                            lbxRelEntities.SelectedItem = lbxRelEntities.Items.FindByText(Session[BrowseRelatedEntityName] as string);
                        }
                        // The related grid is reloaded only when both a related entity and a focus
                        // row are known. This restores the Browse state that "loadRelatedEntity"
                        // saved.
                        if (lbxRelEntities.SelectedItem != null && Session[BrowseFocusEntityRowId] != null)
                        {
                            LoadBrowseRelatedEntity(v, lbxRelEntities.SelectedItem.Text, Session[BrowseFocusEntityRowId] as string);
                        }
                    }
                    else
                    {
                        SetViewContentVisibility(ViewsEnum.Browse, false);
                    }
                    break;
                case 1:
                    if (v != null)
                    {
                        lblDesignFocusEntity.Text = "Focus Entity: " + v.EntityName;
                        // Without an entity name the design panels are neither shown nor hidden.
                        if (!string.IsNullOrEmpty(v.EntityName))
                        {
                            SetViewContentVisibility(ViewsEnum.Design, true);
                            // The left grid lists the focus entity's attributes not yet in the
                            // visualization. The right grid (designGrid) gets the chosen ones,
                            // because a null relEntityName makes LoadVisualizationDesign use the
                            // focus entity.
                            LoadAttributes(grdAttributes, v, v.EntityName);
                            LoadVisualizationDesign(v, designGrid, null);
                            LoadAllRelatedEntityList(grdRelatedEntities, v);
                            // Uses the first selected related entity, if any, to fill the related
                            // attribute grid. When none is selected, that grid keeps its previous
                            // content.
                            var relEntNames = grdRelatedEntities.GetSelectedFieldValues(new string[] { "ObjectName" });
                            if (relEntNames.Count>0)
                            {
                                LoadAttributes(grdRelatedAttributes, v, relEntNames[0].ToString());
                            }
                            // A non-empty name is required here, since a null or empty one would
                            // make LoadVisualizationDesign fall back to the focus entity's
                            // columns.
                            LoadVisualizationDesign(v, relatedDesignGrid, "dummyEntity");
                        }
                    }
                    else
                    {
                        SetViewContentVisibility(ViewsEnum.Design, false);
                    }
                    break;
                case 2:
                    if (v != null)
                    {
                        SetViewContentVisibility(ViewsEnum.Search, true);
                        // For an LDM visualization the search runs against one source. The chosen
                        // source name is written into SchemaName, and both the visualization and
                        // the source id are stored in Session for later callbacks. A schema of
                        // "LDM" counts as unset and selects the first source.
                        if (!v.IsSource)
                        {
                            LoadSources(ddeDefaultSrc);
                            if (!string.IsNullOrEmpty(v.SchemaName) && v.SchemaName != "LDM")
                            {
                                ddeDefaultSrc.SelectedItem = ddeDefaultSrc.Items.FindByText(v.SchemaName);
                            }
                            else
                            {
                                ddeDefaultSrc.SelectedIndex = 0;
                            }
                            v.SchemaName = ddeDefaultSrc.SelectedItem.Text;
                            Session[ActiveVis] = v;
                            Session[ActiveVisSourceId] = ddeDefaultSrc.SelectedItem.Value;
                        }
                        else
                        {
                            ddeDefaultSrc.Visible = false;
                        }
                        LoadSearchGrid(v);
                    }
                    else
                    {
                        SetViewContentVisibility(ViewsEnum.Search, false);
                    }
                    break;
            }
            LoadVisualizationHeader(v);
        }
        

        /// <summary>
        /// btnSave is shown only for Design, and only when isVisible is true. Browse and Search
        /// always hide it. ddeSwitchViews follows isVisible for all three views.
        /// </summary>
        public void SetViewContentVisibility(ViewsEnum viewName, bool isVisible)
        {
            switch (viewName)
            {
                case ViewsEnum.Browse:
                    browseFocusEntRP.Visible = isVisible;
                    relEntRP.Visible = isVisible;
                    btnSave.Visible = false;
                    ddeSwitchViews.Visible = isVisible;
                    break;
                case ViewsEnum.Design:
                    designViewCBP.Visible = isVisible;
                    btnSave.Visible = isVisible;
                    ddeSwitchViews.Visible = isVisible;
                    break;
                case ViewsEnum.Search:
                    searchRP.Visible = isVisible;
                    btnSave.Visible = false;
                    ddeSwitchViews.Visible = isVisible;
                    break;
            }
        }

        /// <summary>
        /// Binds Id as the value and Name as the text. LoadViewContent later finds items by Name,
        /// while Session and LoadFocusEntity use the Id value.
        /// </summary>
        public void LoadSources(ASPxComboBox cbx)
        {
            cbx.DataSource = Helper.GetSourceSchemas();
            cbx.ValueField = "Id";
            cbx.TextField = "Name";
            cbx.DataBind();
        }

        #endregion //Views

        #region FocusEntity

        /// <summary>
        /// Runs a search for the focus entity and rebuilds the focus grid's columns from the result
        /// table. An LDM visualization needs a source id, taken in this order: the srcId argument,
        /// the ddeSwitchSrc selection, then Session[ActiveVisSourceId]. A source visualization is
        /// searched without one.
        /// </summary>
        private void LoadFocusEntity(Visualization vis, string srcId)
        {
            if (vis == null)
            {
                return;
            }
            DataTable dt = null;
            if (!vis.IsSource)
            {
                int src = -1;
                if (!int.TryParse(srcId, out src))
                {
                    // The combo value is tried only if it is a string, because "as string" yields
                    // null for other types. In that case the Session value is used instead.
                    if (ddeSwitchSrc.SelectedItem == null || !int.TryParse(ddeSwitchSrc.SelectedItem.Value as string, out src))
                    {
                        object sessionSrc = Session[ActiveVisSourceId];
                        // The result is ignored and a failed TryParse leaves src at 0. For
                        // example, srcId null, no combo selection and an empty Session give src 0,
                        // not -1.
                        int.TryParse(Convert.ToString(sessionSrc), out src);
                    }
                }
                dt = VisualizationHelper.Search(vis, src);
            }
            else
            {
                dt = VisualizationHelper.Search(vis);
            }
            var dcol = dt.Columns;
            // Columns are cleared just above, so the Count check below passes on every call. One
            // text column is then built per DataTable column.
            gvwFocusEntityGrid.Columns.Clear();
            gvwFocusEntityGrid.AutoGenerateColumns = false;

            gvwFocusEntityGrid.DataSource = dt;
            if (dcol.Count > 0)
            {
                // The table's first column serves as the grid's row key.
                gvwFocusEntityGrid.KeyFieldName = dcol[0].ColumnName;
            }

            if (gvwFocusEntityGrid.Columns.Count <= 0)
            {
                // All() with a lambda that always returns true is used to visit every column.
                // Column 0, the key, becomes read-only. The others are plain text columns placed
                // by their ordinal, with the caption as tooltip.
                dcol.Cast<DataColumn>().All(v =>
                {
                    if (v.Ordinal > 0)
                    {
                        gvwFocusEntityGrid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = v.Caption,
                            VisibleIndex = v.Ordinal,
                            ToolTip = v.Caption
                        });
                    }
                    else
                    {
                        gvwFocusEntityGrid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = v.Caption,
                            VisibleIndex = v.Ordinal,
                            ToolTip = v.Caption,
                            ReadOnly = true,
                            Visible = true
                        });
                    }
                    return true;
                });
            }

            gvwFocusEntityGrid.DataBind();
        }

        /// <summary>
        /// Sets every auto-filter cell to substring matching, so typing "abc" matches "xabcx".
        /// </summary>
        protected void grid_AutoFilterCellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            e.Column.Settings.AutoFilterCondition = AutoFilterCondition.Contains;
        }

        #endregion //FocusEntity

        #region RelatedEntity

        /// <summary>
        /// Searches the related entity's rows for the given focus-row id. The grid is bound only
        /// when the result has columns, using the first column as key and generated columns.
        /// Otherwise its columns stay cleared and the data source is set without a DataBind call.
        /// </summary>
        private void LoadBrowseRelatedEntity(Visualization vis, string relatedEntity, string id)
        {
            if (vis == null)
            {
                return;
            }

            DataTable dt = VisualizationHelper.Search(vis, relatedEntity, id);
            gvwRelatedEntityGrid.Columns.Clear();

            gvwRelatedEntityGrid.DataSource = dt;
            if (dt != null && dt.Columns.Count > 0)
            {
                gvwRelatedEntityGrid.Settings.ShowTitlePanel = true;
                gvwRelatedEntityGrid.KeyFieldName = dt.Columns[0].ColumnName;
                gvwRelatedEntityGrid.AutoGenerateColumns = true;
                gvwRelatedEntityGrid.DataBind();
            }
        }

        /// <summary>
        /// Fills the Browse list box with the related entities defined in the visualization.
        /// LoadViewContent then reselects one by text.
        /// </summary>
        private void LoadDefinedRelatedEntityList(ASPxListBox lb, Visualization vis)
        {
            lb.DataSource = Helper.GetDefinedRelatedEntities(vis);
            lb.DataBind();
        }

        /// <summary>
        /// Lists every entity related to the focus entity, for the Design view's related-entity
        /// picker.
        /// </summary>
        private void LoadAllRelatedEntityList(ASPxGridView grid, Visualization vis)
        {
            grid.DataSource = Helper.GetAllRelatedEntities(vis.EntityName, vis.SchemaName, vis.IsSource);
            grid.DataBind();
        }

        /// <summary>
        /// Binds the attributes of entityName that the visualization does not yet use. The grid's
        /// client instance name and entity name are passed to the browser through JSProperties.
        /// Each key is updated if present and added otherwise, because Dictionary.Add throws on a
        /// key that already exists.
        /// </summary>
        private void LoadAttributes(ASPxGridView grid, Visualization vis, string entityName)
        {
            grid.DataSource = Helper.GetNotSelectedEntityAttributes(vis, entityName);
            if (grid.JSProperties.ContainsKey("cpInstanceName"))
            {
                grid.JSProperties["cpInstanceName"] = grid.ClientInstanceName;
            }
            else
            {
                grid.JSProperties.Add("cpInstanceName", grid.ClientInstanceName);
            }

            if (grid.JSProperties.ContainsKey("cpEntityName"))
            {
                grid.JSProperties["cpEntityName"] = entityName;
            }
            else
            {
                grid.JSProperties.Add("cpEntityName", entityName);
            }
            grid.DataBind();
        }

        #endregion //RelatedEntity

        #region VisualizationDesign

        /// <summary>
        /// Shows the visualization's columns for relEntityName, or for the focus entity when that
        /// is null or empty. A null result becomes an empty list, so the grid binds with no rows.
        /// </summary>
        private void LoadVisualizationDesign(Visualization vis, ASPxGridView grid, string relEntityName)
        {
            var visCols = VisualizationHelper.GetVisualizationColumns(vis, string.IsNullOrEmpty(relEntityName) ? vis.EntityName : relEntityName);
            if (visCols == null)
            {
                visCols = new List<VisualizationColumn>();
            }
            grid.DataSource = visCols;
            // AttributeName is the row key, so GetSelectedFieldValues("AttributeName") in the
            // "rem" design action returns the names of the selected rows.
            grid.KeyFieldName = "AttributeName";
            grid.AutoGenerateColumns = false;
            // Columns are created only the first time, while the grid has none. Visible are the
            // group, the name and the Search checkbox. EntityName, Order, Format and ColumnSort
            // are bound but hidden.
            if (grid.Columns.Count <= 0)
            {
                var cGrp = new GridViewDataTextColumn
                {
                    FieldName = "AttributeGroup",
                    Caption = "Attribute Group",
                    VisibleIndex = 0,
                    ToolTip = "Attribute Group Name",
                    ReadOnly = true,
                };

                var cName = new GridViewDataTextColumn()
                {
                    FieldName = "AttributeName",
                    Caption = "Attribute Name",
                    VisibleIndex = 1,
                    ToolTip = "Attribute Name"
                };

                var cEntName = new GridViewDataTextColumn()
                {
                    FieldName = "EntityName",
                    Caption = "Entity Name",
                    Visible = false,
                    ToolTip = "Entity Name"
                };

                var colOrder = new GridViewDataSpinEditColumn
                {
                    FieldName = "Order",
                    Caption = "Column Order",
                    Visible = false
                };

                var colSearch = new GridViewDataCheckColumn()
                {
                    FieldName = "Search",
                    Caption = "Search",
                    VisibleIndex = 2,
                    Width = Unit.Pixel(10),
                };

                var colFormat = new GridViewDataTextColumn
                {
                    FieldName = "Format",
                    Caption = "Format",
                    Visible = false,
                    ToolTip = "Formate"
                };

                var colSort = new GridViewDataComboBoxColumn
                {
                    FieldName = "ColumnSort",
                    Caption = "Column Sort",
                    Visible = false,
                    ToolTip = "Column sord order."
                };

                ///Add the easy columns to the grid
                grid.Columns.Add(cGrp);
                // The columns are added in a fixed order. VisibleIndex settles the display order
                // only for the visible ones.
                grid.Columns.Add(cName);
                grid.Columns.Add(cEntName);
                grid.Columns.Add(colOrder);
                grid.Columns.Add(colSearch);
                grid.Columns.Add(colFormat);
                grid.Columns.Add(colSort);
            }
            grid.DataBind();
        }

        protected void grdAttributes_Callback(object sender, CallbackEventArgsBase e)
        {
        }

        #endregion //VisualizationDesign

        #region VisualizationSearch

        /// <summary>
        /// Reads every search row first, empty cells included, so typed but unsearched values
        /// survive the grid rebuild. "Clone" appends the clicked row's filled values. "Delete"
        /// drops every value whose RowId equals the clicked row's key. The result goes back to
        /// Session and the grid is rebuilt.
        /// </summary>
        protected void searchGrid_CustomButtonCallback(object sender, ASPxGridViewCustomButtonCallbackEventArgs e)
        {
            // The search table is fetched here only for its column list, which GetSearchInputRow
            // walks for "Clone".
            var dcol = Helper.GetSearchTable(_activeVisualization);
            var input = GetSearchInput(_activeVisualization, true);
            _activeVisualization.VisualizationValues = input;
            if (e.ButtonID == "Clone")
            {
                ///Clone last row
                var cloneInput = GetSearchInputRow(dcol.Columns, e.VisibleIndex);
                if (cloneInput.Count > 0)
                {
                    _activeVisualization.VisualizationValues.AddRange(cloneInput);
                }
            }
            if (e.ButtonID == "Delete")
            {
                var gridRowValues = searchGrid.GetRowValues(e.VisibleIndex, "RowId");
                int rowId = -1;
                // Nothing is removed unless values exist and the row key parses as an int.
                if (_activeVisualization.VisualizationValues.Count > 0 && gridRowValues != null && int.TryParse(gridRowValues.ToString(), out rowId))
                {
                    _activeVisualization.VisualizationValues = _activeVisualization.VisualizationValues.Where(a => a.RowId != rowId).ToList();
                }
            }
            Session[ActiveVis] = _activeVisualization;
            LoadSearchGrid(_activeVisualization);
        }

        /// <summary>
        /// Rebuilds the search grid from Helper.GetSearchTable, one row per RowId in
        /// VisualizationValues. When the table has no rows but more than one column, one empty
        /// filter row is seeded first.
        /// </summary>
        public void LoadSearchGrid(Visualization vis)
        {
            DataTable dt = Helper.GetSearchTable(vis);
            if (dt != null && dt.Rows.Count == 0 && dt.Columns.Count > 1)
            {
                var objs = new List<VisualizationValue>();
                // objs is still empty here, so the seeded row always gets RowId 1. It targets
                // column 1, the first column after the key, with a null value.
                objs.Add(new VisualizationValue(objs.Any() ? objs.Max(m => m.RowId) + 1 : 1, vis.EntityName, dt.Columns[1].ColumnName, null));
                vis.VisualizationValues = objs;
                Session[ActiveVis] = vis;
                // The table is fetched again so that it includes the seeded row.
                dt = Helper.GetSearchTable(vis);
            }
            var dcol = dt.Columns;
            searchGrid.Columns.Clear();
            searchGrid.AutoGenerateColumns = false;
            searchGrid.DataSource = dt;

            // Search rows are keyed by RowId. The custom-button and input readers use this key to
            // tie editor values to filter rows.
            searchGrid.KeyFieldName = "RowId";

            if (searchGrid.Columns.Count <= 0)
            {
                // An image command column at position 0 carries the Delete button that
                // searchGrid_CustomButtonCallback handles.
                var control = new GridViewCommandColumn()
                {
                    VisibleIndex = 0,
                    ButtonType = System.Web.UI.WebControls.ButtonType.Image,
                    Width = Unit.Pixel(30)
                };
                var delButt = new GridViewCommandColumnCustomButton
                {
                    ID = "Delete",
                    Text = "Delete"
                };
                delButt.Image.ToolTip = "Click here to remove the current filter row.";
                // The sprite class name is suffixed with the page's theme, so the icon follows the
                // active theme.
                delButt.Image.SpriteProperties.CssClass = "dxEditors_fcremovehot_" + Page.Theme;
                delButt.Image.AlternateText = "";
                control.CustomButtons.Add(delButt);
                searchGrid.Columns.Add(control);
                // Each non-key column gets a GridCellInputTemplate typed by the DataColumn's type,
                // which searchGrid_HtmlDataCellPrepared and the input readers rely on. Column 0 is
                // hidden and read-only.
                dcol.Cast<DataColumn>().All(v =>
                {
                    if (v.Ordinal > 0)
                    {
                        searchGrid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = v.Caption,
                            VisibleIndex = v.Ordinal,
                            ToolTip = v.Caption,
                            DataItemTemplate = new GridCellInputTemplate(v.ColumnName, v.DataType)
                        });
                    }
                    else
                    {
                        searchGrid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = v.Caption,
                            VisibleIndex = v.Ordinal,
                            ToolTip = v.Caption,
                            ReadOnly = true,
                            Visible = false
                        });
                    }
                    return true;
                });
            }

            searchGrid.DataBind();
        }

        /// <summary>
        /// Reads the editor of each column in one visible row, chosen by the DataColumn's type
        /// name. Only non-empty values that parse are kept. A value is stored as the text typed, or
        /// the date's ToString(), not as the parsed number. Columns of other types are skipped.
        /// </summary>
        public List<VisualizationValue> GetSearchInputRow(DataColumnCollection dcol, int vIndex)
        {
            var result = new List<VisualizationValue>();
            foreach (DataColumn dc in dcol)
            {
                var colName = dc.ColumnName;
                // The cast yields null for a column that is not a text data column, and the lookup
                // then uses a null column.
                var gridCol = searchGrid.Columns[colName] as GridViewDataTextColumn;
                switch (dc.DataType.Name)
                {
                    case "String":
                        var fld = (ASPxTextBox)searchGrid.FindRowCellTemplateControl(vIndex, gridCol, colName);
                        if (fld == null)
                        {
                            break;
                        }
                        // Every value taken from this row carries the row's RowId key, so the
                        // values stay grouped by row.
                        int rowIdVal = Convert.ToInt32(searchGrid.GetRowValues(vIndex, searchGrid.KeyFieldName));
                        if (string.IsNullOrEmpty(fld.Text))
                        {
                            break;
                        }
                        result.Add(new VisualizationValue(rowIdVal, _activeVisualization.EntityName, colName, fld.Text));
                        break;
                    case "Int32":
                    case "Int64":
                        var fld1 = (ASPxTextBox)searchGrid.FindRowCellTemplateControl(vIndex, gridCol, colName);
                        if (fld1 == null)
                        {
                            break;
                        }
                        int rowIdVal1 = Convert.ToInt32(searchGrid.GetRowValues(vIndex, searchGrid.KeyFieldName));
                        long val1 = -1;
                        // Both Int32 and Int64 columns are checked with long.TryParse. For
                        // example, "42" is kept and "4x" is dropped.
                        if (string.IsNullOrEmpty(fld1.Text) || !long.TryParse(fld1.Text, out val1))
                        {
                            break;
                        }
                        result.Add(new VisualizationValue(rowIdVal1, _activeVisualization.EntityName, colName, fld1.Text));
                        break;
                    case "DateTime":
                        var fld2 = (ASPxDateEdit)searchGrid.FindRowCellTemplateControl(vIndex, gridCol, colName);
                        if (fld2 == null)
                        {
                            break;
                        }
                        int rowIdVal2 = Convert.ToInt32(searchGrid.GetRowValues(vIndex, searchGrid.KeyFieldName));
                        // A date editor left unset reports DateTime.MinValue, and that case is
                        // skipped.
                        if (fld2.Date == DateTime.MinValue)
                        {
                            break;
                        }
                        result.Add(new VisualizationValue(rowIdVal2, _activeVisualization.EntityName, colName, fld2.Date.ToString()));
                        break;
                    case "Decimal":
                        var fld3 = (ASPxTextBox)searchGrid.FindRowCellTemplateControl(vIndex, gridCol, colName);
                        if (fld3 == null)
                        {
                            break;
                        }
                        int rowIdVal3 = Convert.ToInt32(searchGrid.GetRowValues(vIndex, searchGrid.KeyFieldName));
                        decimal val3 = -1;
                        if (string.IsNullOrEmpty(fld3.Text) || !decimal.TryParse(fld3.Text, out val3))
                        {
                            break;
                        }
                        result.Add(new VisualizationValue(rowIdVal3, _activeVisualization.EntityName, colName, fld3.Text));
                        break;
                    case "Boolean":
                        var fld4 = (ASPxComboBox)searchGrid.FindRowCellTemplateControl(vIndex, gridCol, colName);
                        if (fld4 == null)
                        {
                            break;
                        }
                        int rowIdVal4 = Convert.ToInt32(searchGrid.GetRowValues(vIndex, searchGrid.KeyFieldName));

                        bool val4 = false;
                        // The combo's value must parse as a bool. Its items are set to true and
                        // false in searchGrid_HtmlDataCellPrepared.
                        if (fld4.Value == null || !bool.TryParse(fld4.Value.ToString(), out val4))
                        {
                            break;
                        }
                        result.Add(new VisualizationValue(rowIdVal4, _activeVisualization.EntityName, colName, Convert.ToString(fld4.Value)));
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Walks every visible row and, for each row, every attribute that the visualization
        /// defines on the focus entity, reading the matching editor by DataTypeEnum. With
        /// ignoreEmptyOrInvalid true, every value found is returned as it stands, which keeps the
        /// grid state across rebuilds. With false, only filled and parseable values are returned,
        /// which is what the "search" action uses. Note that true means keep, not drop.
        /// </summary>
        public List<VisualizationValue> GetSearchInput(Visualization vis, bool ignoreEmptyOrInvalid)
        {
            var result = new List<VisualizationValue>();

            var rowCount = searchGrid.VisibleRowCount;
            for (int rowNr = 0; rowNr < rowCount; rowNr++)
            {
                // The column list is requested again for each row, inside the loop.
                var focusEntAttributes = VisualizationHelper.GetFocusEntityVisualizationColumns(vis);
                foreach (VisualizationColumn vCol in focusEntAttributes)
                {
                    var gridCol = searchGrid.Columns[vCol.AttributeName] as GridViewDataTextColumn;
                    switch (vCol.DataType)
                    {
                        case DataTypeEnum.Text:
                            var fld = (ASPxTextBox)searchGrid.FindRowCellTemplateControl(rowNr, gridCol, vCol.AttributeName);
                            if (fld == null)
                            {
                                break;
                            }
                            int rowIdVal = Convert.ToInt32(searchGrid.GetRowValues(rowNr, searchGrid.KeyFieldName));
                            if (!string.IsNullOrEmpty(fld.Text) || ignoreEmptyOrInvalid)/// Send back only if the value was provided or the parameter is set as ignore empty entries
                            {
                                result.Add(new VisualizationValue(rowIdVal, vis.EntityName, vCol.AttributeName, fld.Text));
                            }
                            break;
                        case DataTypeEnum.Number:
                            var fld1 = (ASPxTextBox)searchGrid.FindRowCellTemplateControl(rowNr, gridCol, vCol.AttributeName);
                            if (fld1 == null)
                            {
                                break;
                            }
                            int rowIdVal1 = Convert.ToInt32(searchGrid.GetRowValues(rowNr, searchGrid.KeyFieldName));
                            long val1 = -1;
                            // For example, text "12a" is skipped when the flag is false but
                            // returned as "12a" when it is true.
                            if ((!string.IsNullOrEmpty(fld1.Text) && long.TryParse(fld1.Text, out val1) || ignoreEmptyOrInvalid))
                            {
                                result.Add(new VisualizationValue(rowIdVal1, vis.EntityName, vCol.AttributeName, fld1.Text));
                            }
                            break;
                        case DataTypeEnum.Date:
                            var fld2 = (ASPxDateEdit)searchGrid.FindRowCellTemplateControl(rowNr, gridCol, vCol.AttributeName);
                            if (fld2 == null)
                            {
                                break;
                            }
                            int rowIdVal2 = Convert.ToInt32(searchGrid.GetRowValues(rowNr, searchGrid.KeyFieldName));
                            // Dates use the "d" short-date format of the current culture. When the
                            // flag is true, an unset date is returned too, formatted as
                            // DateTime.MinValue.
                            if (fld2.Date != DateTime.MinValue || ignoreEmptyOrInvalid)
                            {
                                result.Add(new VisualizationValue(rowIdVal2, vis.EntityName, vCol.AttributeName, string.Format("{0:d}", fld2.Date)));
                            }
                            break;
                        case DataTypeEnum.Decimal:
                            var fld3 = (ASPxTextBox)searchGrid.FindRowCellTemplateControl(rowNr, gridCol, vCol.AttributeName);
                            if (fld3 == null)
                            {
                                break;
                            }
                            int rowIdVal3 = Convert.ToInt32(searchGrid.GetRowValues(rowNr, searchGrid.KeyFieldName));
                            decimal val3 = -1;
                            if ((!string.IsNullOrEmpty(fld3.Text) && decimal.TryParse(fld3.Text, out val3)) || ignoreEmptyOrInvalid)
                            {
                                result.Add(new VisualizationValue(rowIdVal3, vis.EntityName, vCol.AttributeName, fld3.Text));
                            }
                            break;
                        case DataTypeEnum.Boolean:
                            var fld4 = (ASPxComboBox)searchGrid.FindRowCellTemplateControl(rowNr, gridCol, vCol.AttributeName);
                            if (fld4 == null)
                            {
                                break;
                            }
                            int rowIdVal4 = Convert.ToInt32(searchGrid.GetRowValues(rowNr, searchGrid.KeyFieldName));
                            bool val4 = false;
                            if ((fld4.Value != null && bool.TryParse(fld4.Value.ToString(), out val4)) || ignoreEmptyOrInvalid)
                            {
                                result.Add(new VisualizationValue(rowIdVal4, vis.EntityName, vCol.AttributeName, Convert.ToString(fld4.Value)));
                            }
                            break;
                    }
                }
            }
            return result;
        }

        #endregion //VisualizationSearch

        #endregion //MainContent

        #region LhsContent

        /// <summary>
        /// Handles custom callbacks from several grids, which are passed as sender. The first key
        /// of the parsed parameter names the action. Search-row actions work on
        /// _activeVisualization restored in Page_Load and store it back before rebuilding the
        /// search grid.
        /// </summary>
        protected void grid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            var grid = sender as ASPxGridView;
            if (grid == null || string.IsNullOrEmpty(e.Parameters))
            {
                return;
            }
            else
            {
                var kvp = CallbackHelper.GetParameters(e.Parameters);
                if (kvp != null && kvp.Count > 0)
                {
                    switch (kvp.Keys.FirstOrDefault())
                    {
                        case "addNew":
                            var dcol = Helper.GetSearchTable(_activeVisualization);
                            // Values are read with empties kept, so the existing rows carry over
                            // unchanged.
                            var input = GetSearchInput(_activeVisualization, true);
                            if (dcol != null && dcol.Columns.Count > 1)
                            {
                                // The new RowId is one past the highest present. For example, rows
                                // 1 and 2 give 3, and no rows give 1. The row is seeded on column
                                // 1 with a null value, as LoadSearchGrid does.
                                int newRowId = input.Any() ? input.Max(m => m.RowId) + 1 : 1;
                                input.Add(new VisualizationValue(newRowId, _activeVisualization.EntityName, dcol.Columns[1].ColumnName, null));
                            }
                            _activeVisualization.VisualizationValues = input;
                            Session[ActiveVis] = _activeVisualization;
                            LoadSearchGrid(_activeVisualization);
                            break;
                        case "clear":
                            // With no values left, LoadSearchGrid finds an empty table and seeds
                            // one blank row again, provided the table has more than one column.
                            _activeVisualization.VisualizationValues = new List<VisualizationValue>();
                            Session[ActiveVis] = _activeVisualization;
                            LoadSearchGrid(_activeVisualization);
                            break;
                        case "loadFocusEntity":
                            // Selection and focus are cleared before the focus grid is rebound for
                            // the source id passed in the parameter.
                            grid.Selection.UnselectAll();
                            grid.FocusedRowIndex = -1;
                            LoadFocusEntity(_activeVisualization, kvp["loadFocusEntity"]);
                            break;
                        case "loadRelatedEntity":
                            // A row id is required. The entity name and row id are kept in Session
                            // so that LoadViewContent can restore the related grid on later
                            // requests.
                            if (kvp.ContainsKey("loadRelatedEntity") && kvp.ContainsKey("rowid") && !string.IsNullOrEmpty(kvp["rowid"]))
                            {
                                LoadBrowseRelatedEntity(_activeVisualization, kvp["loadRelatedEntity"], kvp["rowid"]);
                                Session[BrowseRelatedEntityName] = kvp["loadRelatedEntity"];
                                Session[BrowseFocusEntityRowId] = kvp["rowid"];
                            }
                            break;
                        case "loadDesignRelatedEntity":
                            // Redraws the calling grid with the design columns of the related
                            // entity named in the parameter.
                            LoadVisualizationDesign(_activeVisualization, grid, kvp["loadDesignRelatedEntity"]);
                            break;
                        case "clearRelatedEntity":
                            // Empty strings, not null, are stored. LoadViewContent's null checks
                            // therefore still pass, but no list item is found for an empty name.
                            Session[BrowseRelatedEntityName] = string.Empty;
                            Session[BrowseFocusEntityRowId] = string.Empty;
                            grid.Columns.Clear();
                            grid.DataSource = null;
                            grid.DataBind();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the right-hand content panel. "view" switches views, "load" opens a
        /// visualization from a tree node, and "search" runs the search and moves to Browse when
        /// any filter value was given.
        /// </summary>
        protected void contentCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                Dictionary<string, string> kvp = CallbackHelper.GetParameters(e.Parameter);
                if (kvp != null && kvp.Count > 0)
                {
                    object viewSessionVal = Session[ActiveViewIndex];
                    int viewIndex = viewSessionVal != null ? (int)viewSessionVal : 0;
                    switch (kvp.Keys.FirstOrDefault())
                    {
                        case "view":
                            // The active visualization is reloaded from Session before the view
                            // rules below check its columns and values.
                            _activeVisualization = Session[ActiveVis] as Visualization;
                            switch (kvp["view"])
                            {
                                case "Browse":
                                    // Browse needs both designed columns and search values.
                                    // Without columns it falls back to Design, and with columns
                                    // but no values it falls back to Search.
                                    var hasAttr = this.ActiveVisualization != null && (this.ActiveVisualization.VisualizationColumns != null && this.ActiveVisualization.VisualizationColumns.Count > 0);
                                    if (!hasAttr)
                                    {
                                        mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Design);
                                    }
                                    else
                                    {
                                        var hasVals = this.ActiveVisualization != null && (this.ActiveVisualization.VisualizationValues != null && this.ActiveVisualization.VisualizationValues.Count > 0);
                                        if (!hasVals)
                                        {
                                            mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Search);
                                        }
                                        else
                                        {
                                            mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Browse);
                                        }
                                    }
                                    Session[ActiveViewIndex] = mView.ActiveViewIndex;
                                    ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(mView.ActiveViewIndex);
                                    break;
                                case "Design":
                                    // Design is always allowed, because that is where columns are
                                    // added.
                                    Session[ActiveViewIndex] = Convert.ToInt32(ViewsEnum.Design);
                                    mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Design);
                                    break;
                                case "Search":
                                    var hasAttr1 = this.ActiveVisualization != null && (this.ActiveVisualization.VisualizationColumns != null && this.ActiveVisualization.VisualizationColumns.Count > 0);
                                    // Search without any designed columns falls back to Design.
                                    if (!hasAttr1)
                                    {
                                        mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Design);
                                    }
                                    else
                                    {
                                        mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Search);
                                    }
                                    Session[ActiveViewIndex] = mView.ActiveViewIndex;
                                    ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(mView.ActiveViewIndex);
                                    break;
                            }
                            // With no active visualization the view index changes, but its content
                            // is not refilled.
                            if (_activeVisualization != null)
                            {
                                LoadViewContent(mView, _activeVisualization);
                            }
                            break;
                        case "load":
                            var visualizationId = 0;
                            // The parameter is the tree node key. A key that is not an integer
                            // ends the action with nothing changed.
                            if (!int.TryParse(kvp["load"], out visualizationId))
                            {
                                break;
                            }
                            mView.ActiveViewIndex = (int)ViewsEnum.Search;
                            //call every tim because if we do not have any source visualizations, we always have an active ldm node. but maybe we want to peek the other tab and load a current ldm visualization(search case for e.g.)
                            var schemaTabIndex = this.schemaTypeTabs.ActiveTabIndex;

                            // Tab index 1 is the LDM tab. Any other index uses the source tree.
                            ASPxTreeList currentTree = null;
                            switch (schemaTabIndex)
                            {
                                case 1: currentTree = ldmTree; break;
                                default: currentTree = srcTree; break;
                            }

                            var currentNode = currentTree.FindNodeByKeyValue(kvp["load"]);
                            // Throws if the key has no node, before the node's values are read.
                            EnsureNode(currentNode);
                            var isSource = (bool)currentNode.GetValue("IsSource");
                            var visId = (int)currentNode.GetValue("VisualizationId");
                            var entityName = currentNode.GetValue("EntityName") as string;
                            var schemaName = currentNode.GetValue("SchemaName") as string;
                            var visName = currentNode.GetValue("VisualizationName") as string;

                            // Only level-2 nodes are visualizations. For a level-1 entity node,
                            // the visualization restored in Page_Load stays active.
                            if (currentNode.Level == 2)
                            {
                                // A negative id (-1 for unsaved entries) builds a new
                                // Visualization from the node. A stored one is loaded by id, and
                                // the tree name is applied to it, because a rename in the tree
                                // only changes the cached list, not the store.
                                if (visId < 0)
                                {
                                    _activeVisualization = new Visualization { VisualizationId = visId, SchemaName = schemaName, EntityName = entityName, IsSource = isSource, VisualizationName = visName };
                                }
                                else
                                {
                                    _activeVisualization = VisualizationHelper.GetVisualization(visId);
                                    if (_activeVisualization.VisualizationName != visName)
                                    {
                                        _activeVisualization.VisualizationName = visName;
                                    }
                                }
                            }
                            Session[ActiveVis] = _activeVisualization;
                            
                            //desing view here is mandatory so we can add input sources and target entity
                            if (_activeVisualization != null && (_activeVisualization.VisualizationColumns == null || _activeVisualization.VisualizationColumns.Count == 0))
                            {
                                // A visualization without columns is sent to Design instead of the
                                // default Search view.
                                mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Design);
                            }
                            Session[ActiveViewIndex] = mView.ActiveViewIndex;
                            LoadViewContent(mView, _activeVisualization);
                            ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(mView.ActiveViewIndex);
                            break;
                        case "search":
                            // The optional "ds" source id is applied only if it matches one of the
                            // known sources. For an LDM visualization, the source's name is also
                            // copied into SchemaName, so that LoadFocusEntity and the search use
                            // that source.
                            if (kvp.ContainsKey("ds") && !string.IsNullOrEmpty(kvp["ds"]))
                            {
                                int schemaId = -1;
                                if (int.TryParse(kvp["ds"], out schemaId))
                                {
                                    var sources = Helper.GetSourceSchemas();
                                    if (sources.Any(a => a.Id == schemaId))
                                    {
                                        Session[ActiveVisSourceId] = schemaId;
                                        if (!_activeVisualization.IsSource)/// If the view is not part of source views, we need to update too the selected schema name
                                        {
                                            _activeVisualization.SchemaName = sources.Where(a => a.Id == schemaId).FirstOrDefault().Name;
                                        }
                                    }
                                }
                            }
                            Helper.GetSearchTable(_activeVisualization);
                            // Only filled, valid values are kept, so an all-empty search grid
                            // leaves the visualization with no values and the view unchanged.
                            _activeVisualization.VisualizationValues = GetSearchInput(_activeVisualization, false);
                            Session[ActiveVis] = _activeVisualization;
                            if (_activeVisualization.VisualizationValues != null && _activeVisualization.VisualizationValues.Count > 0)
                            {
                                Session[ActiveViewIndex] = Convert.ToInt32(ViewsEnum.Browse);
                                mView.ActiveViewIndex = Convert.ToInt32(ViewsEnum.Browse);
                                // A new search drops the Browse selection of the previous result.
                                Session[BrowseFocusEntityRowId] = null;
                                Session[BrowseRelatedEntityName] = null;
                                LoadViewContent(mView, _activeVisualization);
                                ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(mView.ActiveViewIndex);
                            }
                            break;
                    }
                }
            }
        }

        #endregion

        #region ToolbarContent

        /// <summary>
        /// Handles the toolbar's callback. The result text is sent back to the browser.
        /// </summary>
        protected void cbHelper_Callback(object source, CallbackEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                switch (e.Parameter)
                {
                    case "Save":
                        if (_activeVisualization != null)
                        {
                            try
                            {
                                // Saves the visualization restored from Session, then reloads it
                                // by the returned id and stores that copy, so the active
                                // visualization carries the stored state. A null reload and an
                                // exception both end in a failure message. The exception is
                                // logged.
                                int visId = VisualizationHelper.SaveVisualization(_activeVisualization);
                                //reload visualization
                                var loadedVis = VisualizationHelper.GetVisualization(visId);
                                if (loadedVis != null)
                                {
                                    Session[ActiveVis] = loadedVis;
                                    e.Result = "The current visualization was saved successfully.";
                                }
                                else
                                {
                                    e.Result = "Save operation failed. Try to refresh the page, reselect a visualisation and try again.";
                                }
                            }
                            catch (Exception ex)
                            {
                                e.Result = "Save operation failed. Please contact your administrator.";
                                LoggingManager.LogGalveVoSystemError(ex);
                            }
                        }
                        else
                        {
                            e.Result = "Please select visualization first.";
                            LoggingManager.Debug("_activeVisualization is null.");
                        }

                        break;
                }
            }
        }

        public void LoadAllSchemas()
        {
            // The LDM pseudo-schema with id -1 is listed first. Its text "LDM" is the value that
            // lhsCBP_Callback and lbPopEntity_Callback treat as LDM.
            var schemas = new List<IdNameLabel>() { new IdNameLabel(-1, "LDM", "LDM") };
            schemas.AddRange(Helper.GetSourceSchemas());
            cbxPopSchema.DataSource = schemas;
            cbxPopSchema.DataBind();
        }

        public void LoadEntities(string schemaName, bool isSource)
        {
            lbPopEntity.DataSource = Helper.GetEntities(schemaName, isSource, false);
            lbPopEntity.DataBind();
        }

        /// <summary>
        /// The parameter is the schema name picked in the popup, and "LDM" selects LDM entities
        /// instead of source ones.
        /// </summary>
        protected void lbPopEntity_Callback(object sender, CallbackEventArgsBase e)
        {
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                LoadEntities(e.Parameter, e.Parameter != "LDM");
            }
        }

        /// <summary>
        /// Turns the cached list into a flat list of parent and child rows for the tree list. There
        /// is one group row per entity (LDM) or per schema and entity (source), with
        /// VisualizationId -2, and each visualization appears as a child row under it. A shared
        /// counter i hands out the Id values.
        /// </summary>
        private void LoadLhsTreeContent(ASPxTreeList visTree, VisualizationEnum visType)
        {
            var _allVis = GetVisualizationViewsbyType(visType);
            var i = 0;
            var result = new List<VisualizationView>();
            if (visType == VisualizationEnum.Ldm)
            {
                // In each initializer, ++i runs before ParentId = i, so every group row's ParentId
                // equals its own Id. For example, LDM entries A:v1, A:v2 and B:v3 give group A Id
                // 1 and group B Id 2, and i ends at 2.
                var groupedVis = _allVis.GroupBy(vis => new { vis.EntityName }).Select(grp => new VisualizationView
                {
                    SchemaName = "LDM",
                    EntityName = grp.Key.EntityName,
                    Id = ++i,
                    ParentId = i
                }).ToList();

                ///firts add all roots
                groupedVis.All(v =>
                {
                    // Each group row is named "LDM <entity>", for example "LDM Customer".
                    result.Add(new VisualizationView
                    {
                        SchemaName = v.SchemaName,
                        EntityName = v.EntityName,
                        IsSource = false,
                        VisualizationId = -2,
                        VisualizationName = string.Format("{0} {1}", "LDM", v.EntityName),
                        Id = v.Id,
                        ParentId = v.ParentId,
                        IsDataInput = false
                    });
                    //Create the items - allow multiple items for the same set of key
                    _allVis.Where(x => !x.IsSource && x.EntityName == v.EntityName)
                    .All(y =>
                    {
                        // Children continue the count and point to their group's Id. In the
                        // example above, v1 and v2 get Ids 3 and 4 with ParentId 1, and v3 gets Id
                        // 5 with ParentId 2.
                        result.Add(new VisualizationView { SchemaName = v.SchemaName, EntityName = v.EntityName, IsSource = false, VisualizationId = y.VisualizationId, VisualizationName = y.VisualizationName, Id = ++i, ParentId = v.ParentId, IsDataInput = false });
                        return true;
                    });

                    return true;
                });
            }
            else
            {
                // Source entries are grouped by schema, entity and source flag, and only groups
                // with the source flag set are kept. The Where runs after the Select, so a dropped
                // group has already used up a number, and Ids can have gaps.
                var vws = _allVis.GroupBy(vis => new { vis.SchemaName, vis.EntityName, vis.IsSource }).Select(grp => new VisualizationView()
                {
                    SchemaName = grp.Key.SchemaName,
                    EntityName = grp.Key.EntityName,
                    IsSource = grp.Key.IsSource,
                    Id = ++i,
                    ParentId = i
                }).Where(x => x.IsSource == true).ToList();

                vws.All(v =>
                {
                    // The group row's name joins schema and entity, for example "S1 Orders".
                    result.Add(new VisualizationView { SchemaName = v.SchemaName, EntityName = v.EntityName, IsSource = true, VisualizationId = -2, VisualizationName = string.Format("{0} {1}", v.SchemaName, v.EntityName), Id = v.Id, ParentId = v.ParentId, IsDataInput = false });
                    //Create the items - allow multiple items for the same set of key
                    _allVis.Where(x => x.IsSource && x.SchemaName == v.SchemaName && x.EntityName == v.EntityName)
                    .All(y =>
                    {
                        result.Add(new VisualizationView { SchemaName = v.SchemaName, EntityName = v.EntityName, IsSource = true, VisualizationId = y.VisualizationId, VisualizationName = y.VisualizationName, Id = ++i, ParentId = v.ParentId, IsDataInput = false });
                        return true;
                    });

                    return true;
                });
            }
            visTree.DataSource = result;
            // When the tree has a VisualizationName column, its display and edit cells get
            // image-and-text templates.
            var visColumn = visTree.Columns["VisualizationName"] as TreeListDataColumn;
            if (visColumn != null)
            {
                (visTree.Columns["VisualizationName"] as TreeListDataColumn).DataCellTemplate = new TreeListImageTextDataCellTemplate();
                (visTree.Columns["VisualizationName"] as TreeListDataColumn).EditCellTemplate = new TreeListImageTextEditCellTemplate();
            }
            visTree.DataBind();
        }

        /// <summary>
        /// Moves attributes between a grid of available attributes and a design grid for the entity
        /// in "ent". When "ent" is the focus entity, grdAttributes and designGrid are used.
        /// Otherwise grdRelatedAttributes and relatedDesignGrid are used. Nothing happens when
        /// Session holds no active visualization.
        /// </summary>
        protected void designTransferCBP_Callback(object sender, CallbackEventArgsBase e)
        {
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                Dictionary<string, string> passedValDict = CallbackHelper.GetParameters(e.Parameter);
                if (passedValDict != null && passedValDict.Count > 0)
                {
                    object viewSessionVal = Session[ActiveViewIndex];
                    int viewIndex = viewSessionVal != null ? (int)viewSessionVal : 0;
                    _activeVisualization = Session[ActiveVis] as Visualization;
                    if (_activeVisualization != null)
                    {
                        switch (passedValDict.Keys.FirstOrDefault())
                        {
                            case "add":
                                var isCurrentEntityBrowsingOn = _activeVisualization.EntityName == passedValDict["ent"];
                                var gridInUse = isCurrentEntityBrowsingOn ? designGrid : relatedDesignGrid;
                                var currentEntityName = passedValDict["ent"];
                                var selItemNotSelectedEntityAttr = Helper.GetNotSelectedEntityAttributes(_activeVisualization, passedValDict["ent"]);
                                // "selected" is a comma-separated list of ObjectIds. For example,
                                // "3,7" keeps the available attributes with ObjectId 3 or 7.
                                var selItemsNotSelectedEntityAttr = selItemNotSelectedEntityAttr.Where(a => passedValDict["selected"].Split(',').Contains(a.ObjectId.ToString())).ToList();

                                ///Add only the current selection
                                foreach (var v in selItemsNotSelectedEntityAttr)
                                {
                                    // Each new column gets Order = current count + 1, so it goes
                                    // after the existing ones. For example, with 4 columns, two
                                    // additions get orders 5 and 6. Every new column starts with
                                    // no sort.
                                    _activeVisualization.VisualizationColumns.Add(new VisualizationColumn(isCurrentEntityBrowsingOn ? _activeVisualization.EntityName : passedValDict["ent"], v.ObjectName, v.ObjectLabel, v.ParentName, _activeVisualization.VisualizationColumns.Count + 1, TALLENEX.GalveVo.Framework.Visualization3D.ColumnSortOrder.None, v.ObjectDataType, true));
                                }

                                Session[ActiveVis] = _activeVisualization;
                                // Both grids are rebound, so the moved attributes leave the
                                // available list and appear in the design grid.
                                LoadAttributes(isCurrentEntityBrowsingOn ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                                LoadVisualizationDesign(_activeVisualization, gridInUse, currentEntityName);
                                break;

                            case "addAll":
                                var isCurrentEntityBrowsingOn1 = _activeVisualization.EntityName == passedValDict["ent"];
                                var gridInUse1 = isCurrentEntityBrowsingOn1 ? designGrid : relatedDesignGrid;
                                ///Add all entity attributes into current index selection
                                var selItemNotSelectedEntityAttr1 = Helper.GetNotSelectedEntityAttributes(_activeVisualization, passedValDict["ent"]).ToList();
                                // Same as "add", but takes every attribute still available for the
                                // entity.
                                foreach (var v in selItemNotSelectedEntityAttr1)
                                {
                                    _activeVisualization.VisualizationColumns.Add(new VisualizationColumn(isCurrentEntityBrowsingOn1 ? _activeVisualization.EntityName : passedValDict["ent"], v.ObjectName, v.ObjectLabel, v.ParentName, _activeVisualization.VisualizationColumns.Count + 1, TALLENEX.GalveVo.Framework.Visualization3D.ColumnSortOrder.None, v.ObjectDataType, true));
                                }
                                Session[ActiveVis] = _activeVisualization;
                                LoadAttributes(isCurrentEntityBrowsingOn1 ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                                LoadVisualizationDesign(_activeVisualization, gridInUse1, passedValDict["ent"]);
                                break;

                            case "rem":
                                var isCurrentEntityBrowsingOn2 = _activeVisualization.EntityName == passedValDict["ent"];
                                var gridInUse2 = isCurrentEntityBrowsingOn2 ? designGrid : relatedDesignGrid;
                                // The design grid is bound first, so that its selected rows can be
                                // read by AttributeName.
                                LoadVisualizationDesign(_activeVisualization, gridInUse2, passedValDict["ent"]);
                                if (!string.IsNullOrEmpty(passedValDict["rem"]))
                                {
                                    // The selection holds attribute names because AttributeName is
                                    // the design grid's key.
                                    List<object> selValues = gridInUse2.GetSelectedFieldValues(new string[] { "AttributeName" });
                                    foreach (string attrname in selValues)
                                    {
                                        // Removal is by AttributeName within the given entity, so
                                        // other entities' columns of that name stay.
                                        _activeVisualization.VisualizationColumns = _activeVisualization.VisualizationColumns.Where(v => v.AttributeName != attrname || v.EntityName != passedValDict["ent"]).ToList();
                                    }
                                }
                                Session[ActiveVis] = _activeVisualization;
                                // The client can send the string "undefined" when no entity is
                                // set, and the grids are not rebound in that case.
                                if (!string.IsNullOrEmpty(passedValDict["ent"]) && passedValDict["ent"] != "undefined")
                                {
                                    LoadVisualizationDesign(_activeVisualization, gridInUse2, passedValDict["ent"]);
                                    LoadAttributes(isCurrentEntityBrowsingOn2 ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                                }
                                break;

                            case "remAll":
                                if (!string.IsNullOrEmpty(passedValDict["ent"]) && passedValDict["ent"] != "undefined")
                                {
                                    // Removes every column of this entity. A column is dropped
                                    // when some column from GetColumnsForEntity has the same
                                    // entity and attribute name. For example, columns Order.Id,
                                    // Order.Date and Customer.Id with "ent" Order leave only
                                    // Customer.Id.
                                    var currentEntityCols = _activeVisualization.GetColumnsForEntity(passedValDict["ent"]);
                                    // With no columns at all, the branch ends before anything is
                                    // written back to Session.
                                    if (!_activeVisualization.VisualizationColumns.Any())
                                    {
                                        break;
                                    }
                                    _activeVisualization.VisualizationColumns = _activeVisualization.VisualizationColumns.Where(a =>
                                        {
                                            if (currentEntityCols.Where(x => x.EntityName == a.EntityName).Any())
                                            {
                                                if (currentEntityCols.Where(x => x.EntityName == a.EntityName).Where(b => b.AttributeName == a.AttributeName).Any())
                                                {
                                                    return false;
                                                }
                                                return true;
                                            };
                                            return true;
                                        }
                                    ).ToList();

                                    Session[ActiveVis] = _activeVisualization;
                                    var isCurrentEntityBrowsingOn3 = _activeVisualization.EntityName == passedValDict["ent"];
                                    var gridInUse3 = isCurrentEntityBrowsingOn3 ? designGrid : relatedDesignGrid;
                                    LoadVisualizationDesign(_activeVisualization, gridInUse3, passedValDict["ent"]);
                                    LoadAttributes(isCurrentEntityBrowsingOn3 ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                                }
                                break;

                            case "loadRelatedEntities":
                                // Fills the related grids when the user picks another related
                                // entity in the Design view.
                                LoadAttributes(grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                                LoadVisualizationDesign(_activeVisualization, relatedDesignGrid, passedValDict["ent"]);
                                break;
                            
                        }
                    }
                }
            }
        }

        #endregion

        #region EventHooks

        /// <summary>
        /// Puts each data row's key on the row as the HTML attribute attrRowId for client script.
        /// Only a string key comes through "as string". Any failure is logged, so one row cannot
        /// stop the grid from rendering.
        /// </summary>
        protected void grid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            var grid = sender as ASPxGridView;
            try
            {
                if (e.RowType == GridViewRowType.Data)
                {
                    e.Row.Attributes.Add("attrRowId", e.GetValue(grid.KeyFieldName) as string);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        protected void searchGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
        }

        /// <summary>
        /// Copies each cell's value into its template editor, chosen by the template's data type.
        /// Columns without a template, such as the hidden key column, are skipped. The number, date
        /// and boolean editors also get PerformSearch as their client KeyPress handler, but the
        /// text editor does not.
        /// </summary>
        protected void searchGrid_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            if (e.DataColumn == null || e.DataColumn.DataItemTemplate == null)
            {
                return;
            }
            switch (((GridCellInputTemplate)e.DataColumn.DataItemTemplate).DataType.Name)
            {
                case "String":
                    ASPxTextBox str = searchGrid.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, e.DataColumn.FieldName) as ASPxTextBox;
                    str.Text = System.Convert.ToString(e.CellValue);
                    break;
                case "Int32":
                case "Int64":
                    ASPxTextBox str1 = searchGrid.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, e.DataColumn.FieldName) as ASPxTextBox;
                    str1.ClientSideEvents.KeyPress = "PerformSearch";
                    str1.Text = System.Convert.ToString(e.CellValue);
                    break;
                case "DateTime":
                    ASPxDateEdit str2 = searchGrid.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, e.DataColumn.FieldName) as ASPxDateEdit;
                    str2.ClientSideEvents.KeyPress = "PerformSearch";
                    DateTime val;
                    // A cell that does not parse as a date leaves the editor unset, and the input
                    // readers then treat it as empty.
                    if (e.CellValue != null && DateTime.TryParse(e.CellValue.ToString(), out val))
                    {
                        str2.Date = val;
                    }
                    break;
                case "Decimal":
                    ASPxTextBox str3 = searchGrid.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, e.DataColumn.FieldName) as ASPxTextBox;
                    str3.ClientSideEvents.KeyPress = "PerformSearch";
                    str3.Text = System.Convert.ToString(e.CellValue);
                    break;
                case "Boolean":
                    ASPxComboBox str4 = searchGrid.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, e.DataColumn.FieldName) as ASPxComboBox;
                    str4.Items.Clear();
                    // The items are rebuilt on every call, Yes with value true at index 0 and No
                    // with value false at index 1. For example, a cell value "True" selects Yes.
                    str4.Items.AddRange(new List<ListEditItem> { new ListEditItem("Yes", true), new ListEditItem("No", false) });
                    str4.ClientSideEvents.KeyPress = "PerformSearch";
                    bool val1;
                    if (e.CellValue != null && bool.TryParse(e.CellValue.ToString(), out val1))
                    {
                        str4.SelectedIndex = val1 ? 0 : 1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts the group and attribute names on each design row for client script. Errors are
        /// logged, not thrown.
        /// </summary>
        protected void designGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            try
            {
                if (e.RowType == GridViewRowType.Data)
                {
                    e.Row.Attributes.Add("attrGrpName", e.GetValue("AttributeGroup") as string);
                    e.Row.Attributes.Add("attrName", e.GetValue("AttributeName") as string);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        protected void grid_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
        }

        /// <summary>
        /// Returns the list stored in Session, not a copy. Callers that Add to it change the cached
        /// list directly, and they still write it back. On first use the list is loaded from
        /// VisualizationHelper and cached.
        /// </summary>
        public List<VisualizationView> GetVisualizationViewsbyType(VisualizationEnum vType)
        {
            List<VisualizationView> result = new List<VisualizationView>();
            if (vType == VisualizationEnum.Source)
            {
                if (Session[SrcVisViews] != null)
                {
                    result = Session[SrcVisViews] as List<VisualizationView>;
                }
                else
                {
                    result = VisualizationHelper.GetAllSourceVisualizations();
                    Session[SrcVisViews] = result;
                }
            }
            else
            {
                if (Session[LdmVisViews] != null)
                {
                    result = Session[LdmVisViews] as List<VisualizationView>;
                }
                else
                {
                    result = VisualizationHelper.GetAllLDMVisualizations();
                    Session[LdmVisViews] = result;
                }
            }
            return result;
        }

        protected void ToolbarItemClick(object source, DevExpress.Web.ASPxMenu.MenuItemEventArgs e)
        {
            // Only the focus and related entity toolbars have an exporter. Any other menu ends
            // here.
            var visMenu = source as ASPxMenu;
            string gridName = "";
            ASPxGridViewExporter gridExport = null;
            switch (visMenu.ID)
            {
                case "FocusEntityToolbar":
                    gridExport = gvwFocusEntityGridExport;
                    gridName = "FocusEntity";
                    break;
                case "RelatedEntityToolbar":
                    gridExport = gvwRelatedEntityGridExport;
                    gridName = "RelatedEntity";
                    break;
            }
            if (gridExport == null)
            {
                return;
            }
            switch (e.Item.Name)
            {
                case "ExportToExcel":
                    // Each export uses landscape layout, a fixed font at 8pt, and the grid name as
                    // file name. It writes the file straight into the response.
                    gridExport.Landscape = true;
                    gridExport.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExport.Styles.Default.Font.Size = new FontUnit("8pt");
                    gridExport.FileName = gridName;
                    gridExport.WriteXlsToResponse();
                    break;
                case "ExportToExcel2007":
                    gridExport.Landscape = true;
                    gridExport.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExport.Styles.Default.Font.Size = new FontUnit("8pt");
                    gridExport.FileName = gridName;
                    gridExport.WriteXlsxToResponse();
                    break;
                case "ExportToCSV":
                    gridExport.Landscape = true;
                    gridExport.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExport.Styles.Default.Font.Size = new FontUnit("8pt");
                    gridExport.FileName = gridName;
                    gridExport.WriteCsvToResponse();
                    break;
                case "ExportToPDF":
                    // The PDF export also sets all four margins to 1 and keeps the grid's group
                    // rows expanded or collapsed as they are.
                    gridExport.Landscape = true;
                    gridExport.LeftMargin = 1;
                    gridExport.RightMargin = 1;
                    gridExport.TopMargin = 1;
                    gridExport.BottomMargin = 1;
                    gridExport.PreserveGroupRowStates = true;

                    gridExport.Styles.Default.Font.Name = "Gill Sans MT";
                    gridExport.Styles.Default.Font.Size = new FontUnit("8pt");
                    gridExport.FileName = gridName;
                    gridExport.WritePdfToResponse();
                    break;
                case "Filter":
                    break;
                case "ExportToXML":
                    break;
                case "ColumnsChooser":
                    break;
            }
        }

        #region TreeViewEvents

        protected void tree_VirtualModeCreateChildren(object sender, TreeListVirtualModeCreateChildrenEventArgs e)
        {
        }

        protected void tree_VirtualModeNodeCreating(object sender, TreeListVirtualModeNodeCreatingEventArgs e)
        {
        }

        protected void tree_HtmlDataCellPrepared(object sender, TreeListHtmlDataCellEventArgs e)
        {
            if (e.Level == 0)
            {
                if (e.NodeKey == (sender as ASPxTreeList).FocusedNode.Key)
                {
                }
            }
        }

        /// <summary>
        /// Styles each tree row as it renders. Level-1 rows are entity groups and level-2 rows are
        /// visualizations. In each row, the btnAddVis_&lt;key&gt; button becomes an add button on a
        /// group row and a delete button on a visualization row. Inline-edit rows get a remove icon
        /// and, for a new node, a default name.
        /// </summary>
        protected void tree_HtmlRowPrepared(object sender, TreeListHtmlRowEventArgs e)
        {
            var treeList = sender as ASPxTreeList;
            // The indent button style is set on every row. It uses the same fixed color as the
            // group rows below.
            treeList.Styles.IndentWithButton.BackColor = Color.FromArgb(210, 226, 243);
            treeList.Styles.IndentWithButton.Paddings.PaddingLeft = Unit.Pixel(1);
            treeList.Styles.IndentWithButton.Paddings.PaddingRight = Unit.Pixel(1);
            if (e.RowKind == TreeListRowKind.Data)
            {
                if (e.Level == 1)
                {
                    e.Row.BackColor = Color.FromArgb(210, 226, 243);
                    e.Row.Font.Bold = true;
                    e.Row.Font.Size = FontUnit.Point(12);
                    e.Row.BorderColor = Color.FromArgb(79, 134, 202);
                    e.Row.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                    var btn = e.Row.Cells[1].Controls[0].FindControl("btnAddVis_" + e.NodeKey) as ASPxButton;
                    if (btn != null)
                    {
                        btn.Visible = true;
                        btn.Image.SpriteProperties.CssClass = "dxEditors_fcadd_" + Page.Theme;
                        btn.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcaddhot_" + Page.Theme;
                        // In the format string, {{ and }} produce literal braces. For a tree whose
                        // client name is t and node key 3, the result is
                        // function(s,e){t.StartEditNewNode('3');return false;}, which opens inline
                        // editing of a new child under the group.
                        btn.ClientSideEvents.Click = string.Format("function(s,e){{{0}.StartEditNewNode('{1}');return false;}}", treeList.ClientInstanceName, e.NodeKey);
                    }
                    e.Row.Cells[e.Level].CssClass = "dxnbGroupHeader_" + Page.Theme;
                    return;
                }
                e.Row.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                e.Row.Cells[1].CssClass = "";
                var btn1 = e.Row.Cells[e.Level].Controls[0].FindControl("btnAddVis_" + e.NodeKey) as ASPxButton;
                if (btn1 != null)
                {
                    btn1.Visible = true;
                    btn1.Image.SpriteProperties.CssClass = "dxEditors_fcremove_" + Page.Theme;
                    btn1.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcremovehot_" + Page.Theme;
                    // After a confirm prompt, DeleteNode sends the delete to the server, where
                    // tree_NodeDeleting updates the cached list.
                    btn1.ClientSideEvents.Click = string.Format("function(s,e){{if (!confirm('Are you sure?')) return; {0}.DeleteNode('{1}');}}", treeList.ClientInstanceName, e.NodeKey);
                }
                // Marks visualization cells with vItem="1", so client script can tell them from
                // group cells.
                e.Row.Cells[e.Level].Attributes["vItem"] = "1";
            }
            else if (e.RowKind == TreeListRowKind.InlineEdit)
            {
                if (e.Level == 1)
                {
                    return;
                }
                // In edit mode the button has an EDT_ infix in its id, matching the inline edit
                // template.
                var btn = e.Row.Cells[e.Level].Controls[0].FindControl("btnAddVis_EDT_" + e.NodeKey) as ASPxButton;
                btn.Image.SpriteProperties.CssClass = "dxEditors_fcremove_" + Page.Theme;
                btn.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcremovehot_" + Page.Theme;
                if (treeList.IsNewNodeEditing)
                {
                    var t = treeList.FindInlineEditCellTemplateControl(treeList.Columns[0] as TreeListDataColumn, "txtVisName_EDT_" + e.NodeKey) as ASPxTextBox;
                    // A new node's name box starts with the default text "Visualisation1".
                    t.Text = "Visualisation1";
                }
            }
        }

        protected void tree_InitNewNode(object sender, ASPxDataInitNewRowEventArgs e)
        {
        }

        /// <summary>
        /// Adds an unsaved entry (id -1) under the group node that the new node is inserted into,
        /// copying that node's entity, schema and source flag. The name comes from the hidden field
        /// key "txtNewVis", not from the tree's edit values. An empty name adds nothing. The cached
        /// list is written back and the tree rebound.
        /// </summary>
        protected void tree_NodeInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            var treeList = sender as ASPxTreeList;
            var currentNode = treeList.FindNodeByKeyValue(treeList.NewNodeParentKey);
            EnsureNode(currentNode);
            var visName = hParams.Get("txtNewVis") as string;
            if (!string.IsNullOrEmpty(visName))
            {
                var isSource = (bool)currentNode.GetValue("IsSource");
                var visId = -1;
                var entityName = currentNode.GetValue("EntityName") as string;
                var schemaName = currentNode.GetValue("SchemaName") as string;
                var vws = GetVisualizationViewsbyType(isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                vws.Add(new VisualizationView(visId, visName, entityName, isSource, schemaName, false));
                Session[isSource ? SrcVisViews : LdmVisViews] = vws;
                LoadLhsTreeContent(isSource ? srcTree : ldmTree, isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
            }
        }

        protected void tree_NodeInserted(object sender, ASPxDataInsertedEventArgs e)
        {
            // Any exception raised by the tree's own insert is marked handled, so it is not
            // rethrown.
            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Renames a level-2 visualization in the cached list. The new name is read from the inline
        /// edit box txtVisName_EDT_&lt;key&gt;, and an unchanged name returns early. The store is
        /// not touched. The "load" action in contentCBP_Callback later applies the tree name to a
        /// stored visualization.
        /// </summary>
        protected void tree_NodeUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            var treeList = sender as ASPxTreeList;
            var kvp = e.Keys[0].ToString();
            var currentNode = treeList.FindNodeByKeyValue(kvp);
            EnsureNode(currentNode);
            var isSource = (bool)currentNode.GetValue("IsSource");
            var visId = (int)currentNode.GetValue("VisualizationId");
            var entityName = currentNode.GetValue("EntityName") as string;
            var schemaName = currentNode.GetValue("SchemaName") as string;
            var visName = currentNode.GetValue("VisualizationName") as string;
            if (currentNode.Level == 2)
            {
                var visNameBox = treeList.FindInlineEditCellTemplateControl(treeList.Columns[0] as TreeListDataColumn, "txtVisName_EDT_" + treeList.EditingNodeKey) as ASPxTextBox;
                if (visNameBox != null)
                {
                    var newVisName = visNameBox.Text;
                    if (visName == newVisName)
                    {
                        return;
                    }
                    var schemaTabIndex = this.schemaTypeTabs.ActiveTabIndex;
                    var vs = GetVisualizationViewsbyType(isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                    // Saved entries are found by id. Unsaved ones are found by schema, entity and
                    // old name (an LDM one by entity and name, as the delete does: its node's
                    // schema is LDM, the list's none). FindIndex returns -1 when nothing matches.
                    if (visId > 0)
                    {
                        var i = vs.FindIndex(f => f.VisualizationId == visId);
                        vs[i].VisualizationName = newVisName;
                    }
                    else
                    {
                        var i = vs.FindIndex(f => (f.SchemaName == schemaName || !isSource) && f.EntityName == entityName && f.VisualizationName == visName);
                        vs[i].VisualizationName = newVisName;
                    }

                    // cpUpdateName = 1 tells client script that a rename took place.
                    if (treeList.JSProperties.ContainsKey("cpUpdateName"))
                    {
                        treeList.JSProperties["cpUpdateName"] = 1;
                    }
                    else
                    {
                        treeList.JSProperties.Add("cpUpdateName", 1);
                    }
                    Session[(bool)currentNode.GetValue("IsSource") ? SrcVisViews : LdmVisViews] = vs;
                    LoadLhsTreeContent(treeList, isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                }
            }
        }

        protected void tree_NodeUpdated(object sender, ASPxDataUpdatedEventArgs e)
        {
            // Exceptions from the tree's own update are marked handled, since the list in Session
            // is the real target.
            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Deletes a level-2 visualization. A stored one (id &gt; 0) is removed from the store if
        /// it still loads, and filtered out of the list by id. An unsaved one is filtered by
        /// schema, entity and name for source, or by entity and name for LDM. If it was the active
        /// visualization, the right-hand content is cleared.
        /// </summary>
        protected void tree_NodeDeleting(object sender, ASPxDataDeletingEventArgs e)
        {
            var treeList = sender as ASPxTreeList;
            var kvp = e.Keys[0].ToString();
            var currentNode = treeList.FindNodeByKeyValue(kvp);
            EnsureNode(currentNode);
            var reloadActiveVis = false;
            var isSource = (bool)currentNode.GetValue("IsSource");

            var visId = (int)currentNode.GetValue("VisualizationId");
            var entityName = currentNode.GetValue("EntityName") as string;
            var schemaName = currentNode.GetValue("SchemaName") as string;
            var visName = currentNode.GetValue("VisualizationName") as string;
            var schemaTabIndex = this.schemaTypeTabs.ActiveTabIndex;

            if (currentNode.Level == 2)
            {
                if (visId > 0)
                {
                    var vis = VisualizationHelper.GetVisualization(visId);
                    if (vis != null)
                    {
                        VisualizationHelper.RemoveVisualization(vis);
                    }
                    var vws = GetVisualizationViewsbyType(isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                    vws = vws.Where(a => a.VisualizationId != visId).ToList();
                    Session[isSource ? SrcVisViews : LdmVisViews] = vws;
                    if (_activeVisualization != null && _activeVisualization.VisualizationId == visId)
                    {
                        reloadActiveVis = true;
                    }
                }
                else
                {
                    var vis = GetVisualizationViewsbyType(isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
                    if (isSource)
                    {
                        // Drops every unsaved or stored source entry that matches schema, entity
                        // and name, so duplicates all go.
                        vis = vis.Where(a => a.SchemaName != schemaName || a.EntityName != entityName || (a.SchemaName == schemaName && a.EntityName == entityName && a.VisualizationName != visName)).ToList();
                        if (_activeVisualization != null && _activeVisualization.SchemaName == schemaName && _activeVisualization.EntityName == entityName && _activeVisualization.VisualizationName == visName)
                        {
                            reloadActiveVis = true;
                        }
                    }
                    else
                    {
                        vis = vis.Where(a => (a.EntityName != entityName || (a.EntityName == entityName && a.VisualizationName != visName))).ToList();
                        if (_activeVisualization != null)
                        {
                            // An LDM visualization made through lhsCBP "add" has a null
                            // SchemaName, while its node shows "LDM". An empty schema therefore
                            // counts as a match here.
                            if (_activeVisualization.SchemaName == schemaName || string.IsNullOrEmpty(_activeVisualization.SchemaName))
                            {
                                if (_activeVisualization.EntityName == entityName && _activeVisualization.VisualizationName == visName)
                                {
                                    reloadActiveVis = true;
                                }
                            }
                        }
                    }
                    Session[isSource ? SrcVisViews : LdmVisViews] = vis;
                }

                if (reloadActiveVis)
                {
                    _activeVisualization = null;
                    Session[ActiveVis] = null;
                    // cpEmptyContent = 1 tells client script that the content panel must be
                    // cleared, because the visualization it showed is gone.
                    if (treeList.JSProperties.ContainsKey("cpEmptyContent"))
                    {
                        treeList.JSProperties["cpEmptyContent"] = 1;
                    }
                    else
                    {
                        treeList.JSProperties.Add("cpEmptyContent", 1);
                    }
                }
                LoadLhsTreeContent(isSource ? srcTree : ldmTree, isSource ? VisualizationEnum.Source : VisualizationEnum.Ldm);
            }
        }

        protected void tree_NodeDeleted(object sender, ASPxDataDeletedEventArgs e)
        {
            // Exceptions from the tree's own delete are marked handled.
            e.ExceptionHandled = true;
        }

        protected static void tree_ProcessDragNode(object sender, TreeListNodeDragEventArgs e)
        {
        }

        protected void tree_NodeValidating(object sender, TreeListNodeValidationEventArgs e)
        {
        }

        protected void tree_CustomNodeSort(object sender, TreeListCustomNodeSortEventArgs e)
        {
        }

        /// <summary>
        /// Sends the browser, as cpData, a table of every visible node's key and its level. For
        /// example, key 1 maps to 1 for a group and key 3 maps to 2 for a visualization.
        /// </summary>
        protected void tree_CustomJSProperties(object sender, TreeListCustomJSPropertiesEventArgs e)
        {
            var tree = sender as ASPxTreeList;
            Hashtable htExpandedDescription = new Hashtable();
            foreach (TreeListNode node in tree.GetVisibleNodes())
            {
                htExpandedDescription[node.Key] = node.Level;
            }
            e.Properties["cpData"] = htExpandedDescription;
        }

        protected void tree_CustomCallback(object sender, TreeListCustomCallbackEventArgs e)
        {
        }

        #endregion

        #endregion

        #region PageHelpers

        /// <summary>
        /// Stops tree handlers with an exception when a key lookup returned null, before GetValue
        /// is called on the node.
        /// </summary>
        private void EnsureNode(TreeListNode node)
        {
            if (node == null)
            {
                throw new Exception("Node not found.");
            }
        }

        #endregion
        #endregion //LhsContent

        #endregion
    }
}
