/*
 * Runs the matching-rule screen. A rule list selects a rule, a Design view edits the rule's
 * entity, scope, keywords, notes and ordered match keys, and a Review view shows a summary report
 * for the rule and a detail table for a chosen bucket. State that must outlive a request is kept
 * in Session under the ctlMatching.* keys. Page_Load rebuilds the combos, the active view and the
 * match-key grid from those keys, and the callback handlers change the keys and the controls
 * together. InitControl wipes the keys unless the host page reports Matching as the last loaded
 * tab. Match-key edits, inserts, deletes and reordering all work on the session list, and some of
 * them also write through MatchingRuleHelper.
 */
using System;


using System.Data;

using System.Linq;

using System.Web;

using System.Web.Security;

using System.Web.UI;

using System.Web.UI.HtmlControls;

using System.Web.UI.WebControls;

using System.Web.UI.WebControls.WebParts;

using DevExpress.Web.ASPxGridView;

using DevExpress.Web.ASPxEditors;


using DevExpress.Web.ASPxClasses;

using DevExpress.Web.ASPxClasses.Paging;



using System.Collections.Generic;

using TALLENEX.TM.Framework.DDL;


using System.Text;

using TALLENEX.GalveVo.Service.Matching;

using DevExpress.Web.Data;

using TALLENEX.GalveVo.Framework.ContractModel.Common;



namespace TALLENEX.GalveVo.UI

{
    /// <summary>
    /// Instance fields are rebuilt from Session on each request, so the Session keys below hold the
    /// real state of the screen. Every instance uses the same key strings, so two instances in one
    /// session would share that state.
    /// </summary>
    public class ctlMatching : BaseControl

    {

        /// <summary>
        /// The numeric values 0 and 1 are used as mView.ActiveViewIndex values, as the values of
        /// the ddeSwitchViews items and as the stored ACTIVE_VIEW_INDEX. LoadLastView accepts only
        /// these two values.
        /// </summary>
        public enum ViewsEnum

        {

            Design,

            Review,

        }



        #region Session constants



        /// <summary>
        /// Holds the active view as a boxed int. LoadLastView unboxes it with a cast, so only an
        /// int may be stored under this key.
        /// </summary>
        public readonly string ACTIVE_VIEW_INDEX = "ctlMatching.ActiveViewIndex";

        /// <summary>
        /// Holds the MatchingRule object of the selected rule. Page_Load copies it into
        /// __activeMatchingRule at the start of each request.
        /// </summary>
        public readonly string MATCHING_RULE = "ctlMatching.MatchingRule";

        /// <summary>
        /// Holds the List&lt;MatchRule&gt; shown in grdMatchRules. MoveSelection and
        /// ResyncMatchRules sort and renumber this same list object in place.
        /// </summary>
        public readonly string MATCH_KEYS = "ctlMatching.MatchKeys";



        /// <summary>
        /// Holds the DataTable from GetReportDetail for the chosen bucket, reused when detailsGrid
        /// changes page.
        /// </summary>
        public readonly string MATCHING_DETAILS = "ctlMatching.MatchingDetails";

        /// <summary>
        /// Holds the entity id value of cboEntity. It is read back with Convert.ToInt64 or
        /// Convert.ToInt32 to look up scopes, attributes and detail rows.
        /// </summary>
        public readonly string FOCUS_ENTITY = "ctlMatching.FocusEntity";

        /// <summary>
        /// Holds the List&lt;IdNameLabel&gt; chosen in the attribute picker.
        /// grdAttributesPicker_Load reselects these rows on every load.
        /// </summary>
        public readonly string SEL_ATTRIBUTES = "ctlMatching.SelectedAttributes";

        /// <summary>
        /// Caches the summary DataTable. LoadSummaryGrid only queries when this is null, so it is
        /// nulled whenever a different rule is loaded or a refresh is requested.
        /// </summary>
        public readonly string SUMMARY_DATA = "ctlMatching.SummaryData";



        #endregion



        #region Controls



        protected System.Web.UI.WebControls.ObjectDataSource dsMatchStatuses;

        protected System.Web.UI.WebControls.ObjectDataSource dsRules;

        protected System.Web.UI.WebControls.ObjectDataSource dsColumns;

        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel Rpnl;

        protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hParams;

        protected DevExpress.Data.Linq.LinqServerModeDataSource ds1;

        protected DevExpress.Web.ASPxCallback.ASPxCallback cbkUseAttributes;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpHelper;

        protected DevExpress.Web.ASPxSplitter.ASPxSplitter ASPxSplitter1;

        protected DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl1;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel lhsCBP;

        protected DevExpress.Web.ASPxMenu.ASPxMenu mnuToolbar;

        /// <summary>
        /// Rule list. Its RuleId field values drive the load and newruleid actions.
        /// </summary>
        protected ASPxGridView grdRuleList;

        protected DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl2;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel contentCBP;

        protected ASPxLabel lblSelId;

        protected ASPxLabel lblSelName;

        protected ASPxLabel lblSelEntity;

        /// <summary>
        /// View switcher. Its items are added in Page_Load from ViewsEnum, and its selection is
        /// kept in step with mView.ActiveViewIndex.
        /// </summary>
        protected ASPxComboBox ddeSwitchViews;

        protected ASPxButton btnSave;

        protected System.Web.UI.WebControls.MultiView mView;

        protected System.Web.UI.WebControls.View designView;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel designViewCBP;

        protected ASPxLabel lblDesignFocusEntity;

        protected ASPxLabel lblMessage;

        protected ASPxLabel ASPxLabel3;

        protected ASPxTextBox txtRuleId;

        protected ASPxLabel ASPxLabel4;

        protected ASPxTextBox txtMatchingName;

        protected ASPxLabel ASPxLabel5;

        protected ASPxComboBox cboEntity;

        protected ASPxLabel ASPxLabel1;

        protected ASPxComboBox cboScope;

        protected ASPxLabel ASPxLabel10;

        protected ASPxTextBox txtkeywords;

        protected ASPxCheckBox chkCompleteKeySetRequired;

        protected ASPxLabel ASPxLabel12;

        protected ASPxMemo txtMatchNotes;

        protected DevExpress.Web.ASPxCallback.ASPxCallback cbkCheckEntityUsed;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRefreshAttributeText;

        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent11;

        /// <summary>
        /// Match keys of the active rule. Its visible row index is treated as the position in the
        /// priority-sorted session list.
        /// </summary>
        protected ASPxGridView grdMatchRules;

        protected System.Web.UI.WebControls.View SummaryView;

        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel SummaryViewRP;

        protected ASPxGridView summaryGrid;

        protected ASPxButton ASPxButton3;

        protected ASPxButton btnClear;

        protected ASPxButton ASPxButton1;

        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel designViewRP;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel detailViewCBP;

        protected ASPxGridView detailsGrid;

        protected DevExpress.Web.ASPxCallback.ASPxCallback cbkAssignEntitySessionValue;

        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupNewRule;

        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl5;

        protected ASPxLabel lblName;

        protected ASPxTextBox txtRuleName;

        protected ASPxButton btnNewOk;

        protected ASPxButton ASPxButton6;

        protected DevExpress.Web.ASPxCallback.ASPxCallback cbkNewRule;

        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSelectAttributes;

        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;

        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpAttributes;

        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent1;

        protected DevExpress.Web.ASPxLoadingPanel.ASPxLoadingPanel fakeLoadingPanel;

        /// <summary>
        /// Attribute picker. Rows are matched to stored selections by their Id field, and
        /// selections are returned to the client by Label.
        /// </summary>
        protected ASPxGridView grdAttributesPicker;

        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl errpopup;

        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl7;

        protected ASPxLabel errmessage;



        #endregion Controls



        #region Properties

        



        private MatchingRuleHelper __ruleHelper;

        private MatchingHelper __matchHelper;

