/*
 * Returns the exception id that an override row points to, or -1 when the override does not exist
 * or its exception_id is NULL.
 */
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    internal static class OverrideHelper
    {
        public static Int64 GetOverrideExceptionId(Int64 overrideId)
        {
            Int64 result = -1;
            // TOP 1 limits the server to one row; without ORDER BY, which row wins among
            // duplicates is not defined.
            const String query = @"SELECT TOP 1 exception_id FROM [adm].[override] WHERE override_id = @overrideId";

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.Add("@overrideId", SqlDbType.Int).Value = overrideId;
                    object value = cmd.ExecuteScalar();

                    if (value != null && value != DBNull.Value)
                    {
                        // The direct unbox assumes exception_id is a bigint column.
                        result = (Int64)value;
                    }
                }
            }

            return result;
        }
    }
}
