/*
 * Lists, fetches, updates and adds import file locations through stored procedures. Each method
 * works on the connection of a DDLService data context, cast to SqlConnection, and maps rows to or
 * from ImportDataFileLocation by its DataField column names.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;
using System.Data.SqlClient;


namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    public class ImportDataFileLocationAdmin
    {
        private DDLService _ddlService;

        /// <summary>
        /// Creates its own DDLService when the caller does not supply one to share.
        /// </summary>
        public ImportDataFileLocationAdmin()
        { _ddlService = new DDLService();}

         public ImportDataFileLocationAdmin(DDLService ddlService)
        { _ddlService = ddlService;}

         #region GetFileLocations

         public List<ImportDataFileLocation> GetFileLocations()
         {
             var importDataFileLocations = new List<ImportDataFileLocation>();
             DataAccessGenericHelper.GenericRetrieve(importDataFileLocations, typeof(ImportDataFileLocation),
                 "adm.sp_helper_get_FileLocations", null, null, (SqlConnection)_ddlService.DataContext.Connection);

             return importDataFileLocations;
         }

         public ImportDataFileLocation GetFileLocationById(long? FileLocationId)
         {
             // This instance is returned whatever the procedure yields, so callers get a non-null
             // object even for an id that matches nothing, unless the retrieve throws.
             var importDataFileLocation = new ImportDataFileLocation();
             string[] paramNames = new string[] {"@location_id" };
             object[] paramValues = new object[] { FileLocationId };

             DataAccessGenericHelper.GenericRetrieve(importDataFileLocation, typeof(ImportDataFileLocation),
                 "adm.sp_helper_get_FileLocation", paramNames, paramValues, (SqlConnection)_ddlService.DataContext.Connection);

             return importDataFileLocation;
         }

         public void Update(ImportDataFileLocation importDataFileLocation)
         {
             DataAccessGenericHelper.GenericModify(importDataFileLocation, typeof(ImportDataFileLocation),
                             "adm.sp_helper_update_FileLocation", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, (SqlConnection)_ddlService.DataContext.Connection);
         }

         public long Add(ImportDataFileLocation importDataFileLocation)
         {
             // The insert procedure's scalar result is returned as the new location id.
             long _importDataFileLocationId = DataAccessGenericHelper.GenericModify(importDataFileLocation, typeof(ImportDataFileLocation),
                    "adm.sp_helper_insert_FileLocation", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, (SqlConnection)_ddlService.DataContext.Connection);

             return _importDataFileLocationId;
         }

         #endregion

    }
}
