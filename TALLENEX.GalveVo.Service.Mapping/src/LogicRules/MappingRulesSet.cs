/*
 * Loads a mapping rule set row and the ids of its assigned rules from the adm schema, saves the
 * row back, and edits rule-to-set assignments. The constructor that takes an id runs GetRulesSet
 * straight away, so RulesIds and EntityId are filled as soon as it returns. For grouping, the
 * caller first calls AddRuleGroup once per rule id to build the rule-to-group map, then
 * RulesToGroups to turn that map into Groups. MappingRules holds rule objects that callers attach;
 * nothing here reads them from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using TALLENEX.GalveVo.Framework.RuleSet;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Service.Common;

using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Mapping.LogicRules
{
    /// <summary>
    /// Rule set used for mapping, kept in the adm.rule_set table together with its rule
    /// assignments.
    /// </summary>
    public class MappingRulesSet : RulesSet
    {
        /// <summary>
        /// Stays null after the parameterless constructor; SaveRulesSet then opens a default
        /// connection.
        /// </summary>
        SqlConnection _connection;

        public long ParentId { get; set; }
        public long EntityId { get; set; }
        private List<MappingRule> _mappingrules = new List<MappingRule>();

        /// <summary>
        /// Rule id to group id, filled by AddRuleGroup; a rule with no group is stored with 0.
        /// </summary>
        private Dictionary<Int64, Int64> _ruleGroup = new Dictionary<Int64, Int64>();

        /// <summary>
        /// Group id to the rule ids in that group, built by RulesToGroups.
        /// </summary>
        private Dictionary<Int64, List<Int64>> _groups = new Dictionary<Int64, List<Int64>>();

        /// <summary>
        /// Starts with an empty RulesIds, so rule ids can be added without a database load.
        /// </summary>
        public MappingRulesSet() {
            RulesIds = new List<Int64>();
        }
        
        /// <summary>
        /// The connection is stored before GetRulesSet runs, because every query in that method
        /// uses it.
        /// </summary>
        public MappingRulesSet(Int64 Id, SqlConnection connection)
        {
            _connection = connection;
            GetRulesSet(Id);
        }

        public List<MappingRule> MappingRules {
            get { return _mappingrules; }
            set { _mappingrules = value; }
        }

        public Dictionary<Int64, List<Int64>> Groups {
            get { return _groups; }
            set { _groups = value; }
        }

        /// <summary>
        /// Always returns true; a failed query throws instead of returning false.
        /// </summary>
        public override bool GetRulesSet(Int64 ruleSetId)
        {
            List<Int64> theRuleIds = new List<long>();
            DataTable theResultTable = new DataTable();
            // Fills this object's own properties from the matching adm.rule_set row.
            DataAccessGenericHelper.GenericRetrieve(this, typeof(MappingRulesSet), string.Format("SELECT * FROM adm.rule_set WHERE ruleset_id = {0}", ruleSetId), this._connection);

            // Must come after the retrieve above, which is what sets SourceEntityId.
            this.EntityId = this.SourceEntityId;

            // The join on enabled = 1 means a disabled set loads with an empty RulesIds.
            theResultTable = DataAccessGenericHelper.GenericModify(
                string.Format("SELECT rule_id FROM adm.rule_set_assigment a INNER JOIN adm.rule_set s ON s.ruleset_id = a.ruleset_id WHERE s.ruleset_id = {0} AND s.enabled = 1", ruleSetId), this._connection);
            using (theResultTable)
            {
                foreach (DataRow aRow in theResultTable.Rows)
                {
                    theRuleIds.Add((long)aRow["rule_id"]);
                }
            }
            this.RulesIds = theRuleIds;
            
            return true;
        }

        /// <summary>
        /// Returns 0 both for a rule that has no group and for a rule never passed to AddRuleGroup.
        /// </summary>
        public Int64 GetGroupIdByRuleId(Int64 ruleId)
        {
            if (_ruleGroup.ContainsKey(ruleId)) {
                return _ruleGroup[ruleId];            
            } 

            return 0;
        }

        public override bool SaveRulesSet()
        {
            try
            {
                if (_connection == null)
                    _connection = new SqlConnection(DDLService.GetDefaultConnectionString());

                // A null impersonation id is stored as database NULL.
                object impId = (this.ImpersonateEntityId != null ? this.ImpersonateEntityId.Value : (object)DBNull.Value);

                string theSqlCommand
                    = "UPDATE adm.rule_set SET ruleset_name=@ruleSetName, scope_id=@scopeId, source_entity_id=@sourceEntityId, sequence=@sequence, set_type=@setType, enabled=@enabled, impersonate_entity_id=@impersonate_entity_id WHERE ruleset_id = @ruleSetId; ";

                // set_type is always written as 1, whatever the object holds.
                DataAccessGenericHelper.GenericModify(theSqlCommand,
                    new string[] { "@ruleSetId", "@ruleSetName", "@scopeId", "@sourceEntityId", "@sequence", "@setType", "@enabled", "@impersonate_entity_id" },
                    new object[] { this.RulesetId, this.RuleSetName, this.ScopeId, this.SourceEntityId, this.Sequence, 1, this.Enabled, impId},
                        DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, this._connection);
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false; nothing is rethrown.
                LoggingManager.LogGalveVoSystemError("Saving rules set failed!", ex);
                return false;
            }
        }

        public override void AddRuleId(Int64 ruleId)
        {
            this.RulesIds.Add(ruleId);
        }

        public void AddMappingRule(MappingRule mr)
        {
            this._mappingrules.Add(mr);
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller cannot tell whether the insert worked.
        /// </summary>
        public static void AddMappingRuleToSet(int ruleSetId, int ruleId, SqlConnection connection)
        {
            try
            {
                string theSqlString = string.Format("INSERT INTO adm.rule_set_assigment (ruleset_id, rule_id) VALUES ({0},{1});", ruleSetId, ruleId);
                DataAccessGenericHelper.GenericModify(theSqlString, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError("Saving rules sets failed!", ex);
            }
        }

        public static bool DeleteMappingRuleSet(int ruleSetId) {
            try
            {
                // Opens its own connection from the default connection string instead of taking
                // one from the caller.
                LogicEngineAdmin logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                logicEngineAdmin.DeleteRuleSet(ruleSetId);
                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError("Could not delete Mapping Rule Set!", ex);
                return false;
            }
            
        }

        public void AddRuleToRuleSet() { 
        
        }

        /// <summary>
        /// Dictionary.Add throws if the same rule id is passed twice to one instance.
        /// </summary>
        public void AddRuleGroup(Int64 ruleId, SqlConnection connection) {
            Int64 theGroupId = DataAccessGenericHelper.GenericModify(string.Format("SELECT rule_group_id FROM adm.rule_group_assigment WHERE rule_id = {0}", ruleId), DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);
            _ruleGroup.Add(ruleId,theGroupId);
        }

        /// <summary>
        /// Example: a map {5→2, 6→0, 7→2} gives Groups {2: [5, 7]}, and rule 6 ends up in no group.
        /// Entries already in Groups are kept and added to.
        /// </summary>
        public void RulesToGroups() { 
            foreach(Int64 aGroupId in _ruleGroup.Values){
                if (aGroupId > 0 && !_groups.ContainsKey(aGroupId))
                {
                    List<Int64> aList = new List<long>();
                    _groups.Add(aGroupId, aList);
                }
            }

            foreach (KeyValuePair<Int64,Int64> pair in _ruleGroup)
            {
                if (pair.Value > 0)
                {
                    _groups[pair.Value].Add(pair.Key);
                }                
            }

            //add group 0
            if (_groups.Count == 0) {
            
                // Group 0 is built only when no rule has a positive group, so a map {6→0, 8→0}
                // gives {0: [6, 8]}.
                foreach(Int64 aGroupId in _ruleGroup.Values){
                    if (aGroupId == 0 && !_groups.ContainsKey(aGroupId))
                    {
                        List<Int64> aList = new List<long>();
                        _groups.Add(aGroupId, aList);
                    }
                }

                foreach (KeyValuePair<Int64, Int64> pair in _ruleGroup)
                {
                    if (pair.Value == 0)
                    {
                        _groups[pair.Value].Add(pair.Key);
                    }
                }
            }
        }

        public static MappingRulesSet FindRuleSetByRuleId(Int64 ruleId, SqlConnection connection) {
            Int64 ruleSetId = DataAccessGenericHelper.GenericModify(string.Format("SELECT ruleset_id FROM adm.rule_set_assigment WHERE rule_id={0}", ruleId), DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);
            // A result of -1 means no assignment was found, so null is returned.
            if (ruleSetId == -1)
            {
                return null;
            }
            else
            {
                // This makes a second round trip, which loads the full set and its rule ids.
                return new MappingRulesSet(ruleSetId, connection);
            }
        }
    }
}
