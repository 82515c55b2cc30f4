/*
 * Loads an exception distribution with its severity list and saves it back, keeping the stored
 * severity link rows in step with the in-memory list. Add inserts the parent through a scalar
 * procedure, writes the returned id onto the object and then runs UpdateExceptionSeverity; Update
 * modifies an existing parent and runs the same sync. The sync reloads the stored state through
 * GetExceptionDistributionDefinitionById, which calls GetExceptionSeveritiesById, and compares the
 * two lists by severity id with severityExists. Each method opens its own SimpleDataAccess over
 * the connection of the shared DDLService, so the reload inside the sync opens a further wrapper
 * while the caller's is still open.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.DDL;



namespace TALLENEX.GalveVo.Distribution.Helpers
{
    /// <summary>
    /// Reads and writes exception distributions and their severity rows.
    /// </summary>
    public class ExceptionDistributionDefinitionHelper
    {
        /// <summary>
        /// Supplies the connection that every method casts to SqlConnection; the injected
        /// constructor lets a caller such as DistributionFileDefinitionHelper pass in its own
        /// service so both helpers use the same one.
        /// </summary>
        private DDLService _ddlService;

        public ExceptionDistributionDefinitionHelper()
        {
            this._ddlService = new DDLService();
        }

        public ExceptionDistributionDefinitionHelper(DDLService ddlService)
        {
            this._ddlService = ddlService;
        }

        
        /// <summary>
        /// When no parent row matches, this returns a new, unfilled object rather than null, and
        /// the severity lookup still runs with the id that was passed in, not one read back from
        /// the database.
        /// </summary>
        public ExceptionDistributionDefinition GetExceptionDistributionDefinitionById(long exceptionDistributionDefinitionId)
        {
            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                ExceptionDistributionDefinition exceptionDistributionDefinition = new ExceptionDistributionDefinition();
                string[] pNames = { "@exception_distribution_id" };
                object[] pValues = { exceptionDistributionDefinitionId };
                DataAccessGenericHelper.GenericRetrieve(exceptionDistributionDefinition,
                                                        typeof(ExceptionDistributionDefinition),
                                                        "adm.sp_helper_distribution_get_ExceptionDistributionDefinitions",
                                                        pNames, 
                                                        pValues, 
                                                        da.Connection);

                // Severities come from a second procedure; the list is empty, not null, when there
                // are none.
                exceptionDistributionDefinition.ExceptionSeverities = GetExceptionSeveritiesById(exceptionDistributionDefinitionId);


                return exceptionDistributionDefinition;
            }
        }

        
        public void Update(ExceptionDistributionDefinition exceptionDistribution)
        {

            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // Non-positive ids fall back to an insert, but the new id is not returned to the
                // caller here.
                if (exceptionDistribution.ExceptionDistributionId > 0)
                {
                    // ExecuteNonQuery discards any result, so the id already on the object is the
                    // one the severity sync uses afterwards.
                    DataAccessGenericHelper.GenericModify(exceptionDistribution, 
                        typeof(ExceptionDistributionDefinition), 
                        "adm.sp_helper_distribution_update_ExceptionDistributionDefinition", 
                        DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, da.Connection);

                    //Updating the Severity List
                    UpdateExceptionSeverity(exceptionDistribution);
                }
                else
                    Add(exceptionDistribution);
            }
        }

        
        /// <summary>
        /// Returns the insert procedure's scalar as the new id; for example, if it returns 42, the
        /// object's id becomes 42, each listed severity is inserted against 42, and 42 is returned.
        /// </summary>
        public long Add(ExceptionDistributionDefinition exceptionDistribution)
        {
            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                long returnVal = DataAccessGenericHelper.GenericModify(exceptionDistribution, 
                    typeof(ExceptionDistributionDefinition), 
                    "adm.sp_helper_distribution_insert_ExceptionDistributionDefinition",
                    DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar, da.Connection);

                // The id must be set before severities are saved, as the severity rows reference
                // it.
                exceptionDistribution.ExceptionDistributionId = returnVal;

                // For a freshly inserted parent the reload finds no stored severities, so every
                // listed severity is inserted and the delete pass removes nothing.
                UpdateExceptionSeverity(exceptionDistribution);

                return returnVal;
            }
        }

        /// <summary>
        /// Syncs severity rows with the in-memory list: inserts ones missing from the database,
        /// then deletes database rows missing from the list.
        /// </summary>
        private void UpdateExceptionSeverity(ExceptionDistributionDefinition exceptionDistribution)
        {
            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // Reloads the stored state on each call to compare against the new list.
                ExceptionDistributionDefinition originalValues =
                    GetExceptionDistributionDefinitionById(exceptionDistribution.ExceptionDistributionId);
                // A null in-memory list inserts nothing, and the delete pass below is skipped as
                // well.
                if (exceptionDistribution.ExceptionSeverities != null)
                {
                    string[] pNames;
                    object[] pValues;

                    //Add
                    foreach (ExceptionSeverityDefinition exSevDef in exceptionDistribution.ExceptionSeverities)
                    {
                        // Example: stored ids {1, 2} and list ids {2, 3} insert 3 here, leave 2
                        // untouched and delete 1 in the pass below.
                        if (!severityExists(originalValues.ExceptionSeverities, exSevDef))
                        {
                            pNames = new string[] { "@exception_distribution_id", "@exception_severity_id" };
                            // The stored list was loaded once before the loop and is not
                            // refreshed, so an id that appears twice in the in-memory list and is
                            // not yet stored is inserted twice.
                            pValues = new object[] { exceptionDistribution.ExceptionDistributionId, exSevDef.ExceptionSeverityId };
                            DataAccessGenericHelper.GenericModify("adm.sp_helper_distribution_insert_ExceptionDistributionSeverity",
                                                                    pNames, pValues, da.Connection);
                        }
                    }
                }

                // The delete pass works from the stored rows, so only severities that were saved
                // before this call can be removed.
                if (originalValues.ExceptionSeverities != null && exceptionDistribution.ExceptionSeverities != null)
                {
                    //Delete
                    foreach (ExceptionSeverityDefinition exSevDef in originalValues.ExceptionSeverities)
                    {
                        // A null in-memory list skips this step, so a null list does
                        // not mean "delete all".
                        if (!severityExists(exceptionDistribution.ExceptionSeverities, exSevDef))
                        {
                            string deleteQuery = "DELETE FROM adm.exception_distribution_severity";
                            deleteQuery += " WHERE exception_distribution_id = " + exceptionDistribution.ExceptionDistributionId.ToString();
                            deleteQuery += " AND exception_severity_id = " + exSevDef.ExceptionSeverityId.ToString();

                            // Each removal is its own statement with no shared transaction in this
                            // code, so a failure partway leaves the earlier inserts and deletes in
                            // place.
                            DataAccessGenericHelper.GenericDelete(deleteQuery, false, da.Connection);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Matches on ExceptionSeverityId only; the name is ignored. The list must not be null.
        /// </summary>
        private static bool severityExists(List<ExceptionSeverityDefinition> list, ExceptionSeverityDefinition severity)
        {
            // Returns true at the first matching id; an empty list, or a search that matches
            // nothing, returns false.
            bool found = false;
            foreach (ExceptionSeverityDefinition exsevdef in list)
            {
                if (severity.ExceptionSeverityId == exsevdef.ExceptionSeverityId)
                    return true;

            }
            return found;
        }

        /// <summary>
        /// Removes every severity row of the exception distribution; must run before the parent row
        /// is deleted.
        /// </summary>
        public void DistributionSeverityClear(long exceptionDistributionId)
        {

            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                // Filters on the distribution id alone, so all of its severities are removed at
                // once, unlike the per-pair delete in UpdateExceptionSeverity.
                string deleteQuery = "DELETE FROM adm.exception_distribution_severity";
                deleteQuery += " WHERE exception_distribution_id = " + exceptionDistributionId.ToString();
                DataAccessGenericHelper.GenericDelete(deleteQuery, false, da.Connection);
            }
        }

        /// <summary>
        /// Fills a new list from the severity procedure, so an id with no rows gives an empty list,
        /// which is what lets severityExists iterate without a null check.
        /// </summary>
        private List<ExceptionSeverityDefinition> GetExceptionSeveritiesById(long exceptionDistributionDefinitionId)
        {
            


            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {

                // Created before the retrieve so the caller gets a list even when the procedure
                // returns no rows.
                List<ExceptionSeverityDefinition> exceptionSeverityDefinitionList = new List<ExceptionSeverityDefinition>();
                string[] pNames = { "@exception_distribution_id" };
                object[] pValues = { exceptionDistributionDefinitionId };
                DataAccessGenericHelper.GenericRetrieve(exceptionSeverityDefinitionList, 
                                                        typeof(ExceptionSeverityDefinition), 
                                                        "adm.sp_helper_distribution_get_ExceptionDistributionSeverityDefinitions", 
                                                        pNames, 
                                                        pValues, 
                                                        da.Connection);

                return exceptionSeverityDefinitionList;
            }
        }




        
    }
}
