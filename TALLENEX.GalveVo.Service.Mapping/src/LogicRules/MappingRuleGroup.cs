/*
 * Models a rule group held in the adm.rule_group table and its member rule ids held in
 * adm.rule_group_assigment, reading and writing both through DataAccessGenericHelper with SQL text
 * built by string.Format. A group is loaded by id in two steps: GenericRetrieve fills the
 * DataField-tagged properties, then the assignment rows fill the id list. It can also be found
 * through one of its rule ids, or saved by deleting and re-inserting it, which gives it a new id.
 * Instance methods reuse the connection given to the constructor, while AddMappingRuleToGroup
 * opens its own. MappingRuleGroups loads every group, and each group runs its own queries.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Framework.DDL;
namespace TALLENEX.GalveVo.Service.Mapping.LogicRules
{
    public class MappingRuleGroup
    {
        /// <summary>
        /// The column names in these attributes are what GenericRetrieve uses to fill the
        /// properties from the select result.
        /// </summary>
        [DataField("rule_group_name", true)]
        public string RuleGroupName 
        { 
            get
            {
                return _ruleGroupName;
            }
            set
            {
                _ruleGroupName = value;
            }
        }
        [DataField("rule_group_id", true)]
        public long RuleGroupId 
        { 
            get
            {
                return _ruleGroupId;
            }
            set
            {
                _ruleGroupId = value;
            }
        }

        /// <summary>
        /// Changes to this list are in memory only until SaveMappingRuleGroup writes them out.
        /// </summary>
        private List<long> _mappingRulesIds = new List<long>();
        /// <summary>
        /// Leaves the id at 0 and the name null. Saving this instance deletes nothing and inserts a
        /// group with an empty name.
        /// </summary>
        public MappingRuleGroup(SqlConnection connection)
        {
            _connection = connection;

        }
        /// <summary>
        /// Both queries run on the caller's connection, and this instance keeps that connection for
        /// later saves.
        /// </summary>
        public MappingRuleGroup(long ruleGroupId, SqlConnection connection)
        {
            _connection = connection;

            DataTable mappingRulesGroupIdsTable = new DataTable();

            string selGroupRuleCmd = string.Format(@"SELECT rule_group_id, rule_group_name FROM adm.rule_group WHERE rule_group_id = {0}", ruleGroupId);
            DataAccessGenericHelper.GenericRetrieve(this, typeof(MappingRuleGroup), selGroupRuleCmd, connection);

            string selGroupAssigmentCmd = string.Format(@"SELECT rule_id FROM adm.rule_group_assigment WHERE rule_group_id = {0}", ruleGroupId);            
            mappingRulesGroupIdsTable = DataAccessGenericHelper.GenericModify(selGroupAssigmentCmd, connection);
                
            foreach (DataRow row in mappingRulesGroupIdsTable.Rows)
            {
                // The unboxing cast needs rule_id to come back as a 64-bit integer, or it throws
                // InvalidCastException.
                _mappingRulesIds.Add((long)row["rule_id"]);
            }            
        }

        public List<long> MappingRulesIds
        {
            get
            {
                return _mappingRulesIds;
            }
            set
            {
                _mappingRulesIds = value;
            }
        }
        /// <summary>
        /// Saving deletes the old group row and its assignments and inserts a new one, so the
        /// group gets a new identity, which _ruleGroupId then holds.
        /// </summary>
        public void SaveMappingRuleGroup()
        {
            
            //Delete group and its assignments
            string deleteGroupStatement = string.Format(@"DELETE FROM adm.rule_group_assigment WHERE rule_group_id = '{0}'; DELETE FROM adm.rule_group WHERE rule_group_id = '{0}';", _ruleGroupId);
            // Assignments are deleted before the group row, in one batch.
            DataAccessGenericHelper.GenericDelete(deleteGroupStatement, true, _connection);  

            //Save new group
            string insertGroupStatement = string.Format(@"INSERT INTO adm.rule_group (rule_group_name) VALUES ('{0}'); SELECT SCOPE_IDENTITY();", EscapeSqlLiteral(_ruleGroupName));
            // SCOPE_IDENTITY returns the id generated by the insert in this same batch.
            long insertedGroupId = DataAccessGenericHelper.GenericModify(insertGroupStatement, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, _connection);
            _ruleGroupId = insertedGroupId;
            
            string insertRuleIdsAssigmentStatement;
            // Every id in the list is re-inserted under the new group id. An empty list leaves the
            // new group with no assignments.
            foreach (long ruleId in _mappingRulesIds)
            {
                insertRuleIdsAssigmentStatement = string.Format(@"INSERT INTO adm.rule_group_assigment (rule_group_id, rule_id) VALUES ({0},{1})", insertedGroupId, ruleId);
                DataAccessGenericHelper.GenericModify(insertRuleIdsAssigmentStatement, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, _connection);
            }
        }

        /// <summary>
        /// Inserts a new group row and returns its id. This instance's own id, name and rule list
        /// are left unchanged.
        /// </summary>
        public long AddMappingRuleGroup(string ruleGroupName)
        {            
            //Save new group
            string insertGroupStatement = string.Format(@"INSERT INTO adm.rule_group (rule_group_name) VALUES ('{0}'); SELECT SCOPE_IDENTITY();", EscapeSqlLiteral(ruleGroupName));
            return DataAccessGenericHelper.GenericModify(insertGroupStatement, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, _connection);
        }

        /// <summary>
        /// Doubles single quotes so the value stays one SQL string literal, for example it's
        /// becomes it''s; null becomes empty.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Appends without a duplicate check; nothing reaches the database until the group is
        /// saved.
        /// </summary>
        public void AddRuleId(long ruleId)
        {
            _mappingRulesIds.Add(ruleId);
        }

        /// <summary>
        /// After this call the group holds the caller's own list object, so later AddRuleId calls
        /// also change the caller's list.
        /// </summary>
        public void AddRulesId(List<long> rulesIds)
        {
            _mappingRulesIds = new List<long>();
            _mappingRulesIds = rulesIds;
        }

        /// <summary>
        /// ExecuteScalar returns the group id from the first matching row, so a rule in several
        /// groups resolves to one of them. A result of -1 is treated as no assignment.
        /// </summary>
        public static MappingRuleGroup FindRuleGroupByRuleId(long ruleId, SqlConnection connection)
        {
            string selCmd = string.Format("select rule_group_id from adm.rule_group_assigment where rule_id={0}", ruleId);
            long groupId = DataAccessGenericHelper.GenericModify(selCmd, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);
            if (groupId == -1)
                return null;
            return new MappingRuleGroup(groupId, connection);
        }

        /// <summary>
        /// Sets which group a rule belongs to. For example, with rule 7 unassigned and group 3, a
        /// row is inserted. If rule 7 is already assigned, it is moved to group 3, or removed from
        /// its group when the group id is 0. Errors are logged and swallowed.
        /// </summary>
        public static void AddMappingRuleToGroup(int ruleGroupId, int ruleId)
        {
            try
            {
                string insertStatement;
                using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {     
                    insertStatement = string.Format("SELECT rule_id FROM adm.rule_group_assigment WHERE rule_id = {0};", ruleId);
                    // When an assignment exists, the scalar is the rule id itself, so any value
                    // below 1 is read as unassigned.
                    long exists = DataAccessGenericHelper.GenericModify(insertStatement, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);                        
                    if (exists < 1)
                    {
                        // If either id is 0, the statement stays the SELECT above, and running it
                        // again changes nothing.
                        if (ruleId != 0 && ruleGroupId != 0)
                        {
                            insertStatement = string.Format(@"INSERT INTO adm.rule_group_assigment (rule_group_id, rule_id) VALUES ({0},{1});", ruleGroupId, ruleId);
                        }
                    }
                    else 
                         if (ruleGroupId != 0)
                         {
                            insertStatement = string.Format(@"UPDATE adm.rule_group_assigment SET rule_group_id = {0} WHERE rule_id = {1};", ruleGroupId, ruleId);
                        }
                         else
                         {

                             insertStatement = string.Format(@"DELETE FROM adm.rule_group_assigment WHERE rule_id = {0};", ruleId);
                         }
                    // Insert, update and delete all go through the ExecuteScalar path.
                    DataAccessGenericHelper.GenericModify(insertStatement, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, connection);                        
                }
            }
            catch (System.Exception e)
            {
                LoggingManager.LogGalveVoSystemError("Saving rules group failed!", e);
            }
        }

        private string _ruleGroupName;
        private long _ruleGroupId;
        private SqlConnection _connection = null;
    }

    /// <summary>
    /// Loads all rule groups, each fully populated with its own member ids.
    /// </summary>
    public class MappingRuleGroups
    {
        /// <summary>
        /// Appends to the existing list without clearing it, so calling this twice lists each group
        /// twice.
        /// </summary>
        public void GetMappingRuleGroups()
        { 
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                DataTable mappingRulesGroupTable = new DataTable();                
                string selCmd = string.Format(@"SELECT rule_group_id, rule_group_name FROM adm.rule_group");
                mappingRulesGroupTable = DataAccessGenericHelper.GenericModify(selCmd, connection);

                foreach (DataRow row in mappingRulesGroupTable.Rows)
                {
                    MappingRuleGroup mappingRulesGroup;
                    // Each group keeps a reference to this connection, which is disposed when the
                    // using block ends.
                    mappingRulesGroup = new MappingRuleGroup((long)row["rule_group_id"], connection);      
                    _mappingRulesGroups.Add(mappingRulesGroup);
                }
            }
        }
        
        public List<MappingRuleGroup> RulesGroups
        {
            get
            {
                return _mappingRulesGroups;
            }
            set
            {
                _mappingRulesGroups = value;
            }
        }
        
        private List<MappingRuleGroup> _mappingRulesGroups;

        public MappingRuleGroups()
        {
            _mappingRulesGroups = new List<MappingRuleGroup>();            
        }
    }
}
