/*
 * Replace step that delegates entirely to the inherited Commit and returns its SQL text; any
 * failure is logged, then rethrown unchanged.
 */
using System;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    public class MappingLinkReplaceDependency : ReplaceDependency, IImportReplaceDependency
    {
        public string Execute(object[] param, SqlConnection conn)
        {
            try
            {
                string sqlScript = "";

                // Uses the inherited Params rather than the param argument, with no entity ids.
                sqlScript = base.Commit(Params, null, conn);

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
