/*
 * Loads the guard conditions attached to a state transition from adm.guard_condition. Each row is
 * mapped into a GuardCondition. Its Type can then be passed to GuardConditionFactory to get the
 * object that evaluates it.
 */
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    public static class GuardConditionHelper
    {
        public static System.Collections.Generic.List<GuardCondition> GetGuardConditions(Int64 stateTransitionId)
        {
            // Rows with guard_condition_type_id 1 are filtered out in SQL, so no caller ever
            // receives that type from here.
            const String query = @"SELECT guard_condition_id, guard_condition_type_id, guard_condition_value, state_transition_id FROM adm.guard_condition WHERE state_transition_id = @stateTransitionId AND guard_condition_type_id <> 1";
            // The list starts empty, so a transition without conditions gives an empty list, never
            // null.
            var result = new System.Collections.Generic.List<GuardCondition>();

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.Add("@stateTransitionId", SqlDbType.BigInt).Value = stateTransitionId;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        int guardConditionIdPosition = reader.GetOrdinal("guard_condition_id");
                        int guardConditionTypeIdPosition = reader.GetOrdinal("guard_condition_type_id");
                        int guardConditionValuePosition = reader.GetOrdinal("guard_condition_value");
                        int stateTransitionIdPosition = reader.GetOrdinal("state_transition_id");

                        while (reader.Read())
                        {
                            GuardCondition guardCondition = new GuardCondition();
                            guardCondition.GuardConditionId = reader.GetInt64(guardConditionIdPosition);
                            // The type id is read as an int and cast without a range check. An id
                            // with no enum member passes through and later maps to null in
                            // GuardConditionFactory.
                            guardCondition.Type = (GuardConditionType)reader.GetInt32(guardConditionTypeIdPosition);
                            // guard_condition_value must be non-NULL, because GetString throws on
                            // a NULL column.
                            guardCondition.Value = reader.GetString(guardConditionValuePosition);
                            guardCondition.StateTransitionId = reader.GetInt64(stateTransitionIdPosition);

                            result.Add(guardCondition);
                        }
                    }
                }
            }

            return result;
        }
    }
}
