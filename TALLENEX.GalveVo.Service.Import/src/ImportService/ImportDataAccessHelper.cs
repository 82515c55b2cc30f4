/*
 * Bulk-loads a DataTable into an Entity through BulkInsertManager, and truncates every physical
 * table behind an Entity's attribute groups in one batch.
 */
using System;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Data.SqlClient;
using System.Data;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Import.ImportService
{
    public static class ImportDataAccessHelper
    {
        /// <summary>
        /// Queues the whole table and commits at once; the method returns true unless Commit
        /// throws.
        /// </summary>
        public static bool SourceBulkInsert(DataTable dt, Entity entity)
        {
            BulkInsertManager _bim = new BulkInsertManager(entity);
            _bim.QueueTable(dt);
            _bim.Commit();
            return true;
        }


        public static bool  TruncateEntity(Entity e, SqlConnection conn, SqlTransaction txn)
        {
            // A null transaction means this method owns one, which it begins, commits or rolls
            // back itself. A caller's transaction is only used here, never committed or rolled
            // back.
            bool _txnCreated = (txn == null);
            string sql = string.Empty;

            if (_txnCreated)
            {
                txn = conn.BeginTransaction();
            }

            try
            {

                foreach (AttributeGroup item in e.AttributeGroups)
                {
                    Entity ent = item.PhysicalEntity;
                    // One TRUNCATE per attribute group is joined into a single command; for
                    // example, two groups give two statements run in one round trip.
                    sql += string.Format("truncate table  {0}.{1}; {2}", ent.Schema, ent.DatabaseObjectName, Environment.NewLine);
                }

                SqlCommand cmd = new SqlCommand(sql, conn, txn);
                // A timeout of 0 removes the time limit, so a long truncate is not cut off.
                cmd.CommandTimeout = 0;

                cmd.ExecuteNonQuery();
                if (_txnCreated)
                    txn.Commit();


                return true;
            }
            catch (Exception ex)
            {
                if (_txnCreated)
                    txn.Rollback();

                LoggingManager.LogGalveVoSystemError(ex);
                throw ex;
            }
        }
    }
}
