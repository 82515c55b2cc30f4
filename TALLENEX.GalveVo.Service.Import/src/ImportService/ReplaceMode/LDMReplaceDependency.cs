/*
 * Replace step for LDM mode that first records history deletion, then collects the destination
 * entity ids linked to rows of dbo.replace_tmp through adm.mapping_link and hands them to the
 * inherited Commit, returning its SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    public class LDMReplaceDependency : ReplaceDependency, IImportReplaceDependency
    {
        public string Execute(object[] param, SqlConnection conn)
        {
            // Check History Deletion

            HistoryDeleteReplaceMode(conn, null, (int)ReplaceDependency.ReplaceModeType.LDM);

            string sqlScript = string.Empty;
            List<long> enityIds = new List<long>();

            try
            {
                // GROUP BY makes each destination id appear once, so Commit never receives
                // duplicates.
                string sqlDestinationEntityid = @"SELECT destination_entity_id FROM dbo.replace_tmp t
                               INNER JOIN adm.mapping_link m on m.source_row_id = t.ac_id
                               GROUP BY m.destination_entity_id";

                var loadedDataTable = DataAccessGenericHelper.GenericModify(sqlDestinationEntityid, conn);
                // With no linked rows, Commit is not called and an empty string is returned.
                if (loadedDataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in loadedDataTable.Rows)
                    {
                        // The value is unboxed as long, so the column must hold bigint values.
                        enityIds.Add((long)dr[0]);
                    }
                    sqlScript = base.Commit(null, enityIds, conn);
                }
                return sqlScript;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);
                throw;
            }
        }
    }
}
