/*
 * Handles the callbacks and grid rendering for the matching review control. It creates a new
 * matching rule from callback parameters, colours detail rows by bucket, fills the entity list
 * popup, restores the last active view, and builds the summary and detail grids column by column
 * from DataTables. Session carries state between requests: the active rule in two shapes, the rule
 * list, the tree cache key, the cached summary table and the active view index. Both grid builders
 * clear the columns, turn off autogeneration, add one column per table column (treating the first
 * and last columns specially) and bind at the end. Link cells in the summary grid select their row
 * and raise a 'view~detail' client callback.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.Distribution.Helpers;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.GalveVo.Schedule.Helpers;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Web.Core;
using DevExpress.Utils;
using DevExpress.Web.ASPxCallback;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxTreeList;
using System.Linq.Expressions;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.Data.PivotGrid;

#endregion Using Directives

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMatchingReview : BaseControl  
    {
        protected void cbkAddMatchingRule_Callback(object source, CallbackEventArgs e)
        {
            // An empty parameter leaves e.Result unset and does nothing.
            if (string.IsNullOrEmpty(e.Parameter)) return;

            //-- parse command
            Dictionary<string, string> parms = CallbackHelper.GetParameters(e.Parameter);

            // If any of the four keys is absent, or ent is empty, the method returns without
            // setting e.Result. The missing-arguments message below is reached only when the keys
            // are present but parsing or the entity lookup fails.
            if (parms.ContainsKey("sch") && parms.ContainsKey("ent") && parms.ContainsKey("scope") && parms.ContainsKey("name") && !string.IsNullOrEmpty(parms["ent"]))
            {
                long entityId = -1;
                int scopeId = -1;

                LightEntity en = null;

                // If either value fails to parse, control falls through to the missing-arguments
                // message at the end.
                if (long.TryParse(parms["ent"], out entityId) && int.TryParse(parms["scope"], out scopeId))
                {
                    // The entity id must exist in _ldmEntityList; an unknown id also ends in the
                    // missing-arguments message.
                    if (_ldmEntityList.Any(a => a.Id == entityId))
                    {
                        string message = "";

                        en = _ldmEntityList.FirstOrDefault(a => a.Id == entityId);

                        // Scopes are looked up by the entity name prefixed with the schema, so an
                        // entity named Customer is queried as "ldm.Customer".
                        List<Tag> scopes = MatchHelper.GetScopes("ldm." + en.Name);

                        // The scope tag whose TagId equals the requested scope is passed, or null
                        // if none matches. CanCreateRule decides whether the rule may be created
                        // and fills message when it refuses.
                        if (CanCreateRule(parms["name"], entityId, scopes.FirstOrDefault(f => f.TagId == scopeId), out message))
                        {
                            if (scopes != null)
                            {
                                // Both session entries are cleared before the new rule is built,
                                // so if AddRule fails neither one still points to the previously
                                // active rule.
                                Session[MatchingRuleKey] = null;
                                Session[ActiveRuleKey] = null;

                                // This placeholder holds data the store does not return here
                                // (schema, attributes, entity fields). The rebuild below copies
                                // its schema and attributes forward.
                                _activeMatchingRule = new LightMatchingRule
                                {
                                    RuleId = -1,
                                    SchemaName = "ldm",
                                    SchemaId = en.Schema.Id,
                                    Attributes = GetAttributesByEntityId(entityId),
                                    RuleName = parms["name"],
                                    RuleLabel = parms["name"],
                                    EntityId = en.Id,
                                    EntityLabel = en.Label,
                                    EntityName = en.Name,
                                    Scope = new List<long> { scopeId }
                                };

                                // This domain rule object is the one that AddRule persists; the
                                // light rule above is only used for display and session.
                                _activeRule = new MatchingRule(parms["name"])
                                                  {
                                                      Entity = en.Name,
                                                  };

                                // The scope is also registered on the base rule so that it is
                                // saved with the rule.
                                _activeRule.BaseRule.Scopes.Add(scopeId);

                                // AddRule returns -1 on failure. The placeholder above is then
                                // not stored, and an error message is returned.
                                _activeMatchingRule.RuleId = _ruleHelper.AddRule(_activeRule, SessionCommon.UserName);

                                if (_activeMatchingRule.RuleId == -1)
                                {
                                    e.Result = "Add new matching rule failed";
                                    return;
                                }

                                if (_activeMatchingRule.RuleId != -1)
                                {
                                    // The saved rule is reloaded by the id AddRule returned, cast
                                    // to int, so that store-filled fields such as version id, rule
                                    // type, label and note become available.
                                    _activeRule = _ruleHelper.GetMatchingRuleByMasterRuleId((int) _activeMatchingRule.RuleId);
                                    // RuleId takes the reloaded rule's AlternateId, and
                                    // RuleVersionId takes its Id. Entity id and label are found by
                                    // name in _ldmEntityList; schema and attributes come from the
                                    // placeholder.
                                    _activeMatchingRule = new LightMatchingRule
                                                              {
                                                                  RuleId = _activeRule.AlternateId,
                                                                  RuleName = _activeRule.Name,
                                                                  RuleType = (int) _activeRule.BaseRule.RuleType,
                                                                  RuleLabel = _activeRule.BaseRule.Label,
                                                                  RuleVersionId = _activeRule.Id,
                                                                  RuleDescription = _activeRule.BaseRule.Note,
                                                                  EntityName = _activeRule.Entity,
                                                                  EntityId = _ldmEntityList.FirstOrDefault(f => f.Name == _activeRule.Entity).Id,
                                                                  EntityLabel = _ldmEntityList.FirstOrDefault(f => f.Name == _activeRule.Entity).Label,
                                                                  Scope = _activeRule.BaseRule.Scopes,
                                                                  SchemaName = _activeMatchingRule.SchemaName,
                                                                  SchemaId = _activeMatchingRule.SchemaId,
                                                                  Attributes = _activeMatchingRule.Attributes
                                                              };
                                }

                                // Both shapes of the new rule become the active rule for later
                                // requests.
                                Session[MatchingRuleKey] = _activeMatchingRule;
                                Session[ActiveRuleKey] = _activeRule;

                                // The new rule is appended to the cached rule list. The tree cache
                                // entry is cleared afterwards, so nothing stored under it predates
                                // the new rule.
                                var m =  GetMatchingRules();
                                m.Add(_activeMatchingRule);
                                Session[MatchingRulesKey] =  m;
                                Session[MatchingTreeKey] = null;

                                LoadLhsTreeContent(ruleTree);

                                // Earlier selections are cleared so that only the new rule ends up
                                // selected.
                                ruleTree.UnselectAll();

                                //-- select the new rule
                                var newRule = ruleTree.GetVisibleNodes().Where(w => w.Level == 1 && (long)w.GetValue("EntityId") == _activeMatchingRule.EntityId);
                                // Level 1 nodes are matched by EntityId, and the first match is
                                // expanded so its rule children become visible.
                                newRule.FirstOrDefault().Expanded = true;

                                // Within that entity node, level 2 children are matched to the new
                                // rule by comparing RuleName as strings.
                                var newChildRule = newRule.FirstOrDefault().ChildNodes.Cast<TreeListNode>().Where(w => w.Level == 2 && (w.GetValue("RuleName")).ToString() == _activeMatchingRule.RuleName);

                                // All with a lambda that always returns true acts as a loop here,
                                // selecting and focusing every matching child.
                                newChildRule.All(a => { a.Selected = true; a.Focus(); return true; });

                                // The result is the label, a pipe, then the base rule id, for
                                // example "New Rule Id:|42".
                                e.Result = "New Rule Id:|" + _activeRule.BaseRule.RuleId;

                                return;
                            }

                            // This is reached only when CanCreateRule accepted the rule but the
                            // scope list was null.
                            e.Result = "Add new matching rule failed - Scope List Empty";
                            return;
                        }

                        // When CanCreateRule refuses, its message is returned to the client
                        // unchanged.
                        e.Result = message;
                        return;
                    }
                }

                // This is reached when the keys are present but a value failed to parse or the
                // entity was not found.
                LoggingManager.Debug("Callback arguments missing.");
                e.Result = "Add new matching rule failed - Missing arguments";
            }
        }

        #region Grids
        /// <summary>
        /// Colours data rows by bucket. Consecutive rows that share a bucket_id get the same
        /// colour, and the colour switches between the row and alternating-row back colours each
        /// time the bucket changes. The running state lives in HttpContext.Items for the current
        /// request only.
        /// </summary>
        protected void GridHtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
        {
            try
            {
                if (e != null && e.RowType == GridViewRowType.Data)
                {
                    var grid = sender as ASPxGridView;

                    if (grid != null)
                    {
                        // The row is read from the grid's data source by visible index, so the
                        // bucket_id column must exist in the bound table.
                        var row = grid.GetDataRow(e.VisibleIndex);

                        long bucketId = -1;

                        // Rows whose bucket_id is missing or not a number keep their default
                        // styling.
                        if (row != null && row["bucket_id"] != null && long.TryParse(row["bucket_id"].ToString(), out bucketId))
                        {
                            var lastBucketId = -1L;

                            // Without an HttpContext, lastBucketId stays -1 and no colour is
                            // applied.
                            if (HttpContext.Current != null)
                            {
                                Dictionary<long, long> dic = null;

                                if (HttpContext.Current.Items.Contains(CurrentProcessingBucketIdKey))
                                {
                                    dic = HttpContext.Current.Items[CurrentProcessingBucketIdKey] as Dictionary<long, long>;

                                    if (dic != null)
                                    {
                                        // The dictionary holds a single entry, mapping the last
                                        // bucket id seen to its running counter, so FirstOrDefault
                                        // yields the previous counter.
                                        lastBucketId = dic.FirstOrDefault().Value;

                                        //-- a new bucket id found
                                        if (!dic.ContainsKey(bucketId))
                                        {
                                            // Each bucket change raises the counter by one. Rows
                                            // with buckets 7, 7, 9, 9, 3 get counters 0, 0, 1, 1,
                                            // 2. Because only the last id is remembered, a bucket
                                            // that reappears later gets a new counter.
                                            lastBucketId++;
                                            // The dictionary is replaced rather than extended, so
                                            // it always holds just the latest bucket.
                                            dic = new Dictionary<long, long> { { bucketId, lastBucketId } };
                                            HttpContext.Current.Items[CurrentProcessingBucketIdKey] = dic;
                                        }
                                    }
                                    else
                                        throw new NullReferenceException("Bucket Dictionary is null.");
                                }
                                else
                                {
                                    // The first data row of a request starts the counter at 0,
                                    // which gives it the normal row colour.
                                    lastBucketId = 0;
                                    dic = new Dictionary<long, long> { { bucketId, 0 } };
                                    HttpContext.Current.Items.Add(CurrentProcessingBucketIdKey, dic);
                                }
                            }

                            if (lastBucketId != -1)
                            {
                                // Even counters use the Row back colour and odd counters use the
                                // AlternatingRow back colour.
                                e.Row.BackColor = (lastBucketId % 2 == 0) ? grid.Styles.Row.BackColor : grid.Styles.AlternatingRow.BackColor;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so the grid event still fails.
                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }
        #endregion

        #region Popup Controls

        /// <summary>
        /// Any non-empty parameter rebinds the popup list to _ldmEntityList; the parameter's value
        /// is not otherwise used.
        /// </summary>
        protected void LbPopEntityCallback(object sender, CallbackEventArgsBase e)
        {
            if (!string.IsNullOrEmpty(e.Parameter))
            {
                lbPopEntity.DataSource = _ldmEntityList;
                lbPopEntity.DataBind();
            }
        }
        #endregion

        /// <summary>
        /// Loads the last view the user was on.
        /// </summary>
        private void LoadLastView(MultiView mv)
        {
            var index = Session[ActiveViewIndexKey];

            // The cast expects the session value to be a boxed int; a missing value becomes -1.
            var i = (index != null) ? (int)index : -1;

            // Only indexes 0 to 3 are applied; a missing or out-of-range value leaves the current
            // view unchanged.
            if (i > -1 && i < 4)
            {
                mv.ActiveViewIndex = i;
            }
        }

        private void LoadSummaryGrid(ASPxGridView grid, long matchingRuleId)
        {
            // A rule id of 0 means no rule is chosen, and the grid is left untouched.
            if (matchingRuleId == 0)
            {
                return;
            }

            // The summary table is fetched once and cached in session. Later calls reuse it,
            // whatever matchingRuleId, _showIssuesOnly or _isExpandedQuality are, until that
            // session entry is cleared.
            if (Session[SummaryDataKey] == null)
            {
                Session[SummaryDataKey] = MatchHelper.GetReportMaster(matchingRuleId, _showIssuesOnly, _isExpandedQuality);
            }

            var dt = (DataTable)Session[SummaryDataKey];

            grid.DataSource = dt;
            // Columns are cleared even when the table is null or empty, which leaves the grid with
            // no columns.
            grid.Columns.Clear();

            if (dt != null && dt.Columns.Count > 0)
            {
                // The first table column serves as the row key, and the last is treated as the
                // make & break flag.
                grid.KeyFieldName = dt.Columns[0].ColumnName;
                grid.AutoGenerateColumns = false;

                var lastOrdinal = dt.Columns.Count - 1;

                //-- add the columns to the grid
                dt.Columns.Cast<DataColumn>().All(v =>
                {
                    //-- row select Column
                    if (v.Ordinal == 0)
                    {
                        // The first table column produces two grid columns: a selection checkbox
                        // and a link cell showing the key.
                        grid.Columns.Add(new GridViewCommandColumn()
                        {
                            ShowSelectCheckbox = true,
                            Width = Unit.Pixel(35)
                        });

                        // Clicking the link selects its row by the cell's cpVisibleIndex, then
                        // raises the 'view~detail' callback.
                        grid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = "#",
                            VisibleIndex = v.Ordinal,
                            DataItemTemplate = new GridCellLinkTemplate
                            {
                                ShowAsLink = true,
                                OnClientClick = "function(s,e){summaryGrid.SelectRowOnPage(s.cpVisibleIndex); contentCBP.PerformCallback('view~detail');}",
                                StaticTooltip = "Click to open matching details."
                            },
                            ToolTip = v.Caption,
                            ReadOnly = true,
                            Width = Unit.Pixel(70)
                        });
                    }
                    else if(v.Ordinal == lastOrdinal)
                    {
                        // The last column shows an image when its value is true, marking rows
                        // where make & break was applied.
                        GridViewDataTextColumn col = new GridViewDataTextColumn
                                                     {
                                                         Caption = "&nbsp;",
                                                         FieldName = v.ColumnName,
                                                         DataItemTemplate = new GridCellStateImageTemplate
                                                         {
                                                             TrueProperties = new GridCellStateImageTemplate.CellImage
                                                                              {
                                                                                  UseImage = true,
                                                                                  Tooltip = "Make & Break was applied on this row."
                                                                              }
                                                         },
                                                         Width = Unit.Pixel(25),
                                                         VisibleIndex = v.Ordinal,
                                                         ToolTip = "Make & Break was applied on this row.",
                                                         ReadOnly = true
                                                     };
                        // Header filter, filter row menu and auto filter are enabled so that users
                        // can filter on the flag.
                        col.Settings.AllowHeaderFilter = DefaultBoolean.True;
                        col.Settings.ShowFilterRowMenu = DefaultBoolean.True;
                        col.Settings.AllowAutoFilter = DefaultBoolean.True;
                        grid.Columns.Add(col);

                    }
                    else
                    {
                        //-- create link template for the count values
                        switch (v.ColumnName)
                        {
                            case "Duplicates":
                                // Duplicates counts get the same link behaviour as the key column.
                                grid.Columns.Add(new GridViewDataTextColumn
                                {
                                    FieldName = v.ColumnName,
                                    DataItemTemplate = new GridCellLinkTemplate
                                    {
                                        ShowAsLink = true,
                                        OnClientClick = "function(s,e){summaryGrid.SelectRowOnPage(s.cpVisibleIndex); contentCBP.PerformCallback('view~detail');}",
                                        StaticTooltip = "Click to open matching details."
                                    },
                                    Caption = v.Caption,
                                    VisibleIndex = v.Ordinal,
                                    ToolTip = v.Caption
                                });

                                break;

                            case "Ambiguity":
                                // Ambiguity counts add "|ambiguity" to the callback parameter so
                                // that the detail view can tell the two cases apart.
                                grid.Columns.Add(new GridViewDataTextColumn
                                {
                                    FieldName = v.ColumnName,
                                    DataItemTemplate = new GridCellLinkTemplate
                                    {
                                        ShowAsLink = true,
                                        OnClientClick = "function(s,e){summaryGrid.SelectRowOnPage(s.cpVisibleIndex);contentCBP.PerformCallback('view~detail|ambiguity');}",
                                        StaticTooltip = "Click to open matching details."
                                    },
                                    Caption = v.Caption,
                                    VisibleIndex = v.Ordinal,
                                    ToolTip = v.Caption
                                });
                                break;

                            default:
                                // Every other column is a plain text column with the table caption
                                // as header and tooltip.
                                grid.Columns.Add(new GridViewDataTextColumn
                                {
                                    FieldName = v.ColumnName,
                                    Caption = v.Caption,
                                    VisibleIndex = v.Ordinal,
                                    ToolTip = v.Caption
                                });
                                break;
                        }
                    }
                    // Returning true keeps All iterating, so every table column is processed.
                    return true;
                });

                // Binding happens once, after all columns are added.
                grid.DataBind();
            }
        }

        private void LoadDetailGrid(ASPxGridView grid, List<long> bucketIds)
        {
            // A null list leaves the grid untouched.
            if (bucketIds == null)
            {
                return;
            }

            //-- if ambiguity get all bucket ids
            if (_isAmbiguity)
            {
                // For an ambiguity row, only the first bucket id is used, to fetch all bucket ids
                // belonging to that row. The list must therefore hold at least one id.
                bucketIds = MatchingManager.GetAllBucketIdsForAmbiguityRow(_activeMatchingRule.RuleId, bucketIds[0]);
            }

            // The entity id is cast to int for the query; the active rule must already be set in
            // _activeMatchingRule.
            var dt = MatchingManager.GetMatchingDetails((int)_activeMatchingRule.EntityId, bucketIds, _activeMatchingRule.RuleId, false);

            // With no table or no columns, the grid keeps its previous data and columns.
            if (dt != null && dt.Columns.Count > 0)
            {
                grid.DataSource = dt;
                grid.Columns.Clear();
                // The grid is keyed on match_id wherever that column sits in the table.
                grid.KeyFieldName = "match_id";
                grid.AutoGenerateColumns = false;

                var lastOrdinal = dt.Columns.Count - 1;

                dt.Columns.Cast<DataColumn>().All(v =>
                {
                    //-- row select Column
                    if (v.Ordinal == 0)
                    {
                        // The Action column has no field and is placed at index 0. Its link passes
                        // the five listed row fields as JS properties to OpenMakeAndBreak.
                        grid.Columns.Add(new GridViewDataTextColumn()
                        {
                            Caption = "&nbsp;",
                            DataItemTemplate = new GridCellLinkTemplate
                            {
                                ShowAsLink = true,
                                OnClientClick = "function(s,e){OpenMakeAndBreak(s,e);}",
                                StaticText = "Action",
                                StaticTooltip = "Click to open make & break report.",
                                AttachJsProperties = true,
                                JsPropertiesFields = new List<string> { "match_id", "bucket_id", "SourceSchemaId", "bucketEntityId", "ac_id" }
                            },
                            Width = Unit.Pixel(80),
                            VisibleIndex = v.Ordinal,
                            ReadOnly = true
                        });

                        // Every data column's visible index is shifted by one to make room for
                        // Action. Columns id, a, b, flag become Action 0, id 1, a 2, b 3, flag 4.
                        grid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = v.Caption,
                            VisibleIndex = v.Ordinal + 1,
                            ToolTip = v.Caption,
                            ReadOnly = true,
                            Visible = true
                        });
                    }
                    else if(v.Ordinal == lastOrdinal)
                    {
                        // As in the summary grid, the last column shows the make & break image
                        // when true.
                        GridViewDataTextColumn col = new GridViewDataTextColumn
                                                     {
                                                         Caption = "&nbsp;",
                                                         FieldName = v.ColumnName,
                                                         DataItemTemplate = new GridCellStateImageTemplate
                                                         {
                                                             TrueProperties = new GridCellStateImageTemplate.CellImage
                                                                              {
                                                                                  UseImage = true,
                                                                                  Tooltip = "Make & Break was applied on this row."
                                                                              }
                                                         },
                                                         Width = Unit.Pixel(30),
                                                         VisibleIndex = v.Ordinal + 1,
                                                         ReadOnly = true
                                                     };

                        // Header filter and filter row menu are enabled, but unlike the summary
                        // grid, auto filter is not set.
                        col.Settings.AllowHeaderFilter = DefaultBoolean.True;
                        col.Settings.ShowFilterRowMenu = DefaultBoolean.True;
                        grid.Columns.Add(col);
                    }
                    else
                    {
                        //-- make specific columns hidden
                        var isVisible = true;

                        // These id columns are added but hidden; bucket_id and ac_id stay visible.
                        if (v.ColumnName == "match_id" || v.ColumnName == "bucketEntityId" || v.ColumnName == "SourceSchemaId")
                        {
                            isVisible = false;
                        }

                        grid.Columns.Add(new GridViewDataTextColumn
                        {
                            FieldName = v.ColumnName,
                            Caption = v.Caption,
                            VisibleIndex = v.Ordinal + 1,
                            ToolTip = v.Caption,
                            ReadOnly = true,
                            Visible = isVisible
                        });
                    }
                    
                    // Returning true keeps All iterating over every column.
                    return true;
                });

                // The grid is bound once all columns are in place.
                grid.DataBind();
            }
        }
    }
}
