/*
 * Copies a DataTable into an existing table with SqlBulkCopy, on a new connection from the default
 * connection string and inside its own transaction. It commits on success, and on failure it rolls
 * back and rethrows. Columns are mapped to destination columns of the same name.
 */
using TALLENEX.TM.Framework.DAL;
using TALLENEX.TM.Framework.DDL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Service.Common
{
    public static class SimpleBulkInsert
    {
        public static bool SqlBulkInsert(DataTable dt, string fullyQualifiedDatabaseObjectName, string primaryKeyFieldName)
        {
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                conn.Open();
                SqlTransaction txn = conn.BeginTransaction();

                using (SqlBulkCopy sbc = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, txn))
                {
                    sbc.DestinationTableName = fullyQualifiedDatabaseObjectName;

                    try
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            // The column named by primaryKeyFieldName is left unmapped; an empty
                            // name maps every column. Each mapped column must exist under the same
                            // name in the destination.
                            if (dc.ColumnName != primaryKeyFieldName)
                            {
                                SqlBulkCopyColumnMapping sbmap = new SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName);
                                sbc.ColumnMappings.Add(sbmap);
                            }
                        }

                        // A timeout of zero lets the copy run with no time limit, however many
                        // rows dt holds.
                        sbc.BulkCopyTimeout = 0;
                        sbc.WriteToServer(dt);
                        txn.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        txn.Rollback();
                        throw ex;
                    }
                }
            }
        }
    }
}
