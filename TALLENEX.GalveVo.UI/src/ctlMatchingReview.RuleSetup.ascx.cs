/*
 * Edits, validates, deletes and reorders the match rules of the active matching rule in a
 * DevExpress grid, and saves the rule's keywords, note and scope. Working state is held in
 * _activeRule and _activeMatchingRule and mirrored into Session under MatchingRuleMatchKeysKey and
 * ActiveRuleKey so it survives callbacks. Priorities are kept as a dense sequence 1..n: delete and
 * move re-sort the rules by Priority, renumber them and persist each one through
 * RuleHelper.UpdateRule. LoadRuleDetails fills the editors and grid from a rule, and
 * SaveMatchingRuleAndKeys writes the editors back to it.
 */
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework;
using TALLENEX.GalveVo.Framework.ContractModel;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Utilities.Lookups;
using DevExpress.Data;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxDataView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Match Review control.
    ///  This review comprises 4 views: Summary, Detail, MakeAndBreak and MatchingSetup
    /// </summary>
    public partial class ctlMatchingReview : BaseControl
    {
        #region Enum Definitions

        public enum Views
        {
            Summary,
            Detail,
            MakeAndBreak,
            MatchingSetup
        }

        public enum IssuesFilter
        {
            OnlyMatchingIssues,
            AllIssues
        }

        #endregion

        public ctlMatchingReview()
        {
        }

        /// <summary>
        /// Retrieves the attributes of the active entity matching the given labels.
        /// </summary>
        private List<LightAttribute> GetAttributeNames(IEnumerable<string> attributeLabels)
        {
            // Finds the active matching rule's entity by exact name in the LDM model; when none
            // matches, FirstOrDefault gives null and the method returns an empty list rather than
            // null.
            var ent = DdlSvc.LDM.Entities.Where(en => en.EntityName == _activeMatchingRule.EntityName).FirstOrDefault();
            var result = new List<LightAttribute>();
            if (ent != null)
            {
                // Keeps attributes whose label appears in attributeLabels (exact, case-sensitive
                // match) and projects each into a LightAttribute; the result follows the entity's
                // attribute order, not the order of attributeLabels.
                result = ent.Attributes.Where(a => attributeLabels.Contains(a.AttributeLabel)).
                        Select(s => new LightAttribute() { Id = s.AttributeID, Name = s.AttributeName, Label = s.AttributeLabel }).ToList();
            }
            return result;
        }

        protected void grdMatchRules_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
        {
            try
            {
                ASPxGridView matchRuleGrid = sender as ASPxGridView;
                if (matchRuleGrid == null)
                {
                    return;
                }
                // The first key is compared with each rule's AlternateId; a delete that carries no
                // keys changes nothing.
                if (e.Keys.Count > 0)
                {
                    // Both branches keep only the rules whose AlternateId differs from the key, so
                    // every rule sharing that id is removed.
                    if ((int)e.Keys[0] > 0)
                    {
                        _activeRule.MatchRules = _activeRule.MatchRules.Where(mr => mr.AlternateId != (int)e.Keys[0]).ToList();
                    }
                    else
                    {
                        _activeRule.MatchRules = _activeRule.MatchRules.Where(mr => mr.AlternateId != (int)e.Keys[0]).ToList();
                    }

                    // The grid's own delete is cancelled because the row has already been dropped
                    // from the in-memory list, and the grid is rebound from that list instead.
                    e.Cancel = true;
                    matchRuleGrid.CancelEdit();
                    matchRuleGrid.DataSource = _activeRule.MatchRules;
                    // The list goes into Session before ResyncMatchRules, which reads it from
                    // there and renumbers it; e.g. deleting priority 2 of 1,2,3 leaves 1,3, which
                    // becomes 1,2 and is saved.
                    Session[MatchingRuleMatchKeysKey] = _activeRule.MatchRules;
                    Session[ActiveRuleKey] = _activeRule;
                    ResyncMatchRules();
                    BindMatchRulesGrid();
                    EnableSaveButton(matchRuleGrid);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        protected void grdMatchRules_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
        {
            if (_activeRule != null && _activeRule.MatchRules != null)
            {
               // A new row defaults to one past the current count, e.g. 3 existing rules give "4";
               // with no rule list the default is 1.
               e.NewValues["Priority"] = (_activeRule.MatchRules.Count + 1).ToString();
             }
            else
            {
                e.NewValues["Priority"] = 1;
            }
        }

        protected void grdMatchRules_RowValidating(object sender, ASPxDataValidationEventArgs e)
        {
            try
            {
                ASPxGridView grid = sender as ASPxGridView;
                if (grid == null)
                {
                    return;
                }
                string strErrorString = "";
                var columns = grid.Columns;
                // The attribute editor lives in the edit-row cell template; if it is not found,
                // only the Action check runs.
                ASPxButtonEdit btnDisplayAttributes = (ASPxButtonEdit)grid.FindEditRowCellTemplateControl((GridViewDataColumn)grid.Columns["AttributesAsText"], "btnDisplayAttributes");
                if (btnDisplayAttributes != null)
                {
                    if (btnDisplayAttributes.Text.Trim().Length == 0)
                    {
                        // Each cell error is given an empty message; the reasons are collected in
                        // strErrorString and shown once through RowError.
                        e.Errors.Add(columns["AttributesAsText"], "");
                        strErrorString += "- Attribute(s) required ";
                    }
                    bool isDup = false;

                    List<string> attributeList = null;
                    if (e.IsNewRow)
                    {
                        // A new row is compared with every existing rule; an edited row excludes
                        // the rule with its own Priority so it is not reported as a duplicate of
                        // itself.
                        attributeList = _activeRule.MatchRules.Select(a => a.AttributesAsText).ToList(); 
                    }
                    else
                    {
                        attributeList = _activeRule.MatchRules.Where(a => a.Priority != Convert.ToInt32(e.NewValues["Priority"])).Select(a => a.AttributesAsText).ToList(); 
                    }
                    for (int i = 0; i < attributeList.Count(); i++)
                    {
                        // Each stored attribute text is split on ';', sorted and rejoined, then
                        // compared case-insensitively with the editor text minus trailing
                        // semicolons. Example: stored "B;A" becomes "A;B" and matches editor text
                        // "a;b;". The editor text is not sorted, so it only matches when already
                        // in ascending order.
                        var atts = attributeList[i].Split(';');
                        var sortedAtt = atts.OrderBy(att => att).ToList();

                        string newAtts = String.Join(";", sortedAtt.ToArray()); //already in sorted order;
                        if (newAtts.ToLower() == btnDisplayAttributes.Text.ToLower().TrimEnd(';'))
                        {
                            isDup = true;
                            break;
                        }
                    }
                    if (isDup)
                    {
                        e.Errors.Add(columns["AttributesAsText"], "");
                        strErrorString += "- Match rule already exists with these attribute(s)";
                    }
                }
                if (e.NewValues["Action"] == null)
                {
                    e.Errors.Add(columns["Action"], "");
                    strErrorString += "- Status required ";
                }

                // Any collected error stops the grid from committing the row.
                if (e.Errors.Count > 0)
                    e.RowError = "Unable to commit changes " + strErrorString;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The update button reads "Add" while a new row is being inserted and "Update" while an
        /// existing row is edited.
        /// </summary>
        protected void grid_OnBeforeGetCallbackResult(object sender, EventArgs e)
        {
            (sender as ASPxGridView).SettingsText.CommandUpdate =
                (sender as ASPxGridView).IsNewRowEditing ? "Add" : "Update";
        }

        /// <summary>
        /// The client sends the chosen attribute text as the callback parameter; writing it into
        /// the edit-row editor lets RowValidating read it.
        /// </summary>
        protected void cbpRefreshAttributeText_CallBack(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
        {
            ASPxButtonEdit btnDisplayAttributes = (ASPxButtonEdit)grdMatchRules.FindEditRowCellTemplateControl((GridViewDataColumn)grdMatchRules.Columns["AttributesAsText"], "btnDisplayAttributes");
            if (btnDisplayAttributes != null)
            {
                btnDisplayAttributes.Text = e.Parameter.ToString();
            }
        }

        /// <summary>
        /// Moves the selected rows by offset positions (negative moves up), keeping their relative
        /// order, then renumbers, saves and rebinds all rules.
        /// </summary>
        protected void MoveSelection(int offset)
        {
            try
            {
                if (grdMatchRules.Selection.Count < 1)
                {
                    return;
                }
                // CanMoveSelection keeps every selected index plus offset inside the visible rows,
                // so the slot writes below stay in range.
                if (!CanMoveSelection(offset))
                {
                    return;
                }
                // Falls back to the session copy when the active rule has no list of its own.
                var rules = _activeRule.MatchRules ?? (Session[MatchingRuleMatchKeysKey] as List<MatchRule>);              
                // Sorting by Priority makes list index i line up with visible grid row i, which
                // the selection checks rely on.
                rules.Sort(delegate(MatchRule x, MatchRule y) { return x.Priority.CompareTo(y.Priority); });
                int count = rules.Count;
                MatchRule[] sortedRules = new MatchRule[count];
                // Place selection
                for (int i = 0; i < count; i++)
                {
                    if (grdMatchRules.Selection.IsRowSelected(i))
                    {
                        sortedRules[i + offset] = rules[i];
                    }
                }
                // Unselected rules fill the remaining empty slots in their original order.
                // Example: A,B,C,D with C selected and offset -1: C goes to slot 1, then A,B,D
                // fill slots 0,2,3, giving A,C,B,D.
                int d = 0;
                for (int i = 0; i < count; i++)
                {
                    if (grdMatchRules.Selection.IsRowSelected(i))
                    {
                        continue;
                    }
                    while (sortedRules[d] != null) { d++; }
                    sortedRules[d] = rules[i];
                    d++;
                }
                // Priorities are rewritten to 1..n in the new order and each rule is saved.
                for (int i = 0; i < count; i++)
                {
                    sortedRules[i].Priority = i + 1;
                    RuleHelper.UpdateRule(sortedRules[i], SessionCommon.UserName);
                }
                // The list is cleared and refilled in place, so any other reference to this same
                // list object sees the new order.
                rules.Clear();
                rules.AddRange(sortedRules);
                grdMatchRules.DataSource = rules; 
                grdMatchRules.DataBind();
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }

        protected bool CanMoveSelection(int offset)
        {
            // Starts at the extremes so the first selected row narrows both bounds.
            int first = int.MaxValue;
            int last = int.MinValue;
            for (int i = 0; i < grdMatchRules.VisibleRowCount; i++)
            {
                if (grdMatchRules.Selection.IsRowSelected(i))
                {
                    if (i < first)
                    {
                        first = i;
                    }
                    if (i > last)
                    {
                        last = i;
                    }
                }
            }
            // Example: 5 rows with rows 0 and 1 selected: offset -1 makes first -1 and returns
            // false; offset 1 makes last 2, below 5, and returns true.
            return (first + offset > -1) &&
            (last + offset < grdMatchRules.VisibleRowCount);
        }

        /// <summary>
        /// Sorts the session list by Priority, renumbers it 1..n and saves each rule; the same list
        /// object is returned.
        /// </summary>
        protected List<MatchRule> ResyncMatchRules()
        {
            var rules = (List<MatchRule>)Session[MatchingRuleMatchKeysKey];
            rules.Sort(delegate(MatchRule x, MatchRule y) { return x.Priority.CompareTo(y.Priority); });
            int count = rules.Count;
            for (int i = 0; i < count; i++)
            {
                rules[i].Priority = i + 1;
                RuleHelper.UpdateRule(rules[i], SessionCommon.UserName);
            }
            return rules;
        }

        protected void LoadRuleDetails(MatchingRule mr)
        {
            ClearScope();
            // Keywords are shown joined by ';', the separator SaveMatchingRuleAndKeys splits on.
            txtKeywords.Text = string.Join(";", mr.Keywords.ToArray());
            txtMatchNotes.Text = mr.Note.ToString();
            LoadScopesForMatchingRule(cbxScope, _activeMatchingRule.EntityName);

            // Selects the combo item whose value equals the rule's first scope; with no scopes the
            // first item is selected.
            if (mr.BaseRule.Scopes != null && mr.BaseRule.Scopes.Count > 0)
                cbxScope.SelectedIndex = (cbxScope.Items.FindByValue(Convert.ToInt64(mr.BaseRule.Scopes[0]))).Index;
            else
                cbxScope.SelectedIndex = 0;

            cbxScope.DropDownButton.Enabled = true;
            grdMatchRules.DataSource = mr.MatchRules;
            BindMatchRulesGrid();
            // Drops cached summary data so it is rebuilt for the newly loaded rule.
            Session[SummaryDataKey] = null;
        }

        protected bool SaveMatchingRuleAndKeys(out string resultMessage)
        {
            bool result = false;
            try
            {
                resultMessage = "Matching rule was saved successfully.";
                // Only rules with a positive RuleId are saved; otherwise false is returned while
                // resultMessage still holds the success text.
                if (_activeMatchingRule.RuleId > 0)
                {
                    if (_activeRule == null)
                    {
                        // When no rule is cached, it is loaded from the service by the master rule
                        // id.
                        _activeRule = _ruleHelper.GetMatchingRuleByMasterRuleId((int)_activeMatchingRule.RuleId);
                    }
                    _activeRule.Keywords.Clear();
                    // Keywords are replaced by the ';'-separated editor text; empty text yields a
                    // single empty keyword.
                    _activeRule.Keywords.AddRange(txtKeywords.Text.Split(';'));
                    _activeRule.CompleteKeySetRequired = true;
                    if (_activeMatchingRule != null)
                    {
                        // The entity is set from the _ldmEntityList entry whose name equals the
                        // active matching rule's entity name.
                        _activeRule.Entity = _ldmEntityList.FirstOrDefault(f => f.Name == _activeMatchingRule.EntityName).Name;
                    }

                    #region Scope
                    // Scope handling runs only when a combo value is selected and the base rule
                    // has a scope list.
                    if (cbxScope.SelectedItem != null && cbxScope.SelectedItem.Value != null &&
                        _activeRule.BaseRule != null && _activeRule.BaseRule.Scopes != null)
                    {
                        long scopeId = Convert.ToInt64(cbxScope.SelectedItem.Value);
                        var scopesResult = MatchHelper.GetScopes(_activeMatchingRule.SchemaName + "." + _activeMatchingRule.EntityName);
                        // The chosen scope is looked up by TagId (null when absent) and checked by
                        // CanSetScope; on refusal its message is returned with false.
                        if (scopesResult != null && !CanSetScope(_activeMatchingRule.EntityId, scopesResult.FirstOrDefault(f => f.TagId == scopeId), null, _activeMatchingRule, out resultMessage))
                        {
                            return false;
                        }
                        else if (scopesResult != null)
                        {
                            // Value -1 clears all scopes; 0 clears the scopes and the combo; any
                            // other value becomes the rule's single first scope.
                            if (scopeId != -1)         // not NoScope selected
                            {
                                // not Master Record selected
                                if (scopeId != 0)
                                {
                                    // add the scope
                                    if (_activeRule.BaseRule.Scopes.Count > 0)
                                    {
                                        _activeRule.BaseRule.Scopes[0] = scopeId;
                                    }
                                    else
                                    {
                                        _activeRule.BaseRule.Scopes.Add(scopeId);
                                    }

                                    // mark the scope as created in this session
                                    if (cbxScope.JSProperties.ContainsKey("cpScopeId"))
                                    {
                                        // JSProperties travel to client script with the callback
                                        // result; the key is added on first use and overwritten
                                        // afterwards.
                                        cbxScope.JSProperties["cpScopeId"] = scopeId; // mark the scope as created                                
                                    }
                                    else
                                    {
                                        cbxScope.JSProperties.Add("cpScopeId", scopeId);
                                    }
                                }
                                else // master record selected
                                {
                                    if (_activeRule.BaseRule.Scopes.Count > 0)
                                    {
                                        _activeRule.BaseRule.Scopes.Clear();
                                    }
                                    ClearScope();
                                }
                            }
                            else             // no scope selected
                            {
                                _activeRule.BaseRule.Scopes.Clear();
                            }

                            resultMessage = "Matching rule was saved successfully.";
                        }
                        else // cannot find scopes for the current entity
                        {
                            // With no scope list for the entity, the rule's scopes are left
                            // unchanged and the selected id is only checked against them.
                            if (_activeRule.BaseRule.Scopes != null)
                            {
                                // perform a linear search
                                if (_activeRule.BaseRule.Scopes.Any(a => a == scopeId)) // found the scope to be valid
                                {
                                    result = true;
                                    resultMessage = "Matching rule was saved successfully.";
                                }
                            }
                        }
                    }
                    #endregion

                    //Save Matching Rule Note
                    _activeRule.Note = txtMatchNotes.Text;
                    
                    //Save  to session
                    Session[ActiveRuleKey] = _activeRule;
                    // Clears the cached list of matching rules so it is reloaded with this change.
                    Session[MatchingRulesKey] = null;
                    
                    //update both match and base rule
                    RuleHelper.UpdateRule(_activeRule, SessionCommon.UserName);
                    // A scope refused by CanSetScope has returned false above, with its message and nothing saved.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported through resultMessage and a false result instead
                // of being rethrown, unlike the grid handlers.
                LoggingManager.LogGalveVoSystemError(ex);
                resultMessage = "Matching rule save failed.";
            }
            return result;
        }
    }
}
