/*
 * Resolves a work item's current state by joining adm.workitem to adm.state on current_state_id.
 * It returns null when the work item is missing or its current state matches no state row.
 */
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    public static class StateHelper
    {
        public static State GetState(Int64 workItemId)
        {
            State result = null;
            // Because of the inner join, a work item with a NULL current_state_id also produces no
            // row, and so null.
            const String query = @"SELECT s.state_id, s.state_name, s.prevent_object_update FROM adm.[state] s INNER JOIN adm.[workitem] w ON w.[current_state_id] = s.[state_id] WHERE w.[workitem_id] = @workItemId";

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.Add("@workItemId", SqlDbType.BigInt).Value = workItemId;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        int stateIdPosition = reader.GetOrdinal("state_id");
                        int stateNamePosition = reader.GetOrdinal("state_name");
                        int preventObjectUpdatePosition = reader.GetOrdinal("prevent_object_update");

                        if (reader.Read())
                        {
                            result = new State();
                            // state_id is read as a 32-bit int, while work item ids are 64-bit.
                            result.StateId = reader.GetInt32(stateIdPosition);
                            result.StateName = reader.GetString(stateNamePosition);
                            // Unlike use_for_eyes in ContextHelper, a NULL prevent_object_update
                            // is not defaulted here, and GetBoolean throws on it.
                            result.PreventObjectUpdate = reader.GetBoolean(preventObjectUpdatePosition);
                        }
                    }
                }
            }

            return result;
        }
    }
}
