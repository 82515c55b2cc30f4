/*
 * Answers rule-management queries: it lists rule groups, finds conditional rules by context and
 * keyword, and assembles the details of one rule. Rule groups are two fixed context values
 * ("Mapping", "Composition") plus keyword labels read from adm.tag. Public methods replace a null
 * request with a default or reject it, hand the work to private helpers, and log any exception
 * before rethrowing it. Helpers keep no state between calls; each builds its own SqlConnection or
 * LogicEngineAdmin from DDLService's default connection string. GetRuleDetails combines the rule's
 * keywords, its version history from adm.rules, and the rules that reference it, gathered from the
 * override, composition and mapping services.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.Mapping;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.RulesManager;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.Mapping;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.RulesManagement
{
    public class RulesManagerService : IRulesManagerService
    {

        #region IRulesManagerService Implementation

        /// <summary>
        /// List all the rule group, keyword or definition fact.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <returns>The operation response instance.</returns>
        public ListRuleGroupsResponse ListRuleGroups(ListRuleGroupsRequest request)
        {
            // A null request is treated as a request for every group, so callers may pass nothing
            // to get the full list.
            if (request == null)
                request = new ListRuleGroupsRequest { GroupFilter = Group.All };
            ListRuleGroupsResponse response = new ListRuleGroupsResponse();
            // The list is assigned before the try, so the response never carries a null
            // RuleGroupValues when a helper returns normally.
            response.RuleGroupValues = new List<RuleGroupValue>();
            try
            {
                // Group.All is answered by GetAllRuleGroups, which concatenates the context values
                // followed by the keyword values.
                if (request.GroupFilter == Group.All)
                {
                    response.RuleGroupValues = GetAllRuleGroups();
                    return response;
                }
                response.RuleGroupValues = GetRuleGroupValues(request.GroupFilter);
                return response;
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown unchanged, so callers still see the
                // original failure.
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the rule group values.
        /// </summary>
        /// <param name="groupFilter">The group filter.</param>
        /// <returns>The value collections.</returns>
        private List<RuleGroupValue> GetRuleGroupValues(Group groupFilter)
        {
            // Context values are fixed in code, while keywords are read from the database on every
            // call.
            switch (groupFilter)
            {
                // These two strings are the context values that GetAllConditionalRules recognises:
                // "mapping", compared case-insensitively, selects the FeedMapping rules, and
                // anything else selects Composition.
                case Group.Context:
                    return new List<RuleGroupValue>
                                   {
                                       new RuleGroupValue
                                           {
                                               Group = Group.Context,
                                               GroupValue = "Mapping"
                                           },
                                       new RuleGroupValue
                                           {
                                               Group = Group.Context,
                                               GroupValue = "Composition"
                                           },
                                   };
                case Group.Keyword:
                    {
                        List<RuleGroupValue> returnSet = new List<RuleGroupValue>();
                        // Returns the labels of every tag whose type is named 'Rule Keywords'; the
                        // query has no ORDER BY, so the database decides the order of the returned
                        // rows.
                        const string queryString = "SELECT tag_label l FROM adm.tag l JOIN adm.tag_type t on l.tag_type_id = t.tag_type_id WHERE t.tag_type_name='Rule Keywords';";
                        // A new connection is opened per call and disposed by the using blocks,
                        // even when the reader throws.
                        using (SqlConnection con = new SqlConnection(DDLService.GetDefaultConnectionString()))
                        {
                            con.Open();
                            using (SqlCommand command = new SqlCommand(queryString, con))
                            {
                                using (SqlDataReader reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // A NULL label becomes an empty string rather than being
                                        // skipped, so every row yields exactly one RuleGroupValue.
                                        string groupValue = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                                        returnSet.Add(new RuleGroupValue
                                        {
                                            Group = groupFilter,
                                            GroupValue = groupValue,
                                        });
                                    }
                                }
                            }
                        }
                        return returnSet;
                    }
                // Group.All and any other value fall through to the full list. GetAllRuleGroups
                // asks only for Context and Keyword, so this branch cannot recurse.
                default:
                    return GetAllRuleGroups();
            }
        }

        /// <summary>
        /// Gets all rule groups.
        /// </summary>
        /// <returns>All the rule group values.</returns>
        private List<RuleGroupValue> GetAllRuleGroups()
        {
            List<RuleGroupValue> ruleGroupValues = new List<RuleGroupValue>();
            // Context entries come first and keyword entries follow, which fixes the order callers
            // receive.
            ruleGroupValues.AddRange(GetRuleGroupValues(Group.Context));
            ruleGroupValues.AddRange(GetRuleGroupValues(Group.Keyword));
            return ruleGroupValues;
        }

        /// <summary>
        /// Find all the rules using specified filter.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <returns>The  rule summary of all found rules based on filter.</returns>
        public FindRulesResponse FindRules(FindRulesRequest request)
        {
            // A null request becomes an empty filter with inactive rules excluded, which then
            // takes the unfiltered branch below.
            if (request == null)
            {
                request = new FindRulesRequest();
                request.GroupValues = new List<RuleGroupValue>();
                request.IncludeInactive = false;
            }
            FindRulesResponse response = new FindRulesResponse();
            try
            {
                // Only the first group value is checked for Group.All. If that entry is All, the
                // remaining entries are ignored and every rule is returned.
                if (request.GroupValues == null || request.GroupValues.Count == 0 || request.GroupValues[0].Group == Group.All)
                {
                    response.RuleSummaryInfos = GetAllConditionalRules(null, null);
                    return response;
                }
                // The request's values are split by group. For example,
                // [{Context,"Mapping"},{Keyword,"Tax"}] gives a context filter of ["Mapping"] and
                // a keyword filter of ["Tax"]; entries of any other group are dropped.
                IEnumerable<string> contextFilter = request.GroupValues.Where(g => g.Group == Group.Context).Select(g => g.GroupValue);
                IEnumerable<string> keywordFilter = request.GroupValues.Where(g => g.Group == Group.Keyword).Select(g => g.GroupValue);
                // An empty filter is passed as null, so the helper treats it as "no filter" rather
                // than "match nothing".
                response.RuleSummaryInfos = GetAllConditionalRules(contextFilter.Count() > 0 ? contextFilter.ToList() : null,
                                    keywordFilter.Count() > 0 ? keywordFilter.ToList() : null);
                return response;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all conditional rules based on context and keyword filter.
        /// </summary>
        /// <param name="contextFilters">The context filter.</param>
        /// <param name="keywordFilters">The keyword filters.</param>
        /// <returns>The rule summary of all rules.</returns>
        private List<RuleSummaryInfo> GetAllConditionalRules(List<string> contextFilters, List<string> keywordFilters)
        {
            // Results are built from attribute rules in two steps: rules are gathered per context,
            // then narrowed by keyword.
            List<RuleSummaryInfo> results = new List<RuleSummaryInfo>();
            var allRules = new List<LogicRule>();
            // The LogicEngineAdmin is created per call from the default connection string.
            LogicEngineAdmin logicEngine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // With no context filter, rules from both the Acquisition/FeedMapping and the
            // Delivery/Composition process pairs are loaded.
            if (contextFilters == null || contextFilters.Count == 0)
            {
                allRules.AddRange(logicEngine.GetRulesByType("Acquisition", "FeedMapping", RuleType.Attribute));
                allRules.AddRange(logicEngine.GetRulesByType("Delivery", "Composition", RuleType.Attribute));
            }
            else
            {
                // Each context value is mapped to a process pair. "Mapping", in any letter case,
                // gives Acquisition/FeedMapping; every other value, including unknown text, gives
                // Delivery/Composition. Repeating a context therefore loads its rules again.
                foreach (string filterContext in contextFilters)
                {
                    allRules.AddRange(logicEngine.GetRulesByType(
                            filterContext.ToLower() == "mapping"? "Acquisition" : "Delivery", 
                            filterContext.ToLower() == "mapping"? "FeedMapping" : "Composition", 
                            RuleType.Attribute));
                }
            }
            // Only the first keyword is checked for emptiness. When it is null or empty, the
            // context-filtered rules are summarised without keyword filtering.
            if (keywordFilters == null || keywordFilters.Count == 0 || string.IsNullOrEmpty(keywordFilters[0]) || keywordFilters[0] == "")
            {
                return GetSummaryFromLogicalRules(allRules);
            }
            // Each keyword is applied separately and the matches are appended, so a rule carrying
            // two requested keywords appears once for each. Keywords with no matching rule add
            // nothing.
            foreach (string filterKeyword in keywordFilters)
            {
                // Contains is an exact comparison against the rule's Keywords collection, so
                // letter case must match.
                IEnumerable<LogicRule> logicRules = allRules.Where(r => r.Keywords.Contains(filterKeyword)).Select(r => r);
                if (logicRules == null || logicRules.Count() == 0) continue;
                results.AddRange(GetSummaryFromLogicalRules(logicRules.ToList()));
            }
            return results;
        }

        /// <summary>
        /// Gets the summary from logical rules.
        /// </summary>
        /// <param name="logicRules">The logic rules.</param>
        /// <returns>The rule summary set.</returns>
        private List<RuleSummaryInfo> GetSummaryFromLogicalRules(List<LogicRule> logicRules)
        {
            // One summary is produced per rule, in input order, copying label, id, name, process
            // and subprocess.
            List<RuleSummaryInfo> ruleSummaryInfos = new List<RuleSummaryInfo>();
            foreach (LogicRule logicRule in logicRules)
            {
                ruleSummaryInfos.Add(new RuleSummaryInfo
                {
                    RuleLabel = logicRule.Label,
                    RuleId = logicRule.RuleId,
                    RuleName = logicRule.Name,
                    Process = logicRule.Process,
                    SubProcess = logicRule.SubProcess
                });
            }
            return ruleSummaryInfos;
        }

        /// <summary>
        /// Gets all the rules detail info.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <returns>The rule details instance.</returns>
        public GetRuleDetailsResponse GetRuleDetails(GetRuleDetailsRequest request)
        {
            // A zero MasterRuleId is rejected like a missing request. This check is outside the
            // try, so the exception is not logged.
            if (request == null || request.MasterRuleId == 0) { throw new ArgumentNullException("request"); }
            try
            {
                GetRuleDetailsResponse response = new GetRuleDetailsResponse();
                LogicEngineAdmin logicEngine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                // The rule is looked up by its alternate id. The version id reported below comes
                // from this rule.
                LogicRule currentRule = logicEngine.GetRuleByAlternateId(request.MasterRuleId);
                // The keyword list is read from adm.tag here, so this call costs one database
                // query.
                List<RuleGroupValue> availableKeywords = GetRuleGroupValues(Group.Keyword);
                response.RuleKeywords = new List<RuleKeyword>();
                foreach (RuleGroupValue availableKeyword in availableKeywords)
                {
                    RuleKeyword ruleKeyword = new RuleKeyword();
                    // Only keywords that are both in the tag list and on the rule are added, each
                    // marked as used. Keywords on the rule that are not in the tag list are
                    // omitted, and unused tags are not listed.
                    if (currentRule.Keywords.FirstOrDefault(l => l == availableKeyword.GroupValue) != null)
                    {
                        ruleKeyword.UsedInCurrentRule = true;
                        ruleKeyword.Keyword = availableKeyword.GroupValue;
                        response.RuleKeywords.Add(ruleKeyword);
                    }
                }
                //Get the latest RuleVersionId of the rule that masterRuleId is referring to
                response.RuleVersionId = currentRule.RuleVersionId;
                // Version history and usage lists are both queried with the master id from the
                // request.
                response.RuleAuditSummaryInfos = GetAllRuleVersionIds(request.MasterRuleId);
                response.UsedByRules = GetAllUsedByRules(request.MasterRuleId);
                return response;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all the rules referring to the specified one.
        /// </summary>
        /// <param name="masterRuleId">The child rule id.</param>
        /// <returns>The RuleSummaryInfo listings.</returns>
        private List<UsedByRuleSummaryInfo> GetAllUsedByRules(int masterRuleId)
        {
            // Results are concatenated in the order override, composition, mapping, without
            // removing duplicates across sources.
            List<UsedByRuleSummaryInfo> retSet = new List<UsedByRuleSummaryInfo>();
            retSet.AddRange(GetUsedByOverrideRules(masterRuleId));
            retSet.AddRange(GetUsedByCompositionRules(masterRuleId));
            retSet.AddRange(GetUsedByMappingRules(masterRuleId));
            return retSet;
        }

        /// <summary>
        /// Gets all the rules referring to the specified one.
        /// </summary>
        /// <param name="masterRuleId">The child rule id.</param>
        /// <returns>The RuleSummaryInfo listings.</returns>
        private List<UsedByRuleSummaryInfo> GetUsedByRules(int masterRuleId)
        {
            // Loads attribute rules with empty process and subprocess arguments and compares their
            // child entries' Text with the master rule's name.
            LogicEngineAdmin logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            string masterRuleName = logicEngineAdmin.GetRuleByAlternateId(masterRuleId).Name;
            List<LogicRule> allConditionalRules = logicEngineAdmin.GetRulesByType(String.Empty, String.Empty, RuleType.Attribute);
            List<LogicRule> rulesUsedInCondition = new List<LogicRule>();
            List<IRuleChild> allRulesInConditionalSet = new List<IRuleChild>();
            foreach (LogicRule logicRule in allConditionalRules)
            {
                // Rules without child entries are skipped before any name comparison is made.
                if (logicRule.RulesInSet.Count <= 0) continue;
                List<IRuleChild> ruleChildren = logicRule.RulesInSet;
                allRulesInConditionalSet.AddRange(ruleChildren.Where(r => r.Text == masterRuleName).Select(r => r));
                if (allRulesInConditionalSet.Count <= 0) continue;
                rulesUsedInCondition.Add(logicRule);
            }
            // An empty list is returned when no rule was collected.
            if (rulesUsedInCondition == null || rulesUsedInCondition.Count() == 0) return new List<UsedByRuleSummaryInfo>();
            List<UsedByRuleSummaryInfo> usedByRuleSummaryInfos = new List<UsedByRuleSummaryInfo>();
            foreach (LogicRule logicRule in rulesUsedInCondition.ToList())
            {
                // Context comes from the referencing rule's SubProcess rather than from a fixed
                // string.
                usedByRuleSummaryInfos.Add(
                    new UsedByRuleSummaryInfo
                        {
                            Context = logicRule.SubProcess,
                            RuleId = logicRule.RuleId,
                            RuleLabel = logicRule.Label,
                            RuleName = logicRule.Name
                        });
            }
            return usedByRuleSummaryInfos;
        }

        /// <summary>
        /// Finds all the mapping rules that contains the specified rule.
        /// </summary>
        /// <param name="masterRuleId">The rule id.</param>
        /// <returns>The rule set.</returns>
        private List<UsedByRuleSummaryInfo> GetUsedByMappingRules(int masterRuleId)
        {
            LogicEngineAdmin logicEngine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            // The master rule's label is read so that mapping rules can be matched by name as well
            // as by id.
            string masterRuleLabel = logicEngine.GetRuleByAlternateId(masterRuleId).Label;
            MappingService mapping = new MappingService();
            // ExcludeAttributes is set on the request, and the whole rule list is then filtered in
            // memory.
            var result = mapping.GetRulesList(new GetRulesRequest { ExcludeAttributes = true });
            // A mapping rule matches when its complex rule entry id equals the master id or its
            // entry name equals the master rule's label; either condition is enough.
            IEnumerable<MappingRuleUI> mappingRuleUIs = result.Rules.Where(r => r.ComplexRuleEntryId == masterRuleId || r.ComplexRuleEntryName == masterRuleLabel).Select(r => r);
            if (mappingRuleUIs == null || mappingRuleUIs.Count() == 0) return new List<UsedByRuleSummaryInfo>();
            List<UsedByRuleSummaryInfo> ruleSummaryInfos = new List<UsedByRuleSummaryInfo>();
            foreach (var mappingRuleUI in mappingRuleUIs.ToList())
            {
                // RuleLabel fills both label and name. DetailInfo joins the schema, entity and
                // attribute labels with dots; labels S, E and A give "S.E.A".
                ruleSummaryInfos.Add(new UsedByRuleSummaryInfo
                {
                    Context = "Mapping",
                    RuleId = mappingRuleUI.MasterRuleId,
                    RuleLabel = mappingRuleUI.RuleLabel,
                    RuleName = mappingRuleUI.RuleLabel,
                    DetailInfo = mappingRuleUI.LDMSchemaLabel + "." + mappingRuleUI.LDMEntityLabel + "." + mappingRuleUI.LDMAttributeLabel
                });
            }
            return ruleSummaryInfos;
        }

        /// <summary>
        /// Finds all the composition rules that contains the specified rule.
        /// </summary>
        /// <param name="masterRuleId">The rule id.</param>
        /// <returns>The rule set.</returns>
        private List<UsedByRuleSummaryInfo> GetUsedByCompositionRules(int masterRuleId)
        {
            CompositionRuleManager mgr = new CompositionRuleManager();
            // Every composition rule is loaded and filtered in memory.
            List<CompositionRule> allCompositionRules = mgr.ListAllCompositionRules();
            // A composition rule matches when its Columns is non-null and at least one column's
            // rule entry id equals the master id; rules with null Columns are skipped.
            IEnumerable<CompositionRule> compositionRules = allCompositionRules.Where(c => c.Columns != null && c.Columns.FirstOrDefault(col => col.ColumnRuleEntry.RuleId == masterRuleId) != null).Select(c => c);
            if (compositionRules == null || compositionRules.Count() == 0) return new List<UsedByRuleSummaryInfo>();
            List<UsedByRuleSummaryInfo> ruleSummaryInfos = new List<UsedByRuleSummaryInfo>();
            foreach (var compositionRule in compositionRules.ToList())
            {
                // A composition rule is listed once even if several columns use the master rule;
                // DetailInfo names only the first such column.
                ruleSummaryInfos.Add(new UsedByRuleSummaryInfo
                {
                    Context = "Composition",
                    RuleLabel = compositionRule.RuleName,
                    RuleId = compositionRule.MasterRuleId,
                    RuleName = compositionRule.RuleName,
                    DetailInfo = compositionRule.Columns.FirstOrDefault(c => c.ColumnRuleEntry.RuleId == masterRuleId).Name
                });
            }
            return ruleSummaryInfos;
        }

        /// <summary>
        /// Finds all the override rules that use the specified rule.
        /// </summary>
        /// <param name="masterRuleId">The rule id.</param>
        /// <returns>The rule set.</returns>
        private List<UsedByRuleSummaryInfo> GetUsedByOverrideRules(int masterRuleId)
        {
            LogicEngineAdmin logicEngine = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            OverrideService service = new OverrideService();
            var overrideDefinitions = new ListAllOverridesResponse();
            // Only unexpired overrides are considered, with no activity filter.
            overrideDefinitions = service.ListAllOverrides(new ListAllOverridesRequest { ActivityId = null, IncludeExpired = false });
            // ProcessId is converted to an int and used as the referencing rule's master id.
            // Distinct compares the anonymous pairs by value, so repeated (rule, attribute) pairs
            // collapse to one.
            var keyPairs = overrideDefinitions.OverrideDefinitions.Where(c => c.OverrideRuleId == masterRuleId).Select(c => new {RuleId = Convert.ToInt32(c.ProcessId), AttributeName = c.TargetAttributeName}).Distinct();
            Dictionary<LogicRule, string> rulesMap = new Dictionary<LogicRule, string>();
            foreach (var keyPair in keyPairs)
            {
                // Each remaining pair is resolved to its rule by master id, and the target
                // attribute name is stored as the detail shown for that rule.
                rulesMap.Add(logicEngine.GetRuleByMasterId(keyPair.RuleId), keyPair.AttributeName);
            }
            if (rulesMap == null || rulesMap.Count() == 0) return new List<UsedByRuleSummaryInfo>();
            List<UsedByRuleSummaryInfo> ruleSummaryInfos = new List<UsedByRuleSummaryInfo>();
            // One summary is produced per dictionary key, carrying the attribute name recorded for
            // that rule.
            foreach (LogicRule rule in rulesMap.Keys)
            {
                ruleSummaryInfos.Add(new UsedByRuleSummaryInfo
                {
                    Context = "Composition",
                    RuleLabel = rule.Label,
                    RuleId = rule.RuleId,
                    RuleName = rule.Name,
                    DetailInfo = rulesMap[rule]
                });
            }
            return ruleSummaryInfos;
        }

        /// <summary>
        /// Gets all the rule versions using master rule id.
        /// </summary>
        /// <param name="masterRuleId">The rule master id.</param>
        /// <returns>The rule audit summary informations.</returns>
        private List<RuleAuditSummaryInfo> GetAllRuleVersionIds(int masterRuleId)
        {
            List<RuleAuditSummaryInfo> ruleVersionIdSet = new List<RuleAuditSummaryInfo>();
            // Ordering by version_create_date puts the earliest version first, and the loop below
            // depends on that when it labels the Create event.
            const string queryString = "SELECT r.rule_id,r.version_create_date,r.user_id FROM adm.rules r WHERE r.master_rule_id=@masterRuleId ORDER BY r.version_create_date;";
            using (SqlConnection con = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                con.Open();
                using (SqlCommand command = new SqlCommand(queryString, con))
                {
                    // The master id is bound as a typed Int parameter instead of being formatted
                    // into the SQL text.
                    command.Parameters.Add("@masterRuleId", System.Data.SqlDbType.Int).Value = masterRuleId;
                    // The flag marks the first row as the creation and every later row as an
                    // update; three versions give Create, Update, Update.
                    bool pastFirstRow = false;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position, so the order of the SELECT list
                            // (rule_id, version_create_date, user_id) must be kept.
                            ruleVersionIdSet.Add(new RuleAuditSummaryInfo
                                                     {
                                                         Event = pastFirstRow ? "Update" : "Create",
                                                         EventDateTime = reader.GetDateTime(1),
                                                         RuleVersionId = reader.GetInt32(0),
                                                         UserName = reader.GetString(2)
                                                     });
                            pastFirstRow = true;
                        }
                    }
                }
            }
            // No versions yield an empty list rather than null.
            return ruleVersionIdSet;
        }

        #endregion
    }
}
