/*
 * Builds and edits data input forms for entities: a left tree lists saved and unsaved forms under
 * entity headers, a design view moves entity attributes into a form's column list, and a data
 * entry view types values for the focus entity and one related entity into grids. Working state
 * lives in session under the key constants, and Page_Load reads the active form into a field,
 * rebinds the tree and restores the last view on each request. Callback handlers change that field
 * or the cached lists, write them back to session and rebind the grids they affect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using DevExpress.Web;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxHiddenField;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxSplitter;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.Visualization3D;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.DataInput;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities.DBHelper;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctl3DSecurityInput : BaseControl
    {
        /// <summary>
        /// Session slot for the MultiView index, 0 for Design and 1 for data entry. The content
        /// callback writes it and LoadLastView reads it back, so the view survives later requests.
        /// </summary>
        public const string ActiveViewIndexKey = "ctl3DSecurityInput.ActiveViewIndexKey";
        /// <summary>
        /// Session slot for the Visualization being edited. A handler's change to the form outlives
        /// its request only after it is written back under this key, since Page_Load re-reads it
        /// each time.
        /// </summary>
        public const string ActiveDataInputKey = "ctl3DSecurityInput.ActiveDataInputKey";
        /// <summary>
        /// Session slot for the flat list of forms that GetVisualizationViewsbyType returns.
        /// Unsaved and renamed forms exist only in this list until the form is saved.
        /// </summary>
        public const string LdmDataInputFormsKey = "ctl3DSecurityInput.LdmDataInputFormsKey";
        /// <summary>
        /// Session slot for the tree rows that LoadVisualizationTree builds from the list above.
        /// Every handler that changes the list sets this to null so the tree is rebuilt.
        /// </summary>
        public const string LdmTreeDataInputFormsKey = "LdmTreeDataInputFormsKey";
        /// <summary>
        /// Session slot for the related entity shown in the data entry related grid. The
        /// loadRelatedEntity callback sets it, and entering data entry from Design clears it.
        /// </summary>
        public const string SelectedRelatedEntityKey = "ctl3DSecurityInput.SelectedRelatedEntityKey";
        /// <summary>
        /// Session slot for the related entity chosen in Design through the fidSet action.
        /// LoadViewContent passes it to LoadVisualizationDesign for the related design grid.
        /// </summary>
        public const string RelatedEntityFormsKey = "ctl3DSecurityInput.RelatedEntityFormsKey";

        /// <summary>
        /// Backing field for Helper. Only the property setter writes it.
        /// </summary>
        private VisualizationHelper _helper;

        /// <summary>
        /// This request's copy of the active form. Page_Load fills it from session, and handlers
        /// mutate it and then store it back under ActiveDataInputKey.
        /// </summary>
        private Visualization _activeDataInput;

        #region Members
        #region Controls

        /// <summary>
        /// These fields stand for the markup's controls and are matched to them by ID, so a field's
        /// name must stay equal to its control's ID.
        /// </summary>
        protected ASPxRoundPanel rpl3dVisualization;
        protected ASPxCallback cbHelper;
        protected ASPxCallback cbError;
        protected ASPxHiddenField hParams;
        protected LinqServerModeDataSource ds1;
        protected ASPxCallbackPanel cbpVisualization;
        protected ASPxSplitter securityInputSplitter;
        protected SplitterContentControl SplitterContentControl3;
        protected ASPxCallbackPanel lhsCBP;
        protected ASPxPageControl schemaTypeTabs;
        protected ContentControl LDMContent;
        protected ASPxButton btnAddEntity;
        protected ASPxTreeList ldmTree;
        protected ASPxPopupControl popTreeMessage;
        protected PopupControlContentControl PopupControlContentControl5;
        protected ASPxLabel treeMessage;
        protected ASPxButton ASPxButton8;
        protected SplitterContentControl SplitterContentControl2;
        protected ASPxCallbackPanel contentCBP;
        protected ASPxLabel lblVisID;
        protected ASPxLabel lblVisName;
        protected ASPxLabel lblFocusEntity;
        protected ASPxHyperLink lnkInputView;
        protected HtmlGenericControl lnkSeparator;
        protected ASPxHyperLink lnkDesignView;
        protected ASPxButton btnSave;
        protected ASPxButton btnOutput;
        protected System.Web.UI.WebControls.MultiView mView;
        protected System.Web.UI.WebControls.View designView;
        protected ASPxCallbackPanel designViewCBP;
        protected ASPxLabel lblDesignFocusEntity;
        protected ASPxCallbackPanel designTransferCBP;
        protected ASPxGridView grdAttributes;
        protected ASPxButton btnMoveAllItemsToRight;
        protected ASPxButton btnMoveSelectedItemsToRight;
        protected ASPxButton btnMoveSelectedItemsToLeft;
        protected ASPxButton btnMoveAllItemsToLeft;
        protected ASPxGridView designGrid;
        protected ASPxComboBox cbxFocusEntFid;
        protected ASPxLabel lblDesignRelatedEntity;
        protected ASPxCallbackPanel relatedDesignTransferCBP;
        protected ASPxGridView grdRelatedEntities;
        protected ASPxGridView grdRelatedAttributes;
        protected ASPxButton btnRelatedMoveAllItemsToRight;
        protected ASPxButton btnRelatedMoveSelectedItemsToRight;
        protected ASPxButton btnRelatedMoveSelectedItemsToLeft;
        protected ASPxButton btnRelatedMoveAllItemsToLeft;
        protected ASPxGridView relatedDesignGrid;
        protected ASPxComboBox cbxRelatedEntFid;
        protected System.Web.UI.WebControls.View dataEntryView;
        protected ASPxRoundPanel dataEntryViewRP;
        protected ASPxGridView focusInputGrid;
        protected ASPxButton btnClear;
        protected ASPxButton ASPxButton6;
        protected ASPxRoundPanel relEntRP;
        protected ASPxListBox lbxRelEntities;
        protected ASPxGridView relatedEntityGrid;
        protected ASPxButton ASPxButton4;
        protected ASPxButton ASPxButton7;
        protected ASPxPopupControl popAddSchemaEntity;
        protected PopupControlContentControl PopupControlContentControl3;
        protected ASPxComboBox cbxPopSchema;
        protected ASPxListBox lbPopEntity;
        protected ASPxTextBox txtPopVisualizationName;
        protected ASPxPopupControl popAddVisualization;
        protected PopupControlContentControl PopupControlContentControl1;
        protected ASPxTextBox txtVisualizationName;
        protected ASPxPopupControl errpopup;
        protected PopupControlContentControl PopupControlContentControl7;
        protected ASPxLabel errmessage;

        #endregion

        #region Enums
        /// <summary>
        /// The values are used as MultiView indexes through int casts, so Design must stay 0 and
        /// DataEntry 1 to match the order of the views.
        /// </summary>
        public enum ViewsEnum
        {
            Design = 0,
            DataEntry
        }
        /// <summary>
        /// Ldm is the only member. The tree builder produces rows only for it, and
        /// GetVisualizationViewsbyType returns the same list whatever the argument.
        /// </summary>
        public enum VisualizationEnum
        {
            Ldm = 0,
        }

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// The setter changes only this request's field. Session keeps the previous form until a
        /// handler writes ActiveDataInputKey.
        /// </summary>
        public Visualization ActiveVisualization
        {
            // The getter never returns null; with no active form it gives a new empty
            // Visualization.
            get { return _activeDataInput ?? new Visualization(); }
            set { _activeDataInput = value; }
        }

        public int ActiveVisualizationId { get; set; }

        /// <summary>
        /// Instance lookups such as GetSearchTable and GetNotSelectedEntityAttributes go through
        /// this property, while saving, loading and removing forms use static VisualizationHelper
        /// calls.
        /// </summary>
        public VisualizationHelper Helper
        {
            // With no helper assigned, each read returns a new VisualizationHelper.
            get { return _helper ?? new VisualizationHelper(); }
            set { _helper = value; }
        }

        #endregion

        #region InitControl
        /// <summary>
        /// The control expects a pagACInvest page, because Page is cast to it. The tab check
        /// decides whether the session state of the last request is kept.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();

            // A postback that arrives while this tab was the last one loaded keeps the form state
            // in session. Any other load clears every session key this control owns, so switching
            // back to the tab starts with no active form and a fresh list and tree.
            if (((pagACInvest)Page).LastLoadedTabControl == BasePage.ControlTabType.ThreeDSecurityInput && IsPostBack)
                return;

            Session[ActiveViewIndexKey] = null;
            Session[ActiveDataInputKey] = null;
            Session[LdmDataInputFormsKey] = null;
            Session[SelectedRelatedEntityKey] = null;
            Session[LdmTreeDataInputFormsKey] = null;
            Session[RelatedEntityFormsKey] = null;
        }
        #endregion

        #region Page Events

        protected void Page_Init(object sender, EventArgs e)
        {
            // The thread culture is set from the request, and it governs date and number text in
            // the input grids.
            GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);
        }

        /// <summary>
        /// ASP.NET runs Load before control events, so every callback handler below finds the tree
        /// bound, the view restored and _activeDataInput already read from session.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The tree is bound first because the "load" callback looks up node keys with
            // FindNodeByKeyValue, which needs bound nodes.
            LoadLhsTreeContent(ldmTree, VisualizationEnum.Ldm);
            LoadLastView(mView);
            // The active form is re-read from session on every request, and the callback handlers
            // work on this copy. The tree is loaded first and the view index restored before this,
            // because LoadViewContent relies on both.
            _activeDataInput = Session[ActiveDataInputKey] as Visualization;
            LoadViewContent(mView, _activeDataInput);
            // With no active form this does nothing, so the definition lists stay unbound.
            LoadFidContent(_activeDataInput);
        }
        #endregion

        #region LHS Tree Methods
        /// <summary>
        /// Handles the left panel actions add, reloadActive, rem and remEntity. Any exception is
        /// logged and thrown again, so the callback fails on the client instead of returning a
        /// half-updated panel.
        /// </summary>
        protected void lhsCBP_Callback(object sender, CallbackEventArgsBase e)
        {

            try
            {
                if (String.IsNullOrEmpty(e.Parameter))
                    return;

                // The parameter text becomes a dictionary of string values keyed by name. The
                // first key names the action and its value is not read for add or reloadActive.
                var passedValDict = CallbackHelper.GetParameters(e.Parameter);
                if (passedValDict != null && passedValDict.Count > 0)
                {
                    // Only the first key of the parsed parameters picks the action. The other keys
                    // are read as arguments of that action.
                    switch (passedValDict.Keys.FirstOrDefault())
                    {
                        case "add":
                            // Both keys must be present and the entity non-empty. Otherwise the
                            // problem is only logged, and the user sees no message.
                            if (passedValDict.ContainsKey("ent") && passedValDict.ContainsKey("name") &&
                                !String.IsNullOrEmpty(passedValDict["ent"]))
                            {
                                if (!String.IsNullOrEmpty(passedValDict["name"]))
                                {
                                    string errorMessage = "";
                                    var schemaTabIndex = schemaTypeTabs.ActiveTabIndex;
                                    // The duplicate check runs against the cached tree rows, so a
                                    // name already used under the same entity, after trimming, is
                                    // refused.
                                    bool canCreate = CanCreateNewDataInput(passedValDict["name"],
                                                                           passedValDict["ent"], out errorMessage);
                                    if (canCreate)
                                    {
                                            // The new form is unsaved, so it has no id yet. It
                                            // becomes the active form and is added to the session
                                            // list with id -1, which the tree and the "rem" action
                                            // treat as "not yet stored".
                                            Session[ActiveDataInputKey] = null;
                                            _activeDataInput = new Visualization()
                                            {
                                                VisualizationName = passedValDict["name"],
                                                SchemaName = "ldm",
                                                EntityName = passedValDict["ent"],
                                                IsSource = false,
                                                IsDataInput = true
                                            };
                                            Session[ActiveDataInputKey] = _activeDataInput;
                                        // When cached, the returned list is the session object
                                        // itself, so Add changes the cached list directly. Writing
                                        // it back also covers the case where it was just loaded
                                        // from the store.
                                        var forms = GetVisualizationViewsbyType(VisualizationEnum.Ldm);

                                        // The arguments follow the order used in
                                        // tree_NodeInserting: id, name, entity, a false source
                                        // flag, schema and a true data input flag.
                                        forms.Add(
                                            new VisualizationView(-1, _activeDataInput.VisualizationName,
                                                                  _activeDataInput.EntityName, false, "LDM", true));

                                        Session[LdmDataInputFormsKey] = forms;

                                        // The tree cache is cleared and rebuilt so that the new
                                        // form's node exists before it is looked up and selected.
                                        Session[LdmTreeDataInputFormsKey] = null;
                                        LoadLhsTreeContent(ldmTree, VisualizationEnum.Ldm);
                                        ldmTree.UnselectAll();
                                        // Only visible nodes are searched, which is why the header
                                        // is found among them first and its children are read from
                                        // its ChildNodes.
                                        var visList = ldmTree.GetVisibleNodes();
                                        // Level 1 nodes are entity headers and level 2 nodes are
                                        // forms. The header of the form's entity is expanded so
                                        // the new form is visible.
                                        var ent =
                                            visList.Where(
                                                w =>
                                                w.Level == 1 &&
                                                w.GetValue("EntityName").ToString() == _activeDataInput.EntityName);
                                        ent.FirstOrDefault().Expanded = true;

                                        // Form names are unique within an entity after the
                                        // duplicate check, so this normally matches the single new
                                        // node.
                                        var tmpl = (from t in ent.FirstOrDefault().ChildNodes.Cast<TreeListNode>()
                                                    where t.Level == 2 && t.GetValue("VisualizationName").ToString() == _activeDataInput.VisualizationName
                                                    select t);

                                        // All with a lambda that returns true visits every match;
                                        // it is used here only as a loop.
                                        tmpl.All(a =>
                                        {
                                            a.Selected = true;
                                            a.Focus();
                                            return true;
                                        });


                                        // The client reads cpUpdateMode to react to the tree
                                        // change; it is set to 1 after a form is added or renamed.
                                        if (ldmTree.JSProperties.ContainsKey("cpUpdateMode"))
                                            ldmTree.JSProperties["cpUpdateMode"] = 1;
                                        else
                                            ldmTree.JSProperties.Add("cpUpdateMode", 1);
                                    }
                                    else
                                    {
                                        // The reason from CanCreateNewDataInput is shown in the
                                        // tree popup when the panel renders. A failure inside that
                                        // check yields an empty text here.
                                        treeMessage.Text = errorMessage;
                                        popTreeMessage.ShowOnPageLoad = true;
                                    }
                                }
                                else
                                {
                                    // An empty name never reaches the duplicate check. Only the
                                    // popup message is set, and session is left as it was.
                                    treeMessage.Text = "Data input form cannot be empty.";
                                    popTreeMessage.ShowOnPageLoad = true;
                                }
                            }
                            else
                            {
                                // The missing arguments are logged as an ArgumentException without
                                // throwing, so the panel still renders.
                                LoggingManager.LogGalveVoSystemError(
                                    new ArgumentException(
                                        "Entity and/or Name arguments missing or null from the callback."));
                            }
                            break;

                        // Reselects the active form after the client reloads the tree. It uses the
                        // same header-then-child lookup as the add action, keyed on the form that
                        // Page_Load read from session.
                        case "reloadActive":
                            ldmTree.UnselectAll();
                            var visibleNodes = ldmTree.GetVisibleNodes();
                            var entNodes =
                                visibleNodes.Where(
                                    w =>
                                    w.Level == 1 &&
                                    w.GetValue("EntityName").ToString() == _activeDataInput.EntityName);
                            entNodes.FirstOrDefault().Expanded = true;

                            var entChildren = (from t in entNodes.FirstOrDefault().ChildNodes.Cast<TreeListNode>()
                                               where t.Level == 2 && t.GetValue("VisualizationName").ToString() == _activeDataInput.VisualizationName
                                               select t);

                            entChildren.All(a =>
                            {
                                a.Selected = true;
                                a.Focus();
                                return true;
                            });
                            break;
                        case "rem":


                            // Only the session slot is cleared here. The field still holds the
                            // form and is used below to decide which entry to remove.
                            Session[ActiveDataInputKey] = null;
                            // An unsaved form (id 0 or less) lives only in the session list and is
                            // removed from it by entity plus name. A saved form is removed from
                            // the store.
                            if (_activeDataInput.VisualizationId <= 0)
                            {
                                var forms = GetVisualizationViewsbyType(VisualizationEnum.Ldm);
                                // This keeps forms of other entities and forms of the same entity
                                // with another name. For example, removing (A, f1) from (A, f1),
                                // (A, f2), (B, f1) leaves (A, f2) and (B, f1).
                                forms = forms.Where(a => a.EntityName != _activeDataInput.EntityName ||
                                                         (a.EntityName == _activeDataInput.EntityName &&
                                                          a.VisualizationName != _activeDataInput.VisualizationName))
                                    .ToList();
                                Session[LdmDataInputFormsKey] = forms;
                            }
                            else
                                VisualizationHelper.RemoveVisualization(_activeDataInput);


                            // Clearing the tree cache makes LoadVisualizationTree rebuild from the
                            // updated list, so the removed form disappears from the tree.
                            Session[LdmTreeDataInputFormsKey] = null;
                            LoadLhsTreeContent(ldmTree, VisualizationEnum.Ldm);
                            break;
                        // Deselects the active form without touching any list. The tree is rebound
                        // from its existing cache.
                        case "remEntity":
                            // Only the active form is cleared here; the list and tree caches are
                            // kept.
                            Session[ActiveDataInputKey] = null;
                            LoadLhsTreeContent(ldmTree, VisualizationEnum.Ldm);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is recorded before the throw, so it is logged even though the client
                // only sees a failed callback.
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Index values other than 0 and 1 leave both links' styles as they were.
        /// </summary>
        private void SetActiveLinkStyle(System.Web.UI.WebControls.MultiView mv)
        {
            if (mv == null)
                return;
            // Index 0 is Design and index 1 is DataEntry, matching ViewsEnum. The active link gets
            // the "activeViewLink" class and an auto cursor, so it does not look clickable.
            switch (mv.ActiveViewIndex)
            {
                case 0:
                    lnkDesignView.Cursor = "auto";
                    lnkInputView.Cursor = "pointer";

                    lnkDesignView.CssClass = "switchViewsLink activeViewLink";
                    lnkInputView.CssClass = "switchViewsLink";
                    break;
                case 1:
                    lnkInputView.Cursor = "auto";
                    lnkDesignView.Cursor = "pointer";

                    lnkInputView.CssClass = "switchViewsLink activeViewLink";
                    lnkDesignView.CssClass = "switchViewsLink";
                    break;
            }

        }

        private void LoadLastView(System.Web.UI.WebControls.MultiView mv)
        {
            // The stored value is a boxed int written by the content callback or by InitControl's
            // reset to null.
            object activeViewIndex = Session[ActiveViewIndexKey];

            // A missing value becomes -1, which the range check below rejects, so a fresh session
            // keeps the MultiView's markup default.
            int actViewIndex = (activeViewIndex != null) ? (int)activeViewIndex : -1;
            // Only indexes 0 to 2 are applied. Missing or other values keep the MultiView's
            // current view.
            if (actViewIndex > -1 && actViewIndex < 3)
            {
                mv.ActiveViewIndex = actViewIndex;
            }

            // Link styles are refreshed even when no index was restored, so they match whatever
            // view is current.
            SetActiveLinkStyle(mv);
        }

        /// <summary>
        /// Fills the three header labels. A null form leaves the labels with their previous text.
        /// </summary>
        public void LoadVisualizationHeader(Visualization vis)
        {
            if (vis != null)
            {
                // Unsaved forms carry id -1 and show "N/A". For example, id 12 gives "Form Id: 12"
                // and id -1 gives "Form Id: N/A".
                lblVisID.Text = "Form Id: " + ((vis.VisualizationId > 0) ? vis.VisualizationId.ToString() : "N/A");
                lblVisName.Text = "Name: " + vis.VisualizationName;
                lblFocusEntity.Text = "Focus Entity: " + vis.EntityName;
            }
        }
        /// <summary>
        /// Loads the destination fid for the fid tranfer section of the visualisation.
        /// </summary>
        /// <param name="vis"></param>
        public void LoadFidContent(Visualization vis)
        {
            if (vis != null)
            {
                // A new manager is built with the default connection string on each call. Its
                // definition list is bound to both combo boxes below.
                var vw = new VisualizationViewManager(DDLService.GetDefaultConnectionString());

                var fids = vw.GetFileImportDefinitions();

                // The combo is bound before selection, so FindByValue below searches the freshly
                // bound items.
                cbxFocusEntFid.DataSource = fids;
                cbxFocusEntFid.DataBind();

                // The definition linked to the form for its focus entity, as returned by the
                // manager. Null means the form has none.
                var fid = vw.GetFocusEntityFid(vis);
                if (fid != null)
                {
                    // The form's saved import definition is selected when it is in the list.
                    // Otherwise the first item is selected.
                    var cbxItem = cbxFocusEntFid.Items.FindByValue(fid.FileImportDefinitionId.ToString());

                    // A definition that is no longer in the list falls back to index 0, like a
                    // form with no definition.
                    if (cbxItem != null && cbxItem.Index != -1)
                        cbxFocusEntFid.SelectedIndex = cbxItem.Index;
                    else
                        cbxFocusEntFid.SelectedIndex = 0;
                }
                else
                    cbxFocusEntFid.SelectedIndex = 0;

                // The client reads cpEntityName to know which entity a definition change applies
                // to.
                if (cbxFocusEntFid.JSProperties.ContainsKey("cpEntityName"))
                    cbxFocusEntFid.JSProperties["cpEntityName"] = vis.EntityName;
                else
                    cbxFocusEntFid.JSProperties.Add("cpEntityName", vis.EntityName);

                // The related combo gets the same items but no selection here. The fidSet action
                // and cbxRelatedEntFid_Callback select its item later.
                cbxRelatedEntFid.DataSource = fids;
                cbxRelatedEntFid.DataBind();
            }
        }
        /// <summary>
        /// Renders the current view for form v, then refreshes the header. Design needs only an
        /// entity name, while data entry needs at least one designed column.
        /// </summary>
        private void LoadViewContent(System.Web.UI.WebControls.MultiView mv, Visualization v)
        {
            SetActiveLinkStyle(mv);
            switch (mv.ActiveViewIndex)
            {
                case 0: // Design
                    if (v != null)
                    {
                        lblDesignFocusEntity.Text = "Focus Entity: " + v.EntityName;
                        if (!String.IsNullOrEmpty(v.EntityName))
                        {
                            var relatedEnt = Session[RelatedEntityFormsKey] as string;
                            SetViewContentVisibility(v, ViewsEnum.Design, true);
                            // The left grid lists the focus entity's attributes not yet in the
                            // design, and the right grid lists the columns already chosen for it.
                            LoadAttributes(grdAttributes, v, v.EntityName);
                            LoadVisualizationDesign(v, designGrid, v.EntityName);

                            // The related entity grid is rebound on each request, and its
                            // selection is then read to fill the related attribute grid.
                            LoadAllRelatedEntityList(grdRelatedEntities, v);
                            // Related attributes load only when a related entity row is selected
                            // in the grid.
                            var selEntity = grdRelatedEntities.GetSelectedFieldValues("ObjectName");
                            if (selEntity.Count > 0)
                                LoadAttributes(grdRelatedAttributes, v, selEntity[0].ToString());
                            // relatedEnt comes from the last "fidSet" call. When it is empty,
                            // LoadVisualizationDesign falls back to the focus entity.
                            LoadVisualizationDesign(v, relatedDesignGrid, relatedEnt);
                        }
                    }
                    else
                    {
                        SetViewContentVisibility(v, ViewsEnum.Design, false);
                    }
                    break;
                case 1: //Data Entry
                    if (v != null)
                    {
                        if (v.VisualizationColumns.Count > 0)
                        {
                            SetViewContentVisibility(v, ViewsEnum.DataEntry, true);
                            // The focus grid shows the stored values of the focus entity. It may
                            // seed a blank row and write the form back to session.
                            LoadValuesIntoGrid(focusInputGrid, v, v.EntityName);
                            // The list box offers only the related entities the design already
                            // uses.
                            LoadDefinedRelatedEntityList(lbxRelEntities, v);
                            if (!String.IsNullOrEmpty(Session[SelectedRelatedEntityKey] as string))
                            {
                                LoadValuesIntoGrid(relatedEntityGrid, v, Session[SelectedRelatedEntityKey] as string);
                            }
                        }
                        else
                        {
                            // Data entry without columns switches to Design and renders again.
                            // Index 0 never recurses, so this runs at most once.
                            mv.ActiveViewIndex = (int)ViewsEnum.Design;
                            LoadViewContent(mv, v);
                        }
                    }
                    else
                    {
                        SetViewContentVisibility(v, ViewsEnum.DataEntry, false);
                    }
                    break;
                default:
                    break;
            }
            // The header updates after the view, and it runs after the recursive call too, so it
            // shows the same form either way.
            LoadVisualizationHeader(v);
        }
        /// <summary>
        /// Shows or hides the view links, the Save and Output buttons and the chosen view's panel.
        /// The other view's panel is not touched.
        /// </summary>
        public void SetViewContentVisibility(Visualization v, ViewsEnum viewName, bool isVisible)
        {
            lnkDesignView.Visible = isVisible;
            lnkInputView.Visible = isVisible;
            lnkSeparator.Visible = isVisible;

            // Design shows Save and hides Output. Data entry shows Output and hides Save.
            switch (viewName)
            {
                case ViewsEnum.Design:
                    // When the flag is false with a non-null form, Save is hidden and Output
                    // shown. The null check below then hides both when there is no form.
                    btnSave.Visible = isVisible;
                    btnOutput.Visible = !isVisible;
                    designViewCBP.Visible = isVisible;
                    break;
                case ViewsEnum.DataEntry:
                    btnOutput.Visible = isVisible;
                    btnSave.Visible = !isVisible;
                    dataEntryViewRP.Visible = isVisible;
                    relEntRP.Visible = isVisible;
                    break;
            }
            // With no form, every button and view link is hidden whatever the view.
            if (v == null)
            {
                btnSave.Visible = btnOutput.Visible = lnkDesignView.Visible = lnkInputView.Visible = lnkSeparator.Visible = false;
            }
        }

        /// <summary>
        /// Handles "view", which switches between Design and data entry, and "load", which makes a
        /// tree node's form active. An empty or unparsable parameter does nothing.
        /// </summary>
        protected void contentCBP_Callback(object sender, CallbackEventArgsBase e)
        {


            if (!String.IsNullOrEmpty(e.Parameter))
            {
                var passedValDict = CallbackHelper.GetParameters(e.Parameter);
                if (passedValDict != null && passedValDict.Count > 0)
                {

                    // This value is read but not used in this handler.
                    var schemaIndex = (int?)Session[ActiveViewIndexKey];
                    switch (passedValDict.Keys.FirstOrDefault())
                    {
                        case "view":
                            // The form is taken from session, which holds the same form Page_Load
                            // put into the field unless this request changed it.
                            var vis = Session[ActiveDataInputKey] as Visualization;

                            switch (passedValDict["view"])
                            {
                                case "Design":
                                    // Design is always reachable, even without a form, since its
                                    // rendering handles a null form.
                                    Session[ActiveViewIndexKey] = (int)ViewsEnum.Design;
                                    mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                    break;
                                case "DataEntry":
                                    // Data entry needs at least one designed column. Without one,
                                    // the view falls back to Design.
                                    if (vis == null || vis.VisualizationColumns == null ||
                                        vis.VisualizationColumns.Count == 0)
                                        mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                    else
                                    {
                                        // The selected related entity is reset only when entering
                                        // data entry from another view, so staying in data entry
                                        // keeps it.
                                        if (mView.ActiveViewIndex != (int)ViewsEnum.DataEntry)
                                            Session[SelectedRelatedEntityKey] = null;
                                        mView.ActiveViewIndex = (int)ViewsEnum.DataEntry;
                                    }

                                    // The stored index is the one actually applied, so a refused
                                    // data entry switch is remembered as Design.
                                    Session[ActiveViewIndexKey] = mView.ActiveViewIndex;
                                    break;
                            }

                            // With no form, only the index changes and no content is reloaded.
                            if (vis != null)
                                LoadViewContent(mView, vis);
                            break;
                        case "load":
                            // The value is the node key sent by the client. A non-numeric key is
                            // ignored without any change.
                            int id = 0;
                            if (Int32.TryParse(passedValDict["load"], out id))
                            {
                                // The session index is applied first. The branches below then
                                // overwrite it with the index suited to the chosen form.
                                LoadLastView(mView);

                                var currentIndex = schemaTypeTabs.ActiveTabIndex;
                                // A key that matches no node throws through EnsureNode and ends
                                // the callback.
                                var node = ldmTree.FindNodeByKeyValue(passedValDict["load"]);
                                EnsureNode(node);
                                // Header rows carry VisualizationId -2, saved forms their store
                                // id, and unsaved forms -1.
                                var visId = (int)node.GetValue("VisualizationId");
                                var entityName = node.GetValue("EntityName") as string;
                                var schemaName = node.GetValue("SchemaName") as string;
                                var visName = node.GetValue("VisualizationName") as string;
                                // Only level 2 nodes are forms. A level 1 header leaves the
                                // previous active form in place.
                                if (node.Level == 2)
                                {
                                    // An unsaved form is rebuilt from the tree node. A saved one
                                    // is loaded from the store, then takes the tree's name,
                                    // because a rename in the tree is held in session until the
                                    // next save.
                                    if (visId <= 0)
                                    {
                                        _activeDataInput = new Visualization()
                                        {
                                            VisualizationId = visId,
                                            SchemaName = schemaName,
                                            EntityName = entityName,
                                            IsSource = false,
                                            IsDataInput = true,
                                            VisualizationName = visName
                                        };
                                    }
                                    else
                                    {
                                        _activeDataInput = VisualizationHelper.GetVisualization(visId);
                                        if (_activeDataInput.VisualizationName != visName)
                                            _activeDataInput.VisualizationName = visName;
                                    }
                                }

                                // When a header was chosen, the previous active form is stored
                                // back unchanged. It may be null if none was active.
                                Session[ActiveDataInputKey] = _activeDataInput;
                                // No form (a header chosen before any form) or a form with no
                                // columns opens in Design and any other form opens in data entry.
                                // Session keeps the index so that Page_Load restores the same view.
                                if (_activeDataInput == null || _activeDataInput.VisualizationColumns == null ||
                                    _activeDataInput.VisualizationColumns.Count == 0)
                                {
                                    Session[ActiveViewIndexKey] = (int)ViewsEnum.Design;
                                    mView.ActiveViewIndex = (int)ViewsEnum.Design;
                                }
                                else
                                {
                                    Session[ActiveViewIndexKey] = (int)ViewsEnum.DataEntry;
                                    mView.ActiveViewIndex = (int)ViewsEnum.DataEntry;
                                }

                                LoadViewContent(mView, _activeDataInput);

                                SetActiveLinkStyle(mView);
                            }
                            break;
                    }
                }

            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Binds the source schemas to the combo, using Id as the value and Name as the text.
        /// </summary>
        public void LoadSources(ASPxComboBox cbx)
        {
            cbx.DataSource = Helper.GetSourceSchemas();
            cbx.ValueField = "Id";
            cbx.TextField = "Name";
            cbx.DataBind();
        }

        /// <summary>
        /// Binds the related entities the form's design already refers to.
        /// </summary>
        private void LoadDefinedRelatedEntityList(ASPxListBox lb, Visualization vis)
        {
            lb.DataSource = Helper.GetDefinedRelatedEntities(vis);
            lb.DataBind();
        }

        /// <summary>
        /// Lists every entity related to the focus entity, with the form's schema and source flag
        /// passed on.
        /// </summary>
        private void LoadAllRelatedEntityList(ASPxGridView grid, Visualization vis)
        {
            grid.DataSource = Helper.GetAllRelatedEntities(vis.EntityName, vis.SchemaName, vis.IsSource);
            grid.DataBind();
        }

        /// <summary>
        /// Binds the attributes not yet chosen for entityName. The grid's client name and the
        /// entity are published as cp properties, so client script can tell which grid and entity a
        /// transfer came from.
        /// </summary>
        private void LoadAttributes(ASPxGridView grid, Visualization vis, string entityName)
        {
            grid.DataSource = Helper.GetNotSelectedEntityAttributes(vis, entityName);
            if (grid.JSProperties.ContainsKey("cpInstanceName"))
                grid.JSProperties["cpInstanceName"] = grid.ClientInstanceName;
            else
                grid.JSProperties.Add("cpInstanceName", grid.ClientInstanceName);

            if (grid.JSProperties.ContainsKey("cpEntityName"))
                grid.JSProperties["cpEntityName"] = entityName;
            else
                grid.JSProperties.Add("cpEntityName", entityName);
            grid.DataBind();
        }

        /// <summary>
        /// Binds the chosen columns of one entity to a design grid. It is static and uses no
        /// control fields, so callers choose between the focus and related grids.
        /// </summary>
        private static void LoadVisualizationDesign(Visualization vis, ASPxGridView grid, string relEntityName)
        {
            // An empty entity name falls back to the focus entity. A null column list binds as an
            // empty grid.
            var cols = VisualizationHelper.GetVisualizationColumns(vis, string.IsNullOrEmpty(relEntityName) ? vis.EntityName : relEntityName);

            if (cols == null)
                cols = new List<VisualizationColumn>();
            grid.DataSource = cols;
            // AttributeName is the key, so selected rows give attribute names. The "rem" action of
            // DesignTransferCbpCallback and designGrid_HtmlRowCreated rely on this.
            grid.KeyFieldName = "AttributeName";
            grid.AutoGenerateColumns = false;
            // Columns are added only the first time, when the grid has none, so repeated loads do
            // not duplicate them. Only the group and label columns are visible.
            if (grid.Columns.Count <= 0)
            {
                // Hidden columns are still bound, which keeps fields such as EntityName and Order
                // in the grid's data.
                var threeColumn = new GridViewDataTextColumn()
                                      {
                                          FieldName = "AttributeGroup",
                                          Caption = "Attribute Group",
                                          VisibleIndex = 0,
                                          ToolTip = "Attribute Group Name",
                                          ReadOnly = true
                                      };
                var fourthColumn = new GridViewDataTextColumn()
                                       {
                                           FieldName = "AttributeLabel",
                                           Caption = "Attribute Name",
                                           VisibleIndex = 1,
                                           ToolTip = "Attribute Name"
                                       };
                var fifthColumn = new GridViewDataTextColumn()
                                      {
                                          FieldName = "EntityName",
                                          Caption = "Entity Name",
                                          Visible = false,
                                          ToolTip = "Entity Name"
                                      };
                var secondColumn = new GridViewDataSpinEditColumn()
                                       {
                                           FieldName = "Order",
                                           Caption = "Column Order",
                                           Visible = false
                                       };
                var sixthColumn = new GridViewDataCheckColumn()
                                      {
                                          FieldName = "Search",
                                          Caption = "Search",
                                          Visible = false,
                                          Width = Unit.Pixel(10)
                                      };
                var seventhColumn = new GridViewDataTextColumn()
                                        {
                                            FieldName = "Format",
                                            Caption = "Format",
                                            Visible = false,
                                            ToolTip = "Format"
                                        };
                var eightColumn = new GridViewDataComboBoxColumn()
                {
                    FieldName = "ColumnSort",
                    Caption = "Column Sort",
                    Visible = false,
                    ToolTip = "Column sort order."
                };
                // The add order sets the column order in the collection, and VisibleIndex places
                // the two visible columns first.
                grid.Columns.Add(threeColumn);
                grid.Columns.Add(fourthColumn);
                grid.Columns.Add(fifthColumn);
                grid.Columns.Add(secondColumn);
                grid.Columns.Add(sixthColumn);
                grid.Columns.Add(seventhColumn);
                grid.Columns.Add(eightColumn);
            }

            grid.DataBind();
        }

        /// <summary>
        /// Builds an input grid from the table of entity values that Helper.GetSearchTable returns.
        /// It seeds a blank row when the table is empty, rebuilds all columns, binds, and hides the
        /// RowId column.
        /// </summary>
        public void LoadValuesIntoGrid(ASPxGridView grid, Visualization vis, string entityName)
        {
            var tbl = Helper.GetSearchTable(vis, entityName);
            // A table with columns but no rows gets one blank row, so the grid always offers a
            // line to type into. Column 0 is RowId and column 1 is the first data column; the
            // blank value is keyed on column 1.
            if (tbl != null && tbl.Rows.Count == 0 && tbl.Columns.Count > 1)
            {
                // This is the form's own value list, so Add changes the form directly before it is
                // stored back in session.
                var vals = vis.VisualizationValues;
                // The new RowId is one past the highest existing one, or 1 when there are none.
                // For example, stored rows 1 and 3 give 4. The value is stored under entityName.
                vals.Add(new VisualizationValue((vals.Any() ? vals.Max(m => m.RowId) + 1 : 1), entityName, tbl.Columns[1].ColumnName, null));
                vis.VisualizationValues = vals;
                Session[ActiveDataInputKey] = vis;
                // The table is rebuilt so that the seeded row appears in it.
                tbl = Helper.GetSearchTable(vis, entityName);

            }
            var cols = tbl.Columns;
            // Columns are cleared on every call, so they are rebuilt to match the current table's
            // columns and types.
            grid.Columns.Clear();
            // RowId is the key, and both the Delete button and GetInputValuesFromGrid read it as
            // each row's id.
            grid.DataSource = tbl;
            grid.KeyFieldName = "RowId";
            #region Run if no previous columns
            if (grid.Columns.Count <= 0)
            {
                // The first column holds a Delete image button. InputGrid_CustomButtonCallback
                // handles its ButtonID.
                var cmdCol = new GridViewCommandColumn();
                cmdCol.VisibleIndex = 0;
                cmdCol.ButtonType = System.Web.UI.WebControls.ButtonType.Image;
                cmdCol.Width = Unit.Pixel(30);
                var delButton = new GridViewCommandColumnCustomButton()
                              {
                                  ID = "Delete",
                                  Text = "Delete",
                              };
                delButton.Image.ToolTip = "Click here to remove the current filter row.";
                // The sprite class ends with the page theme name, so the icon follows the theme.
                delButton.Image.SpriteProperties.CssClass = "dxEditors_fcremovehot_" + this.Page.Theme;
                delButton.Image.AlternateText = "";

                cmdCol.CustomButtons.Add(delButton);

                grid.Columns.Add(cmdCol);
                // All with a lambda that returns true visits every table column and serves here
                // only as a loop.
                cols.Cast<DataColumn>().All(v =>
                {
                    // Ordinal 0 is the RowId column; it stays read-only and gets no input
                    // template. Every other column gets an editor template chosen by its data
                    // type.
                    if (v.Ordinal > 0)
                    {
                        grid.Columns.Add(new GridViewDataTextColumn()
                                             {
                                                 FieldName = v.ColumnName,
                                                 Caption = v.Caption,
                                                 VisibleIndex = v.Ordinal,
                                                 ToolTip = v.Caption,
                                                 DataItemTemplate = new GridCellInputTemplate(v.ColumnName, v.DataType)
                                             });
                    }
                    else
                        grid.Columns.Add(new GridViewDataTextColumn()
                                             {
                                                 FieldName = v.ColumnName,
                                                 Caption = v.Caption,
                                                 VisibleIndex = v.Ordinal,
                                                 ToolTip = v.Caption,
                                                 ReadOnly = true
                                             });
                    return true;
                });
            }
            #endregion
            else
            {
                cols.Cast<DataColumn>().All(v =>
                {
                    if (v.Ordinal > 0)
                        (grid.Columns[v.ColumnName] as GridViewDataTextColumn).DataItemTemplate = new GridCellInputTemplate(v.ColumnName, v.DataType);
                    return true;
                });
            }
            // Auto generation stays off, so only the columns built above appear.
            grid.AutoGenerateColumns = false;
            grid.DataBind();

            // RowId is needed as the grid key and by the Delete button, so it is bound but hidden
            // rather than dropped.
            if (grid.Columns["RowId"] != null)
                grid.Columns["RowId"].Visible = false;
        }

        /// <summary>
        /// Reads one visible row of an input grid, guided by the table's column types. Only
        /// non-empty cells that parse for their type are returned, each tagged with the focus
        /// entity name.
        /// </summary>
        public List<VisualizationValue> GetInputRow(ASPxGridView grid, DataColumnCollection dcol, int vIndex)
        {
            var returnVal = new List<VisualizationValue>();

            foreach (DataColumn d in dcol)
            {
                // The grid column is looked up by the table column's name. The ordinal 0 RowId
                // column has no case in the switch below.
                var col = grid.Columns[d.ColumnName] as GridViewDataTextColumn;
                // This switches on the .NET type name of the table column. Int32 and Int64 share
                // one parse, and a value is kept only when it is non-empty and parses.
                switch (d.DataType.Name)
                {
                    case "String":
                        var stb = (ASPxTextBox)grid.FindRowCellTemplateControl(vIndex, col, d.ColumnName);
                        if (stb == null)
                            break;
                        // The row's id comes from the grid key column, not from the table.
                        var rowId = Convert.ToInt32(grid.GetRowValues(vIndex, grid.KeyFieldName));
                        if (!String.IsNullOrEmpty(stb.Text))
                            returnVal.Add(new VisualizationValue(rowId, _activeDataInput.EntityName, d.ColumnName, stb.Text));
                        break;
                    case "Int32":
                    case "Int64":
                        var itb = (ASPxTextBox)grid.FindRowCellTemplateControl(vIndex, col, d.ColumnName);
                        if (itb == null)
                            break;
                        rowId = Convert.ToInt32(grid.GetRowValues(vIndex, grid.KeyFieldName));
                        // The parse only checks the text. The original text is stored, so "007" is
                        // kept as "007".
                        long valueLong = -1;
                        if (!String.IsNullOrEmpty(itb.Text) && Int64.TryParse(itb.Text, out valueLong))
                            returnVal.Add(new VisualizationValue(rowId, _activeDataInput.EntityName, d.ColumnName, itb.Text));
                        break;
                    case "DateTime":
                        var dtb = (ASPxDateEdit)grid.FindRowCellTemplateControl(vIndex, col, d.ColumnName);
                        if (dtb == null)
                            break;
                        // The date text uses DateTime.ToString with the current culture's default
                        // format, which includes the time, unlike the short date that
                        // GetInputValuesFromGrid writes.
                        rowId = Convert.ToInt32(grid.GetRowValues(vIndex, grid.KeyFieldName));
                        // DateTime.MinValue stands for an empty date editor and is skipped.
                        if (dtb.Date != DateTime.MinValue)
                            returnVal.Add(new VisualizationValue(rowId, _activeDataInput.EntityName, d.ColumnName, dtb.Date.ToString()));
                        break;
                    case "Decimal":
                        var ntb = (ASPxTextBox)grid.FindRowCellTemplateControl(vIndex, col, d.ColumnName);
                        if (ntb == null)
                            break;
                        rowId = Convert.ToInt32(grid.GetRowValues(vIndex, grid.KeyFieldName));
                        var valueDec = new decimal(-1);
                        if (!String.IsNullOrEmpty(ntb.Text) && Decimal.TryParse(ntb.Text, out valueDec))
                            returnVal.Add(new VisualizationValue(rowId, _activeDataInput.EntityName, d.ColumnName, ntb.Text));
                        break;
                    case "Boolean":
                        var cbx = (ASPxComboBox)grid.FindRowCellTemplateControl(vIndex, col, d.ColumnName);
                        if (cbx != null)
                        {
                            rowId = Convert.ToInt32(grid.GetRowValues(vIndex, grid.KeyFieldName));
                            var valueBool = false;
                            // The combo's items hold bool values, so the stored text is "True" or
                            // "False".
                            if (cbx.Value != null && Boolean.TryParse(cbx.Value.ToString(), out valueBool))
                                returnVal.Add(new VisualizationValue(rowId, _activeDataInput.EntityName, d.ColumnName, cbx.Value.ToString()));
                        }
                        break;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Reads every visible row of an input grid for the design columns of one entity, switching
        /// on the column's DataTypeEnum. A null grid or one with no columns returns an empty list.
        /// </summary>
        public List<VisualizationValue> GetInputValuesFromGrid(ASPxGridView grid, Visualization vis, string entityName, bool ignoreEmptyOrInvalid)
        {
            var returnVal = new List<VisualizationValue>();

            if (grid == null || grid.Columns.Count <= 0)
                return returnVal;

            // A null entity name falls back to the focus entity. An empty string is kept and
            // matches only columns with an empty entity name.
            var entityName1 = entityName ?? vis.EntityName;

            int rows = grid.VisibleRowCount;
            // Values are read only for the columns the design defines for this entity, row by row
            // in visible order. The key column supplies each RowId.
            if (vis.VisualizationColumns.Any(a => a.EntityName == entityName1))
            {
                for (int i = 0; i < rows; i++)
                {
                    foreach (var v in vis.VisualizationColumns.Where(w => w.EntityName == entityName1))
                    {
                        // Design columns are found by AttributeName, which is also the table
                        // column name that LoadValuesIntoGrid gives to the grid columns.
                        var col = grid.Columns[v.AttributeName] as GridViewDataTextColumn;
                        switch (v.DataType)
                        {
                            case DataTypeEnum.Text:
                                var stb = (ASPxTextBox)grid.FindRowCellTemplateControl(i, col, v.AttributeName);
                                if (stb != null)
                                {
                                    var rowId = Convert.ToInt32(grid.GetRowValues(i, grid.KeyFieldName));
                                    // With ignoreEmptyOrInvalid set, empty or unparsable cells are
                                    // kept as they are. Without it, only non-empty values that
                                    // parse for the column's type are returned.
                                    if (!String.IsNullOrEmpty(stb.Text) || ignoreEmptyOrInvalid)
                                        returnVal.Add(new VisualizationValue(rowId, entityName1, v.AttributeName, stb.Text));
                                }
                                break;
                            case DataTypeEnum.Number:
                                var itb = (ASPxTextBox)grid.FindRowCellTemplateControl(i, col, v.AttributeName);
                                if (itb != null)
                                {
                                    var rowId = Convert.ToInt32(grid.GetRowValues(i, grid.KeyFieldName));
                                    // As in GetInputRow, the parse only checks the text, and the
                                    // original text is stored.
                                    long valueLong = -1;
                                    if ((!String.IsNullOrEmpty(itb.Text) && Int64.TryParse(itb.Text, out valueLong)) ||
                                        ignoreEmptyOrInvalid)
                                        returnVal.Add(new VisualizationValue(rowId, entityName1, v.AttributeName, itb.Text));
                                }
                                break;
                            case DataTypeEnum.Date:
                                var dtb = (ASPxDateEdit)grid.FindRowCellTemplateControl(i, col, v.AttributeName);
                                if (dtb != null)
                                {
                                    var rowId = Convert.ToInt32(grid.GetRowValues(i, grid.KeyFieldName));
                                    // Dates are written with the short date pattern of the current
                                    // thread culture, which Page_Init sets from the request.
                                    if (dtb.Date != DateTime.MinValue || ignoreEmptyOrInvalid)
                                        returnVal.Add(new VisualizationValue(rowId, entityName1, v.AttributeName, String.Format("{0:d}", dtb.Date)));
                                }
                                break;
                            case DataTypeEnum.Decimal:
                                var ntb = (ASPxTextBox)grid.FindRowCellTemplateControl(i, col, v.AttributeName);
                                if (ntb != null)
                                {
                                    var rowId = Convert.ToInt32(grid.GetRowValues(i, grid.KeyFieldName));
                                    var valueDec = new decimal(-1);
                                    if ((!String.IsNullOrEmpty(ntb.Text) && Decimal.TryParse(ntb.Text, out valueDec)) ||
                                        ignoreEmptyOrInvalid)
                                        returnVal.Add(new VisualizationValue(rowId, entityName1, v.AttributeName, ntb.Text));
                                }
                                break;
                            case DataTypeEnum.Boolean:
                                var cbx = (ASPxComboBox)grid.FindRowCellTemplateControl(i, col, v.AttributeName);
                                if (cbx != null)
                                {
                                    var rowId = Convert.ToInt32(grid.GetRowValues(i, grid.KeyFieldName));
                                    // With ignoreEmptyOrInvalid set, an unselected combo is stored
                                    // as an empty string, since Convert.ToString turns null into
                                    // one.
                                    bool valueBool = false;
                                    if ((cbx.Value != null && Boolean.TryParse(cbx.Value.ToString(), out valueBool)) ||
                                        ignoreEmptyOrInvalid)
                                        returnVal.Add(new VisualizationValue(rowId, entityName1, v.AttributeName,
                                                                             Convert.ToString(cbx.Value)));
                                }
                                break;
                        }
                    }
                }
            }
            return returnVal;
        }
        #endregion

        #region CallBacks

        /// <summary>
        /// Takes care of saving visualisation data and callbacks related to general operations,
        /// not operations related to Design or Data entry views.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void cbHelper_Callback(object source, CallbackEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Parameter))
            {
                switch (e.Parameter)
                {
                    case "Save":
                        if (_activeDataInput != null)
                        {
                            // After saving, the form is reloaded by the returned id so that
                            // session holds what the store now has, including newly assigned ids.
                            // A failed save or reload leaves the session copy unchanged.
                            int returnedVis;
                            // Any exception from saving or reloading is caught, logged and
                            // reported as a failed save. It does not reach the client as a
                            // callback error.
                            try
                            {
                                // save VisualizationView
                                _activeDataInput.IsDataInput = true;
                                // The returned id is the form's id in the store, which for a new
                                // form replaces the -1 used while it was unsaved.
                                returnedVis = VisualizationHelper.SaveVisualization(_activeDataInput);

                                // get the latest changes to the visualization
                                var outVis = VisualizationHelper.GetVisualization(returnedVis);

                                // assign the latest changes to the session
                                if (outVis != null)
                                {
                                    Session[ActiveDataInputKey] = outVis;
                                    e.Result = "The current security input form was saved successfully.";
                                }
                                else
                                {
                                    e.Result =
                                        "Save operation failed. Try to refresh the page, reselect a visualisation and try again.";
                                }

                            }
                            catch (Exception ex)
                            {
                                e.Result = "Save operation failed. Try to refresh the page and try again.";
                                LoggingManager.LogGalveVoSystemError("Create Manual Exception:", ex);
                            }

                        }
                        else
                        {
                            e.Result = "Please select data input form first.";

                        }
                        break;
                }
            }
        }
        #endregion

        #region Tree Events

        /// <summary>
        /// Builds the flat rows the tree binds to, with headers and forms linked by Id and
        /// ParentId. Any type other than Ldm returns an empty list that is not cached.
        /// </summary>
        private List<VisualizationView> LoadVisualizationTree(VisualizationEnum visType)
        {
            List<VisualizationView> result;
            // The flattened tree is cached under LdmTreeDataInputFormsKey. Callers that change the
            // form list clear this key before reloading, otherwise the tree would show the old
            // list.
            if (Session[LdmTreeDataInputFormsKey] != null)
            {
                result = Session[LdmTreeDataInputFormsKey] as List<VisualizationView>;
            }
            else
            {
                result = new List<VisualizationView>();
                // GroupBy keeps the order in which each entity first appears in the list, so
                // headers follow the list order.
                var allVis = GetVisualizationViewsbyType(visType);
                int i = 0;
                if (visType == VisualizationEnum.Ldm)
                {
                    var visList = allVis;


                    // Entity header rows are numbered first. ToList runs the Select, so every
                    // header takes Id = ++i before any form row is added. The form rows then
                    // continue the count. For example, entities A (forms f1, f2) and B (form f3)
                    // give A=1 and B=2, then f1=3, f2=4, f3=5, with ParentId 1, 1 and 2. A
                    // header's ParentId equals its own Id.
                    visList.GroupBy(vis => vis.EntityName)
                        .Select(grp => new VisualizationView()
                                           {
                                               SchemaName = "LDM",
                                               EntityName = grp.Key,
                                               Id = ++i,
                                               ParentId = i

                                           }).ToList().All(v =>
                                                            {
                                                                // Header rows carry VisualizationId -2 and the name
                                                                // "LDM <entity>". Saved forms have ids above 0 and
                                                                // unsaved forms have -1, so none of them can take
                                                                // -2.
                                                                result.Add(new VisualizationView()
                                                                               {
                                                                                   SchemaName = v.SchemaName,
                                                                                   EntityName = v.EntityName,
                                                                                   IsSource = false,
                                                                                   VisualizationId = -2,
                                                                                   VisualizationName = String.Format("{0} {1}", "LDM", v.EntityName),
                                                                                   Id = v.Id,
                                                                                   ParentId = v.ParentId,
                                                                                   IsDataInput = true
                                                                               });
                                                                // Only non-source forms get rows, but an entity
                                                                // whose forms are all source forms still gets a
                                                                // header.
                                                                allVis.Where(
                                                                    x =>
                                                                    !x.IsSource &&
                                                                    x.EntityName == v.EntityName).All(
                                                                        y =>
                                                                        {
                                                                            result.Add(new VisualizationView()
                                                                                           {
                                                                                               SchemaName = v.SchemaName,
                                                                                               EntityName = v.EntityName,
                                                                                               IsSource = false,
                                                                                               VisualizationId =
                                                                                                   y.VisualizationId,
                                                                                               VisualizationName =
                                                                                                   y.VisualizationName,
                                                                                               Id = ++i,
                                                                                               ParentId = v.ParentId,
                                                                                               IsDataInput = true


                                                                                           });
                                                                            return true;
                                                                        });
                                                                return true;
                                                            });

                    // The cache is written only after every row is built, so a failure midway
                    // leaves the cache empty for the next request.
                    Session[LdmTreeDataInputFormsKey] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Binds the tree to its cached or rebuilt rows. When a VisualizationName column exists, it
        /// gets the image-and-text display template and an inline edit template on each load.
        /// </summary>
        private void LoadLhsTreeContent(ASPxTreeList visTree, VisualizationEnum visType)
        {
            visTree.DataSource = LoadVisualizationTree(visType);
            var tmpl = (visTree.Columns["VisualizationName"] as TreeListDataColumn);
            if (tmpl != null)
            {
                (visTree.Columns["VisualizationName"] as TreeListDataColumn).DataCellTemplate = new TreeListImageTextDataCellTemplate();
                (visTree.Columns["VisualizationName"] as TreeListDataColumn).EditCellTemplate = new TreeListImageTextEditCellTemplate();  
            }
            visTree.DataBind();
        }

        /// <summary>
        /// Handles the input grids' custom callbacks: loadRelatedEntity, addNew and clear. The grid
        /// that raised the callback is the one that is changed and rebound.
        /// </summary>
        protected void InputGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Parameters))
                return;
            var grid = sender as ASPxGridView;
            if (grid == null || (String.IsNullOrEmpty(e.Parameters)))
                return;
            // The first key names the action, and its value carries the entity name or an empty
            // string for the focus entity.
            var passValDict = CallbackHelper.GetParameters(e.Parameters);
            if (passValDict != null && passValDict.Count > 0)
            {
                switch (passValDict.Keys.FirstOrDefault())
                {
                    case "loadRelatedEntity":
                        // The table is built first; LoadValuesIntoGrid builds it again when it
                        // seeds a row.
                        Helper.GetSearchTable(_activeDataInput, passValDict["loadRelatedEntity"]);
                        if (grid.JSProperties.ContainsKey("cpSelectedRelEntity"))
                            grid.JSProperties["cpSelectedRelEntity"] = passValDict["loadRelatedEntity"];
                        else
                            grid.JSProperties.Add("cpSelectedRelEntity", passValDict["loadRelatedEntity"]);
                        // The entity is kept in session so that Page_Load fills relatedEntityGrid
                        // with it on later requests.
                        Session[SelectedRelatedEntityKey] = passValDict["loadRelatedEntity"];
                        LoadValuesIntoGrid(grid, _activeDataInput, passValDict["loadRelatedEntity"]);
                        break;
                    case "addNew": // saving new row values !!!

                        // An empty parameter means the focus grid. Otherwise the parameter names
                        // the related entity.
                        if (passValDict["addNew"].Length == 0)
                        {
                            var tbl = Helper.GetSearchTable(_activeDataInput);
                            // Values typed but not yet stored are read first, so adding a row
                            // keeps them.
                            var vals = GetInputValuesFromGrid(grid, _activeDataInput, _activeDataInput.EntityName, true);
                            if (tbl != null)
                            {
                                if (tbl.Columns.Count > 0)
                                {
                                    // The grid is read with ignoreEmptyOrInvalid set to true, so
                                    // blank rows survive the rebind. The new row gets one past the
                                    // highest RowId of this entity, or 1 if none were read. For
                                    // example, rows 1 and 2 give 3.
                                    vals.Add(new VisualizationValue((vals.Any() ? vals.Where(w => w.EntityName == _activeDataInput.EntityName).Max(m => m.RowId) + 1 : 1),
                                                                    _activeDataInput.EntityName, tbl.Columns[1].ColumnName,
                                                                    null));
                                    // All stored values of the entity are replaced by what the
                                    // grid holds now plus the new blank row. Values of other
                                    // entities are kept.
                                    _activeDataInput.VisualizationValues =
                                        _activeDataInput.VisualizationValues.Where(
                                            a => a.EntityName != _activeDataInput.EntityName).ToList();
                                    // For example, a grid with rows 1 and 2 gives values at RowIds
                                    // 1 and 2 plus a blank value at RowId 3, and these become the
                                    // entity's only stored values.
                                    _activeDataInput.VisualizationValues.AddRange(vals);
                                    Session[ActiveDataInputKey] = _activeDataInput;
                                    LoadValuesIntoGrid(grid, _activeDataInput, _activeDataInput.EntityName);
                                }
                            }
                        }
                        else
                        {
                            var tbl = Helper.GetSearchTable(_activeDataInput, passValDict["addNew"]);
                            var vals = GetInputValuesFromGrid(grid, _activeDataInput, passValDict["addNew"], true);
                            if (tbl != null)
                            {
                                if (tbl.Columns.Count > 0)
                                {
                                    // This mirrors the focus branch above, but is keyed on the
                                    // related entity name passed in the parameter.
                                    vals.Add(new VisualizationValue((vals.Any() ? vals.Where(w => w.EntityName == passValDict["addNew"]).Max(m => m.RowId) + 1 : 1),
                                                                    passValDict["addNew"], tbl.Columns[1].ColumnName,
                                                                    null));
                                    // Values of every other entity, the focus entity included, are
                                    // kept. Only the named related entity's values are replaced.
                                    _activeDataInput.VisualizationValues =
                                        _activeDataInput.VisualizationValues.Where(
                                            a => a.EntityName != passValDict["addNew"]).ToList();
                                    _activeDataInput.VisualizationValues.AddRange(vals);
                                    Session[ActiveDataInputKey] = _activeDataInput;
                                    LoadValuesIntoGrid(grid, _activeDataInput, passValDict["addNew"]);
                                }
                            }
                        }
                        break;
                    case "clear": // remove column values;
                        // A null list is replaced first, so the filters below always have a list
                        // to work on.
                        if (_activeDataInput.VisualizationValues == null)
                            _activeDataInput.VisualizationValues = new List<VisualizationValue>();

                        // An empty parameter clears the focus entity's values. Otherwise the named
                        // entity's values are cleared. The grid then reseeds one blank row.
                        if (passValDict["clear"].Length == 0)
                        {
                            _activeDataInput.VisualizationValues = _activeDataInput.VisualizationValues.Where(a => a.EntityName != _activeDataInput.EntityName).ToList();
                            Session[ActiveDataInputKey] = _activeDataInput;
                            LoadValuesIntoGrid(grid, _activeDataInput, _activeDataInput.EntityName);
                        }
                        else
                        {
                            _activeDataInput.VisualizationValues = _activeDataInput.VisualizationValues.Where(a => a.EntityName != passValDict["clear"]).ToList();
                            Session[ActiveDataInputKey] = _activeDataInput;
                            LoadValuesIntoGrid(grid, _activeDataInput, passValDict["clear"]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Selects, in the related definition combo, the definition the active form maps to the
        /// entity passed as "sen". Without an active form or a mapping, the combo is left as it is.
        /// </summary>
        protected void cbxRelatedEntFid_Callback(object sender, CallbackEventArgsBase e)
        {
            if (String.IsNullOrEmpty(e.Parameter))
                return;

            var parsedParams = CallbackHelper.GetParameters(e.Parameter);

            if (parsedParams != null && parsedParams.Count > 0)
            {
                if (parsedParams.ContainsKey("sen"))
                {
                    string selectedEntityName = parsedParams["sen"];
                    if (_activeDataInput != null)
                    {
                        // An entity is expected to have at most one mapping, so only the first
                        // match is used.
                        var v1 =
                            _activeDataInput.VisualizationFileImportDefinitions.Where(f => f.EntityName == selectedEntityName).FirstOrDefault();
                        if (v1 != null)
                        {
                            // The selection is applied only when the saved definition id is in the
                            // list. When no mapping exists, the list is left as it is.
                            var v = cbxRelatedEntFid.Items.FindByValue(v1.FileImportDefinitionId.ToString());
                            if (v != null)
                            {
                                // The index found before the rebind is applied after it, which
                                // relies on the rebind yielding the same item order.
                                cbxRelatedEntFid.DataBind();
                                cbxRelatedEntFid.SelectedIndex = v.Index;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the design transfer actions add, addAll, rem, remAll, fidChange and fidSet.
        /// Column changes work on the form read from session, and nothing happens when no form is
        /// active.
        /// </summary>
        protected void DesignTransferCbpCallback(object sender, CallbackEventArgsBase e)
        {
            if (String.IsNullOrEmpty(e.Parameter))
                return;

            var passedValDict = CallbackHelper.GetParameters(e.Parameter);
            if (passedValDict != null && passedValDict.Count > 0)
            {
                var schemaIndex = (int?)Session[ActiveViewIndexKey];
                var _activeVisualization = Session[ActiveDataInputKey] as Visualization;
                if (_activeVisualization != null)
                {
                    switch (passedValDict.Keys.FirstOrDefault())
                    {
                        case "add":
                            // Whether the entity is the focus entity decides which attribute and
                            // design grids are rebound and which entity name the new columns get.
                            var isFocus = Helper.IsFocusEntity(_activeVisualization, passedValDict["ent"]);
                            var gridForAdd = isFocus ? designGrid : relatedDesignGrid;

                            // "selected" is a comma-separated list of attribute ObjectIds. Only
                            // attributes not yet in the design can match.
                            var query3 = from t in Helper.GetNotSelectedEntityAttributes(_activeVisualization, passedValDict["ent"])
                                         where (passedValDict["selected"].Split(',')).Contains(t.ObjectId.ToString())
                                         select t;

                            // For example, "selected" of "5,9" adds the not-yet-chosen attributes
                            // with ObjectId 5 and 9. An id already in the design is not in the
                            // source list and is skipped.
                            foreach (var a in query3.ToList())
                            {
                                // New columns are appended, each with order set to the current
                                // column count plus one. For example, with 3 columns the next two
                                // get 4 and 5. Focus attributes are stored under the form's own
                                // entity name.
                                _activeVisualization.VisualizationColumns.Add(new VisualizationColumn(isFocus ? _activeVisualization.EntityName : passedValDict["ent"], a.ObjectName, a.ObjectLabel, a.ParentName, _activeVisualization.VisualizationColumns.Count + 1, ColumnSortOrder.None, a.ObjectDataType, true));
                            }
                            // The updated form is stored before rebinding, so the rebind and later
                            // requests see the new columns.
                            Session[ActiveDataInputKey] = _activeVisualization;
                            LoadAttributes(isFocus ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                            LoadVisualizationDesign(_activeVisualization, gridForAdd, passedValDict["ent"]);
                            break;
                        case "addAll":
                            // addAll moves every not-yet-chosen attribute of the entity. Their
                            // order numbers run on from the current count in list order, so 2
                            // existing columns and 3 new ones give orders 3, 4 and 5.
                            var isFocus1 = Helper.IsFocusEntity(_activeVisualization, passedValDict["ent"]);

                            var gridForAddAll = isFocus1 ? designGrid : relatedDesignGrid;
                            var notEnabAttrList = Helper.GetNotSelectedEntityAttributes(_activeVisualization, passedValDict["ent"]);
                            notEnabAttrList.All(x2 =>
                                                    {
                                                        _activeVisualization.VisualizationColumns.Add(
                                                            new VisualizationColumn(
                                                                isFocus1 ? _activeVisualization.EntityName : passedValDict["ent"], x2.ObjectName,
                                                                x2.ObjectLabel,
                                                                x2.ParentName,
                                                                _activeVisualization.VisualizationColumns.Count + 1,
                                                                ColumnSortOrder.None, x2.ObjectDataType, true));
                                                        return true;
                                                    });

                            Session[ActiveDataInputKey] = _activeVisualization;
                            LoadAttributes(isFocus1 ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                            LoadVisualizationDesign(_activeVisualization, gridForAddAll, passedValDict["ent"]);
                            break;
                        case "rem":
                            var isFocus2 = Helper.IsFocusEntity(_activeVisualization, passedValDict["ent"]);

                            var gridForRem = isFocus2 ? designGrid : relatedDesignGrid;
                            // The design grid is bound before its selection is read, so
                            // GetSelectedFieldValues sees the current rows.
                            LoadVisualizationDesign(_activeVisualization, gridForRem, passedValDict["ent"]);
                            if (!String.IsNullOrEmpty(passedValDict["rem"]))
                            {
                                // Each selected AttributeName is removed from the whole column
                                // list, whatever entity the column belongs to.
                                var toDelete = gridForRem.GetSelectedFieldValues("AttributeName");
                                foreach (string attrname in toDelete)
                                {
                                    // Selected columns are removed by AttributeName.
                                    _activeVisualization.VisualizationColumns =
                                        _activeVisualization.VisualizationColumns.Where(v => v.AttributeName != attrname).
                                            ToList();
                                }
                                Session[ActiveDataInputKey] = _activeVisualization;
                            }
                            // The grids are rebound only for a real entity name. The client sends
                            // the text "undefined" when it has none.
                            if (!String.IsNullOrEmpty(passedValDict["ent"])
                                && passedValDict["ent"] != "undefined")
                            {
                                LoadVisualizationDesign(_activeVisualization, gridForRem, passedValDict["ent"]);
                                LoadAttributes(isFocus2 ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                            }
                            break;
                        case "remAll":
                            // The "remAll" value is an attribute group name. It is used only to
                            // find the entity when none is sent.
                            if (String.IsNullOrEmpty(passedValDict["remAll"]))
                                break;

                            // When the client sends no entity, or the text "undefined", the entity
                            // is taken from the first column whose AttributeGroup matches the
                            // "remAll" value.
                            if (String.IsNullOrEmpty(passedValDict["ent"]) || passedValDict["ent"] == "undefined")
                            {
                                var firstCol =
                                    _activeVisualization.VisualizationColumns.Where(
                                        v => v.AttributeGroup == passedValDict["remAll"]).FirstOrDefault();
                                if (firstCol != null)
                                {
                                    passedValDict["ent"] = firstCol.EntityName;
                                }
                            }

                            var currentEntityCols = new List<VisualizationColumn>();
                            // The entity's current columns are collected first, and then every
                            // column that matches one of them by entity and attribute name is
                            // dropped.
                            currentEntityCols = _activeVisualization.GetColumnsForEntity(passedValDict["ent"]);
                            if (_activeVisualization.VisualizationColumns.Any())
                            {

                                // Removal matches on entity and attribute name together. Session
                                // is updated only when the form had columns at all.
                                _activeVisualization.VisualizationColumns =
                                    _activeVisualization.VisualizationColumns.Where(
                                        a => !currentEntityCols.Any(x => x.EntityName == a.EntityName &&
                                                                         x.AttributeName == a.AttributeName)).ToList();
                                Session[ActiveDataInputKey] = _activeVisualization;
                                var isFocus3 = _activeVisualization.EntityName == passedValDict["ent"];
                                var gridForRemAll = isFocus3 ? designGrid : relatedDesignGrid;

                                LoadVisualizationDesign(_activeVisualization, gridForRemAll, passedValDict["ent"]);
                                LoadAttributes(isFocus3 ? grdAttributes : grdRelatedAttributes, _activeVisualization, passedValDict["ent"]);
                            }
                            break;
                        // fidChange maps an import definition to an entity, or removes the
                        // mapping, on the form in the field. The related design grids are rebound
                        // afterward.
                        case "fidChange":
                            if (!String.IsNullOrEmpty(passedValDict["fidChange"]) && (!String.IsNullOrEmpty(passedValDict["ent"])))
                            {
                                string selectedEntityName = passedValDict["ent"];

                                // The id must be numeric; Convert.ToInt64 throws on anything else.
                                long fileDefId = Convert.ToInt64(passedValDict["fidChange"]);

                                // -1 means no import definition, and every mapping for the entity
                                // is removed.
                                if (fileDefId == -1) // none
                                {
                                    // Removing all mappings for the entity covers the case of
                                    // duplicates, as well as the usual single one.
                                    _activeDataInput.VisualizationFileImportDefinitions.RemoveAll(f => f.EntityName == selectedEntityName);
                                }
                                else
                                {
                                    var entityFileDef = _activeDataInput.VisualizationFileImportDefinitions.Where(f => f.EntityName == selectedEntityName).FirstOrDefault();
                                    // A new mapping is created from the entity and id. The mapping
                                    // is updated with the definition's id, location and file name
                                    // filter from the store.
                                    if (entityFileDef == null)
                                    {
                                        entityFileDef = new VisualizationFileImportDefinition(selectedEntityName,
                                                                                              fileDefId);
                                        // The new mapping is added to the form's list at once, and
                                        // the assignments below fill it in the same way as an
                                        // existing one.
                                        _activeDataInput.VisualizationFileImportDefinitions.Add(entityFileDef);
                                    }
                                    #region GetDbItem
                                    string fileLoc = null;
                                    string fileNameFilter = null;
                                    // Location and filter come from the store by id. The out
                                    // values are copied into the mapping unchanged, even when
                                    // empty.
                                    var compManager = new VisualizationViewManager(DDLService.GetDefaultConnectionString());
                                    compManager.GetFileImportDefinitionById(fileDefId, out fileLoc,
                                                                        out fileNameFilter);
                                    #endregion

                                    entityFileDef.FileImportDefinitionId = fileDefId;
                                    entityFileDef.FileLocation = fileLoc;
                                    entityFileDef.FileNameFilter = fileNameFilter;
                                }
                                Session[ActiveDataInputKey] = _activeDataInput;
                            }
                            else
                            {
                                // With no id or no entity given, both definition lists fall back
                                // to their first item.
                                cbxRelatedEntFid.SelectedIndex = 0;
                                cbxFocusEntFid.SelectedIndex = 0;
                            }

                            // The related combo is told which entity its current selection belongs
                            // to.
                            if (!String.IsNullOrEmpty(passedValDict["ent"]))
                            {
                                if (cbxRelatedEntFid.JSProperties.ContainsKey("cpEntityName"))
                                    cbxRelatedEntFid.JSProperties["cpEntityName"] = passedValDict["ent"];
                                else
                                    cbxRelatedEntFid.JSProperties.Add("cpEntityName", passedValDict["ent"]);
                            }
                            if (_activeDataInput == null)
                                _activeDataInput = Session[ActiveDataInputKey] as Visualization;

                            LoadAttributes(grdRelatedAttributes, _activeDataInput, passedValDict["ent"]);
                            LoadVisualizationDesign(_activeDataInput, relatedDesignGrid, passedValDict["ent"]);
                            break;
                        // fidSet selects a related entity in Design: it remembers the entity,
                        // rebinds its attributes and columns, and selects the combo item for its
                        // mapped definition, falling back to index 0.
                        case "fidSet":
                            if (!String.IsNullOrEmpty(passedValDict["fidSet"]))
                            {
                                string selectedEntityName = passedValDict["fidSet"];
                                // The chosen related entity is kept in session so that later
                                // design loads show its columns.
                                Session[RelatedEntityFormsKey] = selectedEntityName;
                                LoadAttributes(grdRelatedAttributes, _activeVisualization, selectedEntityName);
                                var fileImport =
                                    _activeDataInput.VisualizationFileImportDefinitions.Where(
                                        f => f.EntityName == selectedEntityName).FirstOrDefault();
                                // When the chosen entity is the focus entity, the focus combo
                                // follows the related combo.
                                var isFocusEntity = selectedEntityName == _activeDataInput.EntityName;
                                if (fileImport != null)
                                {
                                    var v = cbxRelatedEntFid.Items.FindByValue(fileImport.FileImportDefinitionId.ToString());
                                    if (v != null)
                                    {
                                        cbxRelatedEntFid.SelectedIndex = v.Index;
                                        // When the chosen entity is the focus entity, the focus
                                        // list is kept in step with the related list.
                                        if (isFocusEntity)
                                            cbxFocusEntFid.SelectedIndex = v.Index;
                                    }
                                    else
                                    {
                                        cbxRelatedEntFid.SelectedIndex = 0;
                                        cbxFocusEntFid.SelectedIndex = 0;
                                    }
                                }
                                else
                                {
                                    cbxRelatedEntFid.SelectedIndex = 0;
                                    cbxFocusEntFid.SelectedIndex = 0;
                                }
                                if (cbxRelatedEntFid.JSProperties.ContainsKey("cpEntityName"))
                                    cbxRelatedEntFid.JSProperties["cpEntityName"] = selectedEntityName;
                                else
                                    cbxRelatedEntFid.JSProperties.Add("cpEntityName", selectedEntityName);
                                if (_activeDataInput == null)
                                    _activeDataInput = Session[ActiveDataInputKey] as Visualization;

                                // The related design grid then shows the chosen entity's columns.
                                // LoadViewContent reads the same entity from session on later
                                // requests.
                                LoadVisualizationDesign(_activeDataInput, relatedDesignGrid, selectedEntityName);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the input grids' custom buttons. Typed values are saved first, the Clone or
        /// Delete button then applies, and the grid is rebound from the form's values.
        /// </summary>
        protected void InputGrid_CustomButtonCallback(object sender, ASPxGridViewCustomButtonCallbackEventArgs e)
        {
            var grid = sender as ASPxGridView;
            DataTable tbl = null;
            bool focus = false;
            string entName = null;
            var vals1 = new List<VisualizationValue>();
            // The grid is told apart by its ID text: IDs containing "focus" map to the focus
            // entity, and IDs containing "related" map to the related entity chosen in session.
            if (grid.ID.Contains("focus"))
            {
                tbl = Helper.GetSearchTable(_activeDataInput);
                vals1 = GetInputValuesFromGrid(grid, _activeDataInput, _activeDataInput.EntityName, true);
                entName = _activeDataInput.EntityName;
                focus = true;
            }
            else if (grid.ID.Contains("related"))
            {

                tbl = Helper.GetSearchTable(_activeDataInput, Session[SelectedRelatedEntityKey] as string);
                vals1 = GetInputValuesFromGrid(grid, _activeDataInput, Session[SelectedRelatedEntityKey] as string, true);
                entName = Session[SelectedRelatedEntityKey] as string;
                focus = false;
            }

            // preserving un commited values
            if (vals1 != null && vals1.Count > 0)
            {
                // The typed values replace the entity's stored ones, because the rebind at the end
                // draws only on VisualizationValues and would otherwise drop them.
                _activeDataInput.VisualizationValues =
                    _activeDataInput.VisualizationValues.Where(a => a.EntityName != entName).ToList();
                _activeDataInput.VisualizationValues.AddRange(vals1);
            }

            if (e.ButtonID == "Clone")
            {
                // The copied values keep the RowId of the source row, since GetInputRow reads it
                // from the grid key.
                var vals = GetInputRow(grid, tbl.Columns, e.VisibleIndex);
                // Cloned values go to the end of the list and share the source row's RowId, so the
                // rebuilt table merges them under that id.
                if (vals.Count > 0)
                    _activeDataInput.VisualizationValues.AddRange(vals);
            }
            if (e.ButtonID == "Delete")
            {
                // RowId is read from the hidden key column, which is still bound.
                var rowIdValue = grid.GetRowValues(e.VisibleIndex, "RowId");
                int rowId = -1;
                if (_activeDataInput.VisualizationValues.Count > 0 && rowIdValue != null && Int32.TryParse(rowIdValue.ToString(), out rowId))
                {
                    // A row is removed only when another row of the same entity remains, so the
                    // last row of an entity is never deleted here.
                    if (_activeDataInput.VisualizationValues.Any(a => a.EntityName == entName && a.RowId != rowId))
                        _activeDataInput.VisualizationValues = _activeDataInput.VisualizationValues.Where(a => a.EntityName != entName || (a.EntityName == entName && a.RowId != rowId)).ToList();
                }
            }
            // The form is stored before the rebind, since LoadValuesIntoGrid may seed a row and
            // store it again.
            Session[ActiveDataInputKey] = _activeDataInput;
            if (focus)
                LoadValuesIntoGrid(grid, _activeDataInput, _activeDataInput.EntityName);
            else
                LoadValuesIntoGrid(grid, _activeDataInput, entName);
        }

        /// <summary>
        /// Runs as each cell renders and copies the cell value into that cell's template editor.
        /// The editor is chosen by the CLR type the template was built with.
        /// </summary>
        protected void InputGrid_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
        {
            if (e.DataColumn == null || e.DataColumn.DataItemTemplate == null)
                return;
            // Only columns with an input template get here; the RowId column has none and returns
            // above. The template's type picks which editor to fill.
            var dcTemplate = e.DataColumn.DataItemTemplate as GridCellInputTemplate;

            switch (dcTemplate.DataType.Name)
            {
                case "String":
                    var stb =
                        (ASPxTextBox)
                        (sender as ASPxGridView).FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn,
                                                                            e.DataColumn.FieldName);
                    // Convert.ToString turns a null cell into an empty text box rather than
                    // failing.
                    stb.Text = Convert.ToString(e.CellValue);
                    break;
                case "Int32":
                case "Int64":
                    var itb =
                        (ASPxTextBox)
                        (sender as ASPxGridView).FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn,
                                                                            e.DataColumn.FieldName);
                    itb.Text = Convert.ToString(e.CellValue);
                    break;
                case "DateTime":
                    var dtb =
                        (ASPxDateEdit)
                        (sender as ASPxGridView).FindRowCellTemplateControl(
                            e.VisibleIndex, e.DataColumn, e.DataColumn.FieldName);

                    DateTime d;
                    // Dates are parsed with the current thread culture that Page_Init set.
                    // Unparsable text leaves the editor empty.
                    if (e.CellValue != null && DateTime.TryParse(e.CellValue.ToString(), out d))
                        dtb.Date = d;
                    break;
                case "Decimal":
                    var ntb =
                        (ASPxTextBox)
                        (sender as ASPxGridView).FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn,
                                                                            e.DataColumn.FieldName);
                    ntb.Text = Convert.ToString(e.CellValue);
                    break;
                case "Boolean":
                    var cbx =
                        (ASPxComboBox)
                        (sender as ASPxGridView).FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn,
                                                                            e.DataColumn.FieldName);
                    cbx.Items.Clear();
                    // The Boolean editor is rebuilt on each render with "Yes" = true at index 0
                    // and "No" = false at index 1. The selection is set only when the cell parses
                    // as a bool, so an empty cell shows no selection.
                    cbx.Items.AddRange(new List<ListEditItem>() { new ListEditItem("Yes", true), new ListEditItem("No", false) });
                    bool b;
                    if (e.CellValue != null && Boolean.TryParse(e.CellValue.ToString(), out b))
                        cbx.SelectedIndex = !b ? 1 : 0;
                    break;
            }
        }

        /// <summary>
        /// Gives each data row of the design grids its attribute group and name as HTML attributes
        /// for client script.
        /// </summary>
        protected void designGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            try
            {
                // Row attributes expose the attribute group and name to client script. Any error
                // is ignored, so one row cannot stop rendering.
                if (e.RowType != GridViewRowType.Data) return;
                e.Row.Attributes.Add("attrGrpName", (e.GetValue("AttributeGroup") as string));
                e.Row.Attributes.Add("attrName", (e.GetValue("AttributeName") as string));
            }
            catch { }
        }

        #endregion

        #region Schema Type Events

        /// <summary>
        /// The same session-cached list is returned for every vType value. It is loaded from the
        /// store only when the cache is empty.
        /// </summary>
        public List<VisualizationView> GetVisualizationViewsbyType(VisualizationEnum vType)
        {
            var resultVis = new List<VisualizationView>();

            if (Session[LdmDataInputFormsKey] != null)
            {
                resultVis = Session[LdmDataInputFormsKey] as List<VisualizationView>;

            }
            else
            {
                // The store's list is cached as is. Later changes made to the returned list by
                // callers are therefore the cached state.
                resultVis = VisualizationHelper.GetDataInputVisualizations();
                Session[LdmDataInputFormsKey] = resultVis;
            }
            return resultVis;

        }

        #endregion

        #region Popup Events
        /// <summary>
        /// Binds the entities of the given schema to the popup's entity list. The flags are passed
        /// to the helper unchanged.
        /// </summary>
        public void LoadEntities(string schemaName, bool isSource)
        {
            lbPopEntity.DataSource = Helper.GetEntities(schemaName, isSource, false);
            lbPopEntity.DataBind();
        }

        /// <summary>
        /// The callback parameter is the schema name, so choosing a schema in the popup refills the
        /// entity list.
        /// </summary>
        protected void lbPopEntity_Callback(object sender, CallbackEventArgsBase e)
        {
            if (!String.IsNullOrEmpty(e.Parameter))
            {
                LoadEntities(e.Parameter, false);
            }
        }
        #endregion

        protected void cbpVisualization_Callback(object sender, CallbackEventArgsBase e)
        {
        }
        protected void grid_AutoFilterCellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            // Every filter row editor of the grid matches text by "contains".
            e.Column.Settings.AutoFilterCondition = AutoFilterCondition.Contains;
        }

        /// <summary>
        /// Returns false with a message when the entity already has a form of that name. The check
        /// reads the cached tree rows, so unsaved forms count as taken names.
        /// </summary>
        private bool CanCreateNewDataInput(string dataInputName, string entityName, out string errorMessage)
        {
            bool canCreate = true;
            errorMessage = "";
            try
            {
                // This rebuilds the tree cache when it is empty, so the check may also fill the
                // cache.
                var lstVis = LoadVisualizationTree(VisualizationEnum.Ldm);
                // Entity and form names are compared after trimming and are case-sensitive. The
                // header row's generated name is in this list too, so a new form cannot take the
                // "LDM <entity>" name.
                var v = lstVis.Any(w => w.EntityName.Trim() == entityName.Trim()) ? lstVis.Where(w => w.EntityName.Trim() == entityName.Trim()).ToList() : null;
                if (v != null && v.Count > 0)
                {
                    if (v.Any(a => a.VisualizationName.Trim() == dataInputName.Trim()))
                    {
                        canCreate = false;
                        // For example, entity "Bond" with form "F1" and a requested name " F1 "
                        // match after trimming, giving the message "Entity Bond already contains a
                        // data input form by this name. ".
                        errorMessage = "Entity " + v[0].EntityName +
                                       " already contains a data input form by this name. ";
                    }
                }

                return canCreate;
            }
            catch (Exception ex)
            {
                // Any failure here blocks creation and returns an empty message, so callers show
                // or throw an empty text.
                LoggingManager.LogGalveVoSystemError(ex);
                errorMessage = "";
                return false;
            }
        }

        #region ASPxTreeList Events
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
        /// Styles each tree row as it renders. Header rows get a colored bold look and an add
        /// button, form rows get a remove button, and inline edit rows get the remove icon on their
        /// edit button.
        /// </summary>
        protected void tree_HtmlRowPrepared(object sender, TreeListHtmlRowEventArgs e)
        {
            var tree = sender as ASPxTreeList;
            // These shared style values are set on every row. Since they are the same each time,
            // the result does not depend on how many rows render.
            tree.Styles.IndentWithButton.BackColor = Color.FromArgb(210, 226, 243);
            tree.Styles.IndentWithButton.Paddings.PaddingLeft = Unit.Pixel(1);
            tree.Styles.IndentWithButton.Paddings.PaddingRight = Unit.Pixel(1);

            if (e.RowKind == TreeListRowKind.Data)
            {
                if (e.Level == 1)
                {
                    e.Row.BackColor = Color.FromArgb(210, 226, 243);
                    e.Row.Font.Bold = true;
                    e.Row.Font.Size = System.Web.UI.WebControls.FontUnit.Point(12);
                    e.Row.BorderColor = Color.FromArgb(79, 134, 202);
                    e.Row.Style.Add("padding", "5px");


                    // Entity headers show an add button that starts inline creation of a new form
                    // under that header.
                    var btn = e.Row.Cells[1].Controls[0].FindControl("btnAddVis_" + e.NodeKey) as ASPxButton;
                    if (btn != null)
                    {
                        btn.Visible = true;
                        btn.Image.SpriteProperties.CssClass = "dxEditors_fcadd_" + this.Page.Theme;
                        btn.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcaddhot_" + this.Page.Theme;
                        // The doubled braces emit literal braces. For example, with client name T
                        // and node key 3 this produces function(s,e){T.StartEditNewNode('3');}.
                        btn.ClientSideEvents.Click = String.Format(@"function(s,e){{{0}.StartEditNewNode('{1}');}}", tree.ClientInstanceName, e.NodeKey);
                    }
                    // The header's own cell is styled as a group header of the page theme.
                    e.Row.Cells[e.Level].CssClass = "dxnbGroupHeader_" + this.Page.Theme;

                }
                else
                {
                    e.Row.Style.Add("padding", "5px");
                    e.Row.Cells[1].CssClass = "";

                    // The button ID is the same "btnAddVis_" plus node key, so each row's template
                    // is expected to create one such button.
                    var btn =
                        e.Row.Cells[e.Level].Controls[0].FindControl("btnAddVis_" + e.NodeKey) as ASPxButton;
                    if (btn != null)
                    {
                        btn.Visible = true;

                        btn.Image.SpriteProperties.CssClass = "dxEditors_fcremove_" + this.Page.Theme;
                        btn.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcremovehot_" + this.Page.Theme;
                        // Form rows show a remove button that asks for confirmation before
                        // deleting the node.
                        btn.ClientSideEvents.Click = String.Format(
                            @"function(s,e){{if (!confirm('Are you sure?')) return; {0}.DeleteNode('{1}');}}",
                            tree.ClientInstanceName,
                            e.NodeKey);
                    }
                    // The client uses vItem to mark cells that belong to form rows.
                    e.Row.Cells[e.Level].Attributes["vItem"] = "1";
                }
            }
            else if (e.RowKind == TreeListRowKind.InlineEdit)
            {
                // Edit buttons carry "_EDT_" in their ID, which sets them apart from the display
                // row's button of the same node.
                if (e.Level != 1)
                {
                    var btn =
                        e.Row.Cells[e.Level].Controls[0].FindControl("btnAddVis_EDT_" + e.NodeKey) as ASPxButton;

                    btn.Image.SpriteProperties.CssClass = "dxEditors_fcremove_" + this.Page.Theme;
                    btn.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcremovehot_" + this.Page.Theme;

                    // Only a new node gets the default name. Editing an existing form keeps its
                    // current text.
                    if (tree.IsNewNodeEditing)
                    {
                        var txtNew =
                            tree.FindInlineEditCellTemplateControl(tree.Columns[0] as TreeListDataColumn,
                                                                   "txtVisName_EDT_" + e.NodeKey) as ASPxTextBox;
                        // A new inline node starts with a default name for the user to overwrite.
                        txtNew.Text = "New Data Input Form";
                    }
                }
            }
        }

        protected void tree_InitNewNode(object sender, ASPxDataInitNewRowEventArgs e)
        {
        }

        /// <summary>
        /// Creates an unsaved form under the entity header the new node was started from. A
        /// duplicate or empty name throws, which aborts the insert.
        /// </summary>
        protected void tree_NodeInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            var tree = sender as ASPxTreeList;
            // The new node's parent is the entity header, so entity and schema come from it. The
            // name comes from the hidden field, not the inline editor.
            var newNode = tree.FindNodeByKeyValue(tree.NewNodeParentKey);
            EnsureNode(newNode);
            // The name is read from the hidden field under "txtNewVis", which client script fills
            // before the insert.
            string visName = hParams.Get("txtNewVis") as string;
            if (!String.IsNullOrEmpty(visName))
            {
                int visId = -1;
                var entityName = newNode.GetValue("EntityName") as string;
                var schemaName = newNode.GetValue("SchemaName") as string;
                string errMessage = "";
                if (CanCreateNewDataInput(visName, entityName, out errMessage))
                {
                    var forms = GetVisualizationViewsbyType(VisualizationEnum.Ldm);
                    _activeDataInput = new Visualization()
                    {
                        VisualizationId = visId,
                        VisualizationName = visName,
                        SchemaName = "ldm",
                        EntityName = entityName,
                        IsSource = false,
                        IsDataInput = true
                    };
                    Session[ActiveDataInputKey] = _activeDataInput;
                    // The form joins the session list with id -1 until it is saved.
                    forms.Add(new VisualizationView(visId, visName, entityName, false, schemaName, true));
                    // The list is written back, and the tree cache is cleared so the rebuild
                    // includes the new form.
                    Session[LdmDataInputFormsKey] = forms;
                    Session[LdmTreeDataInputFormsKey] = null;
                    LoadLhsTreeContent(tree, VisualizationEnum.Ldm);
                    var treeView = ldmTree.GetVisibleNodes();
                    var focusedEntity =
                        treeView.Where(
                            w =>
                            w.Level == 1 && w.GetValue("EntityName").ToString() == _activeDataInput.EntityName);
                    focusedEntity.FirstOrDefault().Expanded = true;

                    // cpUpdateMode 1 marks a tree change, as in the add action, and cpNewNode
                    // flags that it came from an inline insert.
                    if (tree.JSProperties.ContainsKey("cpUpdateMode"))
                        tree.JSProperties["cpUpdateMode"] = 1;
                    else
                        tree.JSProperties.Add("cpUpdateMode", 1);


                    if (!tree.JSProperties.ContainsKey("cpNewNode"))
                        tree.JSProperties.Add("cpNewNode", 1);
                    else
                        tree.JSProperties["cpNewNode"] = 1;
                }
                else
                {
                    // A duplicate or empty name throws, which makes the tree abort the insert.
                    throw new ArgumentException(errMessage);

                }

            }
            else
            {
                throw new ArgumentException("Data input form name cannot be empty.");
            }

        }

        protected void tree_NodeInserted(object sender, ASPxDataInsertedEventArgs e)
        {
            // The tree's data changes are made in the session lists, so any exception from its own
            // data operation is marked handled here.
            e.ExceptionHandled = true;

        }

        /// <summary>
        /// Renames a form from the tree's inline editor. Only level 2 nodes are handled, and only
        /// the session list changes, so the store keeps the old name until the form is saved.
        /// </summary>
        protected void tree_NodeUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {

            var tree = sender as ASPxTreeList;
            // The first key of the edited node is used as its key value for the lookup.
            var keyValue = e.Keys[0].ToString();
            var editingNode = tree.FindNodeByKeyValue(keyValue);
            EnsureNode(editingNode);
            if (editingNode.Level == 2)
            {
                // The editor is found by its ID built from the editing node key, matching the
                // "txtVisName_EDT_" prefix used for new nodes.
                var stb = (tree.FindInlineEditCellTemplateControl(tree.Columns[0] as TreeListDataColumn, ("txtVisName_EDT_" + tree.EditingNodeKey)) as ASPxTextBox);
                if (stb != null)
                {
                    if (!String.IsNullOrEmpty(stb.Text))
                    {
                        string errMessage = "";
                        var visId = (int)editingNode.GetValue("VisualizationId");
                        var entityName = editingNode.GetValue("EntityName") as string;
                        var schemaName = editingNode.GetValue("SchemaName") as string;
                        var visName = editingNode.GetValue("VisualizationName") as string;
                        if (CanCreateNewDataInput(stb.Text, entityName, out errMessage))
                        {
                            var newVisName = stb.Text;
                            // An unchanged name leaves the list, tree and cache as they are.
                            if (visName != newVisName)
                            {
                                var schemaTabIndex = schemaTypeTabs.ActiveTabIndex;
                                var forms = GetVisualizationViewsbyType(VisualizationEnum.Ldm);
                                // Saved forms are found by id, and unsaved forms by schema, entity
                                // and old name.
                                if (visId > 0)
                                {
                                    // A saved form is found in the cached list by its store id,
                                    // and an unsaved one by schema, entity and old name in the
                                    // branch below.
                                    var index = forms.FindIndex(f => f.VisualizationId == visId);
                                    forms[index].VisualizationName = newVisName;
                                }
                                else
                                {
                                    var index =
                                        forms.FindIndex(
                                            f =>
                                            f.SchemaName == schemaName && f.EntityName == entityName &&
                                            f.VisualizationName == visName);
                                    forms[index].VisualizationName = newVisName;
                                }
                                if (tree.JSProperties.ContainsKey("cpUpdateMode"))
                                    tree.JSProperties["cpUpdateMode"] = 1;
                                else
                                    tree.JSProperties.Add("cpUpdateMode", 1);


                                Session[LdmDataInputFormsKey] = forms;

                                Session[LdmTreeDataInputFormsKey] = null;
                                // A rename only changes the session list and tree; the stored form
                                // is renamed on its next save.
                                LoadLhsTreeContent(tree, VisualizationEnum.Ldm);
                            }
                        }
                        else
                        {

                            throw new ArgumentException(errMessage);
                        }

                    }
                    else
                    {
                        throw new ArgumentException("Data input form name cannot be empty.");
                    }

                }
                else
                {
                    LoggingManager.LogGalveVoSystemError("New data input form textbox is null.", new NullReferenceException("txtNew is null."));
                }
            }
        }

        protected void tree_NodeUpdated(object sender, ASPxDataUpdatedEventArgs e)
        {

            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Deletes a form node. Only level 2 nodes are handled, so deleting an entity header
        /// changes nothing.
        /// </summary>
        protected void tree_NodeDeleting(object sender, ASPxDataDeletingEventArgs e)
        {

            var tree = sender as ASPxTreeList;
            var keyValue = e.Keys[0].ToString();
            var editingNode = tree.FindNodeByKeyValue(keyValue);
            EnsureNode(editingNode);
            bool isFocusVisDelete = false;
            // Values are read from the node before any change, because the tree is rebound below.
            var visId = (int)editingNode.GetValue("VisualizationId");
            var entityName = editingNode.GetValue("EntityName") as string;
            var schemaName = editingNode.GetValue("SchemaName") as string;
            var visName = editingNode.GetValue("VisualizationName") as string;

            var schemaTabIndex = schemaTypeTabs.ActiveTabIndex;
            if (editingNode.Level == 2)
            {
                // A saved form is removed from the store and from the list by id. An unsaved one
                // is removed from the list by entity and name.
                if (visId > 0)
                {

                    // The form is loaded first because RemoveVisualization takes a whole form. A
                    // form already missing from the store is only dropped from the list.
                    var visualizationToDelete = VisualizationHelper.GetVisualization(visId);
                    if (visualizationToDelete != null)
                    {
                        VisualizationHelper.RemoveVisualization(visualizationToDelete);
                    }

                    var forms = GetVisualizationViewsbyType(VisualizationEnum.Ldm);
                    // For example, deleting id 7 from forms with ids 5, 7 and -1 leaves 5 and -1.
                    forms = forms.Where(a => a.VisualizationId != visId).ToList();
                    Session[LdmDataInputFormsKey] = forms;

                    Session[LdmTreeDataInputFormsKey] = null;

                    if (_activeDataInput != null)
                        if (_activeDataInput.VisualizationId == visId)
                            isFocusVisDelete = true;
                }
                else
                {
                    var forms = GetVisualizationViewsbyType(VisualizationEnum.Ldm);

                    // The filter keeps every form except the one with this entity and name, the
                    // same rule the "rem" action of lhsCBP_Callback uses.
                    forms =
                        forms.Where(
                            a =>
                            (a.EntityName != entityName) ||
                            (a.EntityName == entityName && a.VisualizationName != visName))
                            .
                            ToList();
                    if (_activeDataInput != null)
                    {
                        // The active form counts as this node when the schema matches or the form
                        // has none, and the entity and name also match.
                        if (_activeDataInput.SchemaName == schemaName ||
                            String.IsNullOrEmpty(_activeDataInput.SchemaName))
                        {
                            if (_activeDataInput.EntityName == entityName &&
                                _activeDataInput.VisualizationName == visName)
                                isFocusVisDelete = true;
                        }
                    }

                    Session[LdmDataInputFormsKey] = forms;
                    Session[LdmTreeDataInputFormsKey] = null;
                }

                // Deleting the active form clears it everywhere, and cpUpdateMode 0 tells the
                // client no form is selected.
                if (isFocusVisDelete)
                {
                    _activeDataInput = null;
                    Session[ActiveDataInputKey] = null;
                    if (tree.JSProperties.ContainsKey("cpUpdateMode"))
                        tree.JSProperties["cpUpdateMode"] = 0;
                    else
                        tree.JSProperties.Add("cpUpdateMode", 0);
                }

                // The tree is rebound from the updated list in both branches, because both cleared
                // the tree cache.
                LoadLhsTreeContent(tree, VisualizationEnum.Ldm);

            }
        }

        protected void tree_NodeDeleted(object sender, ASPxDataDeletedEventArgs e)
        {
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
        /// Publishes cpData, a map from each visible node key to its level. For example, a header
        /// with key 1 and its form with key 3 give 1 mapped to 1 and 3 mapped to 2.
        /// </summary>
        protected void tree_CustomJSProperties(object sender, TreeListCustomJSPropertiesEventArgs e)
        {
            var tree = sender as ASPxTreeList;
            var rns = new Hashtable();

            foreach (TreeListNode node in tree.GetVisibleNodes())
            {
                // The client gets a map from node key to tree level, so it can tell entity headers
                // from forms.
                rns[node.Key] = node.Level;
            }
            e.Properties["cpData"] = rns;
        }

        /// <summary>
        /// Handles the tree's "refresh" argument. Errors are logged and not thrown again, unlike
        /// lhsCBP_Callback, so a failed refresh still returns a tree.
        /// </summary>
        protected void tree_CustomCallback(object sender, TreeListCustomCallbackEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(e.Argument))
                    return;
                // As in the other handlers, the first key names the action and other keys are
                // ignored.
                var passedValDict = CallbackHelper.GetParameters(e.Argument);

                if (passedValDict != null && passedValDict.Count > 0)
                {
                    switch (passedValDict.Keys.FirstOrDefault())
                    {
                        case "refresh":
                            // Both caches are cleared, so the list is reloaded from the store and
                            // the tree rebuilt.
                            Session[LdmDataInputFormsKey] = null;
                            Session[LdmTreeDataInputFormsKey] = null;
                            LoadLhsTreeContent(ldmTree, VisualizationEnum.Ldm);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
            }
        }

        protected void tree_CustomDataCallback(object sender, TreeListCustomDataCallbackEventArgs e)
        {

        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Stops a callback when a client-sent key matches no node, before any node value is read.
        /// </summary>
        private void EnsureNode(TreeListNode node)
        {
            if (node == null)
            {
                // Callbacks pass node keys from the client; a key with no node stops the request
                // here.
                throw new Exception("Node not found.");
            }
        }
        #endregion

        /// <summary>
        /// Handles "SaveFiles": it gathers the grids' valid values into the form, stores it in
        /// session, and asks DataInputManager to write the import files. Any failure text is
        /// returned in e.Result.
        /// </summary>
        protected void cbError_Callback(object source, CallbackEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Parameter))
            {
                switch (e.Parameter)
                {
                    case "SaveFiles":
                        if (_activeDataInput != null)
                        {
                            // Save Input values if any
                            var relatedInputVals = new List<VisualizationValue>();
                            // With ignoreEmptyOrInvalid false, only non-empty cells that parse for
                            // their type are kept, so a Number cell holding "12a" is dropped.
                            var inputVals = GetInputValuesFromGrid(focusInputGrid, _activeDataInput, _activeDataInput.EntityName, false);
                            // The related grid is read only when a related entity is selected in
                            // session.
                            if (!String.IsNullOrEmpty(Session[SelectedRelatedEntityKey] as string))
                            {
                                relatedInputVals = GetInputValuesFromGrid(relatedEntityGrid, _activeDataInput, Session[SelectedRelatedEntityKey] as string, false);
                            }

                            // An entity's stored values are replaced only when its grid yielded
                            // values. An empty grid leaves what is stored.
                            if (inputVals.Count > 0)
                            {
                                _activeDataInput.VisualizationValues =
                                    _activeDataInput.VisualizationValues.Where(
                                        a => a.EntityName != _activeDataInput.EntityName).ToList();
                                _activeDataInput.VisualizationValues.AddRange(inputVals);
                            }

                            if (relatedInputVals.Count > 0)
                            {
                                _activeDataInput.VisualizationValues =
                                    _activeDataInput.VisualizationValues.Where(
                                        a => a.EntityName != (Session[SelectedRelatedEntityKey] as string)).ToList();
                                _activeDataInput.VisualizationValues.AddRange(relatedInputVals);
                            }

                            // The merged values are stored before the files are written, so they
                            // stay in session even when writing fails.
                            Session[ActiveDataInputKey] = _activeDataInput;
                            // A non-empty return names the files that failed. The result stays
                            // empty on success.
                            var errorMessage = DataInputManager.SaveImportFiles(_activeDataInput);
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                // The message lists the failing names that SaveImportFiles
                                // returned. A successful write leaves e.Result unset.
                                e.Result = String.Format("There was problems saving following files: {0}", errorMessage);
                            }
                        }
                        break;
                }
            }
        }
    }
}
