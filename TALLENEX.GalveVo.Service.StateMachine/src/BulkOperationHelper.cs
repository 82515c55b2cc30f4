/*
 * Reads one bulk operation definition from adm.state_transition_bulk_operation. The public
 * overloads take either the enum or its raw int id and build the parameterized SELECT. They pass
 * it to a private routine that opens its own connection, runs the query and maps the first row,
 * returning null when no row matches.
 */
using System;
using TALLENEX.GalveVo.Framework.ContractModel.StateMachine;
using TALLENEX.TM.Framework.DDL;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Service.StateMachine
{
    public class BulkOperationHelper
    {
        public static BulkOperation GetBulkOperationById(BulkOperationType bulkOperationType)
        {
            // The enum value doubles as the table id, so casting BulkOperationType to int gives
            // the key to look up.
            return GetBulkOperationById((int)bulkOperationType);
        }

        public static BulkOperation GetBulkOperationById(int bulkOperationId)
        {
            //Define the sql command
            string sql = "SELECT [bulk_operation_id], [bulk_operation_name], " +
                         "[bulk_operation_label] " +
                         "FROM [adm].[state_transition_bulk_operation] " +
                         "WHERE [bulk_operation_id] = @bulkOperationId";

            // Create the parameters
            SqlParameter idParameter = new SqlParameter("@bulkOperationId", SqlDbType.Int);
            idParameter.Value = bulkOperationId;
            return GetBulkOperationByParameters(sql, new List<SqlParameter>{ idParameter});
        }

        static BulkOperation GetBulkOperationByParameters(string sql, List<SqlParameter> sqlParameters)
        {
            BulkOperation result = null;

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // Each supplied SqlParameter is attached to this command. The list is built
                    // fresh on each call, because a parameter object can belong to only one
                    // command's collection at a time.
                    sqlParameters.ForEach(p => cmd.Parameters.Add(p));

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        int bulkOperationIdIndex = reader.GetOrdinal("bulk_operation_id");
                        int bulkOperationNameIndex = reader.GetOrdinal("bulk_operation_name");
                        int bulkOperationLabelIndex = reader.GetOrdinal("bulk_operation_label");
                       
                        if (reader.Read())
                        {
                            result = new BulkOperation();
                            result.BulkOperationId = reader.GetInt32(bulkOperationIdIndex);
                            result.Name = reader.GetString(bulkOperationNameIndex);
                            result.Label = reader.GetString(bulkOperationLabelIndex);
                            // Type is derived by casting the id back to the enum, so table ids and
                            // enum values must stay aligned; id 3 becomes (BulkOperationType)3
                            // even if no member has that value.
                            result.Type = (BulkOperationType)result.BulkOperationId;
                        }
                    }
                }
            }

            return result;
        }
    }
}
