/*
 * Keeps the state of a matching-rule review control in Session under string keys, and builds the
 * left-hand tree of matching rules grouped by entity. InitControl resets that state except on a
 * postback where the matching manager was the last tab loaded. Page_Init sets the thread culture,
 * fills the session entity list and loads persisted members; Page_Load then restores the last view
 * and the active rule from Session and builds the view content. GetMatchingTree builds the tree
 * from GetMatchingRules, which resolves each rule's entity label and id from the _ldmEntityList
 * field. Both lists are cached in Session after the first build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxTreeList;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using DevExpress.Data;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraCharts;
using TALLENEX.GalveVo.Service.Composition;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
using DevExpress.Web.ASPxClasses;
using TALLENEX.GalveVo.Service.Distribution;
using DevExpress.Web.ASPxHiddenField;
using TALLENEX.GalveVo.Presentation.Helpers;
using DevExpress.Web.ASPxRoundPanel;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxSplitter;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxLoadingPanel;
using DevExpress.Web.ASPxPanel;
using DevExpress.Data.Linq;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMatchingReview : BaseControl
    {
        #region Keys
        /// <summary>
        /// Each constant is a separate Session key, prefixed with the control name so its entries
        /// stay apart from other controls' entries; InitControl nulls most of them to reset the
        /// control.
        /// </summary>
        public const string ActiveViewIndexKey = "ctlMatchingReview.ActiveViewIndexKey";
        public const string MatchingRuleKey = "ctlMatchingReview.MatchingRuleKey";
        public const string MatchingTreeKey = "ctlMatchingReview.MatchingTreeKey";
        public const string MatchingRulesKey = "ctlMatchingReview.MatchingRulesKey";
        public const string SummaryDataKey = "ctlMatchingReview.SummaryDataKey";
        public const string LdmEntityListKey = "ctlMatchingReview.LdmEntityListKey";
        public const string IsQualityExpandedKey = "ctlMatchingReview.IsQualityExpandedKey";
        public const string IsOnlyIssuesKey = "ctlMatchingReview.IsOnlyIssuesKey";
        public const string MatchingBucketIdsKey = "ctlMatchingReview.MatchingBucketIdsKey";
        public const string CurrentProcessingBucketIdKey = "ctlMatchingReview.CurrentProcessingBucketIdKey";
        public const string MakeAndBreakEntityOfInterestKey = "ctlMatchingReview.MakeAndBreakEntityOfInterestKey";
        public const string MakeAndBreakBucketEntityOfInterestKey = "ctlMatchingReview.MakeAndBreakBucketEntityOfInterestKey";
        public const string DetailBucketRowKey = "ctlMatchingReview.DetailBucketRowKey";
        public const string VariableColumnPositionKey = "ctlMatchingReview.VariableColumnPositionKey";
        public const string FixedColumnCountKey = "ctlMatchingReview.FixedColumnCountKey";
        public const string IsAmbiguityKey = "ctlMatchingReview.IsAmbiguityKey";
        public const string MatchingRuleMatchKeysKey = "ctlMatchingReview.MatchingRuleMatchKeysKey";
        public const string ActiveRuleKey = "ctlMatchingReview.ActiveRuleKey";
        public const string EditingMatchKeyAttributesKey = "ctlMatchingReview.EditingMatchKeyAttributesKey";
        /// <summary>
        /// InitControl does not clear this key or GeneralDependencyCacheKey, so any values stored
        /// under them outlive the reset that clears the other keys.
        /// </summary>
        public const string LdmEntityAttributesKey = "ctlMatchingReview.LdmEntityAttributesKey.";
        /// <summary>
        /// This key names an entry that InitControl removes through Common.InvalidateCache rather
        /// than by nulling a Session slot.
        /// </summary>
        public const string AttributesDependencyCacheKey = "ctlMatchingReview.AttributesDependencyCacheKey";
        public const string GeneralDependencyCacheKey = "ctlMatchingReview.GenaralDependencyCacheKey";
        public const string IsIgnoreScopeKey = "ctlMatchingReview.IsIgnoreScopeKey";

        public const int VisibleColumns = 11;
        public const int ColumnShift = 4;

        private MatchingRuleHelper _ruleHelper;

        public MatchingRuleHelper RuleHelper
        {
            // When no helper has been assigned, each read builds a new MatchingRuleHelper that is
            // not stored, so two reads give two instances; assign one through the setter to share
            // it.
            get { return _ruleHelper ?? new MatchingRuleHelper(); }
            set { _ruleHelper = value; }
        }

        private MatchingHelper _matchHelper;

        public MatchingHelper MatchHelper
        {
            // Like RuleHelper, an unassigned getter returns a fresh MatchingHelper on every read
            // without keeping it.
            get { return _matchHelper ?? new MatchingHelper(); }
            set { _matchHelper = value; }
        }

        #endregion Keys

        #region Public Properties

        /// <summary>
        /// GetMatchingRules reads this field, not Session[LdmEntityListKey], to look up each rule's
        /// entity label and id by entity name.
        /// </summary>
        private List<LightEntity> _ldmEntityList;
        public List<LightEntity> LdmEntityList
        {
            get { return _ldmEntityList; }
            set { _ldmEntityList = value; }
        }

        /// <summary>
        /// Set in Page_Load from Session[MatchingRuleKey]; it is null when nothing is stored there
        /// or the stored value is not a LightMatchingRule.
        /// </summary>
        private LightMatchingRule _activeMatchingRule;

        private bool _isExpandedQuality;
        public bool IsExpandedQuality
        {
            get { return _isExpandedQuality; }
            set { _isExpandedQuality = value; }
        }

        private bool _showIssuesOnly;
        public bool ShowIssuesOnly
        {
            get { return _showIssuesOnly; }
            set { _showIssuesOnly = value; }
        }

        private LightEntity _bucketRowEntity;
        public LightEntity BucketRowEntity
        {
            get { return _bucketRowEntity; }
            set { _bucketRowEntity = value; }
        }

        private LightEntity _sourceChoiceRowEntity;
        public LightEntity SourceChoiceRowEntity
        {
            get { return _sourceChoiceRowEntity; }
            set { _sourceChoiceRowEntity = value; }
        }

        private LightBucketRow _detailBucketRow;
        public LightBucketRow DetailBucketRow
        {
            get { return _detailBucketRow; }
            set { _detailBucketRow = value; }
        }

        private int _variableColumnPosition;
        public int VariableColumnPosition
        {
            get { return _variableColumnPosition; }
            set
            {
                // Writing the value already held returns early and changes nothing.
                if (value == _variableColumnPosition)
                {
                    return;
                }
                _variableColumnPosition = value;
            }
        }

        private int _fixedColumnCount;
        public int FixedColumnCount
        {
            get { return _fixedColumnCount; }
            set
            {
                if (value == _fixedColumnCount)
                {
                    return;
                }
                _fixedColumnCount = value;
            }
        }

        private bool _isAmbiguity;

        private string _sourceRowValues;
        public string SourceRowValues
        {
            get { return _sourceRowValues; }
            set { _sourceRowValues = value; }
        }

        private MatchRule _activeMatchKey;
        public MatchRule ActiveMatchKey
        {
            get { return _activeMatchKey; }
            set { _activeMatchKey = value; }
        }

        private List<MatchRule> _matchKeys;
        public List<MatchRule> MatchKeys
        {
            get { return _matchKeys; }
            set { _matchKeys = value; }
        }

        private MatchingRule _activeRule;
        public MatchingRule ActiveRule
        {
            get { return _activeRule; }
            set { _activeRule = value; }
        }

        private DDLService _ddlSvc;
        public DDLService DdlSvc
        {
            // Unlike the helper properties, this getter keeps the DDLService it creates on first
            // read, so later reads share one instance.
            get { return _ddlSvc ?? (_ddlSvc = new DDLService()); }
            set { _ddlSvc = value; }
        }

        private bool _isIgnoreScope;
        public bool IsIgnoreScope
        {
            get { return _isIgnoreScope; }
            set { _isIgnoreScope = value; }
        }

        #endregion Public Properties

        #region Controls

        protected ObjectDataSource dsMatchStatuses;
        protected ASPxRoundPanel matchingRpl;
        protected ASPxHiddenField hParams;
        protected LinqServerModeDataSource ds1;
        protected ASPxCallback cbkUseAttributes;
        protected ASPxCallback cbkAddMatchingRule;
        protected ASPxCallbackPanel cbpMatching;
        protected ASPxSplitter matchingSplitter;
        protected SplitterContentControl SplitterContentControl1;
        protected ASPxCallbackPanel lhsCBP;
        protected ASPxButton btnAddEntity;
        protected ASPxTreeList ruleTree;
        protected ASPxPopupControl popTreeMessage;
        protected PopupControlContentControl PopupControlContentControl5;
        protected ASPxLabel treeMessage;
        protected SplitterContentControl SplitterContentControl2;
        protected ASPxCallbackPanel contentCBP;
        protected HtmlGenericControl headerBox;
        protected ASPxLabel lblRuleId;
        protected ASPxLabel lblRuleName;
        protected ASPxLabel lblScopeName;
        protected HtmlGenericControl liMatchingRule;
        protected ASPxButton btnViewMatchingRule;
        protected HtmlGenericControl liDetails;
        protected ASPxButton btnViewDetail;
        protected HtmlGenericControl lnkSummaryViewSeparator;
        protected HtmlGenericControl liSummary;
        protected ASPxButton btnViewMatchingSummary;
        protected HtmlGenericControl liSaveMatchingRule;
        protected ASPxButton btnSave;
        protected HtmlGenericControl liScope;
        protected ASPxComboBox cbxScope;
        protected HtmlGenericControl liScopeLabel;
        protected System.Web.UI.WebControls.MultiView mView;
        protected System.Web.UI.WebControls.View SummaryView;
        protected ASPxRoundPanel SummaryViewRP;
        protected ASPxRadioButtonList rblMatchingIssues;
        protected ASPxGridView summaryGrid;
        protected System.Web.UI.WebControls.View detailView;
        protected ASPxRoundPanel detailViewRP;
        protected ASPxGridView detailsGrid;
        protected System.Web.UI.WebControls.View makeBreakView;
        protected ASPxLoadingPanel mabFakeLoadingPanel;
        protected ASPxRoundPanel makeBreakViewRP;
        protected ASPxCallbackPanel makeBreakViewCbp;
        protected ASPxComboBox cbxBucketRowEntities;
        protected ASPxGridView makeBreakBucketRowGrid;
        protected ASPxRoundPanel makeBreakInputPanel;
        protected ASPxCallbackPanel MakeAndBreakCbp;
        protected ASPxLabel lblDescription;
        protected ASPxTextBox txtDescription;
        protected ASPxLabel lblMakeBreakAction;
        protected ASPxComboBox cbxMakeBreakAction;
        protected ASPxButton btnApply;
        protected ASPxLabel lblExpiryDate;
        protected ASPxDateEdit dteExpiryDate;
        protected ASPxCheckBox chkApplyCondition;
        protected ASPxPopupControl popMakeAndBreakResult;
        protected PopupControlContentControl PopupControlContentControl1;
        protected ASPxLabel lblMakeBreakResult;
        protected ASPxButton btnMakeAndBreakResult;
        protected ASPxListBox lbxEntitiesOfChoice;
        protected ASPxCheckBox chkIgnoreMatchingScope;
        protected ASPxGridView gvwSrcEntityOptionRows;
        protected System.Web.UI.WebControls.View setupView;
        protected ASPxCallbackPanel setupViewCbp;
        protected ASPxLabel lblDesignFocusEntity;
        protected ASPxCallback cbkCheckEntityUsed;
        protected ASPxCallbackPanel cbpRefreshAttributeText;
        protected PanelContent PanelContent11;
        protected HtmlGenericControl liKeywords;
        protected ASPxTextBox txtKeywords;
        protected HtmlGenericControl liNotes;
        protected ASPxTextBox txtMatchNotes;
        protected ASPxGridView grdMatchRules;
        protected ASPxPopupControl popSelectAttributes;
        protected PopupControlContentControl PopupControlContentControl4;
        protected ASPxCallbackPanel cbpAttributes;
        protected PanelContent PanelContent1;
        protected ASPxLoadingPanel fakeLoadingPanel;
        protected ASPxGridView grdAttributesPicker;
        protected ASPxPopupControl popAddSchemaEntity;
        protected PopupControlContentControl PopupControlContentControl3;
        protected ASPxComboBox cbxPopSchema;
        protected ASPxListBox lbPopEntity;
        protected ASPxComboBox cbxNewScope;
        protected ASPxTextBox txtPopMatchRuleName;
        protected ASPxPopupControl errpopup;
        protected PopupControlContentControl PopupControlContentControl2;
        protected ASPxLabel errmessage;

        #endregion Controls

        #region LoadContent

        public const string Activity = "Matching";

        /// <summary>
        /// Initialize controls
        /// </summary>
        public override void InitControl()
        {
            // The base initialization runs before the early return below, so it happens on every
            // call, including postbacks that keep the session state.
            base.InitControl();

            // A postback while the matching manager tab was the last one loaded keeps the stored
            // rule, views and grid positions; a first request or a switch from another tab falls
            // through and resets them.
            if (((pagACInvest)Page).LastLoadedTabControl == pagACInvest.ControlTabType.MatchingManager && IsPostBack)
            {
                return;
            }

            //clear cache
            Session[ActiveViewIndexKey] = null;
            Session[MatchingRuleKey] = null;
            Session[MatchingTreeKey] = null;
            Session[SummaryDataKey] = null;
            Session[LdmEntityListKey] = null;
            Session[IsQualityExpandedKey] = null;
            Session[IsOnlyIssuesKey] = null;
            Session[IsIgnoreScopeKey] = null;
            Session[MatchingBucketIdsKey] = null;
            Session[CurrentProcessingBucketIdKey] = null;
            Session[MakeAndBreakEntityOfInterestKey] = null;
            Session[MakeAndBreakBucketEntityOfInterestKey] = null;
            Session[DetailBucketRowKey] = null;
            // Column position and fixed column count are stored per grid by appending the grid's
            // ID to the key, so each of the two grids has its own pair of entries to clear.
            Session[VariableColumnPositionKey + "gvwSrcEntityOptionRows"] = null;
            Session[FixedColumnCountKey + "gvwSrcEntityOptionRows"] = null;
            Session[VariableColumnPositionKey + "makeBreakBucketRowGrid"] = null;
            Session[FixedColumnCountKey + "makeBreakBucketRowGrid"] = null;
            Session[IsAmbiguityKey] = null;
            Session[MatchingRuleMatchKeysKey] = null;
            Session[EditingMatchKeyAttributesKey] = null;
            Session[ActiveRuleKey] = null;
            Session[MatchingRulesKey] = null;

            // The attribute dependency cache is removed through the shared Common helper instead
            // of a Session assignment.
            Presentation.Helpers.Common.InvalidateCache(AttributesDependencyCacheKey);
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            try
            {
                // Runs before the loads below so they execute under the culture this call sets
                // from the current request.
                GlobalizationUtil.setThreadCulture(HttpContext.Current.Request);

                // The returned list is discarded; the call only ensures Session[LdmEntityListKey]
                // is filled, and it does not assign the _ldmEntityList field.
                GetLdmEntityList();

                LoadPersistedMembers();
                LoadSetupPersistedMembers();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// build content for pages when nessesary
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The view is restored first; LoadViewContent then gets the same MultiView
                // together with the rule read from Session.
                LoadLastView(mView);
                // The as-cast yields null instead of throwing when the session entry is missing or
                // holds another type.
                _activeMatchingRule = Session[MatchingRuleKey] as LightMatchingRule;
                LoadViewContent(mView, _activeMatchingRule);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        #endregion LoadContent

        #region Methods
        /// <summary>
        /// Get the full entity list(table,label) from ldm
        /// </summary>
        /// <returns></returns>
        private List<LightEntity> GetLdmEntityList()
        {
            List<LightEntity> result = null;
            // After the first build, the list is served from Session for later calls and the LDM
            // is not read again, so entities enabled or disabled later show up only after
            // InitControl clears the key.
            if (Session[LdmEntityListKey] != null)
            {
                result = Session[LdmEntityListKey] as List<LightEntity>;
            }
            else
            {
                // Only enabled LDM entities are kept; each becomes a LightEntity carrying its id,
                // name, label and a LightSchema copy of its schema's id, name and label.
                result = (from ent in DdlSvc.LDM.Entities
                          where ent.Enabled
                          select new LightEntity
                          {
                              Id = ent.ID,
                              Name = ent.Name,
                              Label = ent.EntityLabel,
                              Schema = new LightSchema() { Id = ent.Schema.ID, Name = ent.Schema.Name, Label = ent.Schema.SchemaLabel }
                          }).ToList();
                Session[LdmEntityListKey] = result;
            }
            return result;
        }

        /// <summary>
        /// The treelist data source
        /// </summary>
        private void LoadLhsTreeContent(ASPxTreeList tree)
        {
            // GetMatchingTree returns the session-cached tree when there is one, so rebinding does
            // not rebuild the rules.
            tree.DataSource = GetMatchingTree();
            // The image-and-text templates are set only when the tree has a column named RuleName
            // that is a data column; they are assigned before DataBind so the bound cells use
            // them.
            if ((tree.Columns["RuleName"] as TreeListDataColumn) != null)
            {
                (tree.Columns["RuleName"] as TreeListDataColumn).DataCellTemplate = new TreeListImageTextDataCellTemplate();
                (tree.Columns["RuleName"] as TreeListDataColumn).EditCellTemplate = new TreeListImageTextEditCellTemplate();
            }
            ruleTree.DataBind();
        }

        private List<LightMatchingRule> GetMatchingRules()
        {
            // Once built, the rule list stays in Session until InitControl clears
            // MatchingRulesKey, so later rule edits are not picked up by this method until that
            // reset.
            List<LightMatchingRule> result = null;
            //If session has already containt the list of rules, assign that session value to it
            if (Session[MatchingRulesKey] != null)
            {
                result = Session[MatchingRulesKey] as List<LightMatchingRule>;
            }
            else
            {
                // Through the RuleHelper getter this may be a new helper instance created just for
                // this call.
                List<MatchingRule> rules = RuleHelper.GetAllMatchingRules();
                // Each entity lookup matches the rule's Entity against _ldmEntityList by name and
                // takes the first hit; with no hit the label is "" and the id 0. For example, a
                // rule on an entity missing from the enabled entity list gets EntityLabel "" and
                // EntityId 0. SchemaName is always "ldm".
                result = rules.Select(s => new LightMatchingRule
                {
                    RuleId = s.BaseRule.RuleId,
                    RuleName = s.Name,
                    RuleLabel = s.BaseRule.Label,
                    RuleDescription = s.Note,
                    RuleType = (int)s.BaseRule.RuleType,
                    RuleVersionId = s.BaseRule.RuleVersionId,
                    EntityName = s.Entity,
                    EntityLabel = _ldmEntityList.Any(a => a.Name == s.Entity) ? _ldmEntityList.FirstOrDefault(f => f.Name == s.Entity).Label : "",
                    EntityId = _ldmEntityList.Any(a => a.Name == s.Entity) ? _ldmEntityList.FirstOrDefault(f => f.Name == s.Entity).Id : 0,
                    SchemaName = "ldm",
                    Scope = s.BaseRule.Scopes
                }).ToList();
                // GetMatchingTree later writes ParentId and Id into these same LightMatchingRule
                // objects, so the list cached here also carries the tree numbering.
                Session[MatchingRulesKey] = result;
            }
            return result;
        }

        /// <summary>
        /// Load rules into lhs treelist
        /// </summary>
        public List<LightMatchingRule> GetMatchingTree()
        {
            List<LightMatchingRule> result = null;

            //If session has already containt the list of rules, assign that session value to it
            if (Session[MatchingTreeKey] != null)
            {
                // The cached tree is returned as is; the grouping and numbering below run only
                // when MatchingTreeKey is empty.
                result = Session[MatchingTreeKey] as List<LightMatchingRule>;
            }

            else
            {
                //Get all matching rules and group them by entity
                List<LightMatchingRule> allVis = GetMatchingRules();

                result = new List<LightMatchingRule>();

                // Rules sharing schema name, entity id, entity name and entity label fall into one
                // group, and each group becomes one entity row. Since every rule here has
                // SchemaName "ldm", rules group by entity; rules whose entity was not found share
                // the id 0 and "" label but still split by entity name.
                List<LightMatchingRule> rets = (from matchRule in allVis
                                                group matchRule by new
                                                {
                                                    mr_key = matchRule.SchemaName,
                                                    mr_id = matchRule.EntityId,
                                                    mr_name = matchRule.EntityName,
                                                    mr_label = matchRule.EntityLabel
                                                } into eb
                                                select new LightMatchingRule
                                                {
                                                    // The group rows copy only the entity fields; type
                                                    // and scope stay unset on these tree nodes.
                                                    EntityId = eb.Key.mr_id,
                                                    RuleName = eb.Key.mr_label,
                                                    EntityLabel = eb.Key.mr_label,
                                                    EntityName = eb.Key.mr_name,
                                                    SchemaName = eb.Key.mr_key,
                                                }).ToList();
                // The counter is shared by both numbering passes, so rule Ids continue after the
                // entity row Ids without overlap.
                int i = 0;
                // All is used only for its side effect: the lambda always returns true, so every
                // entity row is visited and gets RuleId i and Id i + 1, and i ends at the number
                // of entity rows n. In the statement that follows, each rule gets ParentId from
                // the entity row with the same name and id (First always finds one, since that row
                // came from the rule's own group) and Id from ++i. With 3 entity rows and 2 rules,
                // the entities get RuleId 0 to 2 and Id 1 to 3, and the rules get Id 4 and 5.
                rets.All(ent => { ent.RuleId = i++; ent.Id = i; return true; });

                // The entity rows (Id 1..n) are the tree's level 1; each rule is a level 2 node under its entity's row.
                result = rets.Concat(allVis.Select(rule => { rule.ParentId = rets.First(ent => ent.EntityName == rule.EntityName && ent.EntityId == rule.EntityId).Id; rule.Id = ++i; return rule; })).ToList();

                //Store the tree in the session so that the LHS does not need to
                //retrieve the rules until the user logs out.
                Session[MatchingTreeKey] = result;
            }

            // The list holds the entity rows first and then every rule, in the order
            // GetMatchingRules returned them.
            return result;
        }

        #endregion Methods
    }
}
