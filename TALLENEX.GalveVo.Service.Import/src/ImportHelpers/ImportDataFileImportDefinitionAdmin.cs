/*
 * Reads, adds, updates and soft-deletes file import definitions. Every call runs on the connection
 * of the DDLService data context, cast to SqlConnection. Reads and writes go through stored
 * procedures mapped onto ImportDataFileImportDefinition, while IsInUse and Delete send inline SQL.
 * Delete keeps the row but flags it deleted and disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Common;
using System.Data.SqlClient;


namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    public class ImportDataFileImportDefinitionAdmin
    {
        private DDLService _ddlService;

        /// <summary>
        /// Creates its own DDLService; the other constructor takes one from the caller so that
        /// calls can share its data context.
        /// </summary>
        public ImportDataFileImportDefinitionAdmin()
        { _ddlService = new DDLService();}

         public ImportDataFileImportDefinitionAdmin(DDLService ddlService)
        { _ddlService = ddlService;}

         #region GetFileImportDefinitions

         public List<ImportDataFileImportDefinition> GetFileImportDefinitions()
         {
             var importDataFileImportDefinitions = new List<ImportDataFileImportDefinition>();
             DataAccessGenericHelper.GenericRetrieve(importDataFileImportDefinitions, typeof(ImportDataFileImportDefinition),
                 "adm.sp_helper_get_FileImportDefinitions", null, null, (SqlConnection)_ddlService.DataContext.Connection);

             return importDataFileImportDefinitions;
         }

         public ImportDataFileImportDefinition GetFileImportDefinitionById(long? fileFormatImportDefinitionId)
         {
             // This instance is returned whatever the procedure yields, so unless the retrieve
             // throws, the caller gets a non-null object.
             var importDataFileImportDefinition = new ImportDataFileImportDefinition();
             string[] paramNames = new string[] { "@file_import_definition_id" };
             object[] paramValues = new object[] { fileFormatImportDefinitionId };

             DataAccessGenericHelper.GenericRetrieve(importDataFileImportDefinition, typeof(ImportDataFileImportDefinition),
                 "adm.sp_helper_get_FileImportDefinition", paramNames, paramValues, (SqlConnection)_ddlService.DataContext.Connection);

             return importDataFileImportDefinition;
         }

         public void Update(ImportDataFileImportDefinition importDataFileImportDefinition)
         {
             DataAccessGenericHelper.GenericModify(importDataFileImportDefinition, typeof(ImportDataFileImportDefinition),
                             "adm.sp_helper_update_FileImportDefinition", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, (SqlConnection)_ddlService.DataContext.Connection);
         }

         public long Add(ImportDataFileImportDefinition importDataFileImportDefinition)
         {
             // Returns the scalar the insert procedure produces, taken as the new definition's id.
             long _importDataFileImportDefinitionId = DataAccessGenericHelper.GenericModify(importDataFileImportDefinition, typeof(ImportDataFileImportDefinition),
                    "adm.sp_helper_insert_FileImportDefinition", DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, (SqlConnection)_ddlService.DataContext.Connection);

             return _importDataFileImportDefinitionId;
         }

         public bool IsInUse(long id)
         {
             bool isInUse = false;
             try
             {
                 // COALESCE takes the first non-null of three values: 1 when a non-deleted plan
                 // task uses this definition, 1 when a Definition_Tag row has this id as
                 // definition_tag_id, or else 0. The scalar is therefore 0 or 1; for example, a
                 // definition used by one live task gives 1, and IsInUse returns true.
                 string strSql = "SELECT COALESCE((select top 1 1 from adm.Plan_Tasks where file_definition_id = " + id.ToString() + " AND deleted = 0), (select top 1 1 from dbo.Definition_Tag where definition_tag_id = " + id.ToString() + "), 0)";
                 long count = DataAccessGenericHelper.GenericModify(strSql, DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, (SqlConnection)_ddlService.DataContext.Connection);
                 isInUse = Convert.ToBoolean(count);
             }
             catch (Exception ex)
             {
                 // Any exception during the check is caught and reported as false, the same result
                 // as for an unused definition.
                 isInUse = false;
             }

             return isInUse;
         }

         public bool Delete(long id)
         {
             bool isInUse = false;
             try
             {
                 string strSql = "UPDATE adm.File_Import_Definition SET deleted = 1, Enabled = 0 WHERE file_import_definition_id=" + id.ToString();
                 DataAccessGenericHelper.GenericModify(strSql, (SqlConnection)_ddlService.DataContext.Connection);
                 // The returned flag is true once the update runs without an exception, even when
                 // no row has this id; an exception gives false.
                 isInUse = true;
             }
             catch (Exception ex)
             {
                 isInUse = false;
             }
             return isInUse;
         }

         #endregion
    }
}
