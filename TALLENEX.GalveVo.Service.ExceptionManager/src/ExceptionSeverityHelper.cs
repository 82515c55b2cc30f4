/*
 * Decides whether an exception severity needs action by looking for a matching row in
 * adm.require_action with action equal to 1, opening a new connection on each call.
 */
using System;
using System.Data.SqlClient;

using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.ExceptionManager
{
    public static class ExceptionSeverityHelper
    {
        public static bool IsSeverityActionable(long severityId)
        {
            bool result = false;

            string sSql = "select 1 from adm.require_action where context_id = @exceptionSeverity and action = 1";            
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(sSql, conn))
                {
                    // The severity is bound as a BigInt parameter, not spliced into the SQL text.
                    cmd.Parameters.Add("@exceptionSeverity", System.Data.SqlDbType.BigInt).Value = severityId;

                    object oVal = cmd.ExecuteScalar();
                    // No matching row makes ExecuteScalar return null, so the result stays false.
                    if ((oVal != null)&&( oVal != DBNull.Value ))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }
    }
}
