/*
 * Handles the callbacks of a matching-review control: it switches between the setup, summary,
 * detail and make-and-break views, loads the rule picked in a tree, saves rules and reselects the
 * active rule in the tree. State is carried between callbacks in Session: the view index, the
 * active rule in its light and full forms, selected bucket ids and the detail bucket row. Each
 * callback either rebuilds the fields _activeMatchingRule, _activeRule and _detailBucketRow from
 * Session or writes them back to it. The attribute helpers return an entity's enabled, non-primary
 * attributes and cache each list under LdmEntityAttributesKey plus the entity name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using TALLENEX.GalveVo.Service.Matching;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.TM.Framework.DDL;
using Attribute = TALLENEX.TM.Framework.DDL.Attribute;
using TALLENEX.GalveVo.Service.DataRequest;
using DataTable = System.Data.DataTable;

namespace TALLENEX.GalveVo.UI
{
    public partial class ctlMatchingReview : BaseControl
    {
        #region Methods

        /// <summary>
        /// Resolves the match rule for a master rule id and uses its Action as the LDM entity name.
        /// Unlike the two helpers below, it logs and rethrows instead of returning null.
        /// </summary>
        private List<LightAttribute> GetEntityAttributesByMatchRuleId(long id)
        {
            try
            {
                // The helper is created on first use and then reused by later calls on the same
                // instance.
                if (_ruleHelper == null)
                {
                    _ruleHelper = new MatchingRuleHelper();
                }
                // The long id is narrowed to int because the helper takes an int.
                var matchRule = _ruleHelper.GetMatchRuleByMasterRuleId((int)id);

                // All three attribute helpers build the same cache key from the entity name, so a
                // list cached by one of them is returned by the others for that entity.
                var attributesFromCache = Common.GetItem(LdmEntityAttributesKey + matchRule.Action) as List<LightAttribute>;
                if (attributesFromCache != null)
                {
                    return attributesFromCache;
                }

                // Only attributes that are enabled, sit in an enabled group and are not primary
                // are kept, and each is reduced to its id, name and label.
                attributesFromCache = DdlSvc.LDM.Entities[matchRule.Action].Attributes
                                                .Where(att => att.Enabled && att.AttributeGroup.Enabled && !att.IsPrimary)
                                                .Select(s => new LightAttribute { Id = s.AttributeID, Name = s.AttributeName, Label = s.AttributeLabel })
                                                .ToList();
                // The list is cached with AttributesDependencyCacheKey as its dependency.
                Common.AddItemToCache(LdmEntityAttributesKey + matchRule.Action, attributesFromCache, AttributesDependencyCacheKey);
                return attributesFromCache;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(e);
                throw;
            }
        }

        /// <summary>
        /// Maps an LDM entity id to its name through _ldmEntityList and then returns that entity's
        /// filtered attributes. Any failure gives null rather than an exception.
        /// </summary>
        private List<LightAttribute> GetAttributesByEntityId(long entityId)
        {
            try
            {
                string entity;

                try
                {
                    // If no entity has this id, FirstOrDefault yields null and reading Name
                    // throws. The inner catch logs this the same way as the empty-name case and
                    // returns null.
                    entity = _ldmEntityList.FirstOrDefault(f => f.Id == entityId).Name;
                    if (String.IsNullOrEmpty(entity))
                    {
                        throw new ArgumentException("Entity is null or empty.");
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.LogGalveVoSystemError(e);
                    return null;
                }

                // Cache hit path; a miss falls through to a DDL lookup whose result is stored for
                // later calls.
                var lstAttrFromCache = Common.GetItem(LdmEntityAttributesKey + entity) as List<LightAttribute>;
                if (lstAttrFromCache != null)
                {
                    return lstAttrFromCache;
                }

                lstAttrFromCache = DdlSvc.LDM.Entities[entity].Attributes
                                                .Where(att => att.Enabled && att.AttributeGroup.Enabled && !att.IsPrimary)
                                                .Select(s => new LightAttribute { Id = s.AttributeID, Name = s.AttributeName, Label = s.AttributeLabel })
                                                .ToList();
                Common.AddItemToCache(LdmEntityAttributesKey + entity, lstAttrFromCache, AttributesDependencyCacheKey);

                return lstAttrFromCache;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(e);
                return null;
            }
        }

        /// <summary>
        /// Gets List<LightAttribute> from LDM by entityName. Each attribute has Id, Label and Name properties filled.
        /// </summary>
        /// <param name="entityName"></param>
        /// <returns></returns>
        private List<LightAttribute> GetAttributesByEntityName(string entityName)
        {
            try
            {
                // An empty name is turned into an exception so that it follows the same
                // log-and-return-null path as a failed lookup.
                if (String.IsNullOrEmpty(entityName))
                {
                    throw new ArgumentException("Entity is null or empty.");
                }

                var lstAttrFromCache = Common.GetItem(LdmEntityAttributesKey + entityName) as List<LightAttribute>;
                if (lstAttrFromCache != null)
                {
                    return lstAttrFromCache;
                }

                lstAttrFromCache = DdlSvc.LDM.Entities[entityName].Attributes
                                                .Where(att => att.Enabled && att.AttributeGroup.Enabled && !att.IsPrimary)
                                                .Select(s => new LightAttribute { Id = s.AttributeID, Name = s.AttributeName, Label = s.AttributeLabel })
                                                .ToList();
                Common.AddItemToCache(LdmEntityAttributesKey + entityName, lstAttrFromCache, AttributesDependencyCacheKey);

                return lstAttrFromCache;
            }
            catch (Exception e)
            {
                LoggingManager.LogGalveVoSystemError(e);
                return null;
            }
        }

        /// <summary>
        /// Main content-panel callback. The parameter is parsed into key/value pairs, and only the
        /// first key picks the action: view, load, makeBreakAction or enableSave.
        /// </summary>
        protected void ContentCbpCallback(object sender, CallbackEventArgsBase e)
        {
            try
            {
                if (!String.IsNullOrEmpty(e.Parameter))
                {
                    var arguments = CallbackHelper.GetParameters(e.Parameter);
                    if (arguments != null && arguments.Count > 0)
                    {
                        switch (arguments.Keys.FirstOrDefault())
                        {
                            case "view":
                                // Only the light rule is restored here; _activeRule is used as it
                                // already stands on this instance.
                                _activeMatchingRule = Session[MatchingRuleKey] as LightMatchingRule;
                                switch (arguments["view"])
                                {
                                    case "detail":
                                        // Detail and summary need at least one match rule.
                                        // Otherwise the user is sent to the setup view.
                                        if (_activeRule.MatchRules != null && _activeRule.MatchRules.Count > 0)
                                        {
                                            // The selected buckets are captured only when moving
                                            // from the summary grid, so the detail view shows
                                            // those buckets. Cast<long> expects the field values
                                            // to be boxed longs.
                                            if (mView.ActiveViewIndex == (int)Views.Summary)
                                            {
                                                var selectedBuckets = summaryGrid.GetSelectedFieldValues("bucket_id");
                                                if (selectedBuckets != null)
                                                {
                                                    Session[MatchingBucketIdsKey] = selectedBuckets.Cast<long>().ToList();
                                                }
                                            }

                                            Session[ActiveViewIndexKey] = (int)Views.Detail;
                                            mView.ActiveViewIndex = (int)Views.Detail;
                                        }
                                        else
                                        {
                                            mView.ActiveViewIndex = (int)Views.MatchingSetup;
                                            Session[ActiveViewIndexKey] = (int)Views.MatchingSetup;
                                        }
                                        break;
                                    case "summary":
                                        if (_activeRule.MatchRules != null && _activeRule.MatchRules.Count > 0)
                                        {
                                            mView.ActiveViewIndex = (int)Views.Summary;
                                            Session[ActiveViewIndexKey] = (int)Views.Summary;
                                        }
                                        else
                                        {
                                            mView.ActiveViewIndex = (int)Views.MatchingSetup;
                                            Session[ActiveViewIndexKey] = (int)Views.MatchingSetup;
                                        }
                                        break;
                                    // With arg01 the user picked a row in the details grid;
                                    // without it, the make-and-break view resumes from the state
                                    // held in Session.
                                    case "makebreak":

                                        //Check if DetailBucketRow is to be initialized
                                        if (arguments.ContainsKey("arg01"))
                                        {
                                            long bucketRowMatchId = -1, bucketRowEntityId = -1, bucketRowSchemaId = -1, bucketRowBucketId = -1, bucketRowAcId = -1, bucketRowRuleId = -1;
                                            // arg01 is the match id, which is the details grid
                                            // key. If it does not parse, nothing is read from the
                                            // grid and the entity of interest is left as it was.
                                            if (long.TryParse(arguments["arg01"], out bucketRowMatchId))
                                            {
                                                var values = detailsGrid.GetRowValuesByKeyValue(bucketRowMatchId, "bucketEntityId", "SourceSchemaId", "bucket_id", "ac_id", "Rule Id") as object[];
                                                if (values != null && values.Count() > 0)
                                                {
                                                    // All five values must parse. If any fails,
                                                    // _detailBucketRow is not rebuilt and Session keeps
                                                    // the previous detail row. For example, a row with
                                                    // values 7, 3, 15, 2 and 9 gives entity 7 in schema
                                                    // 3, bucket 15, ac 2 and rule 9.
                                                    if (long.TryParse(values[0].ToString(), out bucketRowEntityId)
                                                        && long.TryParse(values[1].ToString(), out bucketRowSchemaId)
                                                        && long.TryParse(values[2].ToString(), out bucketRowBucketId)
                                                        && long.TryParse(values[3].ToString(), out bucketRowAcId)
                                                        && long.TryParse(values[4].ToString(), out bucketRowRuleId)
                                                        )
                                                        {
                                                            _detailBucketRow = new LightBucketRow
                                                            {
                                                                EntityObject = new LightEntity { Id = bucketRowEntityId, Schema = new LightSchema { Id = bucketRowSchemaId } },
                                                                BucketId = bucketRowBucketId,
                                                                MatchId = bucketRowMatchId,
                                                                AcId = bucketRowAcId,
                                                                MatchRuleId = bucketRowRuleId
                                                            };
                                                            Session[DetailBucketRowKey] = _detailBucketRow;
                                                        }
                                                }
                                                // Once a new row is chosen, any entity of interest
                                                // from an earlier make-and-break session is dropped.
                                                Session[MakeAndBreakBucketEntityOfInterestKey] = null;
                                                _bucketRowEntity = null;
                                            }
                                        }
                                        else
                                        {
                                            _bucketRowEntity = Session[MakeAndBreakBucketEntityOfInterestKey] as LightEntity;
                                            _detailBucketRow = Session[DetailBucketRowKey] as LightBucketRow;
                                        }
                                        Session[ActiveViewIndexKey] = (int)Views.MakeAndBreak;
                                        mView.ActiveViewIndex = (int)Views.MakeAndBreak;
                                        break;
                                    case "setup":
                                        Session[ActiveViewIndexKey] = (int)Views.MatchingSetup;
                                        mView.ActiveViewIndex = (int)Views.MatchingSetup;
                                        break;
                                }

                                // An unknown view value leaves the view index unchanged, but the
                                // content of the current view is still reloaded.
                                if (_activeMatchingRule != null)
                                {
                                    LoadViewContent(mView, _activeMatchingRule);
                                }

                                break;
                            // Loads the rule whose tree node key is given. A key that is not
                            // numeric ends the callback without changes.
                            case "load":
                                long entityId = 0;
                                if (!long.TryParse(arguments["load"], out entityId))
                                {
                                    break;
                                }
                                string entityName, entityLabel, ruleName;

                                // This resolves to the Summary index whichever view was active.
                                mView.ActiveViewIndex = (mView.ActiveViewIndex == (int)Views.Summary) ? mView.ActiveViewIndex : (int)Views.Summary;

                                var treeNode = ruleTree.FindNodeByKeyValue(arguments["load"]);
                                // EnsureNode is called before the node's values are read below.
                                EnsureNode(treeNode);

                                var ruleId = (long)treeNode.GetValue("RuleId");
                                entityName = treeNode.GetValue("EntityName") as string;
                                entityLabel = treeNode.GetValue("EntityLabel") as string;
                                ruleName = treeNode.GetValue("RuleName") as string;
                                // Only level-2 nodes replace the active rule. For other levels,
                                // the rule and view state from earlier callbacks is reused.
                                if (treeNode.Level == 2)
                                {
                                    // A negative RuleId marks a rule without a stored id. It is
                                    // built from the tree values, takes scope and attributes from
                                    // the listed rule of the same name, and gets a fresh
                                    // MatchingRule for that entity.
                                    if (ruleId < 0)
                                    {
                                        var scopeHack = GetMatchingRules().FirstOrDefault(rule => rule.RuleName == ruleName);
                                        _activeMatchingRule = new LightMatchingRule
                                                                {
                                                                    RuleId = ruleId,
                                                                    SchemaName = "ldm",
                                                                    EntityName = entityName,
                                                                    EntityId = _ldmEntityList.FirstOrDefault(m => m.Name == entityName).Id,
                                                                    EntityLabel = entityLabel,
                                                                    RuleName = ruleName,
                                                                    Scope = scopeHack.Scope,
                                                                    Attributes = scopeHack.Attributes
                                                                };
                                        _activeRule = new MatchingRule(_activeMatchingRule.RuleName) { Entity = _activeMatchingRule.EntityName };
                                    }
                                    else
                                    {
                                        // A stored rule is fetched by id and, when it has a name,
                                        // given the name shown in the tree.
                                        _activeMatchingRule = GetMatchingRuleById(ruleId);
                                        if (_activeMatchingRule.RuleName != null)
                                        {
                                            _activeMatchingRule.RuleName = ruleName;
                                        }
                                    }
                                }

                                // A rule without match rules opens the setup view instead of the
                                // summary.
                                if (_activeRule.MatchRules == null || _activeRule.MatchRules.Count == 0)
                                {
                                    mView.ActiveViewIndex = (int)Views.MatchingSetup;
                                }

                                // Summary data, bucket ids and match keys belong to the previous
                                // rule, so they are cleared before the new rule and view are saved
                                // to Session.
                                Session[SummaryDataKey] = null;
                                Session[MatchingRuleKey] = _activeMatchingRule;
                                Session[ActiveRuleKey] = _activeRule;
                                Session[ActiveViewIndexKey] = mView.ActiveViewIndex;
                                Session[MatchingBucketIdsKey] = null;
                                Session[MatchingRuleMatchKeysKey] = null;

                                LoadViewContent(mView, _activeMatchingRule);

                                break;
                            case "makeBreakAction":

                                // Make/break actions are carried out entirely by
                                // ApplyMakeAndBreakAction.
                                ApplyMakeAndBreakAction();

                                break;
                            case "enableSave":
                                // Turns the save button back on; it is turned off after a
                                // successful save in LhsCbpCallback.
                                btnSave.ClientEnabled = true;
                                break;
                        }
                    }
                }
            }
            catch (Exception et)
            {
                LoggingManager.LogGalveVoSystemError(et);
                throw et;
            }
        }

        /// <summary>
        /// Reselects and reloads the active rule. It does nothing until a rule has been loaded or
        /// when the parameter is empty, and it acts only on a reloadActive argument.
        /// </summary>
        protected void MatchingCallBack(object source, CallbackEventArgsBase e)
        {
            try
            {
                if (_activeMatchingRule == null)
                {
                    return;
                }

                if (String.IsNullOrEmpty(e.Parameter))
                {
                    return;
                }

                var arguments = CallbackHelper.GetParameters(e.Parameter);

                if (arguments.ContainsKey("reloadActive"))
                {
                    ruleTree.UnselectAll();
                    // Only visible nodes are searched. The level-1 node for the rule's entity must
                    // be among them, because FirstOrDefault would return null and the expand would
                    // throw.
                    var nodes = ruleTree.GetVisibleNodes();
                    var entityNodes = nodes.Where(w => w.Level == 1 && (long)w.GetValue("EntityId") == _activeMatchingRule.EntityId);
                    entityNodes.FirstOrDefault().Expanded = true;
                    var children = entityNodes.FirstOrDefault().ChildNodes.Cast<TreeListNode>();
                    // All with a lambda that always returns true is used only to visit every child
                    // whose name matches, selecting and focusing each one.
                    children.Where(w => w.Level == 2 && w.GetValue("RuleName").ToString() == _activeMatchingRule.RuleName)
                            .All(a => { a.Selected = true; a.Focus(); return true; }
                            );

                    // When the full rule is not on this instance, it is loaded by the light rule's
                    // id.
                    if (_activeRule == null)
                    {
                        _activeRule = _ruleHelper.GetMatchingRuleByMasterRuleId((int)_activeMatchingRule.RuleId);
                    }

                    if (_activeRule.MatchRules == null || _activeRule.MatchRules.Count == 0)
                    {
                        mView.ActiveViewIndex = (int)Views.MatchingSetup;
                    }

                    // Same Session reset as the load action, so later callbacks start from this
                    // rule with no stale buckets or summary data.
                    Session[SummaryDataKey] = null;
                    Session[MatchingRuleKey] = _activeMatchingRule;
                    Session[ActiveRuleKey] = _activeRule;
                    Session[ActiveViewIndexKey] = mView.ActiveViewIndex;
                    Session[MatchingBucketIdsKey] = null;
                    Session[MatchingRuleMatchKeysKey] = null;

                    LoadViewContent(mView, _activeMatchingRule);
                }
            }
            catch (Exception et)
            {
                LoggingManager.LogGalveVoSystemError(et);
                throw et;
            }
        }

        /// <summary>
        /// Callback for the left-hand tree panel. refresh does nothing in code, save stores the
        /// active rule, and reloadActive only reselects the tree node, without touching the views
        /// or Session.
        /// </summary>
        protected void LhsCbpCallback(object source, CallbackEventArgsBase e)
        {
            try
            {
                if (String.IsNullOrEmpty(e.Parameter))
                {
                    return;
                }

                var arguments = CallbackHelper.GetParameters(e.Parameter);
                if (arguments != null && arguments.Count > 0)
                {
                    switch (arguments.Keys.FirstOrDefault())
                    {
                        case "refresh":
                            break;

                        case "save":

                            // Saving needs both the light and the full rule. If either is missing,
                            // the save is skipped without a message.
                            if (_activeRule == null || _activeMatchingRule == null)
                            {
                                break;
                            }

                            //save
                            string result = "";
                            // The save button stays enabled after a failed save so the user can
                            // try again. The result text is shown in a popup on success and on
                            // failure.
                            if (SaveMatchingRuleAndKeys(out result))
                            {
                                btnSave.ClientEnabled = false;
                            }
                            else
                            {
                                btnSave.ClientEnabled = true;
                            }
                            treeMessage.Text = result;
                            popTreeMessage.ShowOnPageLoad = true;

                            break;

                        case "reloadActive":

                            //reload
                            ruleTree.UnselectAll();
                            var nodes = ruleTree.GetVisibleNodes();
                            var entityNodes = nodes.Where(w => w.Level == 1 && (long)w.GetValue("EntityId") == _activeMatchingRule.EntityId);
                            entityNodes.FirstOrDefault().Expanded = true;
                            var children = entityNodes.FirstOrDefault().ChildNodes.Cast<TreeListNode>();
                            children.Where(w => w.Level == 2 && w.GetValue("RuleName").ToString() == _activeMatchingRule.RuleName)
                                    .All(a => { a.Selected = true; a.Focus(); return true; }
                                    );

                            break;
                    }
                }
            }
            catch (Exception et)
            {
                LoggingManager.LogGalveVoSystemError(et);
                throw et;
            }
        }

        #endregion
    }
}