        /// <summary>
        /// Working copy of the active rule for the current request only. Page_Load refills it from
        /// Session[MATCHING_RULE], and handlers that replace it write it back to that key.
        /// </summary>
        private TALLENEX.GalveVo.Service.Matching.MatchingRule __activeMatchingRule;



        /// <summary>
        /// Selected rule id kept in Session. Convert.ToInt64 turns a missing value into 0, so 0
        /// means no rule, and callers test for a value above 0 before loading or deleting.
        /// </summary>
        private long MatchReportRuleId

        {

            get

            {

                return Convert.ToInt64(Session["ctlMatching.MatchReportRuleId"]);

            }

            set

            {

                this.Session["ctlMatching.MatchReportRuleId"] = Convert.ToInt64(value);

            }

        }



        /// <summary>
        /// Returns null when the key is missing or holds something other than a long. In this
        /// control it is only ever set to null.
        /// </summary>
        private long? ActiveBucketId

        {

            get

            {

                return Session["ctlMatching.ActiveBucketId"] as long?;

            }

            set

            {

                Session["ctlMatching.ActiveBucketId"] = value;

            }

        }



        /// <summary>
        /// While __ruleHelper is null, each read builds a new MatchingRuleHelper, so consecutive
        /// calls such as GetMatchingRuleByMasterRuleId and DeleteRule may run on different helper
        /// instances. Only the setter fills the field.
        /// </summary>
        public MatchingRuleHelper ruleHelper

        { 

            get 

            {

                return __ruleHelper != null ? __ruleHelper : new MatchingRuleHelper();

            } 

            set 

            {

                __ruleHelper = value;

            } 

        }



        /// <summary>
        /// Same pattern as ruleHelper: each read returns a fresh MatchingHelper until the setter is
        /// used.
        /// </summary>
        public MatchingHelper matchHelper

        {

            get

            {

                return __matchHelper != null ? __matchHelper : new MatchingHelper();

            }

            set

            {

                __matchHelper = value;

            }

        }

        #endregion Properties



        #region Init

        /// <summary>
        /// Requires the host page to be a pagACInvest: the as cast yields null for any other page,
        /// and reading LastLoadedTabControl then throws. When Matching was the last tab loaded, the
        /// session state is kept and Page_Load restores the previous rule and view. Otherwise the
        /// keys in the session constants region are cleared.
        /// </summary>
        public override void InitControl()

        {

            base.InitControl();



            BasePage.ControlTabType currentPage = (Page as TALLENEX.GalveVo.UI.pagACInvest).LastLoadedTabControl;

            if (currentPage == BasePage.ControlTabType.Matching) 

            {

                return;

            }



            // MatchReportRuleId and ActiveBucketId use their own keys and are not reset here.
            Session[MATCHING_RULE] = null;

            Session[MATCH_KEYS] = null;

            Session[MATCHING_DETAILS] = null;

            Session[ACTIVE_VIEW_INDEX] = null;

            Session[FOCUS_ENTITY] = null;

            Session[SEL_ATTRIBUTES] = null;

            Session[SUMMARY_DATA] = null;

        }



        /// <summary>
        /// Order matters here. The switcher items must exist before LoadLastView looks one up by
        /// value, the view index must be restored before LoadViewContent switches on it, and
        /// cboEntity must be bound before LoadRuleDetails searches its items by label text.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)

        {

            ddeSwitchViews.Items.AddRange(new List<ListEditItem>()

            {

                new ListEditItem(ViewsEnum.Design.ToString(), (int)ViewsEnum.Design),

                new ListEditItem(ViewsEnum.Review.ToString(), (int)ViewsEnum.Review),

            }.ToArray<ListEditItem>());

            

            LoadLastView(this.mView);



            __activeMatchingRule = Session[MATCHING_RULE] as TALLENEX.GalveVo.Service.Matching.MatchingRule;



            LoadFocusEntities(cboEntity); 

            LoadViewContent(this.mView, __activeMatchingRule);



            // DataSource is not kept between requests, so the match-key grid gets the session list
            // again on every request; without this its callbacks would bind to nothing.
            if (Session[MATCH_KEYS] != null)

            {

                grdMatchRules.DataSource = (List<MatchRule>)Session[MATCH_KEYS];

            }



            if (Session[FOCUS_ENTITY] != null)

            {

                // Points the selEntityId parameter of dsColumns at the stored focus entity, so
                // that data source follows the entity chosen for the rule.
                dsColumns.SelectParameters["selEntityId"].DefaultValue = Session[FOCUS_ENTITY].ToString();

            }

        }



        public void LoadFocusEntities(ASPxComboBox cbx)

        {

            new LDM();

            // Item values are EntityID and texts are EntityLabel. Later code finds entities again
            // by label text, so the label is the link between this combo and the entity list.
            cbx.DataSource = SessionCommon.DdlManagerInstance.LDM.Entities.ToList<Entity>();

            cbx.ValueField = "EntityID";

            cbx.TextField = "EntityLabel";



            cbx.DataBind();

        }



        /// <summary>
        /// Scopes are looked up by entity name with the ldm. prefix. Item values are TagId, which
        /// LoadRuleDetails and SaveMatchingRuleAndKeys treat as the scope id.
        /// </summary>
        public void LoadScopesForFocusEntity(ASPxComboBox cbx, string entityName)

        {

            cbx.DataSource = matchHelper.GetScopes("ldm."+entityName);

            cbx.ValueField = "TagId";

            cbx.TextField = "Label";



            cbx.DataBind();

        }



        protected void cboScope_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {

            // The parameter is the entity id as text. An empty parameter leaves the list
            // unchanged, and a non-numeric one makes Convert.ToInt64 throw a FormatException.
            if (!string.IsNullOrEmpty(e.Parameter))

            {

                var service = new DDLService();

                var selectedEntity = service.LDM.Entities.GetByID(Convert.ToInt64(e.Parameter));

                LoadScopesForFocusEntity(cboScope, selectedEntity.Name);

            }

        }

        /// <summary>

        /// this method will only be concerned with the top refresh section when a new row has been selected

        /// as all the rest of the methods that control the view are called afterwards using the normal page load functions

        /// </summary>

        private void LoadViewContent(MultiView mv, TALLENEX.GalveVo.Service.Matching.MatchingRule mr) 

        {

            // Any index other than 0 or 1 skips both cases and only refreshes the header.
            switch (mv.ActiveViewIndex)

            {

                #region designview

                case (int)ViewsEnum.Design:                    



                    if (mr != null) // new matching rule selected

                    {

                        SetViewContentVisibility(ViewsEnum.Design, true);

                        LoadRuleDetails(mr);

                    }

                    else // nothing selected yet

                    {

                        SetViewContentVisibility(ViewsEnum.Design, false);

                    }



                    break;

                #endregion



                #region summaryview

                case (int)ViewsEnum.Review:



                    if (mr != null)

                    {

                        // Closes any open edit row in the match-key grid before the Review content
                        // is shown.
                        this.grdMatchRules.CancelEdit();

                        SetViewContentVisibility(ViewsEnum.Review, true);

                        // The summary is requested with the rule's AlternateId; LoadSummaryGrid
                        // ignores an id of 0.
                        LoadSummaryGrid(summaryGrid, mr.AlternateId);

                    }

                    else

                    {

                        SetViewContentVisibility(ViewsEnum.Review, false);

                    }



                    break;

                #endregion

                

            }



            LoadHeader(mr);

        }



        /// <summary>
        /// Design toggles only designViewCBP and always shows Save. Review toggles SummaryViewRP
        /// and designViewRP together and always hides Save, so Save stays hidden after a Review
        /// call until a Design call runs.
        /// </summary>
        protected void SetViewContentVisibility(ViewsEnum viewName, bool isVisible)

