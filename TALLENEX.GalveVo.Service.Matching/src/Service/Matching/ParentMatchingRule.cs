/*
 * Runs one parent matching rule against its entity. It first clears the rule's earlier results
 * from adm.match_no_hash, then hands each child match rule, ordered by
 * ChildMatchingRule.SortByPriority, to ChildMatchingRule for processing on the shared data-access
 * connection. Counts from the children are summed into one DataCounts, and a final garbage pass
 * runs once through the first child. The entity, rule id and data access set in the constructor
 * are shared by every step, and errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Utilities;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ContractModel.Matching;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data;

namespace TALLENEX.GalveVo.Service.Matching
{
    public class ParentMatchingRule : MatchingRule
    {
        private Entity _Entity;
        private long _matchingRuleId;
        private SimpleDataAccess _dal;

        /// <summary>
        /// The base constructor deserializes the rule first, so Entity already holds the name used
        /// for this lookup; _Entity is null if no entity has that name.
        /// </summary>
        public ParentMatchingRule(LogicRule logicRule, SimpleDataAccess dal, DDLService ddlService): base(logicRule)
        {
            _Entity = ddlService.LDM.Entities.Where(e => e.EntityName == Entity).FirstOrDefault();

            // _matchingRuleId holds the rule id, while DeleteMatches filters on Id, which is the
            // version id.
            _matchingRuleId = logicRule.RuleId;

            _dal = dal;
        }

        public bool Match(string entityName, out DataCounts stats)
        {
            stats = null;

            using (LoggingManager logger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {
                    bool result = DeleteMatches();

                    // DeleteMatches either returns true or throws, so the children always run
                    // after a delete completes. stats stays null only when an exception escapes.
                    result = result && ProcessEachChildMatchingRule(MatchRules, out stats);

                    return result;
                }
                catch (Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(
                        string.Format("Failed to execute match for parent matching rule {0} and entity {1}", Name, entityName)
                        , ex);
                    throw;
                }
            }
        }

        private bool DeleteMatches()
        {
            using (LoggingManager logger = LoggingManager.LogGalveVoPerformance())
            {
                try
                {
                    bool result;

                    // This first update covers every rule, not just this one: rows whose parent
                    // rule is disabled get bucket_is_active set to 0.
                    string cmdText =
@"
                                    UPDATE adm.match_no_hash SET bucket_is_active=0
                                    FROM adm.match_no_hash m JOIN adm.rules r ON m.parent_rule_id=r.rule_id
                                    WHERE r.enabled='0'
                                    AND m.bucket_is_active <> '0'";

                    using (SqlCommand updateCommand = new SqlCommand(cmdText, _dal.Connection))
                    {
                        _dal.ExecuteNonQuery(updateCommand);
                    }

                    // Next, all rows stored under this rule's version id are removed before the
                    // children write new ones. Id is an int, so it is formatted into the text as a
                    // plain number.
                    cmdText = string.Format(@"

                                delete m
                                from adm.match_no_hash m
                                where
                                    m.parent_rule_id = {0}", Id);

                    using (SqlCommand cmd = new SqlCommand(cmdText, _dal.Connection))
                    {
                        _dal.ExecuteNonQuery(cmd);       
                    }

                    result = true;

                    return result;
                }
                catch(Exception ex)
                {
                    LoggingManager.LogGalveVoSystemError(
                        string.Format("Failed to delete matches for parent matching rule {0}", Name)
                        , ex);
                    throw;
                }
            }
        }

        private bool ProcessEachChildMatchingRule(List<MatchRule> logicRules, out DataCounts stats)
        {
            stats = DataCounts.Empty();

            bool result = true;

            // Children run in priority order, and each receives the parent's Id, entity, rule id
            // and CompleteKeySetRequired flag.
            List<ChildMatchingRule> sortedChildren = ChildMatchingRule.SortByPriority(Id, _Entity, logicRules, _matchingRuleId, CompleteKeySetRequired);

            long? parentRuleScope = GetParentRuleScope();

            DataCounts stat = null;

            foreach (ChildMatchingRule childRule in sortedChildren)
            {
                stat = null;

                // A failing child sets the result to false without stopping the loop, so later
                // children still run.
                if (!childRule.ProcessRecords(parentRuleScope, _dal.Connection, out stat))
                    result = false;

                // A child that reports no stat adds nothing; otherwise its counts are added, so
                // children with 2 and 3 inserts give an InsertCount of 5.
                if (stat != null)
                {
                    stats.ExceptionsCount = stats.ExceptionsCount + stat.ExceptionsCount;
                    stats.InsertCount = stats.InsertCount + stat.InsertCount;
                    stats.UpdateCount = stats.UpdateCount + stat.UpdateCount;
                }
            }

            // Garbage processing runs once, through the first child, and is skipped when there are
            // no children.
            if (sortedChildren.Count > 0)
                sortedChildren[0].ProcessGarbageRecords(parentRuleScope, _dal.Connection);

            return result;
        }

        private long? GetParentRuleScope()
        {
            // Only the first scope is used, and a rule with no scopes gives null.
            if (BaseRule.Scopes != null && BaseRule.Scopes.Count > 0)
            {
                return BaseRule.Scopes[0];
            }

            return null;
        }
    }
}
