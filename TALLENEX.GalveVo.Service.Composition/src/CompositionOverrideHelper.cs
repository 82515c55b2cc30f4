/*
 * Reads the overrides stored for a process, a target attribute and a set of source rows, and sorts
 * them into ones still in force and ones to expire. It also computes an override rule's value
 * through the override service, and expires overrides by id. The outputs of
 * GetActiveOverrideRuleId have the shapes the other two methods take: its rule id is an input of
 * GetOverrideRuleResult, and its expire list is an input of ExpireOverrides. All data access
 * happens through the SqlConnection the caller passes in, or through services that open their own
 * default connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Framework.ClientFactory;
using TALLENEX.GalveVo.Framework.ContractModel.RulesExtension;
using System.Data;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.GalveVo.Service.Override;

namespace TALLENEX.GalveVo.Service.Composition
{
    public static class CompositionOverrideHelper
    {
        /// <summary>
        /// Returns the override rule id of the last row read that is still in force, or 0 when no
        /// such row exists. overrideId gets the override id of the last row read, in force or not.
        /// Example: row A (id 5, shouldNotExpire '0') and row B (id 7, rule 3, '1') give
        /// overridesToExpire [5], a return value of 3, and overrideId set to the id of whichever
        /// row came last.
        /// </summary>
        public static int GetActiveOverrideRuleId(long processId, List<long> sourceRowIds, string targetAttributeName, string currentValue, out List<long> overridesToExpire, SqlConnection connection, out long overrideId)
        {
            // A zero process id or an empty attribute name throws before any query runs.
            if (processId == 0 || string.IsNullOrEmpty(targetAttributeName))
            {
                throw new ArgumentNullException("request");
            }
            var overrideRuleId = 0;
            long o_Id = 0;
            overridesToExpire = new List<long>();
            // An override stays in force only if it expires after today and either no source
            // change is flagged or its original value equals currentValue. Only overrides with a
            // work item in the CompositionOverrideCreated context qualify, and that work item's
            // current state must have no outgoing transition. The row ids are formatted into the
            // IN clause; every other value is bound as a parameter.
            string sql = string.Format(@"SELECT 
                DISTINCT
				o.override_id,
                o.override_rule_id,
				CASE WHEN o.expire_date > @today AND ((o.source_data_change='1' AND o.original_value=@currentValue) OR o.source_data_change='0') THEN '1' ELSE '0' END shouldNotExpire
                FROM adm.override o 
                INNER JOIN adm.override_row r ON o.override_id = r.override_id
                LEFT OUTER JOIN adm.workitem w on o.override_id = w.object_id
                LEFT OUTER JOIN adm.state_transition t on w.current_state_id = t.from_state_id
                WHERE r.row_id IN ({0}) 
                AND o.process_id=@processId
                AND o.target_attribute_name =@targetAttributeName
                AND o.active=@active
                AND (t.state_transition_id IS NULL AND w.workitem_id IS NOT NULL) 
                AND w.context_id = @contextId"
                , CommonHelper.GetListOfIds(sourceRowIds));
            // A CommandTimeout of 0 lets the query run without a time limit.
            using (var command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
            {
                command.Parameters.Add("@processId", SqlDbType.BigInt).Value = processId;
                command.Parameters.Add("@targetAttributeName", SqlDbType.NVarChar).Value = targetAttributeName;
                command.Parameters.Add("@active", SqlDbType.Bit).Value = true;
                // DateTime.Today is midnight of the current local date, so an expire_date at or
                // before that midnight counts as expired.
                command.Parameters.Add("@today", SqlDbType.DateTime).Value = DateTime.Today;
                command.Parameters.Add("@currentValue", SqlDbType.NVarChar).Value = currentValue;
                command.Parameters.Add("@contextId", SqlDbType.BigInt).Value = (long)ContextType.CompositionOverrideCreated;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        o_Id = reader.GetInt64(reader.GetOrdinal("override_id"));
                        // The CASE expression yields the text '1' or '0', so the flag is read as a
                        // string.
                        if (reader.GetString(reader.GetOrdinal("shouldNotExpire")) == "0")
                        {
                            overridesToExpire.Add(o_Id);
                     
                        }
                        else
                        {
                            overrideRuleId = reader.GetInt32(reader.GetOrdinal("override_rule_id"));
                        }
                    }
                }

            }
            // Stays 0 when the query returns no rows.
            overrideId = o_Id;
            return overrideRuleId;
        }

        /// <summary>
        /// Loads the logic rule by its alternate id through a LogicEngineAdmin on the default
        /// connection. It then has OverrideService evaluate that rule with the supplied engine and
        /// returns the resulting Value.
        /// </summary>
        public static string GetOverrideRuleResult(int overrideRuleId, ExecutionEngine executionEngine)
        {
            var overrideService = new OverrideService();
            var logicEngineAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
            var calculateOverrideValueRequest = new CalculateOverrideValueRequest();
            calculateOverrideValueRequest.ExecutionEngine = executionEngine;
            calculateOverrideValueRequest.LogicRule = logicEngineAdmin.GetRuleByAlternateId(overrideRuleId);
            return overrideService.CalculateOverrideValue(calculateOverrideValueRequest).Value;
        }

        /// <summary>
        /// Sends one ExpireOverrideRequest per id, all with the same userId. An empty list sends
        /// nothing.
        /// </summary>
        public static void ExpireOverrides(List<long> overridesToExpire, string userId)
        {
            OverrideService overrideService = new OverrideService();
            foreach (var oId in overridesToExpire)
            {
                overrideService.ExpireOverride(new ExpireOverrideRequest
                {
                    OverrideId = oId,
                    UserId = userId
                });
            }
        }
    }
}