        {

            switch (viewName)

            {

                case ViewsEnum.Design:



                    this.designViewCBP.Visible = isVisible;

                    this.btnSave.Visible = true;

                    break;



                case ViewsEnum.Review:



                    this.SummaryViewRP.Visible = isVisible;

                    this.btnSave.Visible = false;

                    this.designViewRP.Visible = isVisible;

                    break;



                default: 

                    break;

            }

        }



        protected void LoadHeader(TALLENEX.GalveVo.Service.Matching.MatchingRule mr)

        {

            if (mr != null)

            {

                lblSelId.Text = "Matching Rule Id: " + mr.AlternateId.ToString();

                lblSelName.Text = "Name: " + mr.Name;

                lblSelEntity.Text = "Focus Entity: " + mr.Entity;

            }

            else

            {

                lblSelId.Text = "";

                lblSelName.Text = "";

                lblSelEntity.Text = "";

            }

        }



        /// <summary>

        /// This CBP controls all the body content for all views

        /// </summary>

        protected void contentCBP_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {

            // Only the first key of the parsed parameters picks the action, and that key's value
            // is its argument, such as Design or Review for the view key.
            if (!string.IsNullOrEmpty(e.Parameter))

            {

                Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);

                if (dct != null && dct.Count > 0)

                {

                    var activeView = Session[ACTIVE_VIEW_INDEX];

                    if (activeView != null)

                    {

                        int view = (int)activeView;

                    }



                    MatchingRuleHelper hlp = new MatchingRuleHelper();



                    lblMessage.Text = "";

                    string errors = string.Empty;



                    switch (dct.Keys.FirstOrDefault())

                    {
                        #region view
                        // Design is always allowed. Review needs both a loaded rule and a selected
                        // entity; otherwise the view falls back to Design and LoadLastView puts
                        // the switcher back on Design. View content is reloaded only when a rule
                        // exists.
                        case "view":

                            TALLENEX.GalveVo.Service.Matching.MatchingRule mr = Session[MATCHING_RULE] as TALLENEX.GalveVo.Service.Matching.MatchingRule;



                            switch (dct["view"])

                            {

                                case "Design":



                                    // Stored as a boxed int to match the cast in LoadLastView.
                                    Session[ACTIVE_VIEW_INDEX] = 0;



                                    mView.ActiveViewIndex = (int)ViewsEnum.Design;

                                    break;





                                case "Review":





                                    if (mr != null && cboEntity.SelectedItem != null)

                                    {

                                        mView.ActiveViewIndex = (int)ViewsEnum.Review;

                                        Session[ACTIVE_VIEW_INDEX] = 1;

                                    }

                                    else

                                    {

                                        mView.ActiveViewIndex = (int)ViewsEnum.Design;

                                        Session[ACTIVE_VIEW_INDEX] = 0;



                                        LoadLastView(this.mView);



                                    }

        

                                    break;



                                default:

                                    break;

                            }



                            if (mr != null) 

                            {

                                LoadViewContent(mView, mr);

                            }

                            break;
                            #endregion view
                        #region load

                        // A newly loaded rule always starts in the Design view.
                        case "load":

                            Session[ACTIVE_VIEW_INDEX] = 0;



                            LoadLastView(this.mView);



                            #region Change



                            // Needs at least one selected row, since with none Count - 1 is -1 and
                            // the index throws. With several rows selected the last value wins:
                            // for selected RuleId values 4 and 9, rule 9 is loaded.
                            List<object> selectedFilingIdField = grdRuleList.GetSelectedFieldValues("RuleId");

                            MatchReportRuleId = Convert.ToInt64(selectedFilingIdField[selectedFilingIdField.Count - 1]);





                            // An id of 0 or less is stored as is, no rule is fetched, and the
                            // content built by Page_Load stays in place.
                            if (MatchReportRuleId > 0)

                            {

                                // The long id is narrowed to int for the lookup.
                                __activeMatchingRule = hlp.GetMatchingRuleByMasterRuleId((int)MatchReportRuleId);



                                Session[MATCHING_RULE] = __activeMatchingRule;

                                LoadViewContent(mView, __activeMatchingRule);

                            }



                            #endregion



                            // Keeps the switcher in step with the view index just set by
                            // LoadLastView.
                            ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(this.mView.ActiveViewIndex);

                            break;
                        #endregion load

                        #region save

                        // Saving needs a valid entity combo. The focus entity is written only when
                        // none is stored yet, and the scope list is rebound for the chosen entity
                        // before SaveMatchingRuleAndKeys reads cboScope.
                        case "save":

                            if (cboEntity.IsValid)

                            {

                                DDLService service = new DDLService();

                                var selectedEntity = service.LDM.Entities.GetByID(Convert.ToInt64(this.cboEntity.Value));

                                if (Session[FOCUS_ENTITY] == null)

                                {

                                    this.Session[FOCUS_ENTITY] = this.cboEntity.Value;

                                }



                                LoadScopesForFocusEntity(cboScope, selectedEntity.Name);



                                SaveMatchingRuleAndKeys();



                            }

                            else

                            {

                                lblMessage.Text = "Mandatory field(s) need to be completed";

                            }
                            break;
                        #endregion save
                        #region scope

                        // Requires a selected entity, since SelectedItem is read directly.
                        case "scope":

                            DDLService serv = new DDLService();

                            var selectedEnt = serv.LDM.Entities.GetByID(Convert.ToInt64(this.cboEntity.SelectedItem.Value));

                            LoadScopesForFocusEntity(cboScope, selectedEnt.Name);

                            break;
                        #endregion scope
                        #region clearEntity

                        // Clears both text and index so the combo shows no entity, then gives it
                        // focus for a new choice.
                        case "clearEntity":

                            this.cboEntity.Text = "";

                            this.cboEntity.SelectedIndex = -1;

                            cboEntity.Focus();

                            break;



                        #endregion clearEntity



                        default:
                            

                            break;

                    }

                }

            }

        }



        /// <summary>
        /// ClearScope runs first so that a scope id from a previously loaded rule does not stay in
        /// cpScopeId when this rule has none. Keywords are shown joined by ';', the reverse of the
        /// split in SaveMatchingRuleAndKeys, so keywords a and b become a;b.
        /// </summary>
        protected void LoadRuleDetails(TALLENEX.GalveVo.Service.Matching.MatchingRule mr)

        {

            ClearScope();



            txtRuleId.Text = mr.AlternateId.ToString();

            txtMatchingName.Text = mr.Name.ToString();

            txtkeywords.Text = string.Join(";",mr.Keywords.ToArray());

            // Name and Note are read through ToString, so both must be non-null.
            txtMatchNotes.Text = mr.Note.ToString();



            chkCompleteKeySetRequired.Checked = mr.CompleteKeySetRequired;



            DDLService service = new DDLService();



            string entityLabel = string.Empty;

            // An empty Entity gives an empty label. Otherwise the label comes from the LDM entity
            // keyed by the rule's entity name.
            entityLabel = (string.IsNullOrEmpty(mr.Entity)) ? string.Empty : service.LDM.Entities[mr.Entity].EntityLabel;



            // When the label is in the combo, the rule already has an entity. Entity and scope are
            // locked (read-only with the drop-down disabled), the entity id goes to
            // Session[FOCUS_ENTITY], and that entity's scopes are bound.
            if (this.cboEntity.Items.FindByText(entityLabel) != null)

            {

                this.cboEntity.SelectedIndex = this.cboEntity.Items.FindByText(entityLabel).Index;

                this.cboEntity.ReadOnly = true;

                this.cboEntity.DropDownButton.Enabled = false;



                Session[FOCUS_ENTITY] = this.cboEntity.SelectedItem.Value;



                var selectedEntity = service.LDM.Entities.GetByID(Convert.ToInt64(Session[FOCUS_ENTITY]));

                LoadScopesForFocusEntity(cboScope, selectedEntity.Name);



                if (mr.BaseRule.Scopes != null && mr.BaseRule.Scopes.Count > 0)

                {

                    // Selects the rule's first scope id, which must be one of the entity's scope
                    // values: FindByValue returns null otherwise, and reading Index then throws. A
                    // rule without scopes gets the first item.
                    cboScope.SelectedIndex = cboScope.Items.FindByValue(Convert.ToInt32(mr.BaseRule.Scopes[0])).Index;

                }

                else

                {

                    cboScope.SelectedIndex = 0;

                }



                cboScope.ReadOnly = true;

                cboScope.DropDownButton.Enabled = false;

              

                // Sends the first scope id to the client, or clears it when the rule has none.
                SetScope(mr);

            }

            else

            {

                // A rule whose entity label is not in the combo gets both combos unlocked and
                // cleared, so an entity and a scope can be chosen.
                cboEntity.ReadOnly = false;

                cboEntity.DropDownButton.Enabled = true;

                cboEntity.SelectedIndex = -1;



                cboScope.ReadOnly = false;

                cboScope.DropDownButton.Enabled = true;

                cboScope.SelectedIndex = -1;

            }



            // match keys

            Session[MATCH_KEYS] = mr.MatchRules;

            // The session entry and the grid source are the same list object, so later in-memory
            // edits through either stay in step. The summary cache is dropped so that Review
            // fetches data for this rule.
            grdMatchRules.DataSource = mr.MatchRules;

            BindMatchRulesGrid();

            Session[SUMMARY_DATA] = null;

        }





