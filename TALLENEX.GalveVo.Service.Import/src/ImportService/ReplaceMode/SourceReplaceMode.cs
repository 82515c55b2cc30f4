using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    public class SourceReplaceMode : ReplaceDependency, IImportReplaceDependency
    {
        public string Execute(object[] param, SqlConnection conn)
        {
            string sqlScript = string.Empty;

            try
            {
                // ActivityOrder is one based, so this checks this step's own slot, while the
                // entity id is always read from slot 0.
                if (param[ActivityOrder - 1] !=null)
                {
                    List<long> entityIds = new List<long>();
                    entityIds.Add((long)param[0]);
                    // Insert History Delete and mark as process is Source Replace
                    HistoryDeleteReplaceMode(conn, entityIds, (int)ReplaceDependency.ReplaceModeType.Source);

                    // Perform the SQL Script that deletes the data from the current table and 
                    // inserts the data from the new table.
                    sqlScript = base.Commit(null, entityIds, conn);

                }
                return sqlScript;
            }
            catch (Exception ex)
            {
                LoggingManager.LogGalveVoSystemError(ex);

                // The base table is cleared before rethrowing so a failed replace leaves no staged
                // temp data behind.
                BaseTableDelete();

                throw;
            }
        }
    }
}
