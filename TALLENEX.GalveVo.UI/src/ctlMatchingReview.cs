/*
 * Server-side handlers for a DevExpress tree list of matching rules grouped under entity rows,
 * plus helpers that restore page state and fill the matching review views. Row rendering adds an
 * add button to each entity row and a delete button to each rule row; the insert, update and
 * delete handlers then edit a list of LightMatchingRule kept in Session, null MatchingTreeKey and
 * rebuild the tree through LoadLhsTreeContent. The fields _activeMatchingRule and _activeRule
 * mirror Session entries and are cleared together with them. LoadViewContent picks which MultiView
 * content and toolbar items show, and LoadHeader fills the rule header. GetMatchingRuleById and
 * GetMatchRuleById look entities up in _ldmEntityList, which LoadPersistedMembers copies from
 * Session when it is there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxTreeList;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMatchingReview
    {
        #region Events

        #region TreeList Events

        /// <summary>
        /// Runs once per rendered row. Level-1 data rows are entity rows; deeper data rows are
        /// rules; edit-form rows get button and default text setup. The template controls are found
        /// by an ID suffix equal to the node key, in the cell whose index equals the row level, so
        /// a level-2 rule row looks in Cells[2].
        /// </summary>
        protected void tree_HtmlRowPrepared(object sender, TreeListHtmlRowEventArgs e)
        {
            try
            {
                // The sender is cast with as, so the handler must be attached to an ASPxTreeList.
                var tree = sender as ASPxTreeList;


                // These paddings belong to the tree's shared style, not the row, so they affect
                // every indent-with-button cell.
                tree.Styles.IndentWithButton.Paddings.PaddingLeft = System.Web.UI.WebControls.Unit.Pixel(1);
                tree.Styles.IndentWithButton.Paddings.PaddingRight = System.Web.UI.WebControls.Unit.Pixel(1);

                if (e.RowKind == TreeListRowKind.Data)
                {
                    if (e.Level == 1)
                    {
                        e.Row.Font.Bold = true;
                        e.Row.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                        // Entity rows hold their template in Cells[1], which is also
                        // Cells[e.Level] at level 1.
                        var btnAdd = e.Row.Cells[1].Controls[0].FindControl("btnAddVis_" + e.NodeKey) as DevExpress.Web.ASPxEditors.ASPxButton;
                        if (btnAdd != null)
                        {
                            btnAdd.Visible = true;
                            // The sprite class is the base name with the page theme appended, so
                            // each theme needs its own CSS class of that name.
                            btnAdd.Image.SpriteProperties.CssClass = "dxEditors_fcadd_" + this.Page.Theme;
                            btnAdd.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcaddhot_" + this.Page.Theme;
                            // Doubled braces emit literal braces; with ClientInstanceName "tree"
                            // and key 7 the script becomes
                            // function(s,e){tree.StartEditNewNode('7');}, which opens a new-node
                            // editor under this entity and later raises tree_NodeInserting.
                            btnAdd.ClientSideEvents.Click =
                                string.Format(
                                    "function(s,e){{{0}.StartEditNewNode('{1}');}}",
                                    tree.ClientInstanceName, e.NodeKey);
                        }
                    }
                    else
                    {
                        e.Row.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                        e.Row.Cells[1].CssClass = ""; // Hack to remove padding set by DevExpress, which adds a ghost button to delete
                        var btnAdd =
                            e.Row.Cells[e.Level].Controls[0].FindControl("btnAddVis_" + e.NodeKey) as
                            DevExpress.Web.ASPxEditors.ASPxButton;
                        if (btnAdd != null)
                        {
                            btnAdd.Visible = true;
                            btnAdd.Image.SpriteProperties.CssClass = "dxEditors_fcremove_" + this.Page.Theme;
                            btnAdd.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcremovehot_" + this.Page.Theme;
                            // Cancelling the browser confirm returns before DeleteNode, so no
                            // callback and no tree_NodeDeleting happen.
                            btnAdd.ClientSideEvents.Click =
                                string.Format(
                                    "function(s,e){{if (!confirm('Are you sure?')) return; {0}.DeleteNode('{1}');}}",
                                    tree.ClientInstanceName, e.NodeKey);
                        }
                        // Only rule rows get vItem="1" on their template cell; entity rows never
                        // carry it in the rendered HTML.
                        e.Row.Cells[e.Level].Attributes["vItem"] = "1";
                    }
                }
                else if (e.RowKind == TreeListRowKind.EditForm)
                {
                    // Only rule-level edit forms are changed; their button ID adds "_EDT_" before
                    // the node key.
                    if (e.Level != 1)
                    {
                        var btnAdd =
                            e.Row.Cells[e.Level].Controls[0].FindControl("btnAddVis_EDT_" + e.NodeKey) as
                            DevExpress.Web.ASPxEditors.ASPxButton;
                        btnAdd.Image.SpriteProperties.CssClass = "dxEditors_fcremove_" + this.Page.Theme;
                        btnAdd.Image.SpriteProperties.HottrackedCssClass = "dxEditors_fcremovehot_" + this.Page.Theme;
                        // IsNewNodeEditing is true when the form was opened by StartEditNewNode
                        // from an entity's add button, so only new rules get the default name.
                        if (tree.IsNewNodeEditing)
                        {
                            var txtName =
                                tree.FindInlineEditCellTemplateControl(tree.Columns[0] as TreeListDataColumn,
                                                                       "txtVisName_EDT_" + e.NodeKey) as
                                DevExpress.Web.ASPxEditors.ASPxTextBox;
                            txtName.Text = "New Rule Name";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Each try block in this class logs through LoggingManager and rethrows, so the
                // error still reaches the tree's callback handling.
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates an unsaved rule under the entity that opened the new-node editor. An empty name
        /// in hParams leaves everything unchanged; otherwise the entity id must parse and
        /// CanCreateRule must accept the name, or an ArgumentException is thrown.
        /// </summary>
        protected void tree_NodeInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
        {
            try
            {
                var tree = sender as ASPxTreeList;
                // NewNodeParentKey is the key passed to StartEditNewNode, i.e. the entity row.
                var parentNode = tree.FindNodeByKeyValue(tree.NewNodeParentKey);

                EnsureNode(parentNode);

                // The name is read from hParams under "txtNewVis", not from the edit form's
                // textbox.
                string ruleName = this.hParams.Get("txtNewVis") as string;
                if (!string.IsNullOrEmpty(ruleName))
                {
                    // RuleId -1 marks a rule not yet stored; LoadHeader shows "N/A" for it, and
                    // update and delete find such rules by name instead of id.
                    int ruleId = -1;
                    long entityId = -1;
                    string entityName = parentNode.GetValue("EntityName") as string;
                    object entityIdObj = parentNode.GetValue("EntityId");
                    var schemaName = parentNode.GetValue("SchemaName") as string;

                    var mtchRules = GetMatchingRules();
                    string reason = "";

                    // If EntityId does not parse, CanCreateRule is not called and reason keeps its
                    // initial empty string, which ?? passes through unchanged because it is not
                    // null. The placeholder tag has Label "None" and TagId -1.
                    if (entityIdObj != null && Int64.TryParse(entityIdObj.ToString(), out entityId) &&
                        CanCreateRule(ruleName, entityId, new Framework.ContractModel.Tagger.Tag { Label = "None", TagId = -1 }, out reason))
                    {
                        var newMr = new LightMatchingRule
                        {
                            RuleId = ruleId,
                            RuleName = ruleName,
                            RuleLabel = ruleName,
                            EntityId = entityId,
                            EntityLabel = parentNode.GetValue("EntityLabel") as string,
                            EntityName = entityName,
                            SchemaName = schemaName,
                            RuleType = 15
                        };

                        // Save to session data structures
                        mtchRules.Add(newMr);
                        this.Session[MatchingTreeKey] = null;
                        this.Session[MatchingRuleKey] = newMr;
                        this.Session[ActiveRuleKey] = new Service.Matching.MatchingRule(ruleName) { Entity = entityName };
                        this.Session[MatchingRulesKey] = mtchRules;
                        // After the list is stored, the active rule is cleared in both fields and
                        // Session, so no rule is selected once the insert finishes.
                        this._activeMatchingRule = null;
                        this._activeRule = null;
                        this.Session[MatchingRuleKey] = null;
                        this.Session[ActiveRuleKey] = null;
                        this.Session[MatchingRuleMatchKeysKey] = null;

                        // The tree is rebuilt from the session list, then the level-1 node with
                        // the same EntityId is expanded so the new rule shows. The (long) cast
                        // needs EntityId to be a boxed long.
                        LoadLhsTreeContent(this.ruleTree);
                        var newRules = this.ruleTree.GetVisibleNodes();
                        var ruleTreeNode =
                            newRules.Where(w => w.Level==1 && (long)w.GetValue("EntityId") == entityId);
                        ruleTreeNode.FirstOrDefault().Expanded = true;
                    }
                    else
                    {
                        // The message falls back to a fixed text only when reason is null.
                        throw new ArgumentException(reason ?? "An error occurred while creating the matching rule.");
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Marks any exception from the tree's own data step as handled; the rule list was already
        /// changed in tree_NodeInserting.
        /// </summary>
        protected void tree_NodeInserted(object sender, DevExpress.Web.Data.ASPxDataInsertedEventArgs e)
        {
            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Renames a rule from the inline editor. Only level-2 rule nodes with a parseable EntityId
        /// are handled; other levels change nothing.
        /// </summary>
        protected void tree_NodeUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
        {
            try
            {
                var tree = sender as ASPxTreeList;
                // The first key value is turned into a string for FindNodeByKeyValue.
                var nodeKeyString = e.Keys[0].ToString();
                var node = tree.FindNodeByKeyValue(nodeKeyString);

                EnsureNode(node);

                long entityId = -1;
                var nodeId = (long)node.GetValue("RuleId");
                object entityIdObj = node.GetValue("EntityId");
                var entityName = node.GetValue("EntityName") as string;
                var schemaName = node.GetValue("SchemaName") as string;
                var ruleName = node.GetValue("RuleName") as string;

                // entityId is parsed only to check the value; the rename below does not use it.
                if (node.Level == 2 && entityIdObj != null && Int64.TryParse(entityIdObj.ToString(), out entityId))
                {
                    // Because we cannot access the textbox directly, we have to find the ASPxTextBox control that was used for inline editing.
                    var txt =
                        tree.FindInlineEditCellTemplateControl(tree.Columns[0] as TreeListDataColumn,
                                                               "txtVisName_EDT_" + tree.EditingNodeKey) as
                        DevExpress.Web.ASPxEditors.ASPxTextBox;

                    // An empty or missing textbox leads to the ArgumentException below.
                    if (txt != null && !string.IsNullOrEmpty(txt.Text))
                    {
                        var editedRuleName = txt.Text;

                        // An unchanged name returns early, so the tree is not rebuilt.
                        if (ruleName == editedRuleName)
                            return;

                        var mr = GetMatchingRules();

                        // A stored rule, say RuleId 42, is found by id; unsaved rules all share
                        // -1, so they are found by schema, entity and old name instead.
                        if (nodeId > 0)
                        {
                            int nIdx = mr.FindIndex(f => f.RuleId == nodeId);
                            mr[nIdx].RuleName = editedRuleName;
                            mr[nIdx].RuleLabel = editedRuleName;
                        }
                        else
                        {
                            int nIdx = mr.FindIndex(f => f.SchemaName == schemaName && f.EntityName == entityName && f.RuleName == ruleName);
                            mr[nIdx].RuleName = editedRuleName;
                            mr[nIdx].RuleLabel = editedRuleName;
                        }

                        this.Session[MatchingTreeKey] = null; // Set directive to clear the cash
                        // The updated list goes back to Session together with the cleared tree key
                        // before the tree is rebuilt.
                        this.Session[MatchingRulesKey] = mr;

                        // This rebuilds the sender tree; insert and delete rebuild this.ruleTree.
                        LoadLhsTreeContent(tree);
                    }
                    else
                    {
                        throw new ArgumentException("Matching rule name cannot be empty.");
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        protected void tree_NodeUpdated(object sender, DevExpress.Web.Data.ASPxDataUpdatedEventArgs e)
        {
            // Marks any exception from the tree's own data step as handled; the rename was done in
            // tree_NodeUpdating.
            e.ExceptionHandled = true;
        }

        /// <summary>
        /// Removes a rule node. A stored rule (RuleId &gt; 0) is deleted through RuleHelper and
        /// dropped from the session list by id; an unsaved one is only dropped from the list by
        /// entity id and name. If it was the active rule, all active-rule state is cleared, and the
        /// tree is rebuilt.
        /// </summary>
        protected void tree_NodeDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            try
            {
                var tree = sender as ASPxTreeList;
                var nodeKeyString = e.Keys[0].ToString();
                var node = tree.FindNodeByKeyValue(nodeKeyString);

                EnsureNode(node);

                var bCleanMemberVariables = false;
                long nodeId = (long)node.GetValue("RuleId");
                long ruleId = -1;
                object entityIdObj = node.GetValue("EntityId");
                string entityName = node.GetValue("EntityName") as string;
                string ruleName = node.GetValue("RuleName") as string;

                // The variable ruleId receives the parsed EntityId and is used below to match
                // entries by entity.
                if (node.Level == 2 && entityIdObj != null && Int64.TryParse(entityIdObj.ToString(), out ruleId))
                {
                    if (nodeId > 0)
                    {
                        // Convert.ToInt32 throws OverflowException for ids above int.MaxValue.
                        var mtchRule = this.RuleHelper.GetMatchingRuleByMasterRuleId(Convert.ToInt32(nodeId));
                        if (mtchRule != null)
                        {
                            // The stored rule is deleted before the session list changes, so a
                            // failure here leaves the list as it was.
                            this.RuleHelper.DeleteRule(mtchRule);
                        }

                        var rules = GetMatchingRules();
                        // Where and ToList build a new list, which is why it is written back to
                        // Session.
                        rules = rules.Where(a => a.RuleId != nodeId).ToList();

                        this.Session[MatchingTreeKey] = null; // Set directive to clear the cash
                        this.Session[MatchingRulesKey] = rules;

                        if (this._activeMatchingRule != null &&
                            this._activeMatchingRule.RuleId == nodeId)
                        {
                            bCleanMemberVariables = true;
                        }
                    }
                    else
                    {
                        var rules = GetMatchingRules();

                        // All entries with this entity id and name are removed.
                        rules = rules.Except(rules.Where(f => f.EntityId == ruleId && f.RuleName == ruleName)).ToList();

                        // Unsaved rules have no usable id, so the active rule is compared by
                        // entity name and rule name.
                        if (this._activeMatchingRule != null &&
                            this._activeMatchingRule.EntityName == entityName &&
                            this._activeMatchingRule.RuleName == ruleName)
                        {
                            bCleanMemberVariables = true;
                        }

                        this.Session[MatchingTreeKey] = null; // Set directive to clear the cash
                        this.Session[MatchingRulesKey] = rules;
                    }

                    // This also nulls MatchingRulesKey, discarding the list stored just above.
                    if (bCleanMemberVariables)
                    {
                        this._activeMatchingRule = null;
                        this._activeRule = null; // The MatchingRule object associated with the _activeMR
                        this.Session[MatchingRuleKey] = null;
                        this.Session[ActiveRuleKey] = null;
                        this.Session[MatchingRuleMatchKeysKey] = null;
                        this.Session[MatchingRulesKey] = null;
                        this.Session[ActiveViewIndexKey] = null; // Set directive to clear the cash
                    }

                    LoadLhsTreeContent(this.ruleTree);
                }

            }
            catch (Exception ex)
            {
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Marks any exception from the tree's own data step as handled; the removal was done in
        /// tree_NodeDeleting.
        /// </summary>
        protected void tree_NodeDeleted(object sender, DevExpress.Web.Data.ASPxDataDeletedEventArgs e)
        {
            e.ExceptionHandled = true;
        }

        #endregion

        /// <summary>
        /// Sends the client a map from each visible node key to its level as the cpData property,
        /// so script can tell entity rows (1) from rule rows (2). A key 7 on an entity row gives
        /// cpData[7] = 1; children of collapsed nodes are not visible and are left out.
        /// </summary>
        protected void tree_CustomJSProperties(object sender, DevExpress.Web.ASPxTreeList.TreeListCustomJSPropertiesEventArgs e)
        {
            try
            {
                var tree = sender as ASPxTreeList;

                var hashTable = new Hashtable();

                foreach (var node in tree.GetVisibleNodes())
                {
                    hashTable[node.Key] = node.Level;
                }

                e.Properties["cpData"] = hashTable;
            }
            catch (Exception ex)
            {
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Turns a failed FindNodeByKeyValue into an exception "Node not found." before any node
        /// values are read.
        /// </summary>
        private void EnsureNode(TreeListNode node)
        {
            if (node == null)
            {
                throw new Exception("Node not found.");
            }
        }

        /// <summary>
        /// Copies page state from Session into fields. _ldmEntityList is restored before the tree
        /// is rebuilt. The two flags get defaults on first use: quality expanded false, issues only
        /// true, written back so later requests read the same values. Other keys are copied only
        /// when present, so missing keys leave fields as they were.
        /// </summary>
        private void LoadPersistedMembers()
        {
            if (Session[LdmEntityListKey] != null)
            {
                _ldmEntityList = Session[LdmEntityListKey] as List<Framework.ContractModel.Common.LightEntity>;
            }

            LoadLhsTreeContent(ruleTree);

            if (Session[IsQualityExpandedKey] == null)
            {
                Session[IsQualityExpandedKey] = false;
            }

            // The key was filled just above when missing, so the unbox does not meet null.
            _isExpandedQuality = (bool)Session[IsQualityExpandedKey];

            if (Session[IsOnlyIssuesKey] == null)
            {
                Session[IsOnlyIssuesKey] = true;
            }


            _showIssuesOnly = (bool)Session[IsOnlyIssuesKey];

            if (Session[DetailBucketRowKey] != null)
            {
                _detailBucketRow = Session[DetailBucketRowKey] as LightBucketRow;
            }

            if (Session[MakeAndBreakEntityOfInterestKey] != null)
            {
                _sourceChoiceRowEntity = Session[MakeAndBreakEntityOfInterestKey] as Framework.ContractModel.Common.LightEntity;
            }

            if (Session[MakeAndBreakBucketEntityOfInterestKey] != null)
            {
                _bucketRowEntity = Session[MakeAndBreakBucketEntityOfInterestKey] as Framework.ContractModel.Common.LightEntity;
            }

            if (Session[IsAmbiguityKey] != null)
            {
                _isAmbiguity = (bool)Session[IsAmbiguityKey];
            }

            if (Session[IsIgnoreScopeKey] != null)
            {
                _isIgnoreScope = (bool)Session[IsIgnoreScopeKey];
            }
        }

        /// <summary>
        /// Restores the match keys and the active rule for the setup view; missing keys leave the
        /// fields as they were.
        /// </summary>
        private void LoadSetupPersistedMembers()
        {
            if (Session[MatchingRuleMatchKeysKey] != null)
            {
                _matchKeys = Session[MatchingRuleMatchKeysKey] as List<Service.Matching.MatchRule>;
            }

            if (Session[ActiveRuleKey] != null)
            {
                _activeRule = Session[ActiveRuleKey] as Service.Matching.MatchingRule;
            }
        }

        /// <summary>
        /// Shows content for the MultiView's active view only when a rule is given (MakeAndBreak
        /// also needs _detailBucketRow); otherwise that view's content is hidden. The header is
        /// loaded last in every case.
        /// </summary>
        private void LoadViewContent(MultiView mv, LightMatchingRule lightMatchingRule)
        {
            // An active rule whose MatchRules list exists but is empty forces the setup view; a
            // null list or one with 3 entries keeps the current index.
            mv.ActiveViewIndex = this._activeRule != null && this._activeRule.MatchRules != null && this._activeRule.MatchRules.Count == 0 ? (int)Views.MatchingSetup : mv.ActiveViewIndex;

            switch (mv.ActiveViewIndex)
            {
                case (int)Views.Summary: // summary view control
                    if (lightMatchingRule != null)
                    {
                        SetViewContentVisibility(Views.Summary, true);
                        // The radio value "0" means issues only and "1" means all rows.
                        this.rblMatchingIssues.SelectedItem = this.rblMatchingIssues.Items.FindByValue((this._showIssuesOnly ? "0" : "1"));
                        LoadSummaryGrid(this.summaryGrid, lightMatchingRule.RuleId);
                    }
                    else
                    {
                        SetViewContentVisibility(Views.Summary, false);
                    }
                    break;
                case (int)Views.Detail: // detail list view control
                    if (lightMatchingRule != null)
                    {
                        SetViewContentVisibility(Views.Detail, true);
                        // Without bucket ids in Session the detail content shows but the grid is
                        // not reloaded.
                        if (this.Session[MatchingBucketIdsKey] != null)
                        {
                            var mBktIds = this.Session[MatchingBucketIdsKey] as List<long>;
                            LoadDetailGrid(this.detailsGrid, mBktIds);
                        }
                    }
                    else
                    {
                        SetViewContentVisibility(Views.Detail, false);
                    }
                    break;
                case (int)Views.MakeAndBreak: // this is the make an break view
                    if (lightMatchingRule != null && _detailBucketRow != null)
                    {
                        SetViewContentVisibility(Views.MakeAndBreak, true);

                        // The bucket row's entities are loaded before the first grid, and the
                        // source options before the second, since each grid binds the data loaded
                        // just before it.
                        LoadBucketRowEntities(_detailBucketRow);

                        // Load Src MR Grid
                        LoadMakeBreakGrid(this.makeBreakBucketRowGrid, true, false, false);
                        LoadActionsForBucket();

                        // Load Desc MR Grid
                        LoadSourceOptionEntities(_detailBucketRow);
                        LoadMakeBreakGrid(this.gvwSrcEntityOptionRows, false, true, false);
                    }
                    else
                    {
                        SetViewContentVisibility(Views.MakeAndBreak, false);
                    }
                    break;
                case (int)Views.MatchingSetup: // this is matching rule summary area - it shows the details about how the matching rule matches
                    // Attributes are loaded once from the entity id onto _activeMatchingRule and
                    // stored under MatchingRuleKey, so later requests skip the lookup while they
                    // remain set.
                    if (lightMatchingRule != null && lightMatchingRule.Attributes == null)
                    {
                        _activeMatchingRule.Attributes = GetAttributesByEntityId(_activeMatchingRule.EntityId);
                        Session[MatchingRuleKey] = _activeMatchingRule;
                    }

                    if (lightMatchingRule != null && this._activeRule != null && this._activeRule.MatchRules != null)
                    {
                        SetViewContentVisibility(Views.MatchingSetup, true);
                        LoadScopesForMatchingRule(this.cbxScope, lightMatchingRule.EntityName);
                        LoadRuleDetails(this._activeRule);

                        // The attribute picker is rebound, sorted by Label, only during callbacks
                        // from the picker grid, the attributes panel or the use-attributes
                        // checkbox.
                        if (this.grdAttributesPicker.IsCallback || this.cbpAttributes.IsCallback || this.cbkUseAttributes.IsCallback)
                        {
                            this.grdAttributesPicker.DataSource = this._activeMatchingRule.Attributes.OrderBy(o => o.Label).ToList();
                            this.grdAttributesPicker.DataBind();
                        }
                    }
                    else
                    {
                        SetViewContentVisibility(Views.MatchingSetup, false);
                    }
                    break;
            }

            LoadHeader(lightMatchingRule);
        }

        /// <summary>
        /// This is a hack to ensure that the custom buttons work! :(
        /// </summary>
        protected void SetViewContentVisibility(Views viewName, bool isVisible)
        {
            // headerBox follows isVisible for every view; each case then shows only that view's
            // toolbar items. The Summary and MatchingSetup cases set the scope items, while Detail
            // and MakeAndBreak leave them as they were.
            this.headerBox.Visible = isVisible;

            switch (viewName)
            {
                case Views.Summary:
                    this.liMatchingRule.Visible = isVisible;
                    this.liSummary.Visible = false;
                    this.liDetails.Visible = false;
                    this.lnkSummaryViewSeparator.Visible = false;
                    this.liSaveMatchingRule.Visible = false;
                    this.liScope.Visible = false;
                    this.liScopeLabel.Visible = false;
                    this.SummaryViewRP.Visible = isVisible;
                    break;
                case Views.Detail:
                    this.liMatchingRule.Visible = false;
                    this.liSummary.Visible = isVisible;
                    this.liDetails.Visible = false;
                    this.lnkSummaryViewSeparator.Visible = false;
                    this.liSaveMatchingRule.Visible = false;
                    break;
                case Views.MakeAndBreak:
                    this.liMatchingRule.Visible = false;
                    this.liSummary.Visible = isVisible;
                    this.liDetails.Visible = isVisible;
                    this.lnkSummaryViewSeparator.Visible = isVisible;
                    this.liSaveMatchingRule.Visible = false;
                    break;
                case Views.MatchingSetup:
                    this.liMatchingRule.Visible = false;
                    this.liSummary.Visible = isVisible;
                    this.liDetails.Visible = false;
                    this.lnkSummaryViewSeparator.Visible = false;
                    this.liSaveMatchingRule.Visible = isVisible;
                    this.liScope.Visible = isVisible;
                    this.liScopeLabel.Visible = isVisible;
                    break;
            }
        }

        /// <summary>
        /// Fills the header labels, or hides headerBox when no rule is given. Scopes are fetched
        /// for "ldm." plus the entity name, and the label shown is the one whose TagId equals the
        /// rule's first scope; a rule with Scope [12] shows tag 12's label, and no scopes show
        /// "None".
        /// </summary>
        protected void LoadHeader(LightMatchingRule mr)
        {
            if (mr != null)
            {
                this.lblRuleId.Text = "Id: " + (mr.RuleId == -1 ? "N/A" : mr.RuleId.ToString());
                this.lblRuleName.Text = "Name: " + mr.RuleName;
                if (_matchHelper == null)
                {
                    // The MatchingHelper is created on first use and kept in the field.
                    _matchHelper = new MatchingHelper();
                }

                var scopeName = _matchHelper.GetScopes("ldm." + mr.EntityName);

                this.lblScopeName.Text = "Scope: " + ((mr.Scope != null && mr.Scope.Count > 0) ? scopeName.Where(f => f.TagId == mr.Scope[0]).FirstOrDefault().Label : "None");
            }
            else
            {
                this.headerBox.Visible = false;
            }
        }


        /// <summary>
        /// Loads a stored matching rule by master id and maps it to a LightMatchingRule. As a side
        /// effect it makes that rule active in _activeRule and Session. RuleId takes AlternateId
        /// and RuleVersionId takes Id; entity id and label come from _ldmEntityList by entity name,
        /// and the schema is always "ldm".
        /// </summary>
        private LightMatchingRule GetMatchingRuleById(long id)
        {
            try
            {
                // The helper is created on first use and reused.
                if (this._ruleHelper == null)
                {
                    this._ruleHelper = new Service.Matching.MatchingRuleHelper();
                }

                var matchRule = this._ruleHelper.GetMatchingRuleByMasterRuleId((int)id);

                _activeRule = matchRule; // Store the active rule
                Session[ActiveRuleKey] = _activeRule;

                return new LightMatchingRule
                {
                    RuleId = matchRule.AlternateId,
                    RuleName = matchRule.Name,
                    RuleType = (int)matchRule.BaseRule.RuleType,
                    RuleLabel = matchRule.BaseRule.Label,
                    RuleVersionId = matchRule.Id,
                    RuleDescription = matchRule.BaseRule.Note,
                    EntityName = matchRule.Entity,
                    EntityId = _ldmEntityList.FirstOrDefault(f => f.Name == matchRule.Entity).Id,
                    EntityLabel = _ldmEntityList.FirstOrDefault(f => f.Name == matchRule.Entity).Label,
                    Scope = matchRule.BaseRule.Scopes,
                    SchemaName = "ldm"
                };
            }
            catch (Exception ex)
            {
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }

        }

        /// <summary>
        /// Loads a stored match rule by master id and maps it to a LightMatchRule without changing
        /// the active rule. Each attribute name becomes a LightAttribute with only Name set, and
        /// the entity is built from matchRule.Action, with its id and label taken from
        /// _ldmEntityList by that name.
        /// </summary>
        private LightMatchRule GetMatchRuleById(long id)
        {
            try
            {
                if (this._ruleHelper == null)
                {
                    this._ruleHelper = new Service.Matching.MatchingRuleHelper();
                }

                var matchRule = this._ruleHelper.GetMatchRuleByMasterRuleId((int)id);

                return new LightMatchRule
                {
                    Id = matchRule.AlternateId,
                    Name = matchRule.Name,
                    Attributes = matchRule.Attributes.Select(s => new Framework.ContractModel.Common.LightAttribute { Name = s }).ToList(),
                    AttributesString = matchRule.AttributesAsText,
                    RuleType = (int)matchRule.BaseRule.RuleType,
                    Label = matchRule.BaseRule.Label,
                    RuleVersionId = matchRule.Id,
                    Note = matchRule.BaseRule.Note,
                    Entity = new Framework.ContractModel.Common.LightEntity
                    {
                        Name = matchRule.Action,
                        Id = _ldmEntityList.FirstOrDefault(f => f.Name == matchRule.Action).Id,
                        Label = _ldmEntityList.FirstOrDefault(f => f.Name == matchRule.Action).Label
                    }
                };
            }
            catch (Exception ex)
            {
                Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }
        #endregion
    }
}