        #region scope overrides



        /// <summary>
        /// JSProperties entries reach the client with the callback result. The key is updated when
        /// present and added otherwise, because adding an existing key to the dictionary throws.
        /// </summary>
        protected void SetScope(TALLENEX.GalveVo.Service.Matching.MatchingRule mr)

        {

            if (mr.BaseRule != null && mr.BaseRule.Scopes != null && mr.BaseRule.Scopes.Count > 0)

            {

                //JSProperties used pass parameters to the callback to fill in javascript global variables, etc.

                long scopeId = mr.BaseRule.Scopes[0];

                if (this.cboScope.JSProperties.ContainsKey("cpScopeId"))

                {

                    this.cboScope.JSProperties["cpScopeId"] = scopeId;

                }

                else

                {

                    this.cboScope.JSProperties.Add("cpScopeId", scopeId);

                }

            }

            else

            {

                ClearScope();

            }

        }



        /// <summary>
        /// Sets cpScopeId to null only when the key already exists; it never adds the key.
        /// </summary>
        protected void ClearScope()

        {

            if(this.cboScope.JSProperties.ContainsKey("cpScopeId"))

            {

                this.cboScope.JSProperties["cpScopeId"] = null;

            }

        }

        #endregion scope overrides



        protected void Helper_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {

            // An empty parameter does nothing. The parameters may hold remove, newruleid or both,
            // and remove is handled first.
            if (e.Parameter.Length == 0)

                return;



            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);



            if (dct.ContainsKey("remove"))

