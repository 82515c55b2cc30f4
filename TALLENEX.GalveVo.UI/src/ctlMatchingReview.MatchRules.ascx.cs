/*
 * Handles server-side callbacks and grid events for the matching review control. These cover
 * paging and reloading the make-and-break grids, sending attribute selections to and from the
 * client, checking whether a matching rule may use a scope, and editing child match rules. Each
 * callback handler parses its parameter string with CallbackHelper.GetParameters and acts only on
 * the first key, so every request carries one command. Column position, the chosen entity and the
 * ignore-scope flag are kept in Session between callbacks, while _activeMatchingRule and
 * _activeRule hold the rule being worked on. Match rule inserts and updates are saved through
 * RuleHelper first, then written into _activeRule.MatchRules, Session and the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel;
using System.Text;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMatchingReview : BaseControl
    {
        /// <summary>
        /// Serves custom callbacks of the make-and-break grids. The command is the first parsed
        /// key: navigateColumn, select, load or filter. An unknown command does nothing. Column
        /// position and fixed column count are read from Session under keys that end with the grid
        /// ID, so each grid pages independently of the other.
        /// </summary>
        protected void MakeBreakGridCustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            try
            {
                // The sender is the grid that raised the callback, so one handler serves both
                // make-and-break grids and reloads whichever one called.
                ASPxGridView grid = sender as ASPxGridView;
                // A missing sender or empty parameters end the callback without touching Session
                // or the grid.
                if (grid == null || string.IsNullOrEmpty(e.Parameters))
                {
                    return;
                }

                Dictionary<string, string> args = CallbackHelper.GetParameters(e.Parameters);
                if (args != null && args.Count > 0)
                {
                    // The first callback for this grid stores a starting position of 0. Later
                    // callbacks restore the saved value into _variableColumnPosition before any
                    // command changes it.
                    if (Session[VariableColumnPositionKey + grid.ID] == null)
                    {
                        Session[VariableColumnPositionKey + grid.ID] = 0;
                        _variableColumnPosition = 0;
                    }
                    else
                    {
                        _variableColumnPosition = (int)Session[VariableColumnPositionKey + grid.ID];
                    }

                    // Without a stored count, _fixedColumnCount keeps whatever value the field
                    // already holds.
                    if (Session[FixedColumnCountKey + grid.ID] != null)
                    {
                        _fixedColumnCount = (int)Session[FixedColumnCountKey + grid.ID];
                    }

                    switch (args.Keys.FirstOrDefault())
                    {
                        case "navigateColumn":
                            {
                                switch (args["navigateColumn"])
                                {
                                    case "first":
                                        _variableColumnPosition = 0;
                                        break;
                                    case "previous":
                                        // Moves back four columns and stops at zero, e.g. position
                                        // 6 becomes 2 and position 3 becomes 0.
                                        _variableColumnPosition = (_variableColumnPosition - 4) > 0 ? _variableColumnPosition - 4 : 0;
                                        break;
                                    case "next":
                                        int available = 0;
                                        // Moves forward by at most four columns, limited by the
                                        // "available" count the client sends. From position 8 with
                                        // available 2 the result is 10, and with available 10 it
                                        // is 12. A missing or non-numeric count leaves the
                                        // position unchanged.
                                        if (args.ContainsKey("available") && int.TryParse(args["available"].ToString(), out available))
                                        {
                                            _variableColumnPosition = (4 > available) ? _variableColumnPosition + available : _variableColumnPosition + 4;
                                        }
                                        break;
                                    case "last":
                                        // Int32.MaxValue is stored as the position and passed to
                                        // LoadMakeBreakGrid like any other value.
                                        _variableColumnPosition = Int32.MaxValue;
                                        break;
                                }

                                // The new position is saved before the reload so the stored value
                                // matches what is shown. The two flags given to LoadMakeBreakGrid
                                // are opposites: the second is true only for
                                // makeBreakBucketRowGrid, and the third is true for every other
                                // grid.
                                Session[VariableColumnPositionKey + grid.ID] = _variableColumnPosition;
                                LoadMakeBreakGrid(grid, grid.ID == "makeBreakBucketRowGrid", grid.ID != "makeBreakBucketRowGrid", false);
                                break;
                            }
                        case "select":
                            {
                                int rowIndex;
                                // Selection is single-row: every row is cleared before the parsed
                                // index is selected. A non-numeric index leaves the current
                                // selection as it was.
                                if (args["select"] != null && int.TryParse(args["select"], out rowIndex))
                                {
                                    grid.Selection.UnselectAll();
                                    grid.Selection.SelectRow(rowIndex);
                                }

                                break;
                            }
                        case "load":
                            {
                                long id = 0;
                                if (args["load"] != null && long.TryParse(args["load"], out id))
                                {
                                    if (lbxEntitiesOfChoice.SelectedItem != null)
                                    {
                                        long retValue = -1;
                                        object retVal = lbxEntitiesOfChoice.SelectedItem.Value;
                                        if (retVal != null)
                                        {
                                            long.TryParse(retVal.ToString(), out retValue);
                                        }
                                    }

                                    // The parsed id becomes the entity of interest and is put in
                                    // Session under MakeAndBreakEntityOfInterestKey before the
                                    // grid is reloaded. An id that cannot be parsed skips both
                                    // steps.
                                    _sourceChoiceRowEntity = new LightEntity() { Id = id };
                                    Session[MakeAndBreakEntityOfInterestKey] = _sourceChoiceRowEntity;
                                    LoadMakeBreakGrid(grid, grid.ID == "makeBreakBucketRowGrid", grid.ID != "makeBreakBucketRowGrid", false);
                                }

                                break;
                            }
                        case "filter":
                            {
                                switch (args["filter"])
                                {
                                    // Reads the current checkbox state, stores it in Session and
                                    // reloads the calling grid. Any other filter value is ignored.
                                    case "ignoreScope":
                                        _isIgnoreScope = chkIgnoreMatchingScope.Checked;
                                        Session[IsIgnoreScopeKey] = _isIgnoreScope;
                                        LoadMakeBreakGrid(grid, grid.ID == "makeBreakBucketRowGrid", grid.ID != "makeBreakBucketRowGrid", false);
                                        break;
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so the callback still fails for the
                // caller.
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the labels checked in grdAttributesPicker to the client as one string, each
        /// label followed by a semicolon, e.g. labels A and B give "A;B;". When nothing is checked,
        /// e.Result is left unset. cbpAttributes_Callback splits this same format in its
        /// loadSelections command.
        /// </summary>
        protected void cbkUseAttributes_Callback(object source, CallbackEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            Dictionary<string, string> args = CallbackHelper.GetParameters(e.Parameter);
            if (args != null && args.Count > 0)
            {
                switch (args.Keys.FirstOrDefault())
                {
                    case "useattributes":
                        List<object> attrNames = grdAttributesPicker.GetSelectedFieldValues("Label");

                        if (attrNames != null && attrNames.Count > 0)
                        {
                            // Use StringBuilder to add attribute names to out-going result.
                            StringBuilder sb = new StringBuilder(attrNames.Count * 2);
                            // All is used only to visit every label. The lambda always returns
                            // true, so no element ends the loop early.
                            attrNames.All(a =>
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
        }

        /// <summary>
        /// Rebuilds the attribute picker for the active matching rule and checks the rows named in
        /// a semicolon-separated label list. The selectall and clearall commands check or clear
        /// every row.
        /// </summary>
        protected void cbpAttributes_Callback(object sender, CallbackEventArgsBase e)
        {
            if (string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            Dictionary<string, string> args = CallbackHelper.GetParameters(e.Parameter);
            if (args != null && args.Count > 0)
            {
                switch (args.Keys.FirstOrDefault())
                {
                    case "loadSelections":
                        {
                            if (!string.IsNullOrEmpty(args["loadSelections"]))
                            {
                                // Empty entries are dropped, so a trailing semicolon such as in
                                // "A;B;" gives just A and B.
                                string[] attrNames = args["loadSelections"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                if (attrNames.Length > 0 && _activeMatchingRule != null)
                                {
                                    // Attributes are fetched by entity id only when the rule has
                                    // none yet. The result stays on the rule for later callbacks.
                                    if (_activeMatchingRule.Attributes == null)
                                    {
                                        _activeMatchingRule.Attributes = GetAttributesByEntityId(_activeMatchingRule.EntityId);
                                    }

                                    // Binding the attributes sorted by Label fixes the row order
                                    // that the selection loop below walks through.
                                    grdAttributesPicker.DataSource =
                                        _activeMatchingRule.Attributes.OrderBy(o => o.Label);

                                    HashSet<string> itemCheckedArr = new HashSet<string>(attrNames);

                                    // Earlier selections are cleared first, so only the labels
                                    // sent in this request end up checked.
                                    grdAttributesPicker.Selection.UnselectAll();
                                    if (itemCheckedArr.Count > 0)
                                    {
                                        var attributes = _activeMatchingRule.Attributes.Where(a => itemCheckedArr.Contains(a.Label));
                                        // Each visible row's Label is compared with the rule
                                        // attributes whose label is in the requested set, and only
                                        // matching rows are checked. The filtered sequence is
                                        // evaluated again for each row.
                                        for (int i = 0; i < grdAttributesPicker.VisibleRowCount; i++)
                                        {
                                            if (attributes.Any(a => a.Label == grdAttributesPicker.GetRowValues(i, "Label").ToString()))
                                            {
                                                grdAttributesPicker.Selection.SelectRow(i);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "selectall":
                        grdAttributesPicker.Selection.SelectAll();
                        break;
                    case "clearall":
                        {
                            grdAttributesPicker.Selection.UnselectAll();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the new-scope combo box with the scopes of the entity whose id comes in the load
        /// command, looking up the entity's name in _ldmEntityList. A non-numeric id leaves the
        /// combo box unchanged.
        /// </summary>
        protected void cbxNewScope_Callback(object sender, CallbackEventArgsBase e)
        {
            ASPxComboBox cbx = sender as ASPxComboBox;
            if (cbx == null || string.IsNullOrEmpty(e.Parameter))
            {
                return;
            }

            Dictionary<string, string> args = CallbackHelper.GetParameters(e.Parameter);
            if (args != null && args.Count > 0)
            {
                switch (args.Keys.FirstOrDefault())
                {
                    case "load":
                        {
                            long entityId = -1;
                            if (long.TryParse(args["load"], out entityId))
                                LoadScopesForMatchingRule(cbx, _ldmEntityList.FirstOrDefault(f => f.Id == entityId).Name);
                        }
                        break;
                }
            }
        }

        protected void grid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            ASPxGridView grid = sender as ASPxGridView;
            if (grid == null || string.IsNullOrEmpty(e.Parameters))
            {
                return;
            }

            Dictionary<string, string> args = CallbackHelper.GetParameters(e.Parameters);
            if (args != null && args.Count > 0)
            {
                switch (args.Keys.FirstOrDefault())
                {
                    case "load":
                        break;
                }
            }
        }

        /// <summary>
        /// Validates whether a matching rule can set given scope or not for a given Entity id.
        /// </summary>
        private bool CanSetScope(long entityId, Tag scope, List<LightMatchingRule> matchingRules, LightMatchingRule currentMatchingRule, out string errorMessage)
        {
            bool canSetScope = false;
            LightMatchingRule ruleWithOtherScope;
            try
            {
                errorMessage = "";

                // When no list is supplied, the check runs against every rule for the entity
                // except the one whose name equals currentMatchingRule's, so a rule being edited
                // does not clash with itself.
                if (matchingRules == null)
                {
                    matchingRules = GetMatchingRules().Where(w => w.EntityId == entityId && (currentMatchingRule == null || w.RuleName != currentMatchingRule.RuleName)).ToList();
                }

                // A scope with TagId above zero is a real scope. A null scope, or a TagId of zero
                // or below, is handled in the else branch as the 'None' scope.
                if (scope != null && scope.TagId > 0)
                {
                    // Only the first entry of each rule's Scope list is compared, so two rules
                    // collide when their first scope ids are equal.
                    if (matchingRules.Any(w => w.Scope.Count > 0 && w.Scope[0] == scope.TagId))
                    {
                        // There is rule that has same scope.
                        ruleWithOtherScope = matchingRules.Where(w => w.Scope.Count > 0 && w.Scope[0] == scope.TagId).FirstOrDefault();
                        if (ruleWithOtherScope != null)
                        {
                            errorMessage = "Scope:" + scope.Label + " is already set on Rule: " + ruleWithOtherScope.RuleName + ", Entity: " + ruleWithOtherScope.EntityName + ".\r\nPlease select other scope.";
                            canSetScope = false;
                        }
                    }
                    else
                    {
                        canSetScope = true;
                        if (matchingRules.Count > 0)
                        {
                            // A real scope is refused when any other rule for the entity has a
                            // null scope, an empty scope list or a first scope of -1, since each
                            // of these counts as 'None'.
                            if (matchingRules.Any(a => a.Scope == null || a.Scope.Count == 0 || (a.Scope.Count > 0 && a.Scope[0] == -1)))
                            {
                                errorMessage = "Cannot create a matching rule with '" + scope.Label +
                                        "' scope because " + matchingRules[0].EntityName + " entity:  " +
                                        "already contains a matching rule with 'None' scope.\r\n" +
                                        "  If there is a matching rule with 'None' scope for an entity, there " +
                                        "cannot be another matching rule for the same entity.";

                                canSetScope = false;
                            }
                        }
                    }
                }
                else
                {
                    // A 'None' scope is allowed only when the list holds no other rule at all.
                    if (matchingRules.Count() > 0)
                    {
                        errorMessage = "Cannot create a matching rule with 'None' scope because " + matchingRules[0].EntityName + " entity:  " +
                                        "already contains a matching rule.\r\n" +
                                        "  If there is a matching rule with 'None' scope for an entity, there " +
                                        "cannot be another matching rule for the same entity.";
                        canSetScope = false;
                    }
                    else
                    {
                        canSetScope = true;
                    }
                }
                return canSetScope;

            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as not allowed, with an empty message.
                LoggingManager.LogGalveVoSystemError(ex);
                errorMessage = "";
                return false;
            }
        }

        /// <summary>
        /// Checks a new rule for an entity. The name must not already exist for that entity; names
        /// are compared case-insensitively, and only the new name is trimmed, so an existing
        /// "Rule1" clashes with " rule1 ". The scope must then pass CanSetScope against the same
        /// list. When the entity has no rules yet, the rule is accepted without a scope check.
        /// </summary>
        private bool CanCreateRule(string ruleName, long entityId, Tag scope, out string errorMessage)
        {
            bool validEntity;
            List<LightMatchingRule> matchingRules;
            try
            {
                if (_ruleHelper == null)
                    _ruleHelper = new MatchingRuleHelper();

                validEntity = true;
                errorMessage = "";

                matchingRules = GetMatchingRules().Where(w => w.EntityId == entityId).ToList();

                if (matchingRules.Count > 0)
                {
                    if (matchingRules.Any(a => a.RuleName.ToLower() == ruleName.ToLower().Trim()))
                    {
                        validEntity = false;
                        errorMessage = "Entity " + matchingRules[0].EntityName + " contains this rule name already. ";
                    }
                    else
                    {
                        errorMessage = "";
                        // Passing the already filtered list with null as the current rule makes
                        // CanSetScope compare against every existing rule of the entity.
                        validEntity = CanSetScope(matchingRules[0].EntityId, scope, matchingRules, null, out errorMessage);
                    }
                }

                return validEntity;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                errorMessage = "";
                return false;
            }
        }

        protected void cbkCheckEntityUsed_Callback(object source, CallbackEventArgs e)
        {
        }

        /// <summary>
        /// Passes the first scope id of the base rule to the client through the cpScopeId property
        /// of cbxScope. When the base rule has no scopes, the property is cleared instead.
        /// </summary>
        protected void SetScope(MatchingRule mr)
        {
            if (mr.BaseRule != null && mr.BaseRule.Scopes != null && mr.BaseRule.Scopes.Count > 0)
            {
                long tagId = mr.BaseRule.Scopes[0];
                if (cbxScope.JSProperties.ContainsKey("cpScopeId"))
                {
                    cbxScope.JSProperties["cpScopeId"] = tagId;
                }
                else
                {
                    cbxScope.JSProperties.Add("cpScopeId", tagId);
                }
            }
            else
            {
                ClearScope();
            }
        }

        /// <summary>
        /// cpScopeId is set to null only when the key already exists; it is not added when missing.
        /// </summary>
        protected void ClearScope()
        {
            if (cbxScope.JSProperties.ContainsKey("cpScopeId"))
            {
                cbxScope.JSProperties["cpScopeId"] = null;
            }
        }

        /// <summary>
        /// "up" moves the selection by -1 and "down" by +1 through MoveSelection. Any other
        /// parameter does nothing.
        /// </summary>
        protected void grdMatchRules_Callback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (e.Parameters == "up")
                MoveSelection(-1);

            if (e.Parameters == "down")
                MoveSelection(1);
        }

        /// <summary>
        /// While a row is being added or edited, the Scope editor is bound to the scopes of the
        /// active rule's entity under an "ldm." prefix, e.g. entity Trade gives "ldm.Trade". The
        /// first scope is selected and the editor is made read-only, so the user cannot pick
        /// another.
        /// </summary>
        protected void grdMatchRules_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            try
            {
                if ((sender as ASPxGridView).IsNewRowEditing || (sender as ASPxGridView).IsEditing)
                {
                    if (e.Column.Name == "Scope")
                    {
                        ASPxComboBox scopeOptions = (ASPxComboBox)e.Editor;
                        scopeOptions.DataSource = MatchHelper.GetScopes("ldm." + _activeMatchingRule.EntityName);
                        scopeOptions.TextField = "Label";
                        scopeOptions.ValueField = "TagId";
                        scopeOptions.ValueType = typeof(long);
                        scopeOptions.DataBind();
                        scopeOptions.SelectedIndex = 0;
                        scopeOptions.ReadOnly = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// For each data row, the Scope column's combo box settings are bound again to the active
        /// entity's scopes, so the column can show a Label for a stored TagId. Non-data rows return
        /// before any binding.
        /// </summary>
        protected void grdMatchRules_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            try
            {
                if (e.RowType != GridViewRowType.Data)
                {
                    return;
                }

                GridViewDataComboBoxColumn c = (sender as ASPxGridView).Columns["Scope"] as GridViewDataComboBoxColumn;
                if (c != null)
                {
                    c.PropertiesComboBox.DataSource = MatchHelper.GetScopes("ldm." + _activeMatchingRule.EntityName);
                    c.PropertiesComboBox.TextField = "Label";
                    c.PropertiesComboBox.ValueField = "TagId";
                    c.PropertiesComboBox.ValueType = typeof(string);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        protected void grdMatchRules_ParseValue(object sender, ASPxParseValueEventArgs e)
        {
        }

        /// <summary>
        /// Sets the cpEnableSaveButton client property. Both the update and the insert handler call
        /// this after a change has been saved through RuleHelper.
        /// </summary>
        private void EnableSaveButton(ASPxGridView grid)
        {
            if (grid.JSProperties.ContainsKey("cpEnableSaveButton"))
            {
                grid.JSProperties["cpEnableSaveButton"] = "1";
            }
            else
                grid.JSProperties.Add("cpEnableSaveButton", 1);
        }

        /// <summary>
        /// Applies an edited row. It finds the match rule in _activeRule.MatchRules whose
        /// AlternateId equals the row key, then sets its attributes from the attributes text, its
        /// priority and its action. It saves the rule with RuleHelper.UpdateRule and rebinds the
        /// grid from the in-memory list.
        /// </summary>
        protected void grdMatchRules_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
        {
            ASPxGridView grid;
            int priority;
            MatchRule _matchRule;
            ASPxButtonEdit buttonEdit;
            string[] tokens;
            List<LightAttribute> attributes;
            try
            {
                // Get sender
                grid = sender as ASPxGridView;
                if (grid == null)
                {
                    return;
                }

                // Get values from the Grid
                priority = Convert.ToInt32(e.NewValues["Priority"]);

                // Go to data source to Get the match rule with the key
                _matchRule = _activeRule.MatchRules.Find(mr => mr.AlternateId == (int)e.Keys[0]);
                // Scope is set to the scope with id 0 on every update; no edited Scope value is
                // read from e.NewValues.
                _matchRule.Scope = Rules.GetScopeById(0);

                // Get attributes
                buttonEdit = (ASPxButtonEdit)grid.FindEditRowCellTemplateControl((GridViewDataColumn)grid.Columns["AttributesAsText"],
                    "btnDisplayAttributes");

                if (buttonEdit != null)
                {
                    _matchRule.Attributes.Clear();
                    // The text is split on semicolons without dropping empty entries, so a
                    // trailing semicolon gives an empty last token to GetAttributeNames. The
                    // resulting attribute list is also stored in Session under
                    // EditingMatchKeyAttributesKey.
                    tokens = buttonEdit.Text.Split(new char[] { ';' });
                    attributes = GetAttributeNames(tokens);
                    Session[EditingMatchKeyAttributesKey] = attributes;
                    _matchRule.Attributes.AddRange(attributes.Select(s => s.Name).ToList());
                }

                _matchRule.Priority = priority;
                _matchRule.Action = e.NewValues["Action"].ToString();
                _matchRule.EntityName = _activeRule.Entity;

                // Use Ruleset with updated info to persist changes to GTR
                RuleHelper.UpdateRule(_matchRule, SessionCommon.UserName);

                // Tell grid to stop processing. This will prevent a GridView Invalid object name error.
                e.Cancel = true;
                grid.CancelEdit();

                // The updated rule is written back at the index of the same key, so the list, the
                // grid's data source and the Session copy all hold it.
                int index = _activeRule.MatchRules.FindIndex(mr => mr.AlternateId == (int)e.Keys[0]);
                _activeRule.MatchRules[index] = _matchRule;

                grid.DataSource = _activeRule.MatchRules;
                Session[MatchingRuleMatchKeysKey] = _activeRule.MatchRules;

                BindMatchRulesGrid();

                EnableSaveButton(grid);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a new match rule at the end of the list. Its priority is the visible row count
        /// plus one, and its name joins the parent rule name with that number, e.g. rule "R" with
        /// three rows gives "R MatchRuleChild 4" at priority 4.
        /// </summary>
        protected void grdMatchRules_RowInserting(object sender, ASPxDataInsertingEventArgs e)
        {
            try
            {
                // MatchRule name must be unique for a given MatchingRule.
                // MatchRule
                //  - Name
                //  - Attributes
                //  - Priority
                //  - Action
                int priority = grdMatchRules.VisibleRowCount + 1;
                MatchRule _matchRule = new MatchRule(string.Format("{0} MatchRuleChild {1}", _activeMatchingRule.RuleName, priority));
                _matchRule.Scope = Rules.GetScopeById(0);

                ASPxButtonEdit buttonEdit = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl(
                    grdMatchRules.Columns["AttributesAsText"] as GridViewDataColumn, "btnDisplayAttributes");

                if (buttonEdit != null)
                {
                    _matchRule.Attributes.Clear();
                    string[] tokens = buttonEdit.Text.Split(new char[] { ';' });
                    List<LightAttribute> attributes = GetAttributeNames(tokens.AsEnumerable());
                    _matchRule.Attributes.AddRange(attributes.Select(s => s.Name).ToList());
                }

                _matchRule.Priority = (priority == 0) ? 1 : priority;
                _matchRule.EntityName = _activeRule.Entity;
                _matchRule.Action = e.NewValues["Action"].ToString();

                // The rule is saved with RuleHelper.AddRule before it joins
                // _activeRule.MatchRules, so a failed save is logged and rethrown with the list
                // unchanged.
                RuleHelper.AddRule(_matchRule, SessionCommon.UserName);

                // Add to base rule
                _activeRule.MatchRules.Add(_matchRule);

                // Tell grid to stop processing. This will prevent a GridView Invalid object name error.
                e.Cancel = true;
                (sender as ASPxGridView).CancelEdit();

                grdMatchRules.DataSource = _activeRule.MatchRules;
                Session[MatchingRuleMatchKeysKey] = _activeRule.MatchRules;

                BindMatchRulesGrid();

                EnableSaveButton(sender as ASPxGridView);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Binds the match rules grid and expands all its rows, so after each insert or update the
        /// list is shown fully expanded.
        /// </summary>
        private void BindMatchRulesGrid()
        {
            grdMatchRules.DataBind();
            grdMatchRules.ExpandAll();
        }

    }
}
