/*
 * Administers mapping rule sets. A tree on the left lists rule sets under their group nodes. The
 * right side shows the selected set's header, its rules in a grid, and a form that edits one
 * rule's source attribute, destination entity and attribute, optional complex rule task and
 * optional rule group. State that must survive postbacks and callbacks is kept in session under
 * the key constants, and Page_Load binds the tree, copies those keys back into fields and only
 * then loads content for the restored set. Most callback handlers parse their parameter with
 * CallbackHelper, switch on the first key, and then change the form, the session keys and stored
 * data through MappingHelper. Metadata lookups go through one DDLService held per HTTP request,
 * while the rule set list is cached in session and cleared whenever sets are added, edited,
 * deleted or reordered.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using DevExpress.Web.ASPxMenu;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.UserProfile;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Service.Tagging;
using MappingRule = TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRule;

namespace TALLENEX.GalveVo.UI
{
	/// <summary>
	/// The instance fields are a per-request copy of the session keys. LoadPersistedMembers refills
	/// them on every Page_Load, so a change to a field only outlives the request if the same value
	/// is also written to its session key, as the handlers below do.
	/// </summary>
	public class ctlMappingAdmin : BaseControl
	{

		/// <summary>
		/// All five key names are shared by every handler here, and InitControl sets each of them
		/// to null when the tab is loaded afresh.
		/// </summary>
		public const string ActiveMappingSetKey = "ActiveMappingSetKey";
		public const string RuleSetCollectionKey = "RuleSetCollectionKey";
		public const string ActiveMappingRuleKey = "ActiveMappingRuleKey";
		public const string ActiveDestinationEntityKey = "ActiveDestinationEntityKey";
		public const string IsRulePanelActiveKey = "IsRulePanelActiveKey";
		private const string Placeholder = "0";
		private const string FileImageUrl = "~/images/fileImage.png";
		private const string DirImageUrl = "~/images/folderImage.png";

        MappingHelper _helper;
		/// <summary>
		/// Created on first access, so every member that uses Helper during a request works with
		/// the same MappingHelper unless the setter replaces it.
		/// </summary>
		private MappingHelper Helper
		{
			get
			{
                if (this._helper == null)
                {
                    this._helper = new MappingHelper();
                }    

			    return _helper;
			}

			set { this._helper = value; }
		}

        private MappingRuleSet _currentMappingRuleSet;
	    private static DDLService _metaDataSvc;
        private const string MetaDataSvcItemKey = "ctlMappingAdmin.MetaDataSvc";
        /// <summary>
        /// During a request the service lives in HttpContext.Items, so all code in that request
        /// shares one instance and the next request starts with none. Without an HttpContext the
        /// static field is used instead, and every such caller shares it for the lifetime of the
        /// process.
        /// </summary>
        public static DDLService MetaDataSvc
        {
            get
            {
                var context = System.Web.HttpContext.Current;
                if (context == null)
                {
                    return _metaDataSvc ?? (_metaDataSvc = new DDLService());
                }
                // The as cast yields null for an absent entry or one of another type, and either
                // case creates and stores a new service.
                var svc = context.Items[MetaDataSvcItemKey] as DDLService;
                if (svc == null)
                {
                    svc = new DDLService();
                    context.Items[MetaDataSvcItemKey] = svc;
                }
                return svc;
            }
	        set
            {
                // The setter writes to the same store the getter reads, so assigning null inside a
                // request empties only that request's entry.
                var context = System.Web.HttpContext.Current;
                if (context == null)
                {
                    _metaDataSvc = value;
                }
                else
                {
                    context.Items[MetaDataSvcItemKey] = value;
                }
            }
        }

        /// <summary>
        /// Set only by LoadMappingRule when the loaded rule has a group, and then copied to
        /// cbRuleGroup. It starts false for each new instance of the control.
        /// </summary>
        private bool _isRuleGroup;
        private MappingRule _activeMappingRule;
		/// <summary>
		/// Reading or assigning this property touches only the field. Session is not written, and
		/// the next Page_Load replaces the field from ActiveMappingRuleKey.
		/// </summary>
		public MappingRule ActiveMappingRule
		{
			get { return _activeMappingRule; }
			set { _activeMappingRule = value; }
		}

        /// <summary>
        /// Only InitControl sets this to true, and only on a request where it resets the session.
        /// LoadLhsTreeContent reads it to decide whether to auto-select the first rule set.
        /// </summary>
        private bool _isFirstTime;

        /// <summary>
        /// Restored from session by LoadPersistedMembers and replaced by LoadMappingRule when a
        /// rule's destination attribute resolves. LoadContent uses it to reselect the destination
        /// combo.
        /// </summary>
        private LightEntity _destinationEntity;

        private List<LightEntity> _entityList;
		/// <summary>
		/// The getter never returns null, because an unset list is replaced by an empty one. The
		/// null checks elsewhere therefore never pass, and it is the Count == 0 test that triggers
		/// loading from AttributePicker.GetEntityList.
		/// </summary>
		public List<LightEntity> EntityList
        {
            get { return _entityList ?? (_entityList = new List<LightEntity>()); }
            set { _entityList = value; }
        }

		private List<LightEntity> _enabledEntityList;
	    public List<LightEntity> EnabledEntityList
		{
			get { return _enabledEntityList ?? (_enabledEntityList = new List<LightEntity>()); }
			set { _enabledEntityList = value; }
		}

        #region Controls

        /// <summary>
        /// ASP.NET fills these protected fields from the markup controls whose IDs match the field
        /// names, so renaming one needs the same change in the .ascx markup.
        /// </summary>
        protected System.Web.UI.WebControls.ObjectDataSource dsLDMSchema;
        protected System.Web.UI.WebControls.ObjectDataSource dsSourceSchemas;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rplHeader;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent1;
        protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hParams;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel MainCbPnl;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent2;
        protected DevExpress.Web.ASPxSplitter.ASPxSplitter mappingSplitter;
        protected DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl1;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMappingSets;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent4;
        protected DevExpress.Web.ASPxEditors.ASPxButton btnAddMappingSet;
        protected DevExpress.Web.ASPxTreeList.ASPxTreeList tree;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popMappingMessage;
        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl5;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblMappingMessage;
        protected DevExpress.Web.ASPxSplitter.SplitterContentControl SplitterContentControl2;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel ContentCbp;
        protected DevExpress.Web.ASPxPanel.PanelContent InnerContentCbp;
        protected System.Web.UI.HtmlControls.HtmlGenericControl dataContentDiv;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpRuleMapSetTopBar;
        protected System.Web.UI.HtmlControls.HtmlGenericControl headerBox;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblMappingId;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblSchema;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblSchemaEntity;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblMappingRule;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblScope;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel MapDtlCbPnl;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent3;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel MappingRuleRpl;
        protected DevExpress.Web.ASPxMenu.ASPxMenu mnuToolbar;
        protected DevExpress.Web.ASPxEditors.ASPxLabel lblValidation;
        protected DevExpress.Web.ASPxPanel.ASPxPanel pnlRule;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel ASPxRoundPanel1;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtRuleId;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtSourceEntity;
        protected AttributePicker srcAttributePicker;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel rulesTypeGrpBox;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpComplex;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent7;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpComplexRuleDataHelper;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent9;
        protected DevExpress.Web.ASPxHiddenField.ASPxHiddenField hbteRuleTaskData;
        protected DevExpress.Web.ASPxEditors.ASPxButtonEdit bteRuleTask;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox cbRuleGroup;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cpRuleGroups;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent5;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cboRuleGroups;
        protected DevExpress.Web.ASPxRoundPanel.ASPxRoundPanel ASPxRoundPanel2;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpEntity;
        protected DevExpress.Web.ASPxPanel.PanelContent PanelContent6;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cboDestinationEntity;
        protected AttributePicker ldmAttributePicker;
        protected DevExpress.Web.ASPxMenu.ASPxPopupMenu popActionMenu;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpMappingRulesGrid;
        protected DevExpress.Web.ASPxPanel.ASPxPanel pnlGrid;
        protected DevExpress.Web.ASPxGridView.ASPxGridView MapDtlGv;
        protected System.Web.UI.HtmlControls.HtmlGenericControl noDataContentDiv;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popSearch;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popAttributeSearch;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popRuleGroup;
        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl3;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtPopRuleGroupName;
        protected DevExpress.Web.ASPxEditors.ASPxButton ASPxButton1;
        protected DevExpress.Web.ASPxEditors.ASPxButton ASPxButton2;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popAddMappingSet;
        protected DevExpress.Web.ASPxPopupControl.PopupControlContentControl PopupControlContentControl1;
        protected DevExpress.Web.ASPxCallbackPanel.ASPxCallbackPanel cbpNewMappingRuleSet;
        protected DevExpress.Web.ASPxEditors.ASPxTextBox txtMappingSetName;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cbxPopSchema;
        protected DevExpress.Web.ASPxEditors.ASPxListBox lbPopEntity;
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cboMSScope;
        protected DevExpress.Web.ASPxEditors.ASPxCheckBox chkActivePopupNewSet;
        protected DevExpress.Web.ASPxEditors.ASPxButton btnAddNewSet;
        protected DevExpress.Web.ASPxEditors.ASPxButton btnEditSet;
        protected DevExpress.Web.ASPxEditors.ASPxButton ASPxButton4;
        protected DevExpress.Web.ASPxMenu.ASPxPopupMenu popMenuNavigationTree;
        protected DevExpress.Web.ASPxMenu.ASPxPopupMenu popMenuMappingRules;
        protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl popRuleSelection;

        #endregion

		/// <summary>
		/// Does no work itself. All setup happens in InitControl and Page_Load.
		/// </summary>
		public ctlMappingAdmin() { }

	    /// <summary>
	    /// Preloads a rule by master rule id. Blank or non-numeric input loads nothing.
	    /// LoadMappingRule returns early while no rule set is current, so only the field and
	    /// session are set here.
	    /// </summary>
	    public ctlMappingAdmin(string param)
	    {
            // IsNullOrEmpty on the trimmed text rejects blank input. int.TryParse itself allows
            // leading and trailing spaces, so " 12 " still loads master rule 12.
            int ruleId = -1;
            // Trim throws on a null param, so callers must pass a string.
            if (!string.IsNullOrEmpty(param.Trim()) && int.TryParse(param, out ruleId))
            {
                _activeMappingRule = Helper.GetMappingRuleByMasterRuleId(ruleId);
                LoadMappingRule(_activeMappingRule);
                // Storing the rule under ActiveMappingRuleKey lets LoadPersistedMembers hand it to
                // the next Page_Load.
                Session[ActiveMappingRuleKey] = _activeMappingRule;
            }
	    }

        public override void InitControl()
        {
            base.InitControl();

            // If this tab was already the last loaded one and this is a postback, the session
            // state is kept. Otherwise all session keys, the static metadata service and the three
            // dependency caches are reset so the control starts clean.
            if (((pagACInvest)this.Page).LastLoadedTabControl == BasePage.ControlTabType.MappingAdmin)
            {
                if (this.IsPostBack)
                return;
            }

            // Marks the first load so LoadLhsTreeContent selects and loads the first node, even on
            // a postback.
            _isFirstTime = true;
            Session[ActiveMappingSetKey] = null;
            Session[ActiveMappingRuleKey] = null;
            Session[ActiveDestinationEntityKey] = null;
            Session[RuleSetCollectionKey] = null;
            Session[IsRulePanelActiveKey] = null;

            // MetaDataSvc is held per request, so other requests keep their own instance.
            // Nulling it makes the next access create a new DDLService.
            MetaDataSvc = null;
            Common.InvalidateCache("MetaDataDependencyCacheKey");
            Common.InvalidateCache("AttributesDependencyCacheKey");
            Common.InvalidateCache("EntityListDependencyCacheKey");
        }

        /// <summary>
        /// Order matters. The tree is bound first, then the session-held set, destination entity
        /// and rule are restored, and only then is content loaded for the restored set.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
		{
		    LoadLhsTreeContent(this.tree);
		    LoadPersistedMembers();
            LoadContent(_currentMappingRuleSet);
            // Runs last because the function and rule menu items embed lblMappingRule.Text, which
            // LoadContent fills through LoadHeader earlier in this method.
            AddClientSideForPopup();
		}

	    private void LoadPersistedMembers()
	    {
            // Every field is overwritten, with null when its key is absent or holds another type,
            // so a value put into a field before Page_Load is lost.
            _currentMappingRuleSet = Session[ActiveMappingSetKey] as MappingRuleSet;
            _destinationEntity = Session[ActiveDestinationEntityKey] as LightEntity;
            _activeMappingRule = Session[ActiveMappingRuleKey] as MappingRule;
	    }

		/// <summary>
		/// Handles the content panel's load, save, cancel, delete and new actions, plus a default
		/// that only resyncs the Add button. An empty parameter, or one that parses to no keys,
		/// returns without changes.
		/// </summary>
		protected void ContentCbpCallback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
            try
            {
                if (string.IsNullOrEmpty(e.Parameter))
                {
                    return;
                }
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

                if (parameters == null || parameters.Count == 0)
                    return;

                // Only the first key of the parsed parameters picks the action. Any other keys are
                // extra arguments.
                switch (parameters.Keys.FirstOrDefault())
                {
                    case "load":
                        {
                            long id;
                            // The value only has to parse as a long. The node itself is searched
                            // for by the unparsed text.
                            if (long.TryParse(parameters["load"], out id))
                            {
                                TreeListNode node = tree.FindNodeByKeyValue(parameters["load"]);
                                // EnsureNode throws when no node has that key, and the catch below
                                // logs and rethrows it.
                                EnsureNode(node);

                                // The cast throws if the node carries another type of item. A node
                                // without an item gives null and returns just below.
                                _currentMappingRuleSet = (MappingRuleSet)node.DataItem;

                                if (_currentMappingRuleSet == null)
                                    return;

                                // Only level 2 nodes are rule sets that load content. Clicks on
                                // higher levels fall through without changing the session.
                                if (node.Level == 2)
                                {
                                    // The set is stored and the old rule is dropped before
                                    // LoadContent runs, so the toolbar and the rule form are built
                                    // for the new set with no rule loaded.
                                    Session[ActiveMappingSetKey] = _currentMappingRuleSet;
                                    Session[ActiveMappingRuleKey] = null;
                                    ClearMappingRule();
                                    LoadContent(_currentMappingRuleSet);
                                    Session[IsRulePanelActiveKey] = false;
                                    // Passes the active rule as it stands. ClearMappingRule has
                                    // already nulled it, so the rule-specific buttons end up
                                    // disabled.
                                    SetViewContentVisibility(true, _activeMappingRule);
                                    // The entity is read from the metadata service rather than
                                    // from EntityList, so its current Enabled flag is used.
                                    var sourceEntity = MetaDataSvc.Get<Entity>(_currentMappingRuleSet.SourceEntityId);
                                    // Adding new rules is blocked while the source entity is
                                    // disabled. An enabled entity leaves the button as
                                    // SetViewContentVisibility set it.
                                    if (sourceEntity != null && !sourceEntity.Enabled)
                                    {
                                        SetMappingRuleButtonEnabled("btnAddNew", sourceEntity.Enabled);
                                    }
                                    // Clearing the grid selection keeps a row that was selected
                                    // before this load from still showing as selected.
                                    MapDtlGv.Selection.UnselectAll();

                                }
                            }
                            break;
                        }
                    case "save":
                        // Saves using the set and rule restored from session in Page_Load, not
                        // values sent with the callback.
                        SaveFormToRuleSet(_currentMappingRuleSet, _activeMappingRule);
                        break;
                    case "cancel":
                        MapDtlGv.Selection.UnselectAll();
                        // A FocusedRowIndex of -1 leaves no row focused, so no rule in the grid
                        // appears current after the cancel.
                        MapDtlGv.FocusedRowIndex = -1;

                        // Cancel reloads the active rule so unsaved edits are discarded. With no
                        // active rule, the panel is reset and the header is rebuilt for the
                        // current set.
                        if (_activeMappingRule != null)
                        {
                            // Reloading from the session-held rule object refills every field of
                            // the form with that rule's values.
                            LoadMappingRule(_activeMappingRule);
                        }
                        else
                        {
                            ClearMappingRule();
                            // ClearMappingRule blanked the header labels, so the header is rebuilt
                            // here for the set that stays open.
                            LoadHeader(_currentMappingRuleSet);
                            Session[IsRulePanelActiveKey] = false;
                            SetViewContentVisibility(true, _activeMappingRule);
                            // The source entity is looked up in EntityList, which LoadContent
                            // fills during Page_Load. It must hold the current set's source
                            // entity.
                            var sourceEntity = EntityList.FirstOrDefault(f => f.Id == _currentMappingRuleSet.SourceEntityId);
                            var entity = MetaDataSvc.Get<Entity>(sourceEntity.Id);
                            if (entity != null)
                            {
                                SetMappingRuleButtonEnabled("btnAddNew", entity.Enabled);
                            }

                            // Shown as the schema label and entity label joined by a dot, for
                            // example "S.E".
                            txtSourceEntity.Text = string.Format("{0}.{1}",
                                sourceEntity.Schema.Label,
                                sourceEntity.Label);
                        }
                        break;
                    case "delete":
                        long ruleSetId;
                        ruleSetId = -1;
                        // The delete argument is the rule set id, used only to reload the grid.
                        // The rules actually deleted are the rows selected in the grid.
                        if (long.TryParse(parameters["delete"], out ruleSetId))
                        {
                            // DeleteMappings deletes each selected row by MasterRuleId and then
                            // reloads the grid for this set.
                            DeleteMappings(ruleSetId);
                            pnlGrid.Enabled = true;
                        }

                        // Selection and focus are cleared even when the id did not parse, and the
                        // form is emptied so no deleted rule stays loaded.
                        MapDtlGv.Selection.UnselectAll();
                        MapDtlGv.FocusedRowIndex = -1;
                        ClearMappingRule();
                        break;
                    // Starts a new rule: the rule panel and toolbar are enabled and any loaded
                    // rule and grid selection are cleared.
                    case "new":
                        // Enabling every toolbar button also enables pnlRule and records the panel
                        // as active in session.
                        SetAllMappingRuleButtonsEnabled(true);
                        ClearMappingRule();
                        MapDtlGv.Selection.UnselectAll();
                        MapDtlGv.FocusedRowIndex = -1;
                        break;
                    default:
                        // With no current set the default action does nothing. Otherwise it only
                        // re-syncs the Add button with the source entity's Enabled flag.
                        if (_currentMappingRuleSet == null) return;
                        // Looked up fresh so the Add button matches the entity's current Enabled
                        // state.
                        var ss = MetaDataSvc.Get<Entity>(_currentMappingRuleSet.SourceEntityId);
                        if (ss != null)
                        {
                            SetMappingRuleButtonEnabled("btnAddNew", ss.Enabled);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                // The error is logged and then rethrown, so the callback still fails on the
                // client.
                throw ex;
            }
        }

        /// <summary>
        /// Builds the client ItemClick handler for the action menu. Each item opens the selection
        /// popup on its own page, with the current task text or rule id in the query string. cvID
        /// is always 0 here.
        /// </summary>
        private void AddClientSideForPopup()
        {
            // The handler is only attached while the rule task editor is enabled.
            if (bteRuleTask.Enabled)
            {
                // Builds the JavaScript source of a function(s, e) handler line by line. The
                // finished text becomes the menu's client ItemClick handler.
                StringBuilder myStringBuilder = new StringBuilder();

                myStringBuilder.Append("function(s, e) {").Append(Environment.NewLine);
                myStringBuilder.Append(@"                        if (!e || !e.item) return;").Append(Environment.NewLine);
                // c_popRuleSelection and c_popActionMenu are client instance names that the script
                // refers to directly. A control with another client name would leave them
                // undefined in the browser.
                myStringBuilder.Append(@"                        var popupRuleWindow = c_popRuleSelection;                            ").Append(Environment.NewLine);
                // The handler switches on the clicked item's name. Names other than ldm, source,
                // fixedvalue, function and rule reach the empty default.
                myStringBuilder.Append(@"                        switch (e.item.name) {").Append(Environment.NewLine);
                myStringBuilder.Append(@"                             case 'ldm': { ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                // AppendFormat puts 0 into {0} and the task editor's client name into {1}. The
                // editor's text is therefore read on the client at click time and sent as colText.
                myStringBuilder.AppendFormat(@"                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=attribute&proc=MAP&coltype=ldm&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP';", 0, bteRuleTask.ClientInstanceName).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleAttributeSelection.aspx?' + str); ").Append(Environment.NewLine);
                // Each item sets its own popup size before showing it. The ldm and source items
                // differ only in width and in coltype.
                myStringBuilder.Append(@"                                    popupRuleWindow.SetSize(800,590); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.Show();                            ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                }").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                break;").Append(Environment.NewLine);
                myStringBuilder.Append(@"                            case 'source': { ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                myStringBuilder.AppendFormat(@"                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=attribute&proc=MAP&coltype=source&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP';", 0, bteRuleTask.ClientInstanceName).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleAttributeSelection.aspx?' + str);").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetSize(850,590);  ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.Show(); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                }").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                break;         ").Append(Environment.NewLine);
                // Fixed values open a separate entry page with rulescope simple and a much smaller
                // popup.
                myStringBuilder.Append(@"                            case 'fixedvalue': { ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                myStringBuilder.AppendFormat(@"                              var str='cvID={0}&colID=&colText=' + {1}.GetText() + '&rulescope=simple&proc=MAP&coltype=fixedvalue&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP';", 0, bteRuleTask.ClientInstanceName).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleFixedValueEntry.aspx?' + str); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetSize(650,190); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.Show(); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                }").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                break;        ").Append(Environment.NewLine);                
                myStringBuilder.Append(@"                            case 'function': { ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                // The function branch reads ruleId through Get, as the rule branch does.
                myStringBuilder.Append(@"                                    var ruleid = typeof hbteRuleTaskData.Get('ruleId')!='undefined'?hbteRuleTaskData.Get('ruleId'):0;").Append(Environment.NewLine);
                // Sends the stored rule id instead of the editor text, with rulescope simple, to
                // the simple rule selector page.
                myStringBuilder.AppendFormat(@"                              var str='cvID={0}&colID=&ruleid='+ruleid+'&rulescope=simple&proc=MAP&coltype=function&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP';", 0, bteRuleTask.ClientInstanceName).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetContentUrl('popSimpleRuleSelector.aspx?' + str);").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetSize(1350,750); ").Append(Environment.NewLine);
                // The rule set label is JavaScript-encoded because it is placed inside a
                // single-quoted script string.
                myStringBuilder.AppendFormat(@"                              var headertxt='Context: Applying Function to Mapping: {0}';", System.Web.HttpUtility.JavaScriptStringEncode(lblMappingRule.Text)).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetHeaderText(headertxt); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.Show();                                                         ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                }").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                break;                         ").Append(Environment.NewLine);                
                myStringBuilder.Append(@"                            case 'rule': {").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    c_popActionMenu.Hide();").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    var ruleId = typeof hbteRuleTaskData.Get('ruleId')!='undefined'?hbteRuleTaskData.Get('ruleId'):0;").Append(Environment.NewLine);
                // Only this item adds process Acquisition and subprocess FeedMapping, the same
                // pair LoadMappingRule uses to resolve a rule id from rule text.
                myStringBuilder.AppendFormat(@"                              var str='cvID={0}&colID=&ruleid='+ruleId+'&rulescope=complex&proc=MAP&process=Acquisition&subprocess=FeedMapping&coltype=rule&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_MAP';", 0, bteRuleTask.ClientInstanceName).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetContentUrl('popRuleSelection.aspx?' + str); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetSize(1350,750); ").Append(Environment.NewLine);
                myStringBuilder.AppendFormat(@"                              var headertxt='Context: Applying Rule to Mapping: {0}';", System.Web.HttpUtility.JavaScriptStringEncode(lblMappingRule.Text)).Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.SetHeaderText(headertxt); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                    popupRuleWindow.Show(); ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                }").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                break;                         ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                            default:").Append(Environment.NewLine);
                myStringBuilder.Append(@"                                break;").Append(Environment.NewLine);
                myStringBuilder.Append(@"                        }                                                                                        ").Append(Environment.NewLine);
                myStringBuilder.Append(@"                  }                                                                                        ").Append(Environment.NewLine);

                // Assigned on every Page_Load while the editor is enabled, so the header text in
                // the script follows the label of the current set.
                popActionMenu.ClientSideEvents.ItemClick = myStringBuilder.ToString();
            }
            else
            {
                // When the editor is disabled, no handler is assigned and only a debug line
                // containing the request's query string is logged.
                LoggingManager.Debug("No 'popupName' key found in the Query String. QueryString:" + Request.QueryString);
            }

        }

		/// <summary>
		/// Fills the add/edit rule set popup. reload prepares a new set, defaulting schema and
		/// entity from the focused node. edit fills the form from an existing set and locks schema
		/// and entity. Errors are logged and not rethrown.
		/// </summary>
		protected void cbpNewMappingRuleSet_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
		    try
		    {
                if (string.IsNullOrEmpty(e.Parameter))
                {
                    return;
                }

                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

                if (parameters == null || parameters.Count == 0)
                    return;

                switch (parameters.Keys.FirstOrDefault())
                {
                    case "reload":
                        {
                            // Schemas are bound before any of them is selected, because the
                            // selection below searches the combo's items.
                            LoadAllSchemas();

                            // The focused node decides which schema and entity the new set
                            // defaults to. With no focused node both stay null.
                            var node = tree.FocusedNode;
                            string schemaName = null;
                            Entity entity = null;

                            if (node != null)
                            {
                                // Stays -1 when parsing fails, and in that case the else branches
                                // log the problem instead of using the id.
                                long id = -1;

                                // A level 2 node is a rule set, so its SourceEntityId is read from
                                // the parent node. Other levels carry it themselves.
                                if (node.Level == 2)
                                {
                                    if (node.ParentNode != null && node.ParentNode.GetValue("SourceEntityId") != null &&
                                        long.TryParse(node.ParentNode.GetValue("SourceEntityId").ToString(), out id))
                                    {
                                        entity = MetaDataSvc.Get<Entity>(id);
                                        schemaName = entity.Schema.Name;
                                    }
                                    else
                                    {
                                        LoggingManager.LogGalveVoSystemError(new NullReferenceException("Could not retrieve SourceEntityId"));
                                    }
                                }
                                else
                                {
                                    if (node.GetValue("SourceEntityId") != null &&
                                        long.TryParse(node.GetValue("SourceEntityId").ToString(), out id))
                                    {
                                        entity = MetaDataSvc.Get<Entity>(id);
                                        schemaName = entity.Schema.Name;
                                    }
                                    else
                                    {
                                        LoggingManager.LogGalveVoSystemError(new NullReferenceException("Could not retrieve SourceEntityId"));
                                    }
                                }
                            }

                            // The schema taken from the focused node wins over whatever the schema
                            // combo already shows.
                            if (!string.IsNullOrEmpty(schemaName) || (cbxPopSchema.SelectedItem != null && !string.IsNullOrEmpty(cbxPopSchema.SelectedItem.Text)))
                            {
                                // With no default from the node, the schema text already shown in
                                // the combo is used to list its entities.
                                lbPopEntity.DataSource = Helper.GetEntities(MetaDataSvc, string.IsNullOrEmpty(schemaName) ? cbxPopSchema.SelectedItem.Text : schemaName, true, false);
                                lbPopEntity.DataBind();

                                if (!string.IsNullOrEmpty(schemaName))
                                {
                                    // FindByText returns null when the schema is not in the combo.
                                    // That leaves the combo with no selection and skips loading
                                    // scopes below.
                                    cbxPopSchema.SelectedItem = cbxPopSchema.Items.FindByText(schemaName);
                                }

                                if (lbPopEntity.Items.Count > 0 && entity != null)
                                {
                                    // The entity is matched here by the full entity's EntityID,
                                    // whereas the edit branch matches by the LightEntity's Id.
                                    lbPopEntity.SelectedItem = lbPopEntity.Items.FindByValue(entity.EntityID);
                                }


                                // Scopes only load once both a schema and an entity are selected.
                                // Otherwise the scope combo keeps the items it already had.
                                if (cbxPopSchema.SelectedItem != null &&
                                    lbPopEntity.SelectedItem != null)
                                {
                                    // Scopes are keyed by "schema.entity" using the display texts,
                                    // for example "S.E".
                                    LoadScopes(cbxPopSchema.SelectedItem.Text + "." + lbPopEntity.SelectedItem.Text);
                                }
                            }

                            // A new set starts with the active box ticked.
                            chkActivePopupNewSet.Checked = true;
                        }

                        break;
                    case "edit":
                        {
                            string id = parameters["edit"];

                            //get the selected node
                            TreeListNode node1 = tree.FindNodeByKeyValue(id);
                            EnsureNode(node1);

                            // The as cast leaves ruleSet null for a node that is not a rule set,
                            // such as a group node. That case is logged and ends the callback.
                            var ruleSet = node1.DataItem as MappingRuleSet;
                            if (ruleSet == null)
                            {
                                LoggingManager.LogGalveVoSystemError("ruleSet is null.", new NullReferenceException());
                                return;
                            }

                            LoadAllSchemas();

                            txtMappingSetName.Text = ruleSet.RuleSetName;
                            // EntityList is loaded once per request, on first need.
                            if (EntityList == null ||
                                EntityList.Count == 0 )
                            {
                                 // EntityList has to contain the set's source entity, because its
                                 // schema supplies the schema combo value and its schema name
                                 // supplies the entity list.
                                 EntityList = AttributePicker.GetEntityList(MetaDataSvc, false);
                            }
                            var entity = EntityList.FirstOrDefault(f => f.Id == ruleSet.SourceEntityId);
                            // The schema is matched by id as text, so the combo's item values must
                            // be schema ids in their ToString form.
                            cbxPopSchema.SelectedItem = cbxPopSchema.Items.FindByValue(entity.Schema.Id.ToString());
                            
                            if (cbxPopSchema.SelectedItem != null &&
                                !string.IsNullOrEmpty(cbxPopSchema.SelectedItem.Text))
                            {
                                // Unlike the reload branch, this overload takes no service
                                // argument and passes true as the last flag.
                                lbPopEntity.DataSource = Helper.GetEntities(entity.Schema.Name, true, true);
                                lbPopEntity.DataBind();

                                if (lbPopEntity.Items.Count > 0)
                                {
                                    lbPopEntity.SelectedItem = lbPopEntity.Items.FindByValue(entity.Id);
                                }


                                if (cbxPopSchema.SelectedItem != null &&
                                    lbPopEntity.SelectedItem != null)
                                {
                                    // The scope key is built from the entity's internal schema and
                                    // entity names, where the reload branch uses the display texts
                                    // of the selected items.
                                    LoadScopes(entity.Schema.Name + "." + entity.Name);

                                    // If the set's saved scope is not in the list, the first scope
                                    // is selected instead.
                                    if (cboMSScope.Items.Count > 0)
                                    {
                                        cboMSScope.SelectedItem = cboMSScope.Items.FindByValue(ruleSet.ScopeId);
                                        if (cboMSScope.SelectedItem == null)
                                        {
                                            cboMSScope.SelectedIndex = 0;
                                        }
                                    }
                                }
                            }

                            // The active box shows the stored Enabled flag, and the edit branch of
                            // cbpMappingSets_CallBack compares against it to decide whether
                            // anything changed.
                            chkActivePopupNewSet.Checked = ruleSet.Enabled;

                            // Schema and entity cannot change when editing a set. Only name, scope
                            // and enabled state can.
                            cbxPopSchema.ClientEnabled = false;
                            lbPopEntity.ClientEnabled = false;

                            btnAddNewSet.Visible = false;
                            btnEditSet.Visible = true;
                            // The set id is handed to the client on the edit button so the save
                            // callback knows which set to update.
                            if (btnEditSet.JSProperties.ContainsKey("cpSetId"))
                            {
                                btnEditSet.JSProperties["cpSetId"] = ruleSet.RuleSetId;
                            }
                            else
                            {
                                btnEditSet.JSProperties.Add("cpSetId", ruleSet.RuleSetId);
                            }

                        }

                        break;
                }
		    }
		    catch (Exception e1)
		    {
		    	LoggingManager.LogGalveVoSystemError(e1);
		    }
		}

        /// <summary>
        /// A rule counts as a task only when it is complex and has non-empty rule text.
        /// </summary>
        public static bool IsTask(MappingRule mappingRule)
        {
            if (mappingRule == null)
                return false;

            // Example: a Complex rule whose ComplexRule.Text is empty returns false, as does any
            // rule whose RuleMapIs is not Complex. LoadMappingRule applies the same test before it
            // fills the task editor.
            if (mappingRule.RuleMapIs == MappingRule.MapDescription.Complex
                && mappingRule.ComplexRule != null
                && !string.IsNullOrEmpty(mappingRule.ComplexRule.Text))
            {
                return true;
            }

            return false;
        }

	    /// <summary>
	    /// Loads the right-hand panel for a rule set: buttons, groups, destination entities, source
	    /// attributes, the restored destination, the rule grid and the header. A null set shows the
	    /// no-data view. Exceptions are logged and swallowed.
	    /// </summary>
	    private void LoadContent(MappingRuleSet ruleSet)
		{
		    try
                {
                    // With a set, the data view is shown and every part of it is rebuilt. The else
                    // branch only switches to the no-data view.
                    if (ruleSet != null)
                    {
		            SetViewContentVisibility(true, _activeMappingRule);

                    if (EntityList == null ||
                        EntityList.Count == 0)
                    {
                        // Loaded at most once per request. Later calls in the same request reuse
                        // the filled list.
                        EntityList = AttributePicker.GetEntityList(MetaDataSvc, false);
                    }

                    // The set's source entity must be in EntityList. Otherwise entity.Id throws,
                    // and the exception is logged by the catch below.
                    var entity = EntityList.AsParallel().FirstOrDefault(f => f.Id == ruleSet.SourceEntityId);
                    
                    // The Add button follows the full entity's Enabled flag. A null from Get
                    // leaves the value that SetViewContentVisibility gave it.
                    var ss = MetaDataSvc.Get<Entity>(entity.Id);
                    if (ss != null)
                    {
                        SetMappingRuleButtonEnabled("btnAddNew", ss.Enabled);
                    }

		            // Groups and LDM destination entities are rebound on each load, so their
		            // combos have items before any saved selection is restored into them.
		            LoadAllGroups(null);
				    LoadLdmEntities();

                    // The source picker always shows the attributes of the set's source entity,
                    // whichever rule is loaded.
                    LoadAttributes(srcAttributePicker, ruleSet.SourceEntityId, AttributePicker.AttributeTypeEnum.Source);

                    // The destination entity chosen earlier is restored from session, so its
                    // attribute list survives postbacks.
                    if (_destinationEntity != null)
                    {
                        cboDestinationEntity.SelectedItem = cboDestinationEntity.Items.FindByValue(_destinationEntity.Id);
                        LoadAttributes(ldmAttributePicker, _destinationEntity.Id, AttributePicker.AttributeTypeEnum.Ldm);
                    }

                    // The grid rows and the session copy the grid binds to are replaced with this
                    // set's rules.
                    LoadRuleGrid(ruleSet.RuleSetId);

                    txtSourceEntity.Text = string.Format("{0}.{1}",
                         entity.Schema.Label,
                         entity.Label);
                }
            	else
		            {
		                SetViewContentVisibility(false, _activeMappingRule);
		            }

                    // Runs for a null set as well. In that case LoadHeader returns at once.
                    LoadHeader(ruleSet);
		        }
		    catch (Exception exc)
		    {
		    	LoggingManager.LogGalveVoSystemError(exc);
		    }
		}

        /// <summary>
        /// Expects "schema.x.entity.attribute". Part 1 is ignored and the entity is matched on
        /// parts 0 and 2. Example: "s.source.e.a" looks up attribute a of entity e in schema s. Any
        /// other number of parts returns null.
        /// </summary>
        public LightAttribute GetAttributeFromFourPartName(string fullAttributeName)
        {
            LightAttribute attribute = null;

            if (fullAttributeName == null)
            {
                return attribute;
            }

            // Split keeps empty parts, so "s..e.a" still has four parts and is looked up as entity
            // e in schema s. An attribute name containing a dot gives more than four parts and
            // returns null.
            var parts = fullAttributeName.Split('.');

            string attributeName;

            LightEntity entity;

            if (parts.Length == 4)
            {
                // Uses the backing field directly and fills it on first need, the same way
                // EntityList is filled in other methods.
                if (_entityList == null || _entityList.Count == 0)
                {
                    _entityList = AttributePicker.GetEntityList(MetaDataSvc, false);
                }

                var schemaName = parts[0];
                var entityName = parts[2];
                
                attributeName = parts[3];
                // String == is an ordinal, case-sensitive comparison, so "S" and "s" are different
                // schemas here. The first match in list order wins.
                entity = _entityList.FirstOrDefault(f => f.Schema.Name == schemaName && f.Name == entityName);

                if (entity == null)
                {
                    return attribute;
                }

                // The attribute is resolved against the service's full entity, so the result can
                // be null even when the entity matched.
                attribute = GetAttribute(entity, attributeName);
            }

            return attribute;
        }

        /// <summary>
        /// Expects "schema.entity.attribute". Any other number of parts returns null.
        /// </summary>
        public LightAttribute GetAttributeFromThreePartName(string fullAttributeName)
        {
            LightAttribute attribute = null;

            if (fullAttributeName == null)
            {
                return attribute;
            }

            var parts = fullAttributeName.Split('.');

            string attributeName;

            LightEntity entity;

            // Example: "S.E.a" looks up attribute a of entity E in schema S. A four-part name such
            // as "S.x.E.a" returns null here.
            if (parts.Length == 3)
            {
                if (_entityList == null || _entityList.Count == 0)
                {
                    _entityList = AttributePicker.GetEntityList(MetaDataSvc, false);
                }

                var schemaName = parts[0];
                var entityName = parts[1];

                attributeName = parts[2];
                // Matching uses the same ordinal comparison on internal names as the four-part
                // version.
                entity = _entityList.FirstOrDefault(f => f.Schema.Name == schemaName && f.Name == entityName);

                if (entity == null)
                {
                    return attribute;
                }

                attribute = GetAttribute(entity, attributeName);
            }

            return attribute;
        }

		/// <summary>
		/// Matches on the exact attribute name from the service's full entity. It returns null when
		/// none matches, and copies the entity and schema ids and labels into a detached
		/// LightEntity.
		/// </summary>
		private LightAttribute GetAttribute(LightEntity entity, string attributeName)
        {
            LightAttribute attribute = null;

            if (entity == null)
            {
                return attribute;
            }

            // The first attribute whose AttributeName equals the name exactly is returned. The new
            // LightEntity and LightSchema copy their values from the entity passed in, not from
            // the service's result.
            attribute = MetaDataSvc
                .Get<Entity>(entity.Id)
                .Attributes
                .Where(a => a.AttributeName == attributeName)
                .Select(s => new LightAttribute
                    {
                        Id = s.AttributeID,
                        Name = s.AttributeName,
                        Label = s.AttributeLabel,
                        EntityObject = new LightEntity
                            {
                                Id = entity.Id,
                                Name = entity.Name,
                                Label = entity.Label,
                                Schema = new LightSchema
                                    {
                                        Id = entity.Schema.Id,
                                        Name = entity.Schema.Name,
                                        Label = entity.Schema.Label
                                    }
                            }
                    }).FirstOrDefault();
            
            return attribute;
        }


        /// <summary>
        /// Uses the same four-part layout as GetAttributeFromFourPartName and returns only the
        /// entity.
        /// </summary>
        public LightEntity GetEntityFromAttributeFourPartName(string fullAttributeName)
        {
            //attributeName = "tpa_t001.pca_t002.pid_easy_0002.capbyte"
            //we want to take the "pid_easy_002" and return the entity for this

            LightEntity entity = null;

            if (fullAttributeName == null)
            {
                return entity;
            }

            var parts = fullAttributeName.Split('.');

            // Same parsing and lookup as GetAttributeFromFourPartName, with the attribute part
            // ignored. The result is null when no entity has that schema and entity name.
            if (parts.Length == 4)
            {
                if (_entityList == null || _entityList.Count == 0)
                {
                    _entityList = AttributePicker.GetEntityList(MetaDataSvc, false);
                }

                var schemaName = parts[0];
                var entityName = parts[2];

                entity = _entityList.FirstOrDefault(f => f.Schema.Name == schemaName && f.Name == entityName);
            }

            return entity;
        }

        /// <summary>
        /// The header shows " (disabled)" after the set name for disabled sets. Scope stays "None"
        /// when ScopeId is 0, and is left "None" when the tag lookup returns no tag.
        /// </summary>
        private void LoadHeader(MappingRuleSet ruleSet)
		{
            if (ruleSet == null)
            {
                return;
            }

            // Read through MetaDataSvc.Objects. The entity supplies the schema name and the entity
            // label shown below.
            var sourceEntity = MetaDataSvc.Objects.Get<Entity>(ruleSet.SourceEntityId);

            lblMappingId.Text = "Mapping Id: " + ruleSet.RuleSetId;
            // The schema line shows the internal schema name, while the entity line shows
            // EntityLabel.
            lblSchema.Text = "Schema: " + sourceEntity.Schema.Name;
            lblSchemaEntity.Text = "Schema Entity: " + sourceEntity.EntityLabel;

            // Example: a disabled set named M shows "Mapping Rule Set: M" followed by spaces and
            // "(disabled)". An enabled set shows only its name.
            lblMappingRule.Text = "Mapping Rule Set: " + (ruleSet.Enabled?ruleSet.RuleSetName: ruleSet.RuleSetName + "     (disabled)");
			lblScope.Text = "Scope: None";

			if (ruleSet.ScopeId != 0)
			{
				var h = new TaggerTagTypesManager();
				var req = new GetTagByIdRequest { TagId = ruleSet.ScopeId };
				// The scope id is resolved to a tag through a new TaggerTagTypesManager on each
				// header load.
				GetTagByIdResponse resp = h.GetTagById(req);
				Tag tag = resp.Tag;
					
				if (tag != null)
				{
					// The tag label replaces the whole text, so a found scope shows without the
					// "Scope: " prefix.
					lblScope.Text = resp.Tag.Label;
				}
			}
		}


	    /// <summary>
	    /// A null rule leaves the rule panel as recorded in session and disables Save, Clear and
	    /// Remove. A loaded rule sets every toolbar button and the rule panel together.
	    /// </summary>
	    protected void SetViewContentVisibility(bool isVisible, TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRule mappingRule)
		{
			// The two divs are exclusive. Only one of the data content and the no-data content is
			// visible.
			dataContentDiv.Visible = isVisible;
			noDataContentDiv.Visible = !isVisible;

            // Add follows isVisible in both branches. Callers then narrow it to the source
            // entity's Enabled flag where needed.
            SetMappingRuleButtonEnabled("btnAddNew", isVisible);
            if (mappingRule == null)
            {
                // With no value in session, the panel keeps whatever Enabled state it already has.
                if (Session[IsRulePanelActiveKey] != null)
                {
                    pnlRule.Enabled = (bool)Session[IsRulePanelActiveKey];
                }

                SetMappingRuleButtonEnabled("btnSave", false);
                SetMappingRuleButtonEnabled("btnClear", false);
                SetMappingRuleButtonEnabled("btnRemove", false);
            }
            else
            {
                // This branch also writes IsRulePanelActiveKey through
                // SetAllMappingRuleButtonsEnabled, so loading a rule records the panel as active.
                SetAllMappingRuleButtonsEnabled(isVisible);
            }

		}

	    void LoadAllSchemas()
		{
		    var items = Helper.GetSourceSchemas();

			// A null result binds an empty list instead of null.
			cbxPopSchema.DataSource = items ?? new List<IdNameLabel>();
			cbxPopSchema.DataBind();
		}

		void LoadLdmEntities()
		{
			// Destination entities always come from the "LDM" schema, with both flags false,
			// unlike the source entity lists built for the popup.
			cboDestinationEntity.DataSource = Helper.GetEntities("LDM", false, false);
			cboDestinationEntity.DataBind();
		}

		/// <summary>
		/// Passing a list avoids a second fetch when the caller already has fresh groups.
		/// </summary>
		void LoadAllGroups(List<MappingRuleGroup> ruleGroups)
		{
            if (ruleGroups == null)
                ruleGroups = new List<MappingRuleGroup>(Helper.GetMappingRuleGroups());
            
            cboRuleGroups.DataSource = ruleGroups;
            cboRuleGroups.DataBind();
		}

        void LoadScopes(string entityName)
        {
            // The key passed in is a dotted "schema.entity" name. Both popup branches and
            // cboMSScope_Callback supply it in that form.
            cboMSScope.DataSource = Helper.GetScopes(entityName);
            cboMSScope.DataBind();
        }

		/// <summary>
		/// Load the field mapping rules for a ruleSetId
		/// </summary>
		/// <param name="ruleSetId"></param>
		private void LoadRuleGrid(long ruleSetId)
        {
            // The grid pulls its rows from this session key in MapDtlGv_BeforePerformDataSelect,
            // so it has to be set before DataBind.
            Session["grdMappingSource"] = Helper.GetRulesByRuleSetId(ruleSetId);

            // DataBind makes the grid raise MapDtlGv_BeforePerformDataSelect, which picks up the
            // list stored just above.
            MapDtlGv.DataBind();
		}

		/// <summary>
		/// The grid key is VersionId, but rules are loaded by MasterRuleId. The rule is fetched
		/// again only when the selection names a different rule.
		/// </summary>
		private void MapDtlGvSelectionChanged()
		{
            // Only the first selected row is used, even when several rows are selected.
            var selectedRuleSetId = MapDtlGv.GetSelectedFieldValues("VersionId");

            if (selectedRuleSetId.Count > 0)
            {

                // The selected key is unboxed to int, so VersionId values must be ints. The row's
                // MasterRuleId is then read by that key and converted.
                int mappingId = Convert.ToInt32(MapDtlGv.GetRowValuesByKeyValue((int)selectedRuleSetId[0], new string[] { "MasterRuleId" }).ToString());
                // Example: with a rule of Id 7 active and a row whose MasterRuleId is 7, nothing
                // is fetched and the active rule is reused.
                if (_activeMappingRule == null || _activeMappingRule.Id != mappingId)
                {
                    _activeMappingRule = Helper.GetMappingRuleByMasterRuleId(mappingId);
                    Session[ActiveMappingRuleKey] = _activeMappingRule;
                }

                // The form is refreshed even when the rule was not fetched again.
                LoadMappingRule(_activeMappingRule);
            }
		}

        /// <summary>
        /// Deletes every selected row by MasterRuleId. The grid is reloaded even when nothing was
        /// selected.
        /// </summary>
        private void DeleteMappings(long ruleSetId)
		{
            var selectedRuleSetId = MapDtlGv.GetSelectedFieldValues("MasterRuleId");

            if (selectedRuleSetId.Count > 0)
            {
                // Each id is unboxed to int, so MasterRuleId values must be ints. Every delete
                // runs before the single grid reload.
                foreach (var id in selectedRuleSetId)
                {
                    Helper.DeleteMapById((int)id);
                }
            }

			LoadRuleGrid(ruleSetId);
		}

		/// <summary>
		/// Returns the MasterRuleId of the first selected row, or null when nothing is selected or
		/// the value is not an int.
		/// </summary>
		private int? GetRuleId()
		{
		    var selectedKeyValue = MapDtlGv.GetSelectedFieldValues("VersionId");

            if (selectedKeyValue.Count > 0)
            {

                // The row is found by its VersionId key, and only its MasterRuleId field is read.
                string id = MapDtlGv.GetRowValuesByKeyValue((int)selectedKeyValue[0], new string[] { "MasterRuleId" }).ToString();

                if (string.IsNullOrEmpty(id))
                {
                    return null;
                }

                int ruleId = 0;
                // Example: "42" returns 42. A value that does not parse returns null.
                if (int.TryParse(id, out ruleId))
                {
                    return ruleId;
                }

                return null;
            }

		    return null;
		}

        /// <summary>
        /// Writes the form into a rule of the given set. An empty task box means a direct
        /// attribute-to-attribute map. Otherwise it is a complex map using the rule's ComplexRule.
        /// Validation failures set lblValidation and return without saving.
        /// </summary>
        private void SaveFormToRuleSet(MappingRuleSet ruleSet, MappingRule mappingRule)
        {
            try
            {
                // A null set is only logged. Nothing is saved and no validation message is shown.
                if (ruleSet == null)
                {
                    LoggingManager.LogGalveVoSystemError("Current mapping rule set is null.", new NullReferenceException());
                    return;
                }
                // rt receives the rule that the helper creates or updates. Its Id is what gets
                // linked to the set and to the group.
                MappingRule rt = null;
                if (mappingRule == null)
                {
                    // A null rule means a new mapping, so an empty MappingRule is passed to the
                    // helper.
                    mappingRule = new MappingRule();
                }

                // IsValid reflects the combo's validation state. On failure the message is shown
                // and nothing is written.
                if (!cboDestinationEntity.IsValid)
                {
                    lblValidation.Text = "Please select a destination entity.";
                    return;
                }
                // The combo value is unboxed to long, so the item values must be longs.
                var destinationEntityId = (long)cboDestinationEntity.Value;
                // EntityList is not loaded here. It relies on LoadContent having filled it during
                // this request's Page_Load.
                var destinationEntity = EntityList.FirstOrDefault(f => f.Id == destinationEntityId);
                if (destinationEntity == null)
                {
                    LoggingManager.LogGalveVoSystemError("Destionation entity is null.", new NullReferenceException());
                    return;
                }

                // Validation stops at the first empty field, so only one message shows at a time.
                if (!ldmAttributePicker.GridLookup.IsValid)
                {
                    lblValidation.Text = "Please select a destination attribute.";
                    return;
                }

                // The destination attribute is resolved by the id selected in the LDM picker,
                // within the chosen destination entity.
                var ldmAttr = AttributePicker.GetAttributeById(destinationEntity, (long)ldmAttributePicker.GridLookup.Value, MetaDataSvc, EntityList);
                // The source entity is the set's own SourceEntityId. The source entity text shown
                // in the form is not read.
                var source = EntityList.FirstOrDefault(f => f.Id == ruleSet.SourceEntityId);
                if (string.IsNullOrEmpty(bteRuleTask.Text))
                {
                    // A source attribute is only required for a direct map. With task text, the
                    // source picker is not checked.
                    if (!srcAttributePicker.GridLookup.IsValid)
                    {
                        lblValidation.Text = "Please select a source attribute.";
                        return;
                    }
                    LightAttribute srcAttr = AttributePicker.GetAttributeById(source,
                                                                                      (long)srcAttributePicker.GridLookup.Value,
                                                                                      MetaDataSvc, EntityList);
                    // The group name is passed here as the combo's text, apart from the group link
                    // made further down.
                    rt = Helper.CreateOrUpdateMapDirect(ruleSet, mappingRule, ldmAttr, srcAttr, cboRuleGroups.Text);

                    // A rule with no base rule or with Id <= 0 is treated as new, and only then
                    // linked to the set. This keeps an edited rule from being linked twice.
                    if (mappingRule.BaseRule == null || mappingRule.Id <= 0)
                    {
                        Helper.AddRuleToRuleSet(rt.Id, (int)ruleSet.RuleSetId);
                    }
                }
                else
                {
                    // The complex rule comes from the active rule, which
                    // cbpComplexRuleDataHelper_Callback stores in session when a function or a
                    // rule is picked.
                    rt = Helper.CreateOrUpdateMapComplex(ruleSet, mappingRule,
                                                         source, ldmAttr, mappingRule.ComplexRule,
                                                         cboRuleGroups.Text);

                    if (mappingRule.BaseRule == null || mappingRule.Id <= 0)
                    {
                        Helper.AddRuleToRuleSet(rt.Id, (int)ruleSet.RuleSetId);
                    }
                }

                // Group 0 is used when the group box is ticked but no group is selected.
                if (cbRuleGroup.Checked)
                {
                    // Example: with the second item selected and its value "7", the rule is added
                    // to group 7.
                    Helper.AddRuleToRuleGroup(cboRuleGroups.SelectedIndex > -1 ? int.Parse(cboRuleGroups.Items[cboRuleGroups.SelectedIndex].Value.ToString()) : 0, rt.Id);
                }

                LoadRuleGrid(ruleSet.RuleSetId);
                // Clearing after the grid reload drops the saved rule from the field and from
                // session, so the next request starts with no rule loaded.
                ClearMappingRule();
                // After a save the rule panel is recorded as inactive, so the next load keeps it
                // disabled until New is chosen.
                Session[IsRulePanelActiveKey] = false;
                // _activeMappingRule is null after the clear, so Save, Clear and Remove end up
                // disabled and the panel follows the false just stored.
                SetViewContentVisibility(true, _activeMappingRule);

                MapDtlGv.Selection.UnselectAll();
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the callback completes and the client
                // receives no error.
                LoggingManager.LogGalveVoSystemError(e);
            }
        }
	    
        /// <summary>
        /// Name-based save path. It builds dotted names from the focused tree node's schema and
        /// entity rather than from ids.
        /// </summary>
        private bool Save(TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRule mappingRule)
		{
            try
            {
                // Clears any message left by an earlier attempt before validating.
                lblValidation.Text = "";

                // No selected grid row means a new mapping, which is linked to the set after it is
                // created.
                var ruleId = GetRuleId();
                var ruleSetId = GetSelectedRuleSetId();
                bool isNewMapping = false;
                if (!ruleId.HasValue)
                {
                    isNewMapping = true;
                }

                // -1 when no node is focused. That value is then passed on to the name helper.
                var sourceEntityId = GetSelectedSourceEntityId();


                // retrieve selected destination entity
                if (!(cboDestinationEntity).IsValid)
                {
                    lblValidation.Text = "Please select a destination entity.";
                    return false;
                }
                // The combo value is unboxed to long.
                var destinationEntityId = (long)cboDestinationEntity.Value;


                // retrieve selected source attribute
                string sourceAttributeName = "";

                // The full name is built from the source entity id and the text shown in the
                // picker, not from a selected key.
                if (!string.IsNullOrEmpty(srcAttributePicker.GridLookup.Text))
                {
                    sourceAttributeName = MetadataHelper.GetFullAttributeName(sourceEntityId, srcAttributePicker.GridLookup.Text);
                }
                else if (string.IsNullOrEmpty(bteRuleTask.Text))
                {
                    lblValidation.Text = "Please select a source attribute.";
                    return false;
                }

                if (string.IsNullOrEmpty(ldmAttributePicker.GridLookup.Text))
                {
                    lblValidation.Text = "Please select a destination attribute.";
                    return false;
                }
                // The destination name is built the same way, from the destination entity and the
                // LDM picker's text.
                var destinationAttributeName = MetadataHelper.GetFullAttributeName(destinationEntityId, ldmAttributePicker.GridLookup.Text);

                // targetAttributes comes from the source name and sourceAttributes from the
                // destination name, and the format strings below index them that way. For an empty
                // source name Split gives one empty part, and that array is only read in the
                // direct branch after the name has been checked.
                var targetAttributes = sourceAttributeName.Split('.');
                if (destinationAttributeName == null)
                {
                    lblValidation.Text = "Please select a destination attribute.";
                    return false;
                }
                var sourceAttributes = destinationAttributeName.Split('.');
                // The focused node's RuleSetName is passed to the helper as the group label.
                var ruleSetgroupLabel = ((TreeListNode)this.tree.FocusedNode).GetValue("RuleSetName").ToString();
                if (string.IsNullOrEmpty(bteRuleTask.Text))
                {
                    if (string.IsNullOrEmpty(sourceAttributeName))
                    {
                        lblValidation.Text = "Please select a source attribute.";
                        return false;
                    }
                    if (!ValidateSource(sourceAttributeName) || !ValidateDestination(destinationAttributeName))
                    {
                        return false;
                    }
                    // The destination name follows the layout GetAttributeFromFourPartName reads
                    // back. Example: destination "L.E.a" and source schema "S" give "L.S.E.a".
                    var destinationThreePartName = string.Format("{0}.{1}.{2}.{3}", sourceAttributes[0], targetAttributes[0], sourceAttributes[1], sourceAttributes[2]);
                    // Example: source "S.E.a" gives "S.source.E.a".
                    var sourceThreePartName = String.Format("{0}.source.{1}.{2}", targetAttributes[0], targetAttributes[1], targetAttributes[2]);
                    // ruleId is null for a new mapping. The returned MasterRuleId is what the
                    // later steps use.
                    MappingRuleUI rt = Helper.CreateOrUpdateMapDirect(ruleId, destinationThreePartName, sourceThreePartName, cboRuleGroups.Text, ruleSetgroupLabel);
                    if (isNewMapping)
                    {
                        Helper.AddRuleToRuleSet(rt.MasterRuleId, (int)ruleSetId);
                    }

                    // txtRuleId carries the id on to the group step below.
                    txtRuleId.Text = rt.MasterRuleId.ToString();
                }
                else
                {
                    var focusedRuleSet = (MappingRuleSet)this.tree.FocusedNode.DataItem;
                    var sourceEntity = MetaDataSvc.Objects.Get<Entity>(focusedRuleSet.SourceEntityId);
                    // Example: source entity E in schema S gives "S.source.E".
                    var sourceThreePartName = string.Format("{0}.source.{1}", sourceEntity.Schema.Name, sourceEntity.Name);
                    // Example: destination "L.D.a" with source schema S gives "L.S.D.a".
                    var transformedDestinationThreePartName = string.Format("{0}.{1}.{2}.{3}", sourceAttributes[0], sourceEntity.Schema.Name, sourceAttributes[1], sourceAttributes[2]);
                    int myRuleId = 0;
                    // A rule id picked in the popup takes precedence over the id of the selected
                    // grid row.
                    if (hbteRuleTaskData.Contains("ruleId"))
                    {
                        int.TryParse(hbteRuleTaskData.Get("ruleId").ToString(), out myRuleId);
                    }
                    else
                    {
                        myRuleId = ruleId == null ? 0 : ruleId.Value;
                    }
                    RuleEntry myRuleEntry = null;
                    // Without a rulescope entry, no rule entry is built and null is passed to the
                    // helper.
                    if (hbteRuleTaskData.Contains("rulescope"))
                    {
                        myRuleEntry = GetRuleEntry(myRuleId, hbteRuleTaskData.Get("rulescope").ToString());
                    }
                    MappingRuleUI rt = Helper.CreateOrUpdateMapComplex(ruleId, transformedDestinationThreePartName, myRuleEntry
                                                                        , sourceThreePartName, cboRuleGroups.Text
                                                                        , ruleSetgroupLabel);
                    if (isNewMapping)
                    {
                        Helper.AddRuleToRuleSet(rt.MasterRuleId, (int)ruleSetId);
                    }

                    txtRuleId.Text = rt.MasterRuleId.ToString();

                }

                if (cbRuleGroup.Checked)
                {
                    // The rule id is parsed from txtRuleId, which both branches set just above.
                    Helper.AddRuleToRuleGroup(cboRuleGroups.SelectedIndex > -1 ? int.Parse(cboRuleGroups.Items[cboRuleGroups.SelectedIndex].Value.ToString()) : 0, int.Parse(txtRuleId.Text));
                }

                // -1 means no node was focused, and then the grid is not reloaded.
                if (ruleSetId != -1)
                {
                    LoadRuleGrid(ruleSetId);
                }

                ClearMappingRule();
                MapDtlGv.Selection.UnselectAll();

                return true;
            }
            catch (Exception exc)
            {
                // Errors are logged and then rethrown to the caller.
                LoggingManager.LogGalveVoSystemError(exc);
                throw exc;
            }
		}

        /// <summary>
        /// "simple" returns the rule entry stored in the session. Any other scope loads the logic
        /// rule by alternate id and wraps it as a SubRule entry.
        /// </summary>
        private TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry GetRuleEntry(int myRuleId, string ruleScope)
        {
            if (ruleScope == "simple")
            {
                // For "simple" the id is not used. The entry comes from SessionCommon.
                return SessionCommon.SimpleRuleEntry;
            }
            else // complex rule logic
            {
                // A new LogicEngineAdmin is created on the default connection string for each
                // lookup.
                var ruleEngine = new LogicEngineAdmin(TALLENEX.TM.Framework.DDL.DDLService.GetDefaultConnectionString());
                TALLENEX.GalveVo.Framework.LogicEngine.LogicRule rule = ruleEngine.GetRuleByAlternateId(myRuleId);
                return GetRuleEntry(rule, ruleScope);
            }
        }

        private TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry GetRuleEntry(TALLENEX.GalveVo.Framework.LogicEngine.LogicRule logicRule, string ruleScope)
        {
            // The logic rule is wrapped in a ConditionalRule, and its AlternateId and BaseRule
            // label become the entry's id and text.
            var logicRule1 = new TALLENEX.GalveVo.Framework.LogicEngine.ConditionalRule(logicRule);
            // The entry type is SubRule for every rule passed to this overload.
            return new TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry
            {
                RuleId = logicRule1.AlternateId,
                Text = logicRule1.BaseRule.Label,
                Type = TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes.ParameterType.SubRule
            };
        }

		#region Tree methods

		void LoadLhsTreeContent(ASPxTreeList visTree)
		{
            // Comes from the session cache when present, and from the helper otherwise.
            var ruleSetRuleGroups = GetMappingRuleSetCache();

            visTree.DataSource = ruleSetRuleGroups;
            visTree.DataBind();
            // On a first load, or on a non-postback request, the first rule set is selected
            // automatically. On later postbacks the tree selection is cleared, and the session's
            // active set is used instead.
            if (visTree.Nodes == null || (IsPostBack && !_isFirstTime))
			{
                // Clearing the tree selection leaves ActiveMappingSetKey untouched, so the right
                // panel still follows the session.
                visTree.UnselectAll();
                } 
            else
			{
                LoadFirstNode(visTree);
            }
        }
		
        /// <summary>
        /// Selects the first child of the first visible node that has children, loads it when it is
        /// a rule set, and queues a client-side cancel callback so the form panel starts in its
        /// cleared state.
        /// </summary>
        private void LoadFirstNode(ASPxTreeList navTree)
		{
            // Group nodes are the visible nodes that have children. A group with no sets is
            // skipped.
            TreeListNode firstNode = navTree.GetVisibleNodes().Where(node => node.HasChildren).FirstOrDefault();

			if (firstNode == null)
			{
				return;
			}

            // Expanding the group makes its first set visible in the tree.
            firstNode.Expanded = true;

            if (firstNode.HasChildren)
			{
                TreeListNode nextNode = firstNode.ChildNodes.Cast<TreeListNode>().FirstOrDefault();

                // Everything is unselected first, so only this node ends up selected.
                navTree.UnselectAll();
                nextNode.Selected = true;
                nextNode.Focus();

                _currentMappingRuleSet = nextNode.DataItem as MappingRuleSet;

                if (_currentMappingRuleSet == null)
                    return;

                if (nextNode.Level == 2)
                {
                    // The set is stored before ClearMappingRule and LoadContent run, so later
                    // requests restore the same set.
                    Session[ActiveMappingSetKey] = _currentMappingRuleSet;
                    ClearMappingRule();
                    LoadContent(_currentMappingRuleSet);
                    // Once the page is ready, the queued script runs the content panel's cancel
                    // action.
                    var script = "$(document).ready(function () { /*$(document).keyup(function (e) { if (e.altKey && (e.which == 78 || e.which == 110)) ContentCbp.PerformCallback('new'); return false; });*/ ContentCbp.PerformCallback('cancel');   });";
                    DynamicScripts.Add(script);
                }
			}
		}

        /// <summary>
        /// Gets the collection of mapping rule sets from the cache.
        /// Implements Caching
        /// </summary>
        /// <returns></returns>
        public List<MappingRuleSet> GetMappingRuleSetCache()
        {
            // Rule sets are cached per session. Setting the key to null forces a reload on the
            // next call.
            List<MappingRuleSet> rules;
            if (Session[RuleSetCollectionKey] != null)
            {
                // The as cast yields null if the key holds another type, and that null is
                // returned.
                rules = Session[RuleSetCollectionKey] as List<MappingRuleSet>;
            }
            else
            {
                // The helper's list is stored as returned. tree_CustomCallback reorders the list
                // it gets from here in place before rebinding.
                rules = Helper.GetAllRuleSets();
                Session[RuleSetCollectionKey] = rules;
            }
            return rules;
        }

        /// <summary>
        /// Adds a mapping rule set to the list of mapping rule sets in the cache collection.
        /// Implements Caching
        /// </summary>
        /// <param name="item"></param>
        public void AddMappingRuleSetCache(MappingRuleSet item)
        {
            // Does nothing until the cache has been filled.
            if (item == null)
            {
                return;
            }
            if (Session[RuleSetCollectionKey] == null)
            {
                return;
            }
            var ruleSets = Session[RuleSetCollectionKey] as List<MappingRuleSet>;
            // The item is appended at the end of the cached list.
            ruleSets.Add(item);
            Session[RuleSetCollectionKey] = ruleSets;
        }

		#endregion              

		protected void cbpRuleMapSetTopBar_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
			// "clear" blanks the header labels. Any other parameter redraws them from the current
			// set.
			if (e.Parameter == "clear")
			{
				lblMappingId.Text = "Mapping Id: ";
				lblSchema.Text = "Schema: ";
				lblSchemaEntity.Text = "Schema Entity: ";
                lblMappingRule.Text = "Mapping Rule Set: ";
				lblScope.Text = "Scope: ";
				return;
			}
				// LoadHeader returns without changes when no set is current.
				LoadHeader(_currentMappingRuleSet);

		}

		protected void lbPopEntity_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                // The LDM schema is queried with the first flag false, and source schemas with it
                // true.
                lbPopEntity.DataSource = Helper.GetEntities(MetaDataSvc, e.Parameter, e.Parameter != "LDM" ? true : false, false); 
                lbPopEntity.DataBind();
            }
		}

		/// <summary>
		/// Has no body. The destination combo gets its items from LoadLdmEntities during
		/// LoadContent.
		/// </summary>
		protected void cboDestinationEntity_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
		}

		protected void cbpEntity_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
			try
			{
				if (!string.IsNullOrEmpty(e.Parameter))
				{
					Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

					if (parameters != null && parameters.Count > 0)
					{
						switch (parameters.Keys.FirstOrDefault())
						{
							case "load":
								{
									long ldmEntityId = -1;
									// The entity id must parse as long. Otherwise nothing changes.
									if (long.TryParse(parameters["load"], out ldmEntityId))
									{
										if (EntityList == null ||
											EntityList.Count == 0)
										{
											EntityList = AttributePicker.GetEntityList(MetaDataSvc, false);
										}

										// An id that is not in EntityList stores null in session,
										// while the attributes are still loaded by that id.
										LightEntity entity = EntityList.FirstOrDefault(f => f.Id == ldmEntityId);

										// The picked destination entity is kept in session so
										// LoadContent can restore it on later requests.
										Session[ActiveDestinationEntityKey] = entity;
										LoadAttributes(ldmAttributePicker, ldmEntityId, AttributePicker.AttributeTypeEnum.Ldm);
									}
								}
								break;
						}
					}
				}
			}
			catch (Exception exc)
			{
				// Logged and rethrown, so the entity callback fails on the client.
				LoggingManager.LogGalveVoSystemError(exc);
				throw exc;
			}
		}

		protected void cbpComplex_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
		}

		protected void cboMSScope_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                // The parameter is the dotted "schema.entity" name that LoadScopes expects.
                LoadScopes(e.Parameter);
            }
		}

        #region cbpMappingRulesGrid callbacks

        protected void cbpMappingRulesGrid_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            if (parameters == null || parameters.Count == 0)
            {
                return;
            }

            var pr = parameters.Keys.FirstOrDefault();
            switch (pr)
            {
                // Both the enable branch and the default branch return without doing anything.
                case "enable":
                    break;
                default:
                    break;
            }
        }

      
        protected void MapDtlGv_OnProcessColumnAutoFilter(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewAutoFilterEventArgs e)
        {
        }
        #endregion 
        protected void Callback_CustomJSProperties(object sender, DevExpress.Web.ASPxClasses.CustomJSPropertiesEventArgs e)
        {

        }
        #region management callback

		protected void cbpMappingSets_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
            if (string.IsNullOrEmpty(e.Parameter)) return;

		    try
		    {
                var parameters = CallbackHelper.GetParameters(e.Parameter);

                if (parameters == null || parameters.Count == 0)
                    return;

                
                switch (parameters.Keys.FirstOrDefault())
                    {
                        // init and delete do nothing here. Sets are deleted through
                        // tree_NodeDeleting.
                        case "init":
                            break;
                        case "delete":
                            break;
                        case "add":
                            // An add needs name, entity and scope. active is read without a key
                            // check, so it must be sent as well.
                            if (parameters.ContainsKey("name") && parameters.ContainsKey("entity") && parameters.ContainsKey("scope"))
                            {
                                var name = parameters["name"];
                                // long.Parse throws on text that is not a number, and the catch
                                // below logs it without rethrowing.
                                var entityId = long.Parse(parameters["entity"]);
                                var scope = long.Parse(parameters["scope"]);

                                bool enabled = false;
                                // bool.TryParse ignores case and surrounding spaces, so "True"
                                // enables the set while any other text leaves it disabled.
                                bool.TryParse(parameters["active"].ToString(), out enabled);

                                // The set returned by the helper becomes the current one and is
                                // stored in session further down.
                                _currentMappingRuleSet = Helper.AddRuleSet(name, entityId, scope, enabled);

                                //refresh the cache
                                Session[RuleSetCollectionKey] = null;

                                // Reading the cache right after nulling it fetches the full list
                                // again, including the new set.
                                tree.DataSource = GetMappingRuleSetCache();
                                tree.DataBind();

                                tree.UnselectAll();

                                //expand group
                                var node = tree.GetVisibleNodes().Where(w => w.Level == 1 && Convert.ToInt64(w.GetValue("RuleSetId")) == entityId);

                                // The query holds the level 1 nodes whose RuleSetId value equals
                                // the entity id passed in, and the first of them is expanded.
                                node.FirstOrDefault().Expanded = true;

                                //select the added mapping
                                node.FirstOrDefault().ChildNodes.Cast<TreeListNode>().Where(w => w.Level == 2 && w.GetValue("RuleSetName").ToString() == name)
                                    .All(a =>
                                            {
                                                // All visits every level 2 child with the new name.
                                                // The lambda returns true, so every match is
                                                // selected and focused.
                                                a.Selected = true;
                                                a.Focus();
                                                return true;
                                            });

                                Session[ActiveMappingSetKey] = _currentMappingRuleSet;
                                // The new set has no rule yet, so any previous rule is dropped.
                                Session[ActiveMappingRuleKey] = null;
                                // cpUpdateMode = 1 signals to the client that the tree was changed
                                // on the server.
                                if (tree.JSProperties.ContainsKey("cpUpdateMode"))
                                {
                                    tree.JSProperties["cpUpdateMode"] = 1;
                                }
                                else
                                {
                                    tree.JSProperties.Add("cpUpdateMode", 1);
                                }
                            }

                            break;
                        case "edit":
                            {
                                // Both a blank value and one that does not parse end the edit
                                // without saving.
                                if (string.IsNullOrEmpty(parameters["edit"]))
                                {
                                    break;
                                }

                                long ruleSetId;
                                if (!long.TryParse(parameters["edit"], out ruleSetId))
                                {
                                    break;
                                }

                                // The set is fetched fresh, so changes are compared with the
                                // stored values and not with the cached tree item.
                                var ruleSet = Helper.GetRuleSetById(ruleSetId);
                                if (ruleSet == null)
                                {
                                    LoggingManager.LogGalveVoSystemError("ruleSet is null.", new NullReferenceException());
                                    return;
                                }

                                // Only fields that actually changed mark the set dirty. A blank
                                // name is never written.
                                var hasChange = false;
                                if (
                                    !string.IsNullOrEmpty(txtMappingSetName.Text.Trim()) &&
                                    txtMappingSetName.Text.Trim() != ruleSet.RuleSetName)
                                {
                                    ruleSet.RuleSetName = txtMappingSetName.Text.Trim();
                                    hasChange = true;
                                }

                                long scope = -1;
                                // Example: a scope value "5" on a set with ScopeId 3 sets ScopeId
                                // to 5. A blank or non-numeric value keeps the stored scope.
                                if (cboMSScope.Value != null && !string.IsNullOrEmpty(cboMSScope.Value.ToString()) &&
                                    long.TryParse(cboMSScope.Value.ToString(), out scope) &&
                                    scope != ruleSet.ScopeId)
                                {
                                    ruleSet.ScopeId = scope;
                                    hasChange = true;
                                }

                                if (ruleSet.Enabled != chkActivePopupNewSet.Checked)
                                {
                                    ruleSet.Enabled = chkActivePopupNewSet.Checked;
                                    hasChange = true;
                                }

                                // When every field matches, nothing is saved and no cache is
                                // cleared.
                                if (hasChange)
                                {
                                    // The SimpleDataAccess wraps the metadata service's connection
                                    // for this save and is disposed when the block ends.
                                    using (var sda = new TALLENEX.TM.Framework.DDL.SimpleDataAccess((System.Data.SqlClient.SqlConnection)MetaDataSvc.DataContext.Connection))
                                    {
                                        if (Helper.SaveRuleSet(ruleSet, sda.Connection))
                                        {
                                            // Both keys are cleared only after a successful save.
                                            // The rule then has to be chosen again and the set
                                            // list is reloaded.
                                            Session[ActiveMappingRuleKey] = null;
                                            Session[RuleSetCollectionKey] = null;

                                            // If the edited set is the open one, the session copy
                                            // is refreshed so the header shows the new values.
                                            if (_currentMappingRuleSet != null && _currentMappingRuleSet.RuleSetId == ruleSet.RuleSetId)
                                            {
                                                Session[ActiveMappingSetKey] = Helper.GetRuleSetById(ruleSetId);
                                            }

                                            if (tree.JSProperties.ContainsKey("cpUpdateMode"))
                                            {
                                                tree.JSProperties["cpUpdateMode"] = 1;
                                            }
                                            else
                                            {
                                                tree.JSProperties.Add("cpUpdateMode", 1);
                                            }
                                            // Rebuilding the tree reads the cache again, so the
                                            // edited name shows at once.
                                            LoadLhsTreeContent(this.tree);
                                        }
                                        else
                                        {
                                            LoggingManager.LogGalveVoSystemError("Mapping Rule Set update failed.", new ArgumentNullException());
                                        }
                                    }
                                }
                            }


                            break;
                    }
		    }
		    catch (Exception e1)
		    {
                LoggingManager
                    .LogGalveVoSystemError(e1);
		    }
		}

	    #endregion

        #region navigation panel callback

		protected void MainCbPnl_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
            Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);

            // Only the presence of a Clear key matters, and its value is ignored. Session keys are
            // not touched.
            if (parameters.ContainsKey("Clear"))
            {
                txtRuleId.Text = "";
                lblValidation.Text = "";
                srcAttributePicker.GridLookup.GridView.Selection.UnselectAll();
                srcAttributePicker.GridLookup.GridView.Selection.UnselectAll();
                MapDtlGv.Selection.UnselectAll();
                MapDtlGv.FocusedRowIndex = -1;
            }
		}

		#endregion

        #region SetMappingRuleButtonEnabled
        /// <summary>
        /// Every toolbar item must host an ASPxButton named like the item, or the cast yields null
        /// and this throws.
        /// </summary>
        private void SetAllMappingRuleButtonsEnabled(bool isEnabled)
        {
            try
            {

                pnlRule.Enabled = isEnabled;
                Session[IsRulePanelActiveKey] = isEnabled;

                var btns = mnuToolbar.Items;

                // All serves as a loop here. The lambda returns true every time, so every item is
                // visited.
                btns.All(a =>
                            {

                                (a.FindControl(a.Name) as ASPxButton).ClientEnabled = isEnabled;
                                return true;
                            });
                            
            }
            catch (Exception e2)
            {

                // Logged and rethrown, so the calling handler fails as well.
                LoggingManager.LogGalveVoSystemError(e2);
                throw e2;
            }
        }

        /// <summary>
        /// The named toolbar item must exist. A missing name makes button null and the call throws.
        /// </summary>
        private void SetMappingRuleButtonEnabled(string btnId, bool isEnabled)
        {
            try
            {

                var btns = mnuToolbar.Items;
                // The toolbar item and the button inside it are both looked up by the same name.
                var button = btns.FirstOrDefault(f => f.Name == btnId);
                var btn = button.FindControl(btnId) as ASPxButton;
                // An item that exists but holds no ASPxButton with that id is skipped.
                if (btn != null)
                {
                    btn.ClientEnabled = isEnabled;
                }

            }
            catch (Exception e2)
            {

                LoggingManager.LogGalveVoSystemError(e2);
                throw e2;
            }

        }
        #endregion 
        #region MapDtlCbPnl_Callback

		protected void MapDtlCbPnl_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
		{
            if (string.IsNullOrEmpty(e.Parameter)) return;
            try
            {
                var parameters = CallbackHelper.GetParameters(e.Parameter);
                
                if (parameters != null &&
                    parameters.Count>0)
                {
                    switch (parameters.Keys.FirstOrDefault())
                    {
                        // A grid row change loads that row's rule into the form.
                        case "selectedRowChanged":
                            MapDtlGvSelectionChanged();
                        break;
                        // clear empties the form and forgets the active rule without reloading the
                        // grid.
                        case "clear":
                            ClearMappingRule();
                        break;
                    }
                }
                
            }
            catch (Exception e1)
            {

                // Logged and rethrown, so the detail panel's callback fails on the client.
                LoggingManager.LogGalveVoSystemError(e1);
                throw e1;
            }
 

		}

        /// <summary>
        /// Resets the rule form and the header labels and forgets the active rule in both the field
        /// and the session.
        /// </summary>
        private void ClearMappingRule()
        {
            Session[ActiveMappingRuleKey] = null;
            _activeMappingRule = null;
            lblMappingId.Text = "Mapping Id: ";
            lblSchema.Text = "Schema: ";
            lblSchemaEntity.Text = "Schema Entity: ";
            lblMappingRule.Text = "Mapping Rule Set: ";
            lblScope.Text = "Scope: ";
            // Only the form is emptied. The session set and the grid rows stay as they are.
            txtRuleId.Text = null;

            srcAttributePicker.GridLookup.GridView.Selection.UnselectAll();
            srcAttributePicker.GridLookup.Text = null;
            srcAttributePicker.GridLookup.Value = null;

            // An empty task text makes the next save take the direct attribute-to-attribute route.
            bteRuleTask.Text = null;

            cbRuleGroup.Checked = false;
            cboRuleGroups.SelectedItem = null;
            cboRuleGroups.Text = null;

            ldmAttributePicker.GridLookup.GridView.Selection.UnselectAll();
            ldmAttributePicker.GridLookup.Text = null;
            ldmAttributePicker.GridLookup.Value = null;
        }
        #endregion MapDtlCbPnl_Callback


        #region Group


        /// <summary>
        /// Any group action starts an empty active rule if none is loaded, so a group can be chosen
        /// before the rule is saved. A bare true/false parameter only sets the group checkbox.
        /// </summary>
        protected void cpRuleGroups_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter)) return;

            try
            {
                pnlRule.Enabled = true;
                // An empty rule object is created so that the chosen group has somewhere to be
                // stored.
                if (_activeMappingRule == null)
                {
                    _activeMappingRule = new MappingRule();
                }

                // Parsing happens after the panel is enabled and the rule is created, so those
                // effects apply even when no key is found.
                var parameters = CallbackHelper.GetParameters(e.Parameter);
                if (parameters != null && parameters.Count>0)
                {
                    switch (parameters.Keys.FirstOrDefault())
                    {
                        case "select":
                            {
                                long groupId = -1;

                                // A missing selection and a value that does not parse as long are
                                // both logged, and the rule's group is left unchanged.
                                if (cboRuleGroups.SelectedItem != null &&
                                    long.TryParse(cboRuleGroups.SelectedItem.Value.ToString(), out groupId))
                                    {
                                        // Each group is rebuilt from its id over the metadata
                                        // connection, so RuleGroupId can be matched.
                                        var ruleGroup =
                                            Helper.GetMappingRuleGroups().Select(s => {
                                                                                    return new TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRuleGroup(s.Id, (System.Data.SqlClient.SqlConnection)MetaDataSvc.DataContext.Connection);
                                                                                    }).FirstOrDefault(f => f.RuleGroupId == groupId);
                                        // ruleGroup is null when no rebuilt group has that id, and
                                        // the null is stored.
                                        _activeMappingRule.RuleGroup = ruleGroup;
                                        Session[ActiveMappingRuleKey] = _activeMappingRule;

                                    }
                                else
                                {
                                    LoggingManager.LogGalveVoSystemError(new InvalidCastException("Cannot parse to long selected item value."));
                                }

                            }
                            break;
                        case "add":
                            {
                                // The new group's name is taken as sent, and the helper returns
                                // the new group's id.
                                string ruleGroupName = parameters["add"];
                                var groupId = Helper.AddMappingRuleGroup(ruleGroupName);
                                
                                // The groups are fetched once after the add and reused both for
                                // the match and for the rebind.
                                var mappingRuleGroups = Helper.GetMappingRuleGroups();

                                var ruleGroup =
                                    mappingRuleGroups.Select(s => { 
                                                                     return new TALLENEX.GalveVo.Service.Mapping.LogicRules.MappingRuleGroup(s.Id, (System.Data.SqlClient.SqlConnection)MetaDataSvc.DataContext.Connection);
                                                               }).FirstOrDefault(f => f.RuleGroupId == groupId);
                                _activeMappingRule.RuleGroup = ruleGroup;
                                Session[ActiveMappingRuleKey] = _activeMappingRule;

                                LoadAllGroups(mappingRuleGroups);
                                // The new group must be in the rebound list, or FindByValue
                                // returns null and this throws.
                                cboRuleGroups.SelectedIndex = cboRuleGroups.Items.FindByValue(groupId).Index;
                            }
                            break;
                        default:
                            bool checkBoxValue = false;
                            // Example: a parameter "true" ticks the group box and "false" clears
                            // it. Any other text leaves it as it is.
                            if (bool.TryParse(e.Parameter, out checkBoxValue))
                            {
                                cbRuleGroup.Checked = checkBoxValue;
                            }

                            break;

                    }
                }


            }
            catch ( Exception e1)
            {
                // Logged and rethrown, so the group callback fails on the client.
                LoggingManager.LogGalveVoSystemError(e1);
                throw e1;
            }
        }

        #endregion

        #region MapDtlGv_BeforePerformDataSelect

        protected void MapDtlGv_BeforePerformDataSelect(object sender, EventArgs e)
        {
            // Without a stored list, the grid keeps its current data source.
            if (Session["grdMappingSource"] == null) return;
         (sender as DevExpress.Web.ASPxGridView.ASPxGridView).DataSource = Session["grdMappingSource"] as List<MappingRuleUI>;
        }

		#endregion

        #region Retrieve long ids
        /// <summary>
        /// Returns -1 when no node is focused or the value does not parse. A focused node without
        /// SourceEntityId throws on ToString.
        /// </summary>
        private long GetSelectedSourceEntityId()
        {
            var tree = this.tree;

            var node = tree.FocusedNode;

            if (node == null)
            {
                return -1;
            }

            // The value is read from the node's SourceEntityId field as text.
            var sourceEntityKey = node.GetValue("SourceEntityId").ToString();

            long id = -1;
            if (long.TryParse(sourceEntityKey, out id))
            {
                return id;
            }

            return -1;
        }

        /// <summary>
        /// The node key is the rule set id. Returns -1 when nothing is focused.
        /// </summary>
        private long GetSelectedRuleSetId()
        {
            var tree = this.tree;

            var node = tree.FocusedNode;

            if (node == null)
            {
                return -1;
            }

            // The node key is the tree's key field value as a string.
            var nodeKey = node.Key;

            long id = -1;
            if (long.TryParse(nodeKey, out id))
            {
                return id;
            }

            return -1;
        }
        #endregion
        #region attributes

        /// <summary>
        /// The entity, service and type must be set before SetupControl and LoadAttributes.
        /// </summary>
        protected void LoadAttributes(AttributePicker attributePicker, long entityId, AttributePicker.AttributeTypeEnum attributeType)
        {
            attributePicker.EntityId = entityId;
            attributePicker.DdlInstance = MetaDataSvc;
            attributePicker.AttributeType = attributeType;
            attributePicker.SetupControl();
            attributePicker.LoadAttributes();
        }
        #endregion

        #region LoadMappingRule

        /// <summary>
        /// Loads a mapping rule including its group, source and destination attribute.
        /// </summary>
        /// <param name="mappingRule">Mapping Rule to load</param>
        protected void LoadMappingRule(MappingRule mappingRule)
        {
            // A complex rule with task text hides the source attribute, since its value comes from
            // the rule.
            bool isComplexUnGroupedWNoSources = false;

            // Without a current set the rule has nothing to belong to, so nothing is loaded.
            if (_currentMappingRuleSet == null)
            {
                return;
            }

            if (EntityList == null ||
                      EntityList.Count == 0)
            {
                EntityList = AttributePicker.GetEntityList(MetaDataSvc, false);
            }

            // The set's source entity must be in EntityList, because its Id and labels are read
            // below.
            LightEntity rsEntity = EntityList.FirstOrDefault(f => f.Id == _currentMappingRuleSet.SourceEntityId);

            if (mappingRule != null)
            {
                // Showing the view with a non-null rule enables every toolbar button and the rule
                // panel.
                SetViewContentVisibility(true, mappingRule);

                var entitySM = MetaDataSvc.Get<Entity>(rsEntity.Id);

                if (entitySM != null)
                {
                    SetMappingRuleButtonEnabled("btnAddNew", entitySM.Enabled);
                }

                if (mappingRule.RuleMapIs == MappingRule.MapDescription.Complex)
                {
                    if (mappingRule.ComplexRule != null && !string.IsNullOrEmpty(mappingRule.ComplexRule.Text))
                    {
                        bteRuleTask.Text = mappingRule.ComplexRule.Text;

                        // cpRuleId hands the rule id to the client and replaces any earlier value.
                        if (bteRuleTask.JSProperties.ContainsKey("cpRuleId"))
                        {
                            bteRuleTask.JSProperties["cpRuleId"] = mappingRule.ComplexRule.RuleId;
                        }
                        else
                        {
                            bteRuleTask.JSProperties.Add("cpRuleId", mappingRule.ComplexRule.RuleId);
                        }
                        isComplexUnGroupedWNoSources = true;

                        // A rule id of 0 means the id has not been resolved. It is looked up by
                        // rule text under Acquisition/FeedMapping and stored on the rule.
                        if (mappingRule.ComplexRule.RuleId != 0)
                        {
                            // The hidden field keeps the id on the client, where the function and
                            // rule menu items read it as ruleId.
                            hbteRuleTaskData.Set("ruleId", mappingRule.ComplexRule.RuleId);
                        }
                        else
                        {
                            LogicEngineAdmin le = new LogicEngineAdmin(TM.Framework.DDL.DDLService.GetDefaultConnectionString());
                            int ruleId = le.GetRule(mappingRule.ComplexRule.Text, "Acquisition", "FeedMapping").RuleId;
                            mappingRule.ComplexRule.RuleId = ruleId;
                            hbteRuleTaskData.Set("ruleId", ruleId);

                        }
                    }
                }
                else
                {
                    // Any rule that is not Complex clears the task text.
                    bteRuleTask.Text = null;
                }

                if (mappingRule.RuleGroup != null)
                {
                    cbRuleGroup.Checked = true;
                    // FindByValue compares against RuleGroupId, so a group that is not in the
                    // combo leaves it with no selection.
                    cboRuleGroups.SelectedItem = cboRuleGroups.Items.FindByValue(mappingRule.RuleGroup.RuleGroupId);
                }

                // The source name is parsed as schema.x.entity.attribute, the layout Save writes
                // with "source" as the second part.
                var sourceAttribute = GetAttributeFromFourPartName(mappingRule.SourceAttributeThreePartsName);

                // For a complex rule with task text, the picker is cleared even when the source
                // attribute resolves.
                if (sourceAttribute != null && isComplexUnGroupedWNoSources == false)
                {
                    srcAttributePicker.GridLookup.GridView.Selection.SelectRowByKey(sourceAttribute.Id);
                    srcAttributePicker.GridLookup.Text = sourceAttribute.Label;
                }
                else
                {
                    srcAttributePicker.GridLookup.GridView.Selection.UnselectAll();
                    srcAttributePicker.GridLookup.Text = null;
                    srcAttributePicker.GridLookup.Value = null;
                }

                var destinationAttribute = GetAttributeFromFourPartName(mappingRule.DestinationAttributeFourPartsName);
                if (destinationAttribute != null)
                {
                    // The resolved destination entity is kept in the field and in session, so
                    // LoadContent reselects it on later requests.
                    _destinationEntity = destinationAttribute.EntityObject;
                    Session[ActiveDestinationEntityKey] = _destinationEntity;
                    cboDestinationEntity.SelectedItem = cboDestinationEntity.Items.FindByValue(_destinationEntity.Id);
                    // The LDM attributes are loaded before the row is selected, because the
                    // selection looks for the attribute among the loaded rows.
                    LoadAttributes(ldmAttributePicker, _destinationEntity.Id, AttributePicker.AttributeTypeEnum.Ldm);

                    ldmAttributePicker.GridLookup.GridView.Selection.SelectRowByKey(destinationAttribute.Id);
                    ldmAttributePicker.GridLookup.Text = destinationAttribute.Label;
                }

                // _isRuleGroup is never reset here, so once a grouped rule is loaded the flag
                // stays on for the rest of the request.
                if (mappingRule.RuleGroup != null)
                {
                    _isRuleGroup = true;
                }
                cbRuleGroup.Checked = _isRuleGroup;
                if (_isRuleGroup)
                {
                    cboRuleGroups.SelectedItem = cboRuleGroups.Items.FindByValue(mappingRule.RuleGroup.RuleGroupId);
                }
                // txtRuleId shows the rule's Id, the same value that is compared with MasterRuleId
                // when the grid selection changes.
                txtRuleId.Text = mappingRule.Id.ToString();
            }

            // Runs even with a null rule, so the source entity text is always refreshed for the
            // current set.
            txtSourceEntity.Text = string.Format("{0}.{1}",
                rsEntity.Schema.Label,
                rsEntity.Label);
		}

        #endregion

        #region Attribute

        private bool ValidateAttribute(string attributeName)
        {
            // Only emptiness is checked. Any non-empty text passes.
            return (!string.IsNullOrEmpty(attributeName));
        }

        private bool ValidateSource(string attributeName)
        {
            bool result = ValidateAttribute(attributeName);

            if (!result)
            {
                // The message is set here, and callers return false without writing one of their
                // own.
                lblValidation.Text = "Invalid Source attribute. Please check rule set group entity.";
            }

            return result;
        }

        private bool ValidateDestination(string attributeName)
        {
            bool result = ValidateAttribute(attributeName);

            if (!result)
            {
                lblValidation.Text = "Invalid Destination attribute";
            }

            return result;
        }

		protected void MapDtlGv_OnPageIndexChanged(object source, EventArgs e)
		{
			ASPxGridView gridView = source as ASPxGridView;

		    if (gridView == null)
		    {
		        return;
		    }

			// Paging clears selection and focus, so a row from another page does not stay current.
			gridView.Selection.UnselectAll();
			gridView.FocusedRowIndex = -1;
		}

        #endregion

        #region Tree View Methods
        /// <summary>
        /// Sends each visible node's level to the client, keyed by node key.
        /// </summary>
        protected void tree_CustomJSProperties(object sender, TreeListCustomJSPropertiesEventArgs e)
        {
            var t = sender as ASPxTreeList;
            var myHashtable = new Hashtable();

            // Only visible nodes are sent, so children of collapsed nodes are not in cpData.
            foreach (var node in t.GetVisibleNodes())
            {
                myHashtable[node.Key] = node.Level;
            }

            // Example: a level 2 node with key "12" appears as cpData["12"] = 2.
            e.Properties["cpData"] = myHashtable;
        }

        /// <summary>
        /// Deletes the set by key. If the deleted set was focused, the active set is cleared and
        /// the first set is loaded.
        /// </summary>
        protected void tree_NodeDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            ASPxTreeList tree = sender as ASPxTreeList;

            if (tree == null)
            {
                LoggingManager.LogGalveVoSystemError("sender treelist object is null.", new NullReferenceException());
                return;
            }

            // Only the first key is used. A set has a single key, its rule set id.
            var keyValue = e.Keys[0].ToString();

            TreeListNode nodeToBeDeleted = tree.FindNodeByKeyValue(keyValue);
            
            EnsureNode(nodeToBeDeleted);

            // int.Parse throws on a key that is not numeric.
            bool deleteResult = Helper.DeleteMappingSetById(int.Parse(keyValue));

            if (deleteResult)
            {
                if (tree.JSProperties.ContainsKey("cpUpdateMode"))
                {
                    tree.JSProperties["cpUpdateMode"] = 1;
                }
                else
                {
                    tree.JSProperties.Add("cpUpdateMode", 1);
                }
                
                //refresh the cache
                Session[RuleSetCollectionKey] = null;
                
                //check if selected nodeKey is equal to deleted ruleset nodeKey; if yes, clear the Session[ActiveMappingSetKey]
                bool tobedeleted = false;
                // The focus test runs before the tree is rebound from the refreshed cache.
                if (tree.FocusedNode != null && tree.FocusedNode.Key == keyValue.Trim())
                {
                    Session[ActiveMappingSetKey] = null;
                    tobedeleted = true;
                }
                
                // The active rule is dropped whichever set was deleted.
                Session[ActiveMappingRuleKey] = null;

                tree.DataSource = GetMappingRuleSetCache();
                tree.DataBind();

                if (tobedeleted)
                {
                    LoadFirstNode(tree);
                }
            }

        }

        protected void tree_NodeDeleted(object sender, DevExpress.Web.Data.ASPxDataDeletedEventArgs e)
        {

            // Errors raised after the delete are marked handled so the tree does not report them.
            e.ExceptionHandled = true;
        }

		protected void tree_CustomCallback(object sender, TreeListCustomCallbackEventArgs e)
		{
            
			// The argument has the form "reorder:draggedKey:targetKey". Any other argument is
			// ignored.
			if (e.Argument.StartsWith("reorder:"))
			{
				string[] data = e.Argument.Split(':');

                // Both nodes are looked up in the tree field, not in the sender.
                TreeListNode draggedNode = tree.FindNodeByKeyValue(data[1]);
                TreeListNode targetNode = tree.FindNodeByKeyValue(data[2]);			

			    // Top-level nodes hang off the tree's internal root node and are not rule sets, so
			    // they cannot be reordered. The check compares the type by its full name string.
			    if (draggedNode.ParentNode.GetType().ToString() == "DevExpress.Web.ASPxTreeList.Internal.TreeListRootNode" )
			    {
			        return;
			    }

				// Reordering only happens among siblings. A drop onto a node under a different
				// parent is ignored.
				if (draggedNode.ParentNode != targetNode.ParentNode)
				{
					// Move only within the same parent
					return;
				}

				string parentKey = draggedNode.ParentNode.Key;

				// Both nodes must carry MappingRuleSet items, or the casts throw.
				var draggedMappingRuleSet = (MappingRuleSet)draggedNode.DataItem;
                var targetMappingRuleSet = (MappingRuleSet)targetNode.DataItem;
			    

                var ruleSets = GetMappingRuleSetCache();
								
                // Both indexes are positions in the whole cached list, not positions among the
                // siblings.
                var draggedIndex = ruleSets.IndexOf(draggedMappingRuleSet);
                var targetIndex = ruleSets.IndexOf(targetMappingRuleSet);

			    // Reorders the cached list in place. Moving down inserts after the target first,
			    // so the dragged item's old index is still valid for RemoveAt. Moving up inserts
			    // before it, which shifts the old item one slot right, hence draggedIndex + 1.
			    // Example: in [A,B,C], dragging A onto C inserts at 3 to give [A,B,C,A], then
			    // removes index 0 to give [B,C,A].
			    if (draggedIndex < targetIndex)
			    {
			        ruleSets.Insert(targetIndex + 1, draggedMappingRuleSet);
			        ruleSets.RemoveAt(draggedIndex);
			    }
			    else
			    {
			        // Example: in [A,B,C], dragging C onto A inserts at 0 to give [C,A,B,C], then
			        // removes index 3 to give [C,A,B].
			        ruleSets.Insert(targetIndex, draggedMappingRuleSet);
			        ruleSets.RemoveAt(draggedIndex + 1);
			    }

                // Rebinding from the cache puts the parent's children in their new order, which
                // the loop below reads.
                tree.DataSource = GetMappingRuleSetCache();
                tree.DataBind();

                // The parent is looked up again because the rebind replaced the old nodes.
                TreeListNode parentNode = tree.FindNodeByKeyValue(parentKey);

                // The new position of each rule set is its index among the children of the parent,
                // counting from 0. Every sibling is rewritten, not just the two nodes swapped.
                int index = 0;

                // Every UpdateRuleSet call in the loop uses one SimpleDataAccess over the metadata
                // service's connection, which the using block disposes afterwards.
                using (var ts = new TALLENEX.TM.Framework.DDL.SimpleDataAccess((System.Data.SqlClient.SqlConnection)MetaDataSvc.DataContext.Connection))
                {
                    foreach (TreeListNode node in parentNode.ChildNodes)
                    {
                        MappingRuleSet mrs = (MappingRuleSet)  node.DataItem;
                        
                        // Every other field is written back as it is. Only the order value
                        // changes, to the loop index.
                        Helper.UpdateRuleSet(mrs.RuleSetId, mrs.RuleSetName, mrs.ScopeId, mrs.SourceEntityId, index, mrs.Enabled, ts.Connection);
                        index++;
                    }
                }

                //refresh the cache
                Session[RuleSetCollectionKey] = null;
                // The cache was just cleared, so the tree is rebuilt from the list the helper
                // returns after the updates.
                tree.DataSource = GetMappingRuleSetCache();
                tree.DataBind();
			}

		}

        private void EnsureNode(TreeListNode node)
        {
            // Throws a plain Exception with the message "Node not found.", which the caller's
            // catch then handles.
            if (node == null)
                throw new Exception("Node not found.");
        }

        #endregion

        #region cbpComplexRuleDataHelper_Callback

		/// <summary>
		/// Receives the popup's choice. fixedvalue creates a new fixed-value rule. function takes
		/// the rule entry from the session. rule loads it by master id. Each ends by storing the
		/// rule id and scope on the client and setting the task text.
		/// </summary>
		protected void cbpComplexRuleDataHelper_Callback(object sender, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            try
            {
                // The parameter is parsed without an empty check, and only the SetData command is
                // handled.
                Dictionary<string, string> parameters = CallbackHelper.GetParameters(e.Parameter);
                if (parameters != null && parameters.Count>0)
                {
                    string command = parameters.Keys.FirstOrDefault();
                    switch (command)
                    {
                        case "SetData":
                            {
                                // ruleId, ruleLabel and rulescope are optional. Absent or
                                // unparsable values leave 0 and empty strings.
                                long ruleid = 0;
                                string ruleLabel = "";
                                string rulescope = "";
                                if (parameters.ContainsKey("ruleId"))
                                {
                                    long.TryParse(parameters["ruleId"], out ruleid);
                                }
                                if (parameters.ContainsKey("ruleLabel"))
                                {
                                    ruleLabel = parameters["ruleLabel"];
                                }
                                if (parameters.ContainsKey("rulescope"))
                                {
                                    rulescope = parameters["rulescope"];
                                }
                                // The SetData value names the popup type. Other values match no
                                // case, and only the editor is re-enabled below.
                                switch (parameters["SetData"])
                                {
                                    case "fixedvalue":
                                        {
                                            var ruleEngineAdmin = new LogicEngineAdmin(TM.Framework.DDL.DDLService.GetDefaultConnectionString());
                                            // A new fixed-value rule is built whose single child
                                            // is the entered value. It is added under the
                                            // session's user name, and the returned id replaces
                                            // any id that was sent.
                                            var myRule = new TALLENEX.GalveVo.Framework.LogicEngine.LogicRule(parameters["subrulevalue"]
                                                                                    , ResultType.FixedValue
                                                                                    , RuleType.Value
                                                                                    , "Aquisition")
                                            {
                                                RulesInSet = new System.Collections.Generic.List<Framework.ContractModel.LogicEngine.DataTypes.IRuleChild>()  
                                                                    {
                                                                     new TALLENEX.GalveVo.Framework.LogicEngine.RuleChild(parameters["subrulevalue"], Framework.ContractModel.LogicEngine.DataTypes.ParameterType.FixedValue)
                                                                     }
                                                ,SubProcess = "Mapping"
                                            };
                                            ruleid = ruleEngineAdmin.AddRule(myRule, SessionCommon.UserName);
                                            // The new rule's id, label and scope are kept in the
                                            // hidden field for the client and for Save, which
                                            // reads ruleId and rulescope from it.
                                            hbteRuleTaskData.Set("ruleId", ruleid);
                                            hbteRuleTaskData.Set("ruleLabel", ruleLabel);
                                            hbteRuleTaskData.Set("rulescope", rulescope);
                                            bteRuleTask.Text = parameters["subrulevalue"];
                                        }
                                        break;
                                    case "function":
                                        {
                                            hbteRuleTaskData.Set("ruleId", ruleid);
                                            hbteRuleTaskData.Set("rulescope", rulescope);
                                            // The assignment inside the call also replaces
                                            // ruleLabel with the sub-rule value.
                                            hbteRuleTaskData.Set("rule", ruleLabel = parameters["subrulevalue"]);
                                            bteRuleTask.Text = parameters["subrulevalue"];


                                            #region Set available actions functions
                                            // The long id is cast to int. For scope "simple",
                                            // GetRuleEntry ignores it and returns the session
                                            // entry.
                                            TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry p1 = GetRuleEntry((int)ruleid, rulescope);
                                            if (_activeMappingRule == null)
                                            {
                                                _activeMappingRule = new MappingRule();
                                            }
                                            _activeMappingRule.ComplexRule = p1;
                                            Session[ActiveMappingRuleKey] = _activeMappingRule;
                                            #endregion

                                        }
                                        break;
                                    case "rule":
                                        {
                                            hbteRuleTaskData.Set("ruleId", ruleid);
                                            hbteRuleTaskData.Set("rulescope", rulescope);
                                            var logicEngine = new LogicEngineAdmin(TM.Framework.DDL.DDLService.GetDefaultConnectionString());
                                            // The rule is loaded by its master id, and its label
                                            // becomes the task text.
                                            var rule = logicEngine.GetRuleByMasterId((int)ruleid);
                                            bteRuleTask.Text = rule.Label;
                                            // The entry built from the rule is stored on the
                                            // active rule in session, where SaveFormToRuleSet
                                            // takes it as the complex rule.
                                            TALLENEX.GalveVo.Framework.LogicEngine.RuleEntry p1 = GetRuleEntry(rule, rulescope);
                                            if (_activeMappingRule == null)
                                            {
                                                _activeMappingRule = new MappingRule();
                                            }
                                            _activeMappingRule.ComplexRule = p1;
                                            Session[ActiveMappingRuleKey] = _activeMappingRule;

                                        }
                                        break;
                                }
                            }


                            break;

                    }
                }
                // The task editor is re-enabled after every call, including when parameters are
                // empty or an error was logged.
                bteRuleTask.Enabled = true;
            }
            catch (Exception exc)
            {
                // Errors are logged and not rethrown. An exception raised inside the try skips the
                // line that re-enables the task editor.
                LoggingManager.LogGalveVoSystemError(exc);
            }
        }

        #endregion
    }
}