            {

                // Deleting needs a loaded rule id. The switcher returns to Design, the rule is
                // reloaded by id and deleted, the inputs are cleared, the rule list is rebound,
                // the rule-related session keys and both id properties are reset, and the Review
                // and Design content are hidden.
                if (MatchReportRuleId > 0)

                {

                    ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue((int)ViewsEnum.Design);

                    SetViewContentVisibility(ViewsEnum.Review, false);



                    __activeMatchingRule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(MatchReportRuleId));

                    ruleHelper.DeleteRule(__activeMatchingRule);



                    // ClearMatchingDetails also nulls SUMMARY_DATA, which the session resets below
                    // leave out.
                    ClearMatchingDetails();



                    RebindRuleListGrid();



                    Session[MATCHING_RULE] = null;

                    Session[MATCH_KEYS] = null;

                    Session[MATCHING_DETAILS] = null;

                    Session[ACTIVE_VIEW_INDEX] = null;

                    Session[FOCUS_ENTITY] = null;

                    Session[SEL_ATTRIBUTES] = null;



                    ActiveBucketId = null;



                    MatchReportRuleId = 0;

                    LoadHeader(__activeMatchingRule);

                    SetViewContentVisibility(ViewsEnum.Design, false);

                }

            }



            // Rebinds the rule list, then scans the visible rows for the new id, comparing both
            // sides as text, so a field value of 15 matches the parameter 15 whatever the field
            // type. The matching row is selected, the grid moves to its last page, and the rule is
            // put into the session and the view.
            if (dct.ContainsKey("newruleid")) 

            {

                grdRuleList.DataBind();

                grdRuleList.Selection.UnselectAll();



                for (int idx = 0; idx < grdRuleList.VisibleRowCount; idx++)

                {

                    if (grdRuleList.GetRowValues(idx, "RuleId") != null)

                    {

                        if (grdRuleList.GetRowValues(idx, "RuleId").ToString() == dct["newruleid"].ToString())

                        {

                            grdRuleList.Selection.SelectRow(idx);

                            grdRuleList.PageIndex = grdRuleList.PageCount - 1;

                            __activeMatchingRule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(dct["newruleid"]));

                            MatchReportRuleId = Convert.ToInt64(dct["newruleid"]);



                            Session[MATCHING_RULE] = __activeMatchingRule;



                            LoadViewContent(this.mView, __activeMatchingRule);

                        }

                    }

                }



                // The Design view is shown even when no row matched the id.
                ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue((int)ViewsEnum.Design);

                SetViewContentVisibility(ViewsEnum.Design, true);

            }

        }



        protected void cbkNewRule_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)

        {

            // Builds a new rule from the popup name with its default match keys removed, stores it
            // through AddRule, and returns the new id as text. A -1 from AddRule is passed through
            // unchanged, and the rule object goes into the session in either case.
            ClearMatchingDetails();



            int newRuleId = -1;



            __activeMatchingRule = new TALLENEX.GalveVo.Service.Matching.MatchingRule(this.txtRuleName.Text);



            //clear the default match rules

            __activeMatchingRule.MatchRules.Clear();



            newRuleId = ruleHelper.AddRule(__activeMatchingRule, SessionCommon.UserName);



            if (newRuleId != -1)

            {

                // Focus moves to the entity combo only when the rule was added.
                this.cboEntity.Focus();

            }



            Session[MATCHING_RULE] = __activeMatchingRule;

            e.Result = newRuleId.ToString();

        }



        protected void cbkAssignEntitySessionValue_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {

            // Requires a selected entity. Its id becomes the focus entity used for scopes and
            // attributes.
            Session[FOCUS_ENTITY] = this.cboEntity.SelectedItem.Value;

        }







        #region Call back custom event handlers

        protected void grdMatchRules_Callback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)

        {

            // up moves the selected match keys one place toward priority 1 and down moves them one
            // place away from it. Any other parameter is ignored.
            if (e.Parameters == "up")

            {

                MoveSelection(-1);

            }



            if (e.Parameters == "down")

            {

                MoveSelection(1);

            }

        }



        protected void MoveSelection(int offset)

        {

            // With nothing selected there is nothing to move.
            if (grdMatchRules.Selection.Count < 1)

                return;



            // Rejects a move that would push the first or last selected row outside the grid.
            if (!CanMoveSelection(offset))

            {

                return;

            }



            // Grid row i is treated as element i of the session list after sorting by Priority.
            // Selected rows are placed at index + offset, then unselected rows fill the free slots
            // in their old order. For example, with A,B,C,D, C selected and offset -1: C goes to
            // slot 1, A to slot 0, B skips slot 1 and lands in slot 2, and D goes to slot 3,
            // giving A,C,B,D. Priorities are renumbered 1..n and each row is written with
            // UpdateRule.
            List<TALLENEX.GalveVo.Service.Matching.MatchRule> hold_mrList = (List<TALLENEX.GalveVo.Service.Matching.MatchRule>)Session[MATCH_KEYS];



            //Sort the list

            hold_mrList.Sort(delegate(TALLENEX.GalveVo.Service.Matching.MatchRule x, TALLENEX.GalveVo.Service.Matching.MatchRule y)

            {

                return x.Priority.CompareTo(y.Priority);

            });



            var len = hold_mrList.Count;



            var items = new TALLENEX.GalveVo.Service.Matching.MatchRule[len];



            //go through all selections

            for (int index = 0; index < len; index++)

            {

                //if the row is selected, place it in its new position

                if (grdMatchRules.Selection.IsRowSelected(index))

                {

                    items[index + offset] = hold_mrList[index];

                }

            }



            int currentIndex = 0;

            //go through entire list again...

            for (int index = 0; index < len; index++)

            {

                //place all the unhighlighted items into the new list where they should be now

                if (!grdMatchRules.Selection.IsRowSelected(index))

                {

                    while (items[currentIndex] != null)

                    {

                        currentIndex++; //skip the one that is the selected

                    }

                    items[currentIndex] = hold_mrList[index];

                    currentIndex++;

                }

            }



            //then set the priority to match the position and update the list



            TALLENEX.GalveVo.Service.Matching.MatchingRuleHelper hlp = new TALLENEX.GalveVo.Service.Matching.MatchingRuleHelper();

            for (int i = 0; i < len; i++)

            {

                items[i].Priority = i + 1;

                hlp.UpdateRule(items[i], SessionCommon.UserName);

            }



            //update the session so that this value is the base

            hold_mrList.Clear();

            // hold_mrList is the list object stored in Session[MATCH_KEYS], so clearing and
            // refilling it updates the session copy without reassigning the key.
            hold_mrList.AddRange(items);



            grdMatchRules.DataSource = hold_mrList;

            grdMatchRules.DataBind();

        }



        protected bool CanMoveSelection(int offset)

        {

            // Finds the lowest and highest selected row index and checks that both stay within
            // 0..VisibleRowCount-1 after the offset. With 5 rows and rows 0 and 2 selected, offset
            // -1 gives min -1 and returns false, while offset 1 gives 1 and 3 and returns true.
            int min = int.MaxValue;

            int max = int.MinValue;



            for (int i = 0; i < grdMatchRules.VisibleRowCount; i++)

            {

                if (grdMatchRules.Selection.IsRowSelected(i))

                {

                    if (i < min) min = i;

                    if (i > max) max = i;

                }

            }



            return (min + offset > -1 && max + offset < grdMatchRules.VisibleRowCount);

        }





        protected void cbpRefreshAttributeText_CallBack(object source, CallbackEventArgsBase e)

        {

            // Writes the callback parameter into the attributes editor of the edit row. When no
            // row is being edited the template control is not found and nothing changes.
            ASPxButtonEdit txt = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl((GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");



            if (txt != null)

            {

                txt.Text = e.Parameter.ToString();

            }

        }



        #endregion Call back custom event handlers



        protected void ClearMatchingDetails()

        {

            // Resets the rule inputs, unbinds the scope list, drops the client scope id, closes
            // any open match-key edit, binds an empty match-key grid, and clears the match-key and
            // summary session entries. Session[MATCHING_RULE] is left as it is.
            this.txtRuleId.Text = string.Empty;

            this.txtMatchingName.Text = string.Empty;

            this.txtkeywords.Text = string.Empty;

            this.txtMatchNotes.Text = string.Empty;

            this.chkCompleteKeySetRequired.Checked = false;



            this.cboEntity.SelectedIndex = -1;

            this.cboScope.SelectedIndex = 0;

            this.cboScope.DataSource = null;



            ClearScope();

            

            Session[MATCH_KEYS] = null;

            grdMatchRules.CancelEdit();

            grdMatchRules.DataSource = null;



            BindMatchRulesGrid();



            Session[SUMMARY_DATA] = null;

        }



        /// <summary>

        /// saves all matching rule properties 

        /// also persists changes in MatchRules List to database

        /// </summary>

        protected void SaveMatchingRuleAndKeys()

        {

            // Saves only when txtRuleId holds an id, and reloads the rule by that id when
            // __activeMatchingRule is not set. Keywords are replaced by the ';'-split text, so an
            // empty box gives one empty keyword. The entity comes from the label, the scope from
            // cboScope and the note from the memo, and UpdateMatchingRuleAndMatchRules persists
            // the rule together with its match keys. The name box becomes read-only whether or not
            // anything was saved.
            if (this.txtRuleId.Text.Length > 0)

            {

                if (__activeMatchingRule == null && this.txtRuleId.Text.Length > 0)

                {

                    __activeMatchingRule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(this.txtRuleId.Text));

                    Session[MATCHING_RULE] = __activeMatchingRule;

                }



                // UPDATE MATCHING RULE

                __activeMatchingRule.Keywords.Clear();

                __activeMatchingRule.Keywords.AddRange(this.txtkeywords.Text.Split(';'));

                __activeMatchingRule.CompleteKeySetRequired = this.chkCompleteKeySetRequired.Checked;



                if (cboEntity.SelectedItem != null)

                {

                    EntityCollection entities = new DDLService().LDM.Entities;

                    // Maps the selected label back to the entity name stored on the rule. A label
                    // that is not found leaves Entity unchanged.
                    Entity en = entities.Where<Entity>(e => e.EntityLabel == cboEntity.SelectedItem.Text.ToString()).FirstOrDefault<Entity>();

                    if (en != null)

                    {

                        __activeMatchingRule.Entity = en.EntityName;

                    }

                }



                // Scope handling runs only when a scope is selected and the rule has a BaseRule
                // with a Scopes list. A value of -1 clears the scopes, and 0 clears them along
                // with the client scope id. Any other value replaces or adds the first scope and
                // is sent to the client as cpScopeId.
                if (cboScope.SelectedItem != null && cboScope.SelectedItem.Value != null && __activeMatchingRule.BaseRule != null && __activeMatchingRule.BaseRule.Scopes != null)

                {

                    long scope = Convert.ToInt64(cboScope.SelectedItem.Value);

                    if (scope != -1)

                    {

                        if (scope == 0)

                        {

                            if (__activeMatchingRule.BaseRule.Scopes.Count > 0)

                            {

                                __activeMatchingRule.BaseRule.Scopes.Clear();

                            }



                            ClearScope();



                        }

                        else

                        {

                            if (__activeMatchingRule.BaseRule.Scopes.Count > 0)

                            {

                                __activeMatchingRule.BaseRule.Scopes[0] = scope;

                            }

                            else

                            {

                                __activeMatchingRule.BaseRule.Scopes.Add(scope);

                            }



                           if (this.cboScope.JSProperties.ContainsKey("cpScopeId"))

                            {

                                this.cboScope.JSProperties["cpScopeId"] = scope;

                            }

                            else

                            {

                                this.cboScope.JSProperties.Add("cpScopeId", scope);

                            }

                        }

                    }

                    else

                    {

                        __activeMatchingRule.BaseRule.Scopes.Clear();

                    }

                }



                __activeMatchingRule.Note = this.txtMatchNotes.Text;



                ruleHelper.UpdateMatchingRuleAndMatchRules(__activeMatchingRule, SessionCommon.UserName);

            }



            this.txtMatchingName.ReadOnly = true;

        }



        private void BindMatchRulesGrid()

        {

            // Binds the match-key grid and expands all its rows. Update, insert and delete each
            // end with this call.
            grdMatchRules.DataBind();

            grdMatchRules.ExpandAll();

        }



        protected void grdMatchRules_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)

        {

            // Applies only in edit or new-row mode. The Scope editor is filled with the focus
            // entity's scopes, typed as long, set to the first item and locked, and RowUpdating
            // and RowInserting set scope 0 on the key regardless.
            if ((sender as ASPxGridView).IsNewRowEditing || (sender as ASPxGridView).IsEditing)

            {

                if (e.Column.Name == "Scope")

                {

                    DDLService service = new DDLService();

                    var selectedEntity = service.LDM.Entities.GetByID(Convert.ToInt64(Session[FOCUS_ENTITY]));



                    ASPxComboBox cbo = (ASPxComboBox)e.Editor;

                    cbo.DataSource = matchHelper.GetScopes("ldm."+ selectedEntity.Name);

                    cbo.TextField = "Label";

                    cbo.ValueField = "TagId";

                    cbo.ValueType = typeof(long);

                    cbo.DataBind();

                    cbo.SelectedIndex = 0;

                    cbo.ReadOnly = true;

                }

            }

        }



        protected void grdMatchRules_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)

        {

            // For data rows, the Scope column's combo properties are rebound to the focus entity's
            // scopes so its displayed text comes from the scope labels.
            if (e.RowType != GridViewRowType.Data) return;



            GridViewDataComboBoxColumn comboBoxColumn = ((sender as ASPxGridView).Columns["Scope"] as GridViewDataComboBoxColumn);

            if (comboBoxColumn != null)

            {

                DDLService service = new DDLService();

                var selectedEntity = service.LDM.Entities.GetByID(Convert.ToInt64(Session[FOCUS_ENTITY]));



                comboBoxColumn.PropertiesComboBox.DataSource = matchHelper.GetScopes("ldm." + selectedEntity.Name);

                comboBoxColumn.PropertiesComboBox.TextField = "Label";

                comboBoxColumn.PropertiesComboBox.ValueField = "TagId";

                comboBoxColumn.PropertiesComboBox.ValueType = typeof(string);

            }

        }



        protected void grdMatchRules_ParseValue(object sender, ASPxParseValueEventArgs e)

        {

        }



        protected void grdMatchRules_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)

        {



            // Updates the match key in memory only; no helper call is made here, and
            // SaveMatchingRuleAndKeys later passes the whole rule with its match keys to
            // UpdateMatchingRuleAndMatchRules. The row key is unboxed as int, so the grid key must
            // be an int AlternateId. Attributes come from the labels in the edit row's button
            // edit, mapped to names, and Priority and Action come from the new values.
            int priority = Convert.ToInt32(e.NewValues["Priority"]);

            MatchRule newMatchRule = __activeMatchingRule.MatchRules.Find(mr => { return mr.AlternateId == (int)e.Keys[0]; });

            newMatchRule.Scope = Rules.GetScopeById(0);



            ASPxButtonEdit txt = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl((GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");

            if (txt != null)

            {

                newMatchRule.Attributes.Clear();



                string[] att = txt.Text.Split(';');



                List<string> attributeNames = GetAttributeNames(att);



                newMatchRule.Attributes.AddRange(attributeNames);

            }



            newMatchRule.Priority = priority;



            if (__activeMatchingRule == null && this.txtRuleId.Text.Length > 0)

            {

                __activeMatchingRule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(this.txtRuleId.Text));

            }



            newMatchRule.Action = e.NewValues["Action"].ToString();

            newMatchRule.EntityName = __activeMatchingRule.Entity;



            // Cancelling the grid's own update and closing the edit form leaves the list change
            // below as the only change.
            e.Cancel = true;

            (sender as ASPxGridView).CancelEdit();



            // The edited key is written back at its index, and the same list is given to the grid
            // and to the session.
            int index = __activeMatchingRule.MatchRules.FindIndex(mr => mr.AlternateId == (int)e.Keys[0]);



            __activeMatchingRule.MatchRules[index] = newMatchRule;

            grdMatchRules.DataSource = __activeMatchingRule.MatchRules;



            Session[MATCH_KEYS] = __activeMatchingRule.MatchRules;



            BindMatchRulesGrid();

        }



        protected void grdMatchRules_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)

        {

            // Unlike an update, a new match key is stored at once with AddRule and then appended
            // to the in-memory list. The visible row count plus one serves both in the name and as
            // the priority, so with two rows and a rule named Rule X the new key is Rule X
            // MatchRuleChild 3 with priority 3.
            int id = grdMatchRules.VisibleRowCount + 1;



            MatchRule mr = new MatchRule(string.Format("{0} MatchRuleChild {1}", this.txtMatchingName.Text, id));

            mr.Scope = Rules.GetScopeById(0);



            ASPxButtonEdit txt = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl((GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");

            if (txt != null)

            {

                mr.Attributes.Clear();



                string[] att = txt.Text.Split(';');



                List<string> attributeNames = GetAttributeNames(att);



                mr.Attributes.AddRange(attributeNames);

            }





            if (id == 0)

            {

                mr.Priority = 1;

            }

            else

            {

                mr.Priority = id;

            }



            if (__activeMatchingRule == null && this.txtRuleId.Text.Length > 0)

            {

                __activeMatchingRule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(this.txtRuleId.Text));

            }



            mr.EntityName = __activeMatchingRule.Entity;

            mr.Action = e.NewValues["Action"].ToString();



            ruleHelper.AddRule(mr, SessionCommon.UserName);

            __activeMatchingRule.MatchRules.Add(mr);



            e.Cancel = true;

            (sender as ASPxGridView).CancelEdit();

            grdMatchRules.DataSource = __activeMatchingRule.MatchRules;

            

            Session[MATCH_KEYS] = __activeMatchingRule.MatchRules;

            

            BindMatchRulesGrid();

        }



        private List<string> GetAttributeNames(string[] attributeLabels) 

        {

            // Maps attribute labels to attribute names for the entity selected in cboEntity, which
            // must have a selected item. Labels without a matching attribute are dropped, the
            // result follows the entity's attribute order rather than the input order, and an
            // unknown entity gives an empty list.
            Entity ent = new DDLService().LDM.Entities.Where<Entity>(en => en.EntityLabel == cboEntity.SelectedItem.Text).FirstOrDefault<Entity>();



            List<string> attributeNames = new List<string>();



            if (ent != null)

            {

                attributeNames = ent.Attributes.Where<TALLENEX.TM.Framework.DDL.Attribute>(a => attributeLabels.Contains(a.AttributeLabel)).Select(a => a.AttributeName).ToList();

            }



            return attributeNames;

        }



        protected void grdMatchRules_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)

        {



            // Removes the key with the row's AlternateId from the in-memory list, which becomes a
            // new list shared by the grid and the session. ResyncMatchRules then closes the gap in
            // priorities and writes each remaining key. A delete request without keys does
            // nothing.
            if (__activeMatchingRule == null && this.txtRuleId.Text.Length > 0)

            {

                __activeMatchingRule = ruleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(this.txtRuleId.Text));

            }



            if (e.Keys.Count > 0)

            {

                __activeMatchingRule.MatchRules = __activeMatchingRule.MatchRules.Where(mr => mr.AlternateId != (int)e.Keys[0]).ToList();



                e.Cancel = true;

                (sender as ASPxGridView).CancelEdit();

                grdMatchRules.DataSource = __activeMatchingRule.MatchRules;

                Session[MATCH_KEYS] = __activeMatchingRule.MatchRules;



                // Must follow the session assignment above, since ResyncMatchRules works on
                // Session[MATCH_KEYS].
                ResyncMatchRules();



                BindMatchRulesGrid();

            }

        }

        /// <summary>

        /// intialize priority based on match rule count

        /// </summary>

        protected void grdMatchRules_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)

        {

            // With three keys the new row shows priority 4.
            e.NewValues["Priority"] = (__activeMatchingRule.MatchRules.Count+1).ToString();

        }



        protected void grdMatchRules_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)

        {

            // Each error marks its column with empty text and adds a message to errorText, which
            // becomes the row error. When the attributes editor is not found, both attribute
            // checks are skipped.
            string errorText = "";



            GridViewColumnCollection Columns = (sender as ASPxGridView).Columns;



            ASPxButtonEdit txt = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl((GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");



            if (txt != null)

            {

                if (txt.Text.Trim().Length == 0)

                {

                    e.Errors.Add(Columns["AttributesAsText"], "");

                    errorText += "- Attribute(s) required ";

                }



                bool exists = false;

                List<String> attributes = null;

                // A new row is compared with every key. An edited row skips keys whose Priority
                // equals its new Priority, which is unboxed as int, so only other keys count as
                // duplicates.
                if (e.IsNewRow)

                {

                    attributes = (from a in __activeMatchingRule.MatchRules

                                  select a.AttributesAsText).ToList<string>();

                }

                else

                    attributes = (from a in __activeMatchingRule.MatchRules

                                  where a.Priority != (int)e.NewValues["Priority"]

                                  select a.AttributesAsText).ToList<string>();



                for (int i = 0; i < attributes.Count; i++)

                {

                    // Stored attribute lists and the entered text are both lower-cased and sorted
                    // before being compared, so order doesn't matter. The entered text is also
                    // stripped of trailing semicolons.
                    var valueArray = attributes[i].ToLower().Split(';');

                    var sortedSequence = valueArray.OrderBy(att => att).ToList();



                    string concatValue = string.Join(";", sortedSequence.ToArray());



                    // Example: a stored B;a becomes a;b, and an entered A;B; is lower-cased,
                    // trimmed to a;b and sorted to a;b, so the row is rejected as a duplicate.
                    if (concatValue.ToLower() == string.Join(";", txt.Text.ToLower().TrimEnd(';').Split(';').OrderBy(att => att).ToArray()))

                    {

                        exists = true;

                        break;

                    }

                }

                

                if (exists)

                {

                    e.Errors.Add(Columns["AttributesAsText"], "");

                    errorText += "- Match rule already exists with these attribute(s)";

                }

            }



            // An action must be chosen; its error message calls it Status.
            if (e.NewValues["Action"] == null)

            {

                e.Errors.Add(Columns["Action"], "");

                errorText += "- Status required ";

            }



            if (e.Errors.Count > 0)

            {

                e.RowError = "Unable to commit changes " + errorText;

            }

        }



        protected void cbkCheckEntityUsed_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)

        {

            // Looks for another rule already using the chosen entity and scope; the parameters
            // must contain a scope key. The entity id is stored as the focus entity when it parses
            // as a long. A scope other than empty or -1 finds the first rule whose first scope has
            // the same text. Otherwise, when cboScope shows None, the first rule for the entity is
            // taken.
            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);



            long entityId = -1;

            if (this.cboEntity.Value != null && long.TryParse(this.cboEntity.Value.ToString(), out entityId))

            {

                Session[FOCUS_ENTITY] = this.cboEntity.Value;

            }



            List<TALLENEX.GalveVo.Service.Matching.MatchingRule> mrList = ruleHelper.GetMatchingRuleByEntityId(Convert.ToInt64(this.cboEntity.Value));

            TALLENEX.GalveVo.Service.Matching.MatchingRule mr = null;



            // The scope match compares the text form of the first scope id with the scope
            // parameter exactly.
            if (dct["scope"].ToString() != "" && dct["scope"].ToString() != "-1" && mrList != null)

            {

                mr = mrList.Where(w => w.BaseRule.Scopes.Count > 0 && w.BaseRule.Scopes[0].ToString() == dct["scope"].ToString()).FirstOrDefault<TALLENEX.GalveVo.Service.Matching.MatchingRule>();

            }

            else if (this.cboScope.Text == "None" && mrList.Count > 0)

            {

                mr = mrList[0];

            }



            // The result is 0 unless the rule found differs from the one in txtRuleId. Editing
            // rule 12 and finding rule 7 returns 7 and sends rule 7's scope to the client, while
            // finding rule 12 returns 0.
            e.Result = "0";



            if (mr != null)

            {

                if (this.txtRuleId.Text != mr.AlternateId.ToString())

                {

                    e.Result = mr.AlternateId.ToString();

                    this.SetScope(mr);

                }

            }

        }



        /// <summary>

        /// returns a resynced list sequence using the priorities in the list

        /// prevents broken sequential order in DB

        /// 

        /// this method should be used to ensure integrity of sequence

        /// </summary>

        protected List<MatchRule> ResyncMatchRules()

        {

            // Sorts the session list in place by Priority and renumbers it from 1, so priorities
            // 1, 3, 4 left after a delete become 1, 2, 3. Each key is written with UpdateRule even
            // when its priority is unchanged, and the returned list is the session object itself.
            List<TALLENEX.GalveVo.Service.Matching.MatchRule> hold_mrList = (List<TALLENEX.GalveVo.Service.Matching.MatchRule>)Session[MATCH_KEYS];



            //Sort the list

            hold_mrList.Sort(delegate(TALLENEX.GalveVo.Service.Matching.MatchRule x, TALLENEX.GalveVo.Service.Matching.MatchRule y)

            {

                return x.Priority.CompareTo(y.Priority);

            });



            var len = hold_mrList.Count;

            for (int i = 0; i < len; i++)

            {

                hold_mrList[i].Priority = i + 1;

                ruleHelper.UpdateRule(hold_mrList[i], SessionCommon.UserName);

            }



            return hold_mrList;

        }



        protected void grid_OnBeforeGetCallbackResult(object sender, EventArgs e)

        {

            ((DevExpress.Web.ASPxGridView.ASPxGridView)sender).SettingsText.CommandUpdate = ((DevExpress.Web.ASPxGridView.ASPxGridView)sender).IsNewRowEditing ? "Add" : "Update";

        }



        protected void lhsCBP_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {

            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);

        }



        private void LoadLastView(MultiView mv)

        {

            // Restores the saved index only when it is 0 or 1. A missing value becomes -1 and
            // leaves mView's current index in place, and the switcher then follows whatever index
            // mView holds.
            object activeViewIndex = Session[ACTIVE_VIEW_INDEX];

            int? view;

            if (activeViewIndex != null)

            {

                view = (int)activeViewIndex;

            }

            else

            {

                view = -1;

            }



            if (view > -1 && view < 2)

                mv.ActiveViewIndex = view.Value;



            ddeSwitchViews.SelectedItem = ddeSwitchViews.Items.FindByValue(mv.ActiveViewIndex);

        }



        public void RebindRuleListGrid()

        {

            // Runs the rule data source query and rebinds the rule list, so a deleted rule drops
            // out of it.
            dsRules.Select();

            grdRuleList.DataBind();



        }



        private void LoadSummaryGrid(ASPxGridView grid, long matchingRuleId)

        {

            // An id of 0 returns without touching the grid. The summary table is fetched once and
            // then served from Session[SUMMARY_DATA] for paging and later requests; its first
            // column becomes the key and the grid columns are generated from the table.
            if (matchingRuleId == 0) 

            {

                return;

            }



            if (Session[SUMMARY_DATA] == null) 

            {

                Session[SUMMARY_DATA] = matchHelper.GetReportMaster(matchingRuleId, true, true);

            }



            System.Data.DataTable dt = (System.Data.DataTable)Session[SUMMARY_DATA];

            grid.DataSource = dt;



            if (dt != null && dt.Columns.Count > 0)

            {

                grid.KeyFieldName = dt.Columns[0].ColumnName;

                grid.AutoGenerateColumns = true;

                grid.DataBind();

            }

        }



        protected void summaryGrid_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)

        {
            #region refresh



            ASPxGridView grid = sender as ASPxGridView;

            if (grid == null || string.IsNullOrEmpty(e.Parameters))

            {

                return;

            }



            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameters);



            if (dct != null && dct.Count > 0)

            {

                // refresh drops the cached summary and reloads it for MatchReportRuleId; other
                // keys are ignored.
                switch (dct.Keys.FirstOrDefault())

                {

                    case "refresh":



                        Session[SUMMARY_DATA] = null;

                        LoadSummaryGrid((ASPxGridView)sender, this.MatchReportRuleId);



                        break;





                    default:

                        break;

                }

            }
            #endregion refresh

        }



        protected void summaryGrid_PageIndexChanged(object sender, EventArgs e)

        {

            // Clears the row selection and rebinds the new page from the cached summary.
            this.summaryGrid.Selection.UnselectAll();



            LoadSummaryGrid((ASPxGridView)sender, MatchReportRuleId);

        }



        protected void detailViewCBP_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {
            #region displayDetail
            if (!string.IsNullOrEmpty(e.Parameter))

            {

                Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);

                if (dct != null && dct.Count > 0)

                {

                    switch (dct.Keys.FirstOrDefault())

                    {

                        case "displayDetail":



                            // Needs at least one selected summary row, since with none Count - 1
                            // is -1 and the index throws.
                            List<Object> selectedFilingIdField = summaryGrid.GetSelectedFieldValues(new string[] { "bucket_id" });



                            // The last selected bucket in the summary is used.
                            var dt = matchHelper.GetReportDetail(Convert.ToInt32(selectedFilingIdField[selectedFilingIdField.Count - 1]), Convert.ToInt32(Session[FOCUS_ENTITY]), MatchReportRuleId);



                            // The detail table is kept in the session for paging, and the grid
                            // restarts at its first page for each new bucket.
                            Session[MATCHING_DETAILS] = dt;

                            detailsGrid.PageIndex = 0;



                            loadMatchingDetailsGrid();

                            break;



                        default:

                            break;

                    }

                }

            }
            #endregion displayDetail
        }



        protected void loadMatchingDetailsGrid()

        {

            // Binds the cached detail table with generated columns and the first column as key,
            // then hides every column whose name contains #. Grid column i is taken to be table
            // column i, which relies on the columns being generated from the table in order.
            System.Data.DataTable dt = (System.Data.DataTable)Session[MATCHING_DETAILS];



            if (dt != null)

            {

                detailsGrid.DataSource = dt;



                if (dt != null && dt.Columns.Count > 0)

                {

                    detailsGrid.KeyFieldName = dt.Columns[0].ColumnName;

                    detailsGrid.AutoGenerateColumns = true;

                    detailsGrid.DataBind();



                    for (int i = 0; i < detailsGrid.Columns.Count; i++)

                    {

                        if (dt.Columns[i].ColumnName.Contains("#"))

                        {

                            detailsGrid.Columns[i].Visible = false;

                        }

                    }

                }

            }

        }



        protected void detailsGrid_PageIndexChanged(object sender, EventArgs e)

        {

            // Clears the selection and rebinds the new page from the cached detail table.
            this.detailsGrid.Selection.UnselectAll();



            loadMatchingDetailsGrid();

        }

        

        protected void cbpAttributes_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)

        {
            #region callback
            if (string.IsNullOrEmpty(e.Parameter))

            {

                return;

            }



            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);



            if (dct != null && dct.Count > 0)

            {

                // loadSelections carries ';'-separated attribute labels and requires
                // Session[FOCUS_ENTITY], because ToString is called on it. The focus entity's
                // attributes with those labels are stored in Session[SEL_ATTRIBUTES], the picker
                // selection is cleared, and rows whose Id matches a stored attribute are selected.
                // selectall and clearall only change the picker selection.
                switch (dct.Keys.FirstOrDefault())

                {

                    case "loadSelections":

                        if (!string.IsNullOrEmpty(dct["loadSelections"]))

                        {

                            // Empty entries are dropped, so A;;B; gives the two labels A and B.
                            string[] rightItemCheckedArr = dct["loadSelections"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                            if (rightItemCheckedArr != null && rightItemCheckedArr.Length > 0)

                            {

                                // Create a hash of the labels (we don't have the ids)

                                HashSet<string> itemCheckedArr = new HashSet<string>(rightItemCheckedArr);



                                // Return a list of attributes, using the hash for faster lookup

                                List<IdNameLabel> selectedAttributes = MetadataHelper.GetAttributesForEntity(Session[FOCUS_ENTITY].ToString()).Any(w => itemCheckedArr.Contains(w.Label))

                                                            ? MetadataHelper.GetAttributesForEntity(Session[FOCUS_ENTITY].ToString()).Where(w => itemCheckedArr.Contains(w.Label)).ToList()

                                                            : new List<IdNameLabel>();



                                Session[SEL_ATTRIBUTES] = selectedAttributes;



                                // now call the grid to select those rows



                                this.grdAttributesPicker.DataBind();

                                this.grdAttributesPicker.Selection.UnselectAll();



                                for (var i = 0; i < this.grdAttributesPicker.VisibleRowCount; i++)

                                {

                                    // The Id cell is converted to long here, as in
                                    // grdAttributesPicker_Load.
                                    if (selectedAttributes.Any(a => a.Id == Convert.ToInt64(this.grdAttributesPicker.GetRowValues(i, "Id"))))

                                    {

                                        this.grdAttributesPicker.Selection.SelectRow(i);

                                    }

                                }

                            }

                        }



                        break;

                    case "selectall":



                        grdAttributesPicker.Selection.SelectAll();



                        break;



                    case "clearall":



                        this.grdAttributesPicker.Selection.UnselectAll();



                        break;

                    default:

                        break;

                }

            }
            #endregion callback
        }



        protected void grdAttributesPicker_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)

        {



        }



        protected void grdAttributesPicker_Load(object sender, EventArgs e)

        {

            // Runs on every load and reselects the stored attributes by Id, so the picker keeps
            // its choice across callbacks. With no stored attributes the grid is not bound here.
            List<IdNameLabel> selectedAttributes = null;



            if (Session[SEL_ATTRIBUTES] != null)

            {

                selectedAttributes = Session[SEL_ATTRIBUTES] as List<IdNameLabel>;

            }



            if (selectedAttributes != null && selectedAttributes.Count > 0)

            {

                ASPxGridView grid = sender as ASPxGridView;

                grid.DataBind();



                for (var i = 0; i < grid.VisibleRowCount; i++)

                {

                    if (selectedAttributes.Any(a => a.Id == Convert.ToInt64(grid.GetRowValues(i, "Id"))))

                    {

                        grid.Selection.SelectRow(i);

                    }

                }

            }

        }



        protected void grid_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
        {
            #region load
            ASPxGridView grid = sender as ASPxGridView;
            if (grid == null || string.IsNullOrEmpty(e.Parameters))
            {

                return;

            }



            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameters);



            if (dct != null && dct.Count > 0)

            {

                switch (dct.Keys.FirstOrDefault())

                {

                    case "load":



                        break;

                    default:

                        break;

                }

            }
            #endregion load

        }



        protected void cbkUseAttributes_Callback(object source, DevExpress.Web.ASPxCallback.CallbackEventArgs e)

        {
            #region useattributes
            if (string.IsNullOrEmpty(e.Parameter))

            {

                return;

            }



            Dictionary<string, string> dct = CallbackHelper.GetParameters(e.Parameter);



            if (dct != null && dct.Count > 0)

            {

                // useattributes returns the Label of every selected picker row, each followed by
                // ';', so selected labels A and B give A;B;. With no selection the result stays
                // unset. RowValidating trims the trailing ';' before comparing.
                switch (dct.Keys.FirstOrDefault())

                {



                    case "useattributes":



                        this.grdAttributesPicker.DataBind();

                        List<object> selectedAttributes = grdAttributesPicker.GetSelectedFieldValues(new string[] { "Label" });



                        if (selectedAttributes != null && selectedAttributes.Count > 0)

                        {

                            // The capacity is only an initial size; the builder grows as labels
                            // are appended.
                            StringBuilder sb = new StringBuilder(selectedAttributes.Count * 2);

                            // All is used only to run the append for each label; the lambda always
                            // returns true, so no label is skipped.
                            selectedAttributes.All(a => 

                            { 

                                sb.Append(a).Append(";"); 

                                return true; 

                            });

                            e.Result = sb.ToString();
                            
                        }



                        break;

                    default:

                        break;

                }

            }
            #endregion useattributes
        }
        #endregion


    }

}
