/*
 * Fetches a Context row by its bigint id from adm.context, using a fresh connection on each call,
 * and returns null when the id is not found.
 */
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    public static class ContextHelper
    {
        public static Context GetContextById(Int64 contextId)
        {
            const String query = @"SELECT context_id, context_name, use_for_eyes FROM adm.context WHERE context_id = @contextId";
            Context result = null;

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.Add("@contextId", SqlDbType.BigInt).Value = contextId;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Ordinals are resolved before Read, so a missing column name throws even
                        // when no row comes back.
                        int contextIdPosition = reader.GetOrdinal("context_id");
                        int contextNamePosition = reader.GetOrdinal("context_name");
                        int useForEyesPosition = reader.GetOrdinal("use_for_eyes");

                        if (reader.Read())
                        {
                            result = new Context();
                            // context_id must be a bigint column, because GetInt64 does no
                            // conversion from smaller integer types.
                            result.ContextId = reader.GetInt64(contextIdPosition);
                            result.ContextName = reader.GetString(contextNamePosition);
                            // use_for_eyes is treated as nullable: a NULL value becomes false
                            // instead of making GetBoolean throw.
                            result.UseForEyes = reader.IsDBNull(useForEyesPosition) ? false : reader.GetBoolean(useForEyesPosition);
                        }
                    }
                }
            }

            return result;
        }
    }
}
