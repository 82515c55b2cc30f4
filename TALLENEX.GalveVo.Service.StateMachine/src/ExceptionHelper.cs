/*
 * Looks up the severity recorded on an exception entry. DismissOnlyGuardCondition uses it when a
 * work item carries no severity of its own.
 */
using TALLENEX.GalveVo.Framework.ContractModel.ExceptionManager;
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Returns None when the entry is missing or its severity is NULL.
        /// </summary>
        public static ExceptionSeverity GetExceptionSeverity(Int64 exceptionEntryId)
        {
            ExceptionSeverity result = ExceptionSeverity.None;
            const String query = @"SELECT exception_severity_id FROM [adm].[exception_entry] WHERE exception_entry_id = @exceptionEntryId";

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.Add("@exceptionEntryId", SqlDbType.BigInt).Value = exceptionEntryId;
                    // ExecuteScalar yields null when no row matches and DBNull.Value when the
                    // column is NULL; in both cases result stays None.
                    object value = cmd.ExecuteScalar();

                    if (value != null && value != DBNull.Value)
                    {
                        // Unboxing to Int64 works only if exception_severity_id is a bigint
                        // column. The long is then cast to the enum, so 2 becomes
                        // (ExceptionSeverity)2.
                        Int64 temp = (Int64)value;
                        result = (ExceptionSeverity)temp;
                    }
                }
            }

            return result;
        }
    }
}
