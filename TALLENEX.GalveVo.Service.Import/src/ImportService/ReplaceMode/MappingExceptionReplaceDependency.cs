/*
 * Replace step that hands all its work to the inherited Commit and returns the SQL text it
 * produces; failures are logged and rethrown unchanged.
 */
using System;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.ImportService.ReplaceMode
{
    public class MappingExceptionReplaceDependency : ReplaceDependency, IImportReplaceDependency
    {
        public string Execute(object[] param, SqlConnection conn)
        {
            try
            {
                string sqlScript = "";

                // Passes the inherited Params, not the param argument, and no entity id list.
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
