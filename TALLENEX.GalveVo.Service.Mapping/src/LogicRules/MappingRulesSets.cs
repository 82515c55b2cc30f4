/*
 * Holds a list of mapping rule sets (set_type 1). It loads them from the database, finds sets by
 * rule id or set id, and writes them back. Each loading constructor reads the matching set ids,
 * then builds each set with the MappingRulesSet constructor that takes a connection, so every set
 * costs two more queries. RulesToMatchingRuleSets loads the sets of one source entity and keeps
 * those holding any of the given rules. It attaches the rule objects to those sets, orders them by
 * Sequence, and then builds the rule groups of each set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.GalveVo.Framework.ContractModel;

namespace TALLENEX.GalveVo.Service.Mapping.LogicRules
{
    public class MappingRulesSets
    {
        private List<MappingRulesSet> _mappingRulesSets = new List<MappingRulesSet>();

        public MappingRulesSets() {
        }

        /// <summary>
        /// With a null connection the collection stays empty. Sets are ordered by source entity,
        /// then by sequence.
        /// </summary>
        public MappingRulesSets(SqlConnection connection) {
            if (connection != null)
            {
                DataTable theResult;
                theResult = new DataTable();
                theResult = DataAccessGenericHelper.GenericModify("SELECT ruleset_id FROM adm.rule_set WHERE set_type = 1 order by source_entity_id, sequence", connection);

                foreach (DataRow theRow in theResult.Rows)
                {
                    MappingRulesSet aRuleSet = new MappingRulesSet((Int64)theRow["ruleset_id"], connection);
                    // ParentId is copied from the entity id that the set loaded.
                    aRuleSet.ParentId = aRuleSet.EntityId;
                    _mappingRulesSets.Add(aRuleSet);
                }
            }
        }

        /// <summary>
        /// Unlike the constructor above, this one adds no ORDER BY, so the order of the sets is
        /// whatever the database returns.
        /// </summary>
        public MappingRulesSets(Int64 sourceEntityId, SqlConnection connection)
        {
            DataTable theResult;
            theResult = new DataTable();
            theResult = DataAccessGenericHelper.GenericModify("SELECT ruleset_id FROM adm.rule_set WHERE set_type = 1 AND source_entity_id = " + sourceEntityId.ToString() + " ", connection);

            foreach (DataRow theRow in theResult.Rows)
            {
                MappingRulesSet aRuleSet = new MappingRulesSet((Int64)theRow["ruleset_id"], connection);
                aRuleSet.ParentId = aRuleSet.EntityId;
                _mappingRulesSets.Add(aRuleSet);
            }
        }
        
        public List<MappingRulesSet> RulesSets
        {
            get { return _mappingRulesSets; }
            set { _mappingRulesSets = value; }
        }

        public void Add(MappingRulesSet mrSet) {
            _mappingRulesSets.Add(mrSet);
        }

        /// <summary>
        /// Returns every set whose RulesIds contains ruleId, or an empty list when none does.
        /// </summary>
        public List<MappingRulesSet> FindRuleSets(Int64 ruleId)
        {
            List<MappingRulesSet> theFoundRuleSets = new List<MappingRulesSet>();

            foreach (MappingRulesSet rs in _mappingRulesSets)
            {
                List<Int64> _rules = rs.RulesIds;

                // List.Find returns 0 when no match is found, so only positive rule ids can ever
                // match.
                Int64 theFoundRuleId = _rules.Find(delegate(Int64 _r) { return _r == ruleId; });
                if (theFoundRuleId > 0)
                { 
                    theFoundRuleSets.Add(rs);
                }
            }

            return theFoundRuleSets;         
        }

        public MappingRulesSet FindRuleSet(Int64 rulesetId) {
            MappingRulesSet rs = new MappingRulesSet();
            // Returns null when no set has this id. The new instance created above is thrown away.
            rs = _mappingRulesSets.Find(delegate(MappingRulesSet _r) {return _r.RulesetId == rulesetId;});

            return rs;
        }

        private static string EscapeSqlString(string value)
        {
            // Doubles single quotes so that a name can be placed inside a quoted SQL literal; null
            // stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        public bool SaveMappingRulesSets(SqlConnection connection)
        {
            try
            {
                foreach (MappingRulesSet ruleSet in this.RulesSets)
                {
                    // Any existing row with the same name is deleted first, so saving replaces
                    // sets by name.
                    string theSql = string.Format("DELETE FROM adm.rule_set WHERE ruleset_name = '{0}';", EscapeSqlString(ruleSet.RuleSetName));
                    DataAccessGenericHelper.GenericDelete(theSql, true, connection);

                    theSql
                        = string.Format("INSERT INTO adm.rule_set (ruleset_name,scope_id,source_entity_id,sequence, set_type) VALUES ('{0}',{1},{2},{3},{4}); SELECT SCOPE_IDENTITY();",
                        EscapeSqlString(ruleSet.RuleSetName), ruleSet.ScopeId.ToString(), ruleSet.SourceEntityId.ToString(), ruleSet.Sequence.ToString(), 1);
                    // SCOPE_IDENTITY returns the id of the new row. The assignments below use this
                    // id, not ruleSet.RulesetId.
                    Int64 RuleSetId = DataAccessGenericHelper.GenericModify(theSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);

                    foreach (Int64 theRuleId in ruleSet.RulesIds)
                    {
                        theSql = string.Format("INSERT INTO adm.rule_set_assigment (ruleset_id, rule_id) VALUES ({0},{1})", RuleSetId, theRuleId);
                        DataAccessGenericHelper.GenericModify(theSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, connection);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The first failure stops the loop, and sets that were already written stay
                // written.
                LoggingManager.LogGalveVoSystemError("Saving rules sets failed!", ex);
                return false;
            }
        }

        public static MappingRulesSets RulesToMatchingRuleSets(List<MappingRule> rulesbyEntity, long srcEntityId, SqlConnection connection)
        {
            MappingRulesSets result = new MappingRulesSets();
            List<MappingRulesSet> list = new List<MappingRulesSet>();
            MappingRulesSet _default = new MappingRulesSet() { ScopeId = 0, RuleSetName = "NoScope", Sequence=0 };

            // Loads fresh instances, so the rule objects and groups added below go only to this
            // result.
            MappingRulesSets rulesSetByEntity = new MappingRulesSets(srcEntityId, connection);

            foreach (MappingRule mr in rulesbyEntity)
            {
                list = rulesSetByEntity.FindRuleSets(mr.Id);
                if (list.Count > 0)
                {
                    foreach (MappingRulesSet rs in list)
                    {
                        // Example: rules 10 and 11 both in set A. Rule 10 adds A to the result,
                        // then rule 11 finds A there and only attaches itself.
                        MappingRulesSet rset = result.FindRuleSet(rs.RulesetId);
                        if (rset == null)
                        {
                            rs.AddMappingRule(mr);
                            result.Add(rs);
                        }
                        else
                        {
                            rset.AddMappingRule(mr);
                        }

                    }
                }
            }
            
            if (_default.RulesIds.Count > 0)
            {
                result.Add(_default);
            }

            // Sorting happens before grouping, so later steps see the sets in Sequence order.
            result.RulesSets = result.RulesSets.OrderBy(c => c.Sequence).ToList();
            
            foreach (MappingRulesSet rs in result._mappingRulesSets)
            {
                // Groups cover every rule id assigned to the set, not only the rules passed in.
                foreach(Int64 ruleid in rs.RulesIds) 
                {
                    rs.AddRuleGroup(ruleid, connection);
                }
                rs.RulesToGroups();
            }
            
            return result;
        }
    }
}
